/*
 * Holds one directory record, with the name, date, original and stored sizes, CRC and compression
 * tag of a resource, and converts it to and from a fixed-size block through ByteStream. ResFile
 * fills records from source files, ResFileDir keeps them in body order, and List formats one for
 * display.
 */
#region Using directives

using System;
using System.IO;

#endregion

namespace Library
{
  public class ResFileDirEntry
  {
    private int dlen;
    private string text;
    private int tlen;
    public DateTime Date;
    public int SizeOut;
    public int SizeIn;
    public int CRC;
    public byte Compress;

    public ResFileDirEntry()
    {
      // Record and name widths are fixed by Length, so every entry reads and writes 45 bytes.
      dlen = Length;
      tlen = ResFileDirName.Length;
      text = string.Empty;
      Date = new DateTime( 0 );
      SizeOut = 0;
      SizeIn = 0;
      CRC = 0;
      Compress = (byte) ResCompress.None;
    }

    /// <summary>
    /// The setter stores the normalised name, the last path part cut to the name field, so lookups
    /// compare against the same form.
    /// </summary>
    public string Name
    {
      get
      {
        return this.text;
      }
      set
      {
        this.text = ResFileDirName.Name( value );
      }
    }

    public static int Length
    {
      get
      {
        int length = ResFileDirName.Length + 8 + 4 + 4 + 4 + 1;
        return length;
      }
    }

    /// <summary>
    /// Reads exactly one record from the stream's position and throws if fewer bytes are available.
    /// </summary>
    public void Read( FileStream f )
    {
      byte[] data = new byte[dlen];
      
      if( f.Read( data, 0, dlen ) == dlen )
      {
        int pos = 0;

        text = ByteStream.GetString( data, ref pos, tlen );
        Date = ByteStream.GetDateTime( data, ref pos );

        SizeOut = ByteStream.GetInt32( data, ref pos );
        SizeIn = ByteStream.GetInt32( data, ref pos );
        CRC = ByteStream.GetInt32( data, ref pos );
        Compress = ByteStream.GetByte( data, ref pos );
      }
      else 
      {
        throw new Exception( "Library.ResFileDirEntry - Cannot read resource file directory entry" );
      }
    }

    public void Write( FileStream f )
    {
      byte[] data = new byte[dlen];
      int pos = 0;

      ByteStream.PutString( data, ref pos, tlen, text );
      ByteStream.PutDateTime( data, ref pos, Date );

      ByteStream.PutInt32( data, ref pos, SizeOut );
      ByteStream.PutInt32( data, ref pos, SizeIn );
      ByteStream.PutInt32( data, ref pos, CRC );
      ByteStream.PutByte( data, ref pos, Compress );

      f.Write( data, 0, dlen );
    }

    public string List()
    {
      string s = string.Empty;

      s += text.PadRight( tlen );
      s += " " + ( ( Date.Ticks == 0 )? "Unknown            ":Date.ToString( "MM/dd/yyyy HH:mm:ss" ) );
      s += " " + SizeOut.ToString().PadLeft( 8 );
      s += " " + ( (ResCompress) Compress ).ToString().PadLeft( 10 );
      
      // Seven spaces keep the columns aligned with the " (nnn%)" text of compressed entries.
      if( Compress == 0 )
      {
        s += "       ";
      }
      else 
      {
        // Saving as a percentage of the original size; e.g. SizeOut 1000 and SizeIn 400 give 100 -
        // 40 = 60.
        s += " (" + ( 100 - SizeIn * 100 / SizeOut ).ToString().PadLeft( 3 ) + "%)";
      }

      // CRC in hexadecimal, padded with zeros to at least four digits.
      s += " " + CRC.ToString( "X" ).PadLeft( 4, '0' );

      return s;
    }
  }
}
