#region Using directives

using System;
using System.Text;

#endregion

namespace Library
{
  public class ResFileDirName
  {
    public static int Length
    {
      get
      {
        int length = 24;
        return length;
      }
    }

    /// <summary>
    /// Keeps only the part after the last backslash (or slash, the separator of Unix paths) and
    /// cuts it until its UTF-8 form fits in Length bytes, adding "..." once cut.
    /// </summary>
    public static string Name( string i )
    {
      string s = i.Substring( i.LastIndexOfAny( new char[] { '\\', '/' } ) + 1 );
      string j = s;
      int length = Length;

      // Each pass drops one char and retests the shortened name plus "..."; a name already within
      // Length bytes is returned unchanged.
      for( UTF8Encoding u = new UTF8Encoding(); u.GetByteCount( j ) > length; j = s, j += "..." )
      {
        s = s.Substring( 0, s.Length - 1 );
      }

      return j;
    }
  }
}
