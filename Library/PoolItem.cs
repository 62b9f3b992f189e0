using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.IO;

namespace Library {
    // An item in the picture pool
    //
    public class PoolItem {
        public Bitmap TheImage;
        /// <summary>
        /// Hash of the pixel data from GetCRC32, so that pictures with the same pixels can be
        /// found.
        /// </summary>
        public long CRC;
        /// <summary>
        /// Number of slides or frames using this picture; StepDown frees the image when the count
        /// falls to zero.
        /// </summary>
        public int Count;
        // The original source file type: BMP, TIFF, PNG, GIF, JPEG
        public string ImageType;

        public PoolItem() {
            TheImage = null;
            CRC = 0;
            Count = 0;
            ImageType = "BMP";
        }

        /// <summary>
        /// The finalizer frees the bitmap if nothing called Release earlier.
        /// </summary>
        ~PoolItem() {
            Release();
        }

        // Version History
        // ---------------
        // V0: Initial release
        // V1: Image type extracted from file

        public int Version {
            get {
                return 1;
            }
        }

        // Free memory
        //
        public void Release() {
            // The reference is not cleared, so after Release, TheImage points at a disposed bitmap
            // until it is replaced.
            if (TheImage != null) {
                TheImage.Dispose();
            }
        }

        // Save the item to disk
        //
        public void FileOut(FileStream f) {
            UTF8Encoding u = new UTF8Encoding();

            // Get version of this implementation
            //
            ByteStream.PutByte(f, (byte) Version);

            // Get item source image
            //
            Byte[] b; int l;
            if (TheImage != null) {
                // Save original image to a file
                //
                string s = Path.GetTempFileName();
                // The picture is written back in its source format so the saved file keeps that
                // encoding. A type outside these five writes nothing, and the empty temporary file
                // gives a zero length record.
                switch (ImageType) {
                    case "BMP":
                        TheImage.Save(s, ImageFormat.Bmp);
                        break;

                    case "TIFF":
                        TheImage.Save(s, ImageFormat.Tiff);
                        break;

                    case "PNG":
                        TheImage.Save(s, ImageFormat.Png);
                        break;

                    case "GIF":
                        TheImage.Save(s, ImageFormat.Gif);
                        break;

                    case "JPEG":
                        TheImage.Save(s, ImageFormat.Jpeg);
                        break;
                }

                // Get its byte stream
                //
                FileStream t = new FileStream(s, FileMode.Open, FileAccess.Read);
                l = (int) t.Length;
                b = new Byte[l];
                t.Read(b, 0, l);
                t.Close();
                File.Delete(s);

                // Write it to the output file
                //
                ByteStream.PutInt32(f, l);
                f.Write(b, 0, l);
            } else {
                ByteStream.PutInt32(f, 0);
            }

            ByteStream.PutInt64(f, CRC);
            // The count is written as a short, so counts above 32767 do not survive.
            ByteStream.PutInt16(f, (short) Count);

            b = u.GetBytes(ImageType);
            l = b.Length;
            ByteStream.PutInt16(f, (short) l);
            f.Write(b, 0, l);
        }

        // Load the item from disk
        //
        public void FileIn(FileStream f) {
            UTF8Encoding u = new UTF8Encoding();

            // Find out about the data
            //
            int v = (int) ByteStream.GetByte(f);
            if (v > Version) {
                throw new Exception("Library.PoolItem.FileIn - Updated version required");
            }

            Release();

            // Get item source image
            //
            int l = ByteStream.GetInt32(f);
            // The length is checked against the bytes remaining, so a corrupt field fails here
            // instead of allocating a huge buffer.
            if ((l < 0) || (l > f.Length - f.Position)) {
                throw new Exception("Library.PoolItem.FileIn - Invalid image length");
            }
            if (l == 0) {
                TheImage = null;
            } else {
                Byte[] b = new Byte[l];
                f.Read(b, 0, l);

                string s = Path.GetTempFileName();
                FileStream t = new FileStream(s, FileMode.Create, FileAccess.Write);
                t.Write(b, 0, l);
                t.Close();
                TheImage = Picture.SafeLoad(s);
                File.Delete(s);
            }

            CRC = ByteStream.GetInt64(f);
            Count = (int) ByteStream.GetInt16(f);

            // Files from version 0 have no type field, so the type stays at whatever the object
            // held, which is BMP for a new item.
            if (v > 0) {
                l = ByteStream.GetInt16(f);
                Byte[] b = new Byte[l];
                f.Read(b, 0, l);
                ImageType = u.GetString(b, 0, l);
            }
        }

        // Copy in an object
        //
        public void Import(PoolItem i) {
            Release();

            // Deep copy the image
            //
            TheImage = new Bitmap(i.TheImage);
            CRC = i.CRC;
            Count = i.Count;
            ImageType = string.Copy(i.ImageType);
        }

        // Step up the count of items in pool
        //
        public void StepUp() {
            Count++;
        }

        // Step down the count of items in pool
        // return true if item should be deleted
        //
        public bool StepDown() {
            bool b = false;
            Count--;
            // Only an exact drop to zero frees the image; stepping down from zero gives a negative
            // count and frees nothing.
            if (Count == 0) {
                Release();
                b = true;
            }
            return b;
        }

        // Do the CRC hash of the bitmap
        //
        public static long GetCRC32(Bitmap b) {
             // Lock some memory in a static image for faster access time
             //
            BitmapData d = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            // Copy it all to a CRC32 machine
            //
            int n = b.Size.Width * b.Size.Height * 4;
            byte[] p = Pointer.GetByte(d.Scan0, n);

            // Unlock memory so others may use it
            //
            b.UnlockBits(d);

            // Do the CRC
            //
            CRC32 m = new CRC32();
            m.Start();
            m.DoData(p, n);
            m.Stop();
            return m.CRC;
        }
    }
}
