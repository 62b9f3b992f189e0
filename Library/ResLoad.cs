/*
 * Loads one resource by a link of the form archive|entry|...|entry, where the first part is an
 * archive file on disk, each middle part names an uncompressed entry that is itself an archive,
 * and the last part names the resource. LoadItem walks the chain on one open stream, narrowing to
 * the byte range of each nested archive, and returns the decompressed body with its directory
 * entry. The public loaders copy that entry's date, original size and CRC into fields that Date,
 * Size and CRC report until the next load.
 */
#region Using directives

using System;
using System.IO;
using System.Text;
using System.Drawing;

#endregion

namespace Library
{
  public class ResLoad
  {
    /// <summary>
    /// Pairs a directory entry with its decompressed bytes; Size reports the entry's original size.
    /// </summary>
    protected class ResFileItem
    {
      public ResFileDirEntry e;
      public byte[] d;

      public ResFileItem()
      {
        e = new ResFileDirEntry();
        d = new byte[0];
      }

      public ResFileItem( ResFileDirEntry e, byte[] d )
      {
        this.e = e;
        this.d = d;
      }

      public DateTime Date
      {
        get
        {
          return e.Date;
        }
      }

      public int Size
      {
        get
        {
          return e.SizeOut;
        }
      }

      public int CRC
      {
        get
        {
          return e.CRC;
        }
      }

      public byte[] Data
      {
        get
        {
          return d;
        }
      }
    }

    private DateTime the_date;
    private int the_size;
    private int the_crc;

    public DateTime Date
    {
      get
      {
        return the_date;
      }
    }

    public int Size
    {
      get
      {
        return the_size;
      }
    }

    public int CRC
    {
      get
      {
        return the_crc;
      }
    }

    public void Extract( string rpath, string fname )
    {
      ResFileItem item = LoadItem( rpath );

      the_date = item.Date;
      the_size = item.Size;
      the_crc = item.CRC;
      byte[] data = item.Data;

      FileStream f = new FileStream( fname, FileMode.Create, FileAccess.ReadWrite );
      f.Write( data, 0, data.Length );
      f.Close();
    }
    
    /// <summary>
    /// Any failure of LoadItem, including a malformed link, counts as absent.
    /// </summary>
    public bool Exists( string rpath )
    {
      bool b = false;

      try
      {
        LoadItem( rpath );
        b = true;
      }
      catch
      {}

      return b;
    }

    public byte[] LoadByte( string rpath )
    {
      ResFileItem item = LoadItem( rpath );

      the_date = item.Date;
      the_size = item.Size;
      the_crc = item.CRC;
      byte[] data = item.Data;

      return data;
    }

    public string LoadString( string rpath )
    {
      ResFileItem item = LoadItem( rpath );

      the_date = item.Date;
      the_size = item.Size;
      the_crc = item.CRC;
      byte[] data = item.Data;

      UTF8Encoding u = new UTF8Encoding();
      string str = u.GetString( data, 0, data.Length );

      return str;
    }

    /// <summary>
    /// Picture.SafeLoad takes a file name, so the bytes go through a temporary file that is deleted
    /// after loading.
    /// </summary>
    public Bitmap LoadImage( string rpath )
    {
      ResFileItem item = LoadItem( rpath );

      the_date = item.Date;
      the_size = item.Size;
      the_crc = item.CRC;
      byte[] data = item.Data;


      // Arquivo temporario
      string fname = Path.GetTempFileName();

      FileStream f = new FileStream( fname, FileMode.Create, FileAccess.ReadWrite );
      f.Write( data, 0, data.Length );
      f.Close();

      Bitmap b = Picture.SafeLoad( fname );
      File.Delete( fname );

      return b;
    }

    /// <summary>
    /// Throughout the walk, pos is the absolute offset of the next body in the current archive and
    /// tlen the absolute end of that archive; both start on the whole file and shrink to an entry's
    /// byte range at each middle link.
    /// </summary>
    private ResFileItem LoadItem( string rpath )
    {
      ResFileItem item = null;

      FileStream f = null;
      byte flag = 0;
      string rname = string.Empty;

      int pos = 0;
      int tlen = 0;


      // Validacao do caminho
      for( int i = 0, len = rpath.Length, ch; i <= len ; i++ )
      {
        // The extra pass at i == len closes the last part; flag bit 1 means a part has ended and
        // bit 2 that it is the final one.
        if( i == len )
        {
          flag |= 1 | 2;
          ch = 0;
        }
        else 
        {
          ch = rpath[i];

          if( ch == '|' )
          {
            flag |= 1;
            ch = 0;
          }
          else 
          {
            rname += (char) ch;
          }
        }

        if( flag != 0 )
        {
          // Validacao do nome do arquivo
          rname = rname.Trim();
          if( rname.Length == 0 )
          {
            throw new Exception( "Library.ResLoad - Invalid link" );
          }


          // Abertura do arquivo
          if( f == null )
          {
            if( File.Exists( rname ) )
            {
              // A link naming only the archive file has no resource to return.
              if( ( flag & 2 ) != 0 )
              {
                throw new Exception( "Library.ResLoad - Incomplete chain" );
              }
   
              f = new FileStream( rname, FileMode.Open, FileAccess.Read );
              // pos is still 0 here, so tlen becomes the file length and pos then becomes the
              // header length.
              tlen = (int) f.Length + pos;
              pos += ResFile.Test( f );
            }
            else 
            {
              throw new Exception( "Library.ResLoad - Link \"" + rname + "\" not found" );
            }
          }


          else 
          {
            tlen -= 4;
            f.Seek( tlen, SeekOrigin.Begin );
            int dcount = ByteStream.GetInt32( f );

            // The directory must fit between the first body and the count, otherwise the link is
            // rejected.
            if( dcount < 0 || (long) dcount * ResFileDirEntry.Length > tlen - pos )
            {
              throw new Exception( "Library.ResLoad - Invalid link \"" + rname + "\"" );
            }


            tlen -= dcount * ResFileDirEntry.Length;
            f.Seek( tlen, SeekOrigin.Begin ); 
            string name =  ResFileDirName.Name( rname ); 
            bool  breakout = true;


            for( int i3 = 0; i3 < dcount; i3++ )
            {
              ResFileDirEntry e = new ResFileDirEntry();
              e.Read( f );

              // Each body size must fit in the archive's body area before pos is advanced by it.
              if( e.SizeIn < 0 || e.SizeIn > tlen - pos )
              {
                throw new Exception( "Library.ResLoad - Invalid link \"" + rname + "\"" );
              }

              if( string.Compare( e.Name, name, true ) == 0 )
              {
                f.Seek( pos, SeekOrigin.Begin );            

                // Finalizacao
                if( ( flag & 2 ) != 0 )
                {
                  int dlen = e.SizeIn;
                  byte[] data = new byte[dlen];

                  f.Read( data, 0, dlen );
                  f.Close();

                  byte[] ndata = data;
                  if( e.Compress != (int) ResCompress.None )
                  {
                    ndata = ResFile.CompOut( (ResCompress) e.Compress, data );
                  }

                  item = new ResFileItem( e, ndata );
                }

                // Incompleto
                else 
                {
                  // A nested archive must be stored uncompressed, since it is read in place from
                  // the outer stream.
                  if( e.Compress != (int) ResCompress.None )
                  {
                    throw new Exception( "Library.ResLoad - Cannot decompress link \"" + rname + "\"" );
                  }

                  // After the seek, Position equals pos, so tlen becomes the end of the nested
                  // archive and pos moves past its header; e.g. an entry at 500 with SizeIn 2000
                  // gives tlen 2500.
                  tlen = (int) f.Position + e.SizeIn;
                  pos += ResFile.Test( f );
                }


                breakout = false;
                break;
              }

              pos += e.SizeIn;
            }


            if( breakout )
            {
              throw new Exception( "Library.ResLoad - Link \"" + rname + "\" not found" );
            }
          }

          // Reset for the next part of the link.
          flag = 0;
          rname = string.Empty;
        }
      }


      return item;
    }
  }
}
