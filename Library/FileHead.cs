#region Using directives

using System;
using System.IO;

#endregion

namespace Library
{
  /// <summary>
  /// Fixed-size tag at the start of a library file: a 16-byte UTF-8 name (zero padded) and a
  /// major and minor version byte. Each file kind derives its own header with its name and
  /// version; Test rejects another kind of file or a newer version before any field is read.
  /// </summary>
  public class FileHead
  {
    private string the_name;
    private byte the_major;
    private byte the_minor;

    public FileHead( string Name, byte Major, byte Minor )
    {
      // The name must fit its field, or two kinds whose names share the first 16 bytes could
      // not be told apart.
      if( ByteStream.Measure( Name ) > NameLength )
      {
        throw new Exception( "Library.FileHead - Name \"" + Name + "\" too long" );
      }

      the_name = Name;
      the_major = Major;
      the_minor = Minor;
    }

    public static int NameLength
    {
      get
      {
        int length = 16;
        return length;
      }
    }

    /// <summary>
    /// Bytes taken by the header: the entry data of a file begins at this offset.
    /// </summary>
    public int Length
    {
      get
      {
        int length = NameLength + 1 + 1;
        return length;
      }
    }

    public string Name
    {
      get
      {
        return the_name;
      }
    }

    public byte Major
    {
      get
      {
        return the_major;
      }
    }

    public byte Minor
    {
      get
      {
        return the_minor;
      }
    }

    /// <summary>
    /// Writes the header at the current position of the stream.
    /// </summary>
    public void Write( FileStream f )
    {
      byte[] data = new byte[Length];
      int pos = 0;

      ByteStream.PutString( data, ref pos, NameLength, the_name );
      ByteStream.PutByte( data, ref pos, the_major );
      ByteStream.PutByte( data, ref pos, the_minor );

      f.Write( data, 0, Length );
    }

    /// <summary>
    /// Reads a header at the current position and checks it; the stream is left just after it.
    /// A short read or another name throws; so does another major version or a minor version
    /// newer than this one, since its layout may hold fields this code does not know.
    /// </summary>
    public void Test( FileStream f )
    {
      byte[] data = new byte[Length];

      if( f.Read( data, 0, Length ) != Length )
      {
        throw new Exception( "Library.FileHead - Invalid file {\"" + the_name + "\" header expected}" );
      }

      int pos = 0;

      string name = ByteStream.GetString( data, ref pos, NameLength );
      byte major = ByteStream.GetByte( data, ref pos );
      byte minor = ByteStream.GetByte( data, ref pos );

      // Tipo do arquivo
      if( string.Compare( name, the_name, false ) != 0 )
      {
        throw new Exception( "Library.FileHead - Invalid file {\"" + the_name + "\" header expected}" );
      }

      // Versao do arquivo
      if( major != the_major || minor > the_minor )
      {
        throw new Exception( "Library.FileHead - Invalid \"" + the_name + "\" version " + major.ToString() + "." + minor.ToString() );
      }
    }
  }
}
