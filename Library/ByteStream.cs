/*
 * Converts numbers, decimals, dates and fixed-width strings to and from bytes, either inside a
 * caller-owned byte array or directly on a FileStream. Array overloads take a ref position that
 * each call advances by the bytes it used, so a run of calls reads or writes consecutive fields.
 * Stream overloads use the stream's own position instead. Numbers use BitConverter's byte order
 * for the running machine. Strings take a fixed number of bytes, so a Put and its matching Get
 * must use the same width.
 */
using System;
using System.IO;
using System.Text;

namespace Library {
   /// <summary>
   /// Contains methods for various conversions to byte streams and from byte streams
   /// </summary>
   public class ByteStream {

      /// <summary>
      /// Array readers index or convert before moving dpos, so a read past the end throws and
      /// leaves dpos where it was.
      /// </summary>
      static public byte GetByte(byte[] data, ref int dpos) {
         byte n = data[dpos];
         dpos = dpos + 1;
         return n;
      }
      static public byte GetByte(FileStream f) {
         byte[] data = new byte[1];
         f.Read(data, 0, 1);
         return data[0];
      }
      static public short GetInt16(byte[] data, ref int dpos) {
         // BitConverter throws if fewer than two bytes remain at dpos.
         short n = BitConverter.ToInt16(data, dpos);
         dpos = dpos + 2;
         return n;
      }
      static public short GetInt16(FileStream f) {
         byte[] data = new byte[2];
         f.Read(data, 0, 2);
         return BitConverter.ToInt16(data, 0);
      }
      static public int GetInt32(byte[] data, ref int dpos) {
         int n = BitConverter.ToInt32(data, dpos);
         dpos = dpos + 4;
         return n;
      }
      static public int GetInt32(FileStream f) {
         byte[] data = new byte[4];
         f.Read(data, 0, 4);
         return BitConverter.ToInt32(data, 0);
      }
      static public long GetInt64(byte[] data, ref int dpos) {
         long n = BitConverter.ToInt64(data, dpos);
         dpos = dpos + 8;
         return n;
      }
      static public long GetInt64(FileStream f) {
         byte[] data = new byte[8];
         f.Read(data, 0, 8);
         return BitConverter.ToInt64(data, 0);
      }
      static public float GetSingle(byte[] data, ref int dpos) {
         float n = BitConverter.ToSingle(data, dpos);
         dpos = dpos + 4;
         return n;
      }
      static public float GetSingle(FileStream f) {
         byte[] data = new byte[4];
         f.Read(data, 0, 4);
         return BitConverter.ToSingle(data, 0);
      }
      static public double GetDouble(byte[] data, ref int dpos) {
         double n = BitConverter.ToDouble(data, dpos);
         dpos = dpos + 8;
         return n;
      }
      static public double GetDouble(FileStream f) {
         byte[] data = new byte[8];
         f.Read(data, 0, 8);
         return BitConverter.ToDouble(data, 0);
      }
      /// <summary>
      /// Reads 16 bytes as four Int32 values in the order Decimal.GetBits produces them, which is
      /// the order PutDecimal writes. The decimal constructor throws if the fourth value is not a
      /// valid flags word.
      /// </summary>
      static public decimal GetDecimal(byte[] data, ref int dpos) {
         int[] values = new int[4];
         for (int n = 0; n < 4; n++) {
            values[n] = ByteStream.GetInt32(data, ref dpos);
         }
         return new decimal(values);
      }
      static public decimal GetDecimal(FileStream f) {
         int[] values = new int[4];
         for (int n = 0; n < 4; n++) {
            values[n] = ByteStream.GetInt32(f);
         }
         return new decimal(values);
      }
      /// <summary>
      /// Decodes a zero-padded UTF-8 field of dlen bytes. It scans back from the field's end past
      /// the trailing zero bytes. For example, with dlen 5 and bytes "ab" followed by three zeros,
      /// n stops at 2 and "ab" is returned. Zero bytes inside the text are kept.
      /// </summary>
      static public string GetString(byte[] data, ref int dpos, int dlen) {
         string s = string.Empty;
         
         int n;
         for (n = dlen; n > 0; n--) {
            if (data[dpos + n - 1] != 0)
               break;
         }
         // An all-zero field leaves n at 0, so the empty string is returned without decoding.
         if (n > 0) {
            UTF8Encoding encoding = new UTF8Encoding();
            s = encoding.GetString(data, dpos, n);
         }
         
         // Skips the whole field, not just the decoded bytes, so the next field starts in the
         // right place.
         dpos = dpos + dlen;
         return s;
      }
      /// <summary>
      /// Reads the field into a buffer and reuses the array version, so both overloads trim the
      /// same way.
      /// </summary>
      static public string GetString(FileStream f, int dlen) {
         byte[] data = new byte[dlen];
         f.Read(data, 0, dlen);
         int dpos = 0;
         return GetString(data, ref dpos, dlen);
      }
      /// <summary>
      /// Only ticks are stored, so the result's Kind is Unspecified whatever Kind was written.
      /// </summary>
      static public DateTime GetDateTime(byte[] data, ref int dpos) {
         return new DateTime(GetInt64(data, ref dpos));
      }
      static public DateTime GetDateTime(FileStream f) {
         return new DateTime(GetInt64(f));
      }
      /// <summary>
      /// Post-increment writes at dpos and then leaves dpos just past the byte.
      /// </summary>
      static public void PutByte(byte[] data, ref int dpos, byte n) {
         data[dpos++] = n;
      }
      static public void PutByte(FileStream f, byte n) {
         byte[] data = new byte[1];
         data[0] = n;
         f.Write(data, 0, 1);
      }
      /// <summary>
      /// Copies the bytes one by one so dpos ends exactly two past where it started.
      /// </summary>
      static public void PutInt16(byte[] data, ref int dpos, short n) {
         byte[] temp = BitConverter.GetBytes(n);
         data[dpos++] = temp[0];
         data[dpos++] = temp[1];
      }
      static public void PutInt16(FileStream f, short n) {
         byte[] temp = BitConverter.GetBytes(n);
         f.Write(temp, 0, 2);
      }
      static public void PutInt32(byte[] data, ref int dpos, int n) {
         byte[] temp = BitConverter.GetBytes(n);
         data[dpos++] = temp[0];
         data[dpos++] = temp[1];
         data[dpos++] = temp[2];
         data[dpos++] = temp[3];
      }
      static public void PutInt32(FileStream f, int n) {
         byte[] temp = BitConverter.GetBytes(n);
         f.Write(temp, 0, 4);
      }
      static public void PutInt64(byte[] data, ref int dpos, long n) {
         byte[] temp = BitConverter.GetBytes(n);
         data[dpos++] = temp[0];
         data[dpos++] = temp[1];
         data[dpos++] = temp[2];
         data[dpos++] = temp[3];
         data[dpos++] = temp[4];
         data[dpos++] = temp[5];
         data[dpos++] = temp[6];
         data[dpos++] = temp[7];
      }
      static public void PutInt64(FileStream f, long n) {
         byte[] temp = BitConverter.GetBytes(n);
         f.Write(temp, 0, 8);
      }
      static public void PutSingle(byte[] data, ref int dpos, float n) {
         byte[] temp = BitConverter.GetBytes(n);
         data[dpos++] = temp[0];
         data[dpos++] = temp[1];
         data[dpos++] = temp[2];
         data[dpos++] = temp[3];
      }
      static public void PutSingle(FileStream f, float n) {
         byte[] temp = BitConverter.GetBytes(n);
         f.Write(temp, 0, 4);
      }
      static public void PutDouble(byte[] data, ref int dpos, double n) {
         byte[] temp = BitConverter.GetBytes(n);
         data[dpos++] = temp[0];
         data[dpos++] = temp[1];
         data[dpos++] = temp[2];
         data[dpos++] = temp[3];
         data[dpos++] = temp[4];
         data[dpos++] = temp[5];
         data[dpos++] = temp[6];
         data[dpos++] = temp[7];
      }
      static public void PutDouble(FileStream f, double n) {
         byte[] temp = BitConverter.GetBytes(n);
         f.Write(temp, 0, 8);
      }
      /// <summary>
      /// Writes the four GetBits values in order, 16 bytes in all, which is the layout GetDecimal
      /// reads back.
      /// </summary>
      static public void PutDecimal(byte[] data, ref int dpos, decimal n) {
         int[] values = Decimal.GetBits(n);
         for (int i = 0; i < 4; i++) {
            PutInt32(data, ref dpos, values[i]);
         }
      }
      static public void PutDecimal(FileStream f, decimal n) {
         int[] values = Decimal.GetBits(n);
         for (int i = 0; i < 4; i++) {
            PutInt32(f, values[i]);
         }
      }
      /// <summary>
      /// Drops one trailing char at a time until the UTF-8 length fits in dlen, then copies the
      /// bytes and zero-fills the rest of the field. For example, "héllo" is 6 bytes, since é takes
      /// 2. With dlen 4 it shrinks to "héll" (5 bytes) and then to "hél" (4 bytes), which is
      /// written with no padding.
      /// </summary>
      static public void PutString(byte[] data, ref int dpos, int dlen, string text) {
         UTF8Encoding encoding = new UTF8Encoding();
         bool done = false;
         
         while (!done) {
            int count = encoding.GetByteCount(text);
            if (count > dlen) {
               text = text.Substring(0, text.Length-1);
            }
            else {
               byte[] temp = encoding.GetBytes(text);
               
               // Every one of the dlen bytes is written, so stale data in the array never shows
               // through after the text.
               for (int n = 0; n < dlen; n++) {
                  if (n < count) {
                     data[dpos + n] = temp[n];
                  }
                  else {
                     data[dpos + n] = 0;
                  }
               }
               done = true;
            }
         }
         // Always advances by the full width, matching GetString.
         dpos = dpos + dlen;
      }
      /// <summary>
      /// Builds the field in a temporary buffer so the file always gets exactly dlen bytes.
      /// </summary>
      static public void PutString(FileStream f, int dlen, string text) {
         byte[] data = new byte[dlen];
         int dpos = 0;
         PutString(data, ref dpos, dlen, text);
         f.Write(data, 0, dlen);
      }
      /// <summary>
      /// Stores only Ticks as an Int64, so the DateTime's Kind is not kept.
      /// </summary>
      static public void PutDateTime(byte[] data, ref int dpos, DateTime n) {
         ByteStream.PutInt64(data, ref dpos, n.Ticks);
      }
      static public void PutDateTime(FileStream f, DateTime n) {
         ByteStream.PutInt64(f, n.Ticks);
      }
      /// <summary>
      /// Gives the same UTF-8 byte count that PutString compares with dlen. A string whose count
      /// exceeds the field width will be shortened when written.
      /// </summary>
      static public int Measure(string text) {
         UTF8Encoding encoding = new UTF8Encoding();
         return encoding.GetByteCount(text);
      }
   }
}
