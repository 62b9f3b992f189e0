/*
 * Converts 16-, 32- and 64-bit signed integers to byte arrays, least significant byte first. Each
 * method keeps the low byte, then shifts right by 8, repeating until every byte is filled. Results
 * are typed System.Array, so callers must cast to byte[].
 */
using System;

namespace Library
{
    public class ByteArray
    {
        public static System.Array PutInt16(short the_data)
        {
            short temp = the_data;
            byte[] outdata = null;

            // 16 bits
            outdata = new byte[2];
            // The byte cast keeps only the low 8 bits: 0x1234 gives 0x34 here and 0x12 after the
            // shift.
            outdata[0] = (byte)temp;
            // The shift copies the sign bit in, which is harmless because only the low byte is
            // kept; -2 yields {0xFE, 0xFF}.
            temp = (short)(temp >> 8);
            outdata[1] = (byte)temp;

            return outdata;
        }

        public static System.Array PutInt32(int the_data)
        {
            int temp = the_data;
            byte[] outdata = null;

            // 32 bits
            outdata = new byte[4];
            outdata[0] = (byte)temp;
            temp = temp >> 8;
            outdata[1] = (byte)temp;
            temp = temp >> 8;
            outdata[2] = (byte)temp;
            temp = temp >> 8;
            outdata[3] = (byte)temp;

            return outdata;
        }

        public static System.Array PutInt64(Int64 the_data)
        {
            Int64 temp = the_data;
            byte[] outdata = null;

            // 64 bits
            outdata = new byte[8];
            outdata[0] = (byte)temp;
            temp = temp >> 8;
            outdata[1] = (byte)temp;
            temp = temp >> 8;
            outdata[2] = (byte)temp;
            temp = temp >> 8;
            outdata[3] = (byte)temp;
            temp = temp >> 8;
            outdata[4] = (byte)temp;
            temp = temp >> 8;
            outdata[5] = (byte)temp;
            temp = temp >> 8;
            outdata[6] = (byte)temp;
            temp = temp >> 8;
            outdata[7] = (byte)temp;

            return outdata;
        }

    }
}
