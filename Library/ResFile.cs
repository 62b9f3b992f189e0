/*
 * Builds and edits a single-file resource archive laid out as a header, the resource bodies back
 * to back, then a directory of fixed-size entries and a trailing entry count. Insert and Delete
 * never edit in place: they stream the old archive into a temporary file, copying kept bodies and
 * adding new ones through ResIn, then write the new directory and swap the temporary file over the
 * original. Extract walks the same directory and hands matching bodies to ResOut, which
 * decompresses them and checks the CRC. Bodies have no stored offsets, so every walk starts at the
 * header length and adds each entry's SizeIn in directory order. The shared Progress delegate
 * receives 0 to 100, and when it returns true the operation stops with an exception.
 */
#region Using directives

using System;
using System.IO;

#endregion

namespace Library
{
  /// <summary>
  /// Receives an overall percentage from 0 to 100; returning true asks the running operation to
  /// stop, which the callers turn into an exception.
  /// </summary>
  public delegate bool ResFileProgress( int Percent );

  public class ResFile
  {
    /// <summary>
    /// Header shared by every archive; its Length is used throughout as the offset of the first
    /// resource body.
    /// </summary>
    protected class ResFileHead : FileHead
    {
      public ResFileHead() : base( ".NETRes", 1, 0 ) {}
    }
    
    /// <summary>
    /// Rescales a sub-step's 0 to 100 progress into the slice from PercentFrom to PercentTo of the
    /// whole operation, so each resource moves the overall bar only across its own share.
    /// </summary>
    protected class ResFileProgressLink
    {
      private ResFileProgress Progress;
      private int PercentFrom;
      private int PercentTo;

      public ResFileProgressLink( ResFileProgress Progress, int PercentFrom, int PercentTo )
      {
        this.Progress = Progress;
        this.PercentFrom = PercentFrom;
        this.PercentTo = PercentTo;
      }

      /// <summary>
      /// 0 and 100 are ignored because the outer loops report the slice boundaries themselves.
      /// Example: with PercentFrom 20 and PercentTo 40, Percent 50 reports 20 + 20 * 50 / 100 = 30.
      /// Cancellation throws here, so the return value is always false.
      /// </summary>
      public bool ProgressLink( int Percent )
      {
        switch( Percent )
        {
          case 0:   //inicio
          break;

          case 100: //fim
          break;

          default:  //inicio<Percent<fim
            if( Progress != null )
            {
              int p = PercentFrom + ( ( PercentTo - PercentFrom ) * Percent ) / 100;

              if( Progress( p ) )
              {
                throw new Exception( "Library.ResFile - Break {Cancel request}" );
              }
            }

          break;
        }

        return false;
      }
    }

    protected class ResFileStream
    {
      /// <summary>
      /// Copies exactly flen bytes from the current position of f_in to the current position of
      /// f_out, feeding each block to CRC when one is given, and reports its own 0, per-block and
      /// 100 progress.
      /// </summary>
      public static void Copy( FileStream f_in, FileStream f_out, int flen, CRC16 CRC, ResFileProgress Progress )
      {
        // Rejects sizes that run past the end of the input, so a corrupt directory entry fails
        // before anything is written.
        if( flen < 0 || flen > f_in.Length - f_in.Position )
        {
          throw new Exception( "Library.ResFile - Invalid resource size" );
        }

        // Blocks of at most 0x400000 bytes keep memory bounded for large resources.
        int blen = 0x400000;
        int alen = flen;

        if( ( Progress != null ) && Progress( 0 ) )
        {
          throw new Exception( "Library.ResFile - Break {Cancel request}" );
        }

        while( alen > 0 )
        {
          int wlen = System.Math.Min( alen, blen );
          byte[] data = new byte[wlen];

          f_in.Read( data, 0, wlen );
          f_out.Write( data, 0, wlen );

          if( CRC != null )
          {
            CRC.DoData( data, wlen );
          }

          alen -= wlen;

          if( Progress != null )
          {
		        // flen is positive here because the loop only runs when alen started above zero;
		        // e.g. a 10 MiB resource reports 40 after its first block.
		        int percent = 100 * ( flen - alen ) / flen;

            if( Progress( percent ) )
            {
              throw new Exception( "Library.ResFile - Break {Cancel request}" );
            }
          }
        }

        if( ( Progress != null ) && Progress( 100 ) )
        {
          throw new Exception( "Library.ResFile - Break {Cancel request}" );
        }
      }
    }

    /// <summary>
    /// Optional callback used by Insert, Delete and Extract; null disables both reporting and
    /// cancellation.
    /// </summary>
    public ResFileProgress Progress;

    /// <summary>
    /// Creates or overwrites fname as an empty archive: the header followed by a directory with no
    /// entries, which is only the trailing count 0.
    /// </summary>
    public void Make( string fname )
    {
      // Abertura do arquivo
      FileStream f = new FileStream( fname, FileMode.Create, FileAccess.ReadWrite );

      // Cabecalho
      ResFileHead h = new ResFileHead();

      h.Write( f );

      // Tabela
      ResFileDir d = new ResFileDir();

      d.Write( f );


      // Fechamento do arquivo
      f.Close();
    }

    /// <summary>
    /// Adds files to an existing archive, replacing any entry whose stored name matches one of
    /// rname case-insensitively; replaced entries keep their directory position and the others are
    /// appended in rname order. Each rname is a path on disk, while the stored name is its last
    /// path part cut to fit the name field. A missing archive or a missing source file throws, and
    /// the original archive is only deleted after the new one is complete.
    /// </summary>
    public void Insert( string fname, string[] rname, ResCompress c )
    {
      if( ( Progress != null ) && Progress( 0 ) )
      {
        throw new Exception( "Library.ResFile - Break {Cancel request}" );
      }

      // Existencia do arquivo
      if( File.Exists( fname ) )
      {
        int i, j, n;

        // Abertura do arquivo
        FileStream f_in = new FileStream( fname, FileMode.Open, FileAccess.Read );

        // Cabecalho
        ResFileHead h = new ResFileHead();

        h.Test( f_in );

        // Tabela
        ResFileDir d_in = new ResFileDir();

        d_in.Read( f_in );


        // Duplicatas
        int rcount = rname.Length;
        // flag[i] marks a request already consumed by an existing entry, so one request replaces
        // at most one entry and the second loop appends only the rest.
        bool[] flag = new bool[rcount];

        // Compares normalised names, so two different paths ending in the same file name, or names
        // equal after truncation, count as duplicates.
        for( i = 0; i < rcount; i++ )
        {
          for( j = 0; j < i; j++ )
          {
            if( string.Compare( ResFileDirName.Name( rname[i] ), ResFileDirName.Name( rname[j] ), true ) == 0 )
            {
              throw new Exception( "Library.ResFile - Duplicate name" );
            }
          }
        }


        // Arquivo temporario para fluxo de saida
        string tname = Path.GetTempFileName();

        // Abertura do arquivo
        FileStream f_out = new FileStream( tname, FileMode.Create, FileAccess.ReadWrite );

        // Cabecalho
        h.Write( f_out );

        // Tabela
        ResFileDir d_out = new ResFileDir();


        // Read offset of the current old body in f_in; it starts after the header and grows by
        // each old entry's SizeIn, also when that body is replaced and not copied.
        int pos = h.Length;

        int old_percent = 0;
        int new_percent = 0;

        // Fluxo do arquivo antigo
        int dcount = d_in.Directory.Count;

        for( j = 0; j < dcount; j++ )
        {
          // The operation is split into dcount + rcount equal steps; e.g. 3 old entries and 2
          // files give 20, 40, 60 for the old entries, then 80 and 100, and a matched file still
          // spends its step in the second loop.
          new_percent = ( j + 1 ) * 100 / ( dcount + rcount );
          ResFileProgressLink p_link = new ResFileProgressLink( Progress, old_percent, new_percent );

          ResFileDirEntry e = (ResFileDirEntry) d_in.Directory[j];

          // n stays -1 when the old entry is kept; otherwise it is the index of the request that
          // replaces it.
          n = -1;

          for( i = 0; i < rcount; i++ )
          {
            if( !flag[i] )
            {
              if( string.Compare( e.Name, ResFileDirName.Name( rname[i] ), true ) == 0 )
              {
                flag[i] = true;
                n = i;
                break;
              }
            }
          }

          // Copia do arquivo antigo
          if( n == -1 )
          {
            // The seek is needed because replaced bodies are skipped in f_in without being read.
            f_in.Seek( pos, SeekOrigin.Begin );
            ResFileStream.Copy( f_in, f_out, e.SizeIn, null, new ResFileProgress( p_link.ProgressLink ) );

            // The old entry object is reused: its sizes, CRC and compression tag still describe
            // the copied bytes.
            d_out.Directory.Add( e );
          }

          // Insercao do arquivo novo
          else 
          {
            if( File.Exists( rname[n] ) )
            {
              ResFileDirEntry e2 = new ResFileDirEntry();

              // ResIn writes the new body at f_out's current position, right after the previous
              // body, so directory order stays equal to body order.
              ResIn( rname[n], e2, p_link, f_out, c );

              d_out.Directory.Add( e2 );
            }
            else 
            {
              throw new Exception( "Library.ResFile - Resource \"" + rname[n] + "\" not found" );
            }
          }

          pos += e.SizeIn;

          if( ( Progress != null ) && Progress( new_percent ) )
          {
            throw new Exception( "Library.ResFile - Break {Cancel request}" );
          }

          old_percent = new_percent;
        }


        // Insercao dos arquivos restantes
        for( i = 0; i < rcount; i++ )
        {
          new_percent = ( dcount + i + 1 ) * 100 / ( dcount + rcount );
          ResFileProgressLink p_link = new ResFileProgressLink( Progress, old_percent, new_percent );

          if( !flag[i] )
          {
            if( File.Exists( rname[i] ) )
            {
              ResFileDirEntry e = new ResFileDirEntry();

              ResIn( rname[i], e, p_link, f_out, c );

              d_out.Directory.Add( e );
            }
            else 
            {
              throw new Exception( "Library.ResFile - Resource \"" + rname[i] + "\" not found" );
            }
          }

          if( ( Progress != null ) && Progress( new_percent ) )
          {
            throw new Exception( "Library.ResFile - Break {Cancel request}" );
          }

          old_percent = new_percent;
        }


        // Tabela
        d_out.Write( f_out );

        // Fechamento do fluxo
        f_out.Close();
        // Both streams must be closed before the original is deleted and the temporary file moved
        // into its place.
        f_in.Close();
        File.Delete( fname );
        File.Move( tname, fname );
      }
      else 
      {
        throw new Exception( "Library.ResFile - Resource file \"" + fname + "\" not found" );
      }

      if( ( Progress != null ) && Progress( 100 ) )
      {
        throw new Exception( "Library.ResFile - Break {Cancel request}" );
      }
    }

    /// <summary>
    /// Removes the named entries by copying every other body and entry into a temporary archive.
    /// Names are matched after the same normalisation as in Insert, and a request that matches no
    /// entry throws before the directory is written and before the original file is touched.
    /// </summary>
    public void Delete( string fname, string[] rname )
    {
      if( ( Progress != null ) && Progress( 0 ) )
      {
        throw new Exception( "Library.ResFile - Break {Cancel request}" );
      }

      // Existencia do arquivo
      if( File.Exists( fname ) )
      {
        int i, j;

        // Abertura do arquivo
        FileStream f_in = new FileStream( fname, FileMode.Open, FileAccess.Read );

        // Cabecalho
        ResFileHead h = new ResFileHead();

        h.Test( f_in );

        // Tabela
        ResFileDir d_in = new ResFileDir();

        d_in.Read( f_in );


        // Duplicatas
        int rcount = rname.Length;
        bool[] flag = new bool[rcount];

        for( i = 0; i < rcount; i++)
        {
          for( j = 0; j < i; j++ )
          {
            if( string.Compare( ResFileDirName.Name( rname[i] ), ResFileDirName.Name( rname[j] ), true ) == 0 )
            {
              throw new Exception( "Library.ResFile - Duplicate name" );
            }
          }
        }


        // Arquivo temporario para fluxo de saida
        string tname = Path.GetTempFileName();

        // Abertura do arquivo
        FileStream f_out = new FileStream( tname, FileMode.Create, FileAccess.ReadWrite );

        // Cabecalho
        h.Write( f_out );

        // Tabela
        ResFileDir d_out = new ResFileDir();


        int pos = h.Length;

        int old_percent = 0;
        int new_percent = 0;

        // Fluxo do arquivo antigo
        int dcount = d_in.Directory.Count;

        for( j = 0; j < dcount; j++ )
        {
          // Progress counts only old entries here; e.g. 4 entries give 25, 50, 75, 100, and
          // removed entries spend their step without copying.
          new_percent = ( j + 1 ) * 100 / dcount;
          ResFileProgressLink p_link = new ResFileProgressLink( Progress, old_percent, new_percent );

          ResFileDirEntry e = (ResFileDirEntry) d_in.Directory[j];

          int n = -1;

          for( i = 0; i < rcount; i++ )
          {
            if( !flag[i] )
            {
              if( string.Compare( e.Name, ResFileDirName.Name( rname[i] ), true ) == 0 )
              {
                flag[i] = true;
                n = i;
                break;
              }
            }
          }

          // Copia do arquivo antigo
          if( n == -1 )
          {
            f_in.Seek( pos, SeekOrigin.Begin );
            ResFileStream.Copy( f_in, f_out, e.SizeIn, null, new ResFileProgress( p_link.ProgressLink ) );
            
            d_out.Directory.Add( e );
          }

          // pos advances for removed entries too, since their bodies still lie in f_in.
          pos += e.SizeIn;

          if( ( Progress != null ) && Progress( new_percent ) )
          {
            throw new Exception( "Library.ResFile - Break {Cancel request}" );
          }

          old_percent = new_percent;
        }


        // Quebra do fluxo do arquivo novo
        for( i = 0; i < rcount; i++ )
        {
          if( !flag[i] )
          {
            throw new Exception( "Library.ResFile - Invalid resource \"" + rname[i] + "\"" );
          }
        }


        // Tabela
        d_out.Write( f_out );

        // Fechamento do fluxo
        f_out.Close();
        f_in.Close();
        File.Delete( fname );
        File.Move( tname, fname );
      }
      else 
      {
        throw new Exception( "Library.ResFile - Resource file \"" + fname + "\" not found" );
      }

      if( ( Progress != null ) && Progress( 100 ) )
      {
        throw new Exception( "Library.ResFile - Break {Cancel request}" );
      }
    }

    /// <summary>
    /// Writes each named resource to the full path given in rname, while matching uses only its
    /// normalised last part. Extraction happens during the directory walk, so files for earlier
    /// matches already exist when a later unmatched request throws.
    /// </summary>
    public void Extract( string fname, string[] rname )
    {
      if( ( Progress != null ) && Progress( 0 ) )
      {
        throw new Exception( "Library.ResFile - Break {Cancel request}" );
      }

      // Existencia do arquivo
      if( File.Exists( fname ) )
      {
        int i, j;

        // Abertura do arquivo
        FileStream f = new FileStream( fname, FileMode.Open, FileAccess.Read );

        // Cabecalho
        ResFileHead h = new ResFileHead();

        h.Test( f );

        // Tabela
        ResFileDir d = new ResFileDir();

        d.Read( f );


        // Duplicatas
        int rcount = rname.Length;
        bool[] flag = new bool[rcount];

        for( i = 0; i < rcount; i++ )
        {
          for( j = 0; j < i; j++ )
          {
            if( string.Compare( ResFileDirName.Name( rname[i] ), ResFileDirName.Name( rname[j] ), true ) == 0 )
            {
              throw new Exception( "Library.ResFile - Duplicate name" );
            }
          }
        }


        int pos = h.Length;

        int old_percent = 0;
        int new_percent = 0;

        // Fluxo do arquivo
        int dcount = d.Directory.Count;

        for( j = 0; j < dcount; j++ )
        {
          new_percent = ( j + 1 ) * 100 / dcount;
          ResFileProgressLink p_link = new ResFileProgressLink( Progress, old_percent, new_percent );

          ResFileDirEntry e = (ResFileDirEntry) d.Directory[j];

          for( i = 0; i < rcount; i++ )
          {
            if( !flag[i] )
            {
              if( string.Compare( e.Name, ResFileDirName.Name( rname[i] ), true ) == 0 )
              {
                flag[i] = true;
                
                // Extracao do arquivo antigo
                f.Seek( pos, SeekOrigin.Begin );
                // ResOut reads from f's current position, hence the seek to pos just before.
                ResOut( rname[i], e, p_link, f );
                
                break;
              }
            }
          }

          pos += e.SizeIn;

          if( ( Progress != null ) && Progress( new_percent ) )
          {
            throw new Exception( "Library.ResFile - Break {Cancel request}" );
          }

          old_percent = new_percent;
        }


        // Quebra do fluxo do arquivo novo
        for( i = 0; i < rcount; i++ )
        {
          if( !flag[i] )
          {
            throw new Exception( "Library.ResFile - Invalid resource \"" + rname[i] + "\"" );
          }
        }


        // Fechamento do fluxo
        f.Close();
      }
      else 
      {
        throw new Exception( "Library.ResFile - Resource file \"" + fname + "\" not found" );
      }

      if( ( Progress != null ) && Progress( 100 ) )
      {
        throw new Exception( "Library.ResFile - Break {Cancel request}" );
      }
    }

    /// <summary>
    /// Runs the header check on f and returns the header length, which LoadItem adds to reach the
    /// first body of an archive, including one nested inside another.
    /// </summary>
    public static int Test( FileStream f )
    {
      ResFileHead h = new ResFileHead();
      h.Test( f );

      return h.Length;
    }

    /// <summary>
    /// Compresses data for storing and reports through c the tag that must be saved with the
    /// result: Auto becomes LZW, empty data is always tagged None, and an LZW result with the same
    /// length as the input is tagged None. None returns data unchanged and any other value throws.
    /// </summary>
    public static byte[] CompIn( ref ResCompress c, byte[] data )
    {
      byte[] ndata = data;

      if( data.Length > 0 )
      {
        if( c == ResCompress.Auto )
        {
          c = ResCompress.LZW;
        }

        switch( c )
        {
          case ResCompress.None:
          break;

          case ResCompress.LZW:
            ndata = CompLZW.CompIn( data );

            if( ndata.Length == data.Length )
            {
              c = ResCompress.None;
            }

          break;

          default:
            throw new Exception( "Library.ResFile.CompIn - Unknown compression type" );
        }
      }
      else 
      {
        c = ResCompress.None;
      }

      return ndata;
    }

    /// <summary>
    /// Reverses CompIn for a stored tag. Empty data is returned unchanged for any tag, but
    /// non-empty data tagged None throws, so callers only call it when the tag is not None.
    /// </summary>
    public static byte[] CompOut( ResCompress c, byte[] data )
    {
      byte[] ndata = data;

      if( data.Length > 0 )
      {
        switch( c )
        {
          case ResCompress.LZW:
            ndata = CompLZW.CompOut( data );
          break;

          default:
            throw new Exception( "Library.ResFile.CompIn - Unknown compression type" );
        }
      }

      return ndata;
    }

    /// <summary>
    /// Stores one file at f_out's current position and fills e from it: Name from the path, Date
    /// from its last write time, SizeOut as the original length, SizeIn as the stored length, CRC
    /// over the original bytes and Compress as the tag actually used. c is passed by value, so a
    /// fallback to None for one file does not change the choice for the next.
    /// </summary>
    private void ResIn( string rname, ResFileDirEntry e, ResFileProgressLink p_link, FileStream f_out, ResCompress c )
    {
      // Abertura do arquivo
      FileStream f_in = new FileStream( rname, FileMode.Open, FileAccess.Read );


      // Informacoes sobre o arquivo
      e.Name = rname;
      e.Date = File.GetLastWriteTime( rname );

      CRC16 CRC = new CRC16();
      CRC.Start();

      e.SizeOut = (int) f_in.Length;
      
      
      // Leitura do arquivo e gravacao no a saida
      if( c != ResCompress.None )
      {
        // Any compressing choice, Auto included, reads the whole file into memory because CompIn
        // works on one array; the 25, 50 and 75 calls move progress between the stages.
        p_link.ProgressLink( 0 );

        int len = e.SizeOut;
        byte[] data = new byte[len];

        // Leitura do arquivo
        f_in.Read( data, 0, len );
        p_link.ProgressLink( 25 );

        // CRC do arquivo
        CRC.DoData( data, len );
        p_link.ProgressLink( 50 );

        // Compressao do arquivo
        byte[] ndata = CompIn( ref c, data );
        int nlen = ndata.Length;
        p_link.ProgressLink( 75 );
        
        // Gravacao do arquivo
        f_out.Write( ndata, 0, nlen );

        e.SizeIn = nlen;
        p_link.ProgressLink( 100 );
      }
      else 
      {
        // Uncompressed resources are streamed, with the CRC computed block by block during the
        // copy.
        e.SizeIn = e.SizeOut;
  
        // Copia do arquivo
        ResFileStream.Copy( f_in, f_out, e.SizeIn, CRC, new ResFileProgress( p_link.ProgressLink ) );
      }

      CRC.Stop();

      // Informacoes sobre o arquivo
      e.CRC = CRC.CRC;
      e.Compress = (byte) c;
      
      // Fechamento do arquivo
      f_in.Close();
    }

    /// <summary>
    /// Writes the body at f_in's current position to rname, decompressing it when tagged, and
    /// compares the CRC of the written bytes with e.CRC. The size check comes first, so a corrupt
    /// entry fails before the output file is created; on a CRC mismatch the output file has already
    /// been written when the exception is thrown.
    /// </summary>
    private void ResOut( string rname, ResFileDirEntry e, ResFileProgressLink p_link, FileStream f_in )
    {
      if( e.SizeIn < 0 || e.SizeIn > f_in.Length - f_in.Position )
      {
        throw new Exception( "Library.ResFile - Invalid size for resource \"" + rname + "\"" );
      }

      // Abertura do arquivo
      FileStream f_out = new FileStream( rname, FileMode.Create, FileAccess.ReadWrite );


      CRC16 CRC = new CRC16();
      CRC.Start();

      if( e.Compress != (int) ResCompress.None )
      {
        p_link.ProgressLink( 0 );

        int len = e.SizeIn;
        byte[] data = new byte[len];

        // Leitura do arquivo
        f_in.Read( data, 0, len );
        p_link.ProgressLink( 25 );

        // Descompressao do arquivo
        byte[] ndata = CompOut( (ResCompress) e.Compress, data );
        int nlen = ndata.Length;
        p_link.ProgressLink( 50 );
        
        // Gravacao do arquivo
        f_out.Write( ndata, 0, nlen );
        p_link.ProgressLink( 75 );

        // CRC do arquivo
        CRC.DoData( ndata, nlen );
        p_link.ProgressLink( 100 );
      }
      else 
      {
        // Copia do arquivo
        ResFileStream.Copy( f_in, f_out, e.SizeIn, CRC, new ResFileProgress( p_link.ProgressLink ) );
      }

      CRC.Stop();


      // Fechamento do arquivo
      f_out.Close();

      // Test CRC
      if( CRC.CRC != e.CRC )
      {
        throw new Exception( "Library.ResFile - CRC failure for resource \"" + rname + "\"" );
      }

      // Informacoes sobre o arquivo
      File.SetCreationTime( rname, e.Date );
      // All timestamps take the stored date, which ResIn took from the source file's last write
      // time.
      File.SetLastWriteTime( rname, e.Date );
      File.SetLastAccessTime( rname, e.Date ); 
    }

    /// <summary>
    /// Returns only the directory of an archive without reading any body; a missing file throws.
    /// </summary>
    public ResFileDir GetDir( string fname )
    {
      ResFileDir d = new ResFileDir();

      if( File.Exists( fname ) )
      {
        // Abertura do arquivo
        FileStream f = new FileStream( fname, FileMode.Open, FileAccess.Read );
  
        // Cabecalho
        ResFileHead h = new ResFileHead();

        h.Test( f );


        // Tabela
        d.Read( f );
  
        // Fechamento do arquivo
        f.Close();
      }
      else 
      {
        throw new Exception( "Library.ResFile - Resource file \"" + fname + "\" not found" );
      }

      return d;
    }
  }
}
