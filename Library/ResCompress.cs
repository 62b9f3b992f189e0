/*
 * Compression kinds per resource; CompIn turns Auto into LZW before storing.
 */
#region Using directives


#endregion

namespace Library
{
  public enum ResCompress
  {
    Auto = -1,
    None = 0,
    LZW = 1
  }
}
