#region Using directives

using System;
using System.Collections;

#endregion

namespace Library
{
  /// <summary>
  /// LZW compression of a byte block. The packed form is the 4-byte length of the original data
  /// followed by the codes, packed low bit first. Codes 0..255 are bytes, 256 resets the table
  /// and new strings take 257..4095. The width of a code follows from how many codes came since
  /// the last reset: 9 bits at first, growing with the table up to 12.
  /// </summary>
  public class CompLZW
  {
    private const int CodeClear = 256;
    private const int CodeFirst = 257;
    private const int CodeLimit = 4096;
    private const int BitsMin = 9;
    private const int BitsMax = 12;

    /// <summary>
    /// Width of the code at position n after a reset: enough bits for the largest code the
    /// table can hold by then, 256 + n.
    /// </summary>
    private static int Width( int n )
    {
      int bits = BitsMin;

      while( bits < BitsMax && ( 256 + n ) >= ( 1 << bits ) )
      {
        bits++;
      }

      return bits;
    }

    protected class BitWriter
    {
      private byte[] data;
      private int count;
      private int acc;
      private int accbits;

      public BitWriter( int capacity )
      {
        data = new byte[Math.Max( 16, capacity )];
        count = 0;
        acc = 0;
        accbits = 0;
      }

      public int Count
      {
        get
        {
          return count + ( ( accbits + 7 ) / 8 );
        }
      }

      public void PutByte( byte b )
      {
        if( count == data.Length )
        {
          byte[] ndata = new byte[data.Length * 2];
          Array.Copy( data, ndata, count );
          data = ndata;
        }

        data[count++] = b;
      }

      public void Put( int code, int bits )
      {
        acc |= code << accbits;
        accbits += bits;

        while( accbits >= 8 )
        {
          PutByte( (byte) ( acc & 0xff ) );
          acc >>= 8;
          accbits -= 8;
        }
      }

      public byte[] ToArray()
      {
        // The last partial byte is padded with zero bits.
        if( accbits > 0 )
        {
          PutByte( (byte) ( acc & 0xff ) );
          acc = 0;
          accbits = 0;
        }

        byte[] result = new byte[count];
        Array.Copy( data, result, count );

        return result;
      }
    }

    /// <summary>
    /// Compresses data. When the packed form would not be smaller, data itself is returned, so
    /// a result as long as the input means "stored raw" to the callers (ResFile, BuildFile).
    /// </summary>
    public static byte[] CompIn( byte[] data )
    {
      int len = data.Length;

      if( len == 0 )
      {
        return data;
      }

      BitWriter w = new BitWriter( len / 2 );

      // Tamanho original
      byte[] head = new byte[4];
      int hpos = 0;
      ByteStream.PutInt32( head, ref hpos, len );
      for( int i = 0; i < 4; i++ )
      {
        w.PutByte( head[i] );
      }

      Hashtable table = new Hashtable( CodeLimit * 2 );
      int next = CodeFirst;
      int n = 0;
      int prefix = data[0];

      for( int i = 1; i < len; i++ )
      {
        byte b = data[i];
        int key = ( prefix << 8 ) | b;
        object found = table[key];

        if( found != null )
        {
          prefix = (int) found;
        }
        else 
        {
          w.Put( prefix, Width( n ) );
          n++;

          if( next < CodeLimit )
          {
            table[key] = next;
            next++;
          }
          else 
          {
            // Table full: reset both sides and start again from this byte.
            w.Put( CodeClear, Width( n ) );
            table.Clear();
            next = CodeFirst;
            n = 0;
          }

          prefix = b;
        }

        // Not smaller than the input: give up early and store raw.
        if( w.Count >= len )
        {
          return data;
        }
      }

      w.Put( prefix, Width( n ) );

      byte[] result = w.ToArray();

      if( result.Length >= len )
      {
        return data;
      }

      return result;
    }

    /// <summary>
    /// Inverts CompIn for data it packed; anything else throws rather than returning garbage.
    /// </summary>
    public static byte[] CompOut( byte[] data )
    {
      if( data.Length < 4 )
      {
        throw new Exception( "Library.CompLZW - Invalid compressed data" );
      }

      int pos = 0;
      int len = ByteStream.GetInt32( data, ref pos );

      if( len < 0 )
      {
        throw new Exception( "Library.CompLZW - Invalid compressed data" );
      }

      byte[] result = new byte[len];
      int rpos = 0;

      int[] prefix = new int[CodeLimit];
      byte[] suffix = new byte[CodeLimit];
      int[] length = new int[CodeLimit];
      byte[] first = new byte[CodeLimit];

      for( int i = 0; i < 256; i++ )
      {
        prefix[i] = -1;
        suffix[i] = (byte) i;
        length[i] = 1;
        first[i] = (byte) i;
      }

      int next = CodeFirst;
      int n = 0;
      int prev = -1;

      int acc = 0;
      int accbits = 0;

      while( rpos < len )
      {
        int bits = Width( n );

        while( accbits < bits )
        {
          if( pos >= data.Length )
          {
            throw new Exception( "Library.CompLZW - Unexpected end of compressed data" );
          }

          acc |= data[pos++] << accbits;
          accbits += 8;
        }

        int code = acc & ( ( 1 << bits ) - 1 );
        acc >>= bits;
        accbits -= bits;
        n++;

        if( code == CodeClear )
        {
          next = CodeFirst;
          n = 0;
          prev = -1;
          continue;
        }

        int entry_len;

        if( prev == -1 )
        {
          if( code > 255 )
          {
            throw new Exception( "Library.CompLZW - Invalid code in compressed data" );
          }
        }
        else 
        {
          if( code > next || next >= CodeLimit )
          {
            throw new Exception( "Library.CompLZW - Invalid code in compressed data" );
          }

          // The new string is the previous one plus the first byte of this one; when the code is
          // the very entry being made (the KwKwK case), that byte is the previous string's first.
          prefix[next] = prev;
          suffix[next] = ( code == next ) ? first[prev] : first[code];
          length[next] = length[prev] + 1;
          first[next] = first[prev];
          next++;
        }

        entry_len = length[code];

        if( rpos + entry_len > len )
        {
          throw new Exception( "Library.CompLZW - Invalid compressed data size" );
        }

        // Strings are chains back to a single byte, so they are written from the end.
        int c = code;
        for( int k = rpos + entry_len - 1; k >= rpos; k-- )
        {
          result[k] = suffix[c];
          c = prefix[c];
        }

        rpos += entry_len;
        prev = code;
      }

      return result;
    }
  }
}
