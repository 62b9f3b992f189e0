/*
 * Reads and writes the archive directory, which sits at the end of the file as fixed-size entries
 * followed by a 4-byte entry count.
 */
#region Using directives

using System;
using System.IO;
using System.Collections;

#endregion

namespace Library
{
  public class ResFileDir
  {
    public ArrayList Directory;

    public ResFileDir()
    {
      Directory = new ArrayList();
    }

    public void Read( FileStream f )
    {
      Directory.Clear();


      // Tamanho da tabela
      long pos = f.Length;

      // The count is the last 4 bytes; after this step pos is the number of bytes before it.
      pos -= 4;
      f.Seek( pos, SeekOrigin.Begin );

      int dcount = ByteStream.GetInt32( f );

      if( dcount < 0 || (long) dcount * ResFileDirEntry.Length > pos )
      {
        throw new Exception( "Library.ResFileDir - Invalid resource file directory" );
      }

      if( dcount != 0 )
      {
        // Posicao da tabela
        pos -= dcount * ResFileDirEntry.Length;
        // Entries lie right before the count; e.g. a 1000-byte file with 2 entries holds them at
        // 906 to 995.
        f.Seek( pos, SeekOrigin.Begin );

        // Leitura da tabela
        for( int i = 0; i < dcount; i++ )
        {
          ResFileDirEntry e = new ResFileDirEntry();

          e.Read( f );
          Directory.Add( e );
        }
      }
    }

    /// <summary>
    /// Emits the entries and then the count at the stream's current position, so it must follow the
    /// last body.
    /// </summary>
    public void Write( FileStream f )
    {
      int dcount = Directory.Count;

      // Escrita da tabela
      if( dcount != 0 )
      {
        for( int i = 0; i < dcount; i++ )
        {
          ResFileDirEntry e = (ResFileDirEntry) Directory[i];

          e.Write( f );
        }
      }

      // Tamanho da tabela
      ByteStream.PutInt32( f, dcount );
    }
  }
}
