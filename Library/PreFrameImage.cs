using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Library
{
  /// <summary>
  /// Image frame whose picture lives in the shared pool, referenced by ImageIndex and counted per
  /// use.
  /// </summary>
  public class PreFrameImage : PreFrame
  {
   // Values set in main program
   public int       ImageMode;
   /// <summary>
   /// Only meaningful while ImageMode is above 0; mode 0 means no pool entry is held.
   /// </summary>
   public long      ImageIndex;
   public bool      Shadow;
   public int       Animate;
   public int       Opacity;

   // The constructor - to give a brand new object
   public PreFrameImage()
          : base()
   {
    ImageMode = 0;
    ImageIndex= 0;
    Shadow    = false;
    Animate   = 0;
    Opacity   = 255;
   }

   public override string Type { get { return "Image"; } }
   public int Version { get { return 1; } }  // update this when new fields added

   // Output this frame object to a file
   public override void FileOut(FileStream f)
   {
    base.FileOut(f);	// Do the base class first (eg object type)
    ByteStream.PutByte(f, (byte)Version);	// This in case we make fields for future
    ByteStream.PutByte(f, (byte)ImageMode);
    // The pool index is stored as is, so the pool must be saved and reloaded with the same
    // indices.
    ByteStream.PutInt64(f, ImageIndex);

    if (Shadow)
     ByteStream.PutByte(f, 0xFF);
    else
     ByteStream.PutByte(f, 0x00);
    ByteStream.PutByte(f, (byte)Animate);
    ByteStream.PutInt16(f, (short)Opacity);
   }

   // Input this frame object from a file
   public override void FileIn(FileStream f)
   {
    base.FileIn(f);	// Do the base class first (eg object type)
    int ver = ByteStream.GetByte(f);
    if (ver > this.Version) throw new Exception("Library.PreFrameImage.FileIn - Updated version required");

    // Mode is clamped to 0..2: none, tiles or stretch.
    ImageMode = Math.Min(2, Math.Max(0, (int)ByteStream.GetByte(f)));
    ImageIndex= ByteStream.GetInt64(f);
    if (ByteStream.GetByte(f) == 0)
     Shadow = false;
    else
     Shadow = true;
    // Only fade-in (1) exists for images, so other values are clamped to it.
    Animate = Math.Min(1, Math.Max(0, (int)ByteStream.GetByte(f)));

    if (ver > 0)
     Opacity = (int)ByteStream.GetInt16(f) % 256;   // Coded in 16-bits, but only use 8
   }

   // Take over the identity of the object of the same type provided
   public override void Import(object data)
   {
    base.Import(data);	// Do the base class first (eg the size/position)
    PreFrameImage item = (PreFrameImage)data;

    ImageMode  = item.ImageMode;
    // Copies the index without bumping the pool counter; DoPaste does the counting.
    ImageIndex = item.ImageIndex;
    Shadow     = item.Shadow;
    Animate    = item.Animate;
    Opacity    = item.Opacity;
   }

   // Paint the item onto the canvas
   public override bool Paint(Graphics g, Size p_size, int step)
   {
    bool flag = true;

    if (ImageMode > 0)
    {
     int      x_off    = (my_area.X     * p_size.Width)  / 1000;
     int      y_off    = (my_area.Y     * p_size.Height) / 1000;
     int      width    = (my_area.Width * p_size.Width)  / 1000;
     int      height   = (my_area.Height* p_size.Height) / 1000;

     int opa = Opacity;
     if (Animate > 0 && step > 0)
     {
      switch (Animate)
      {
       case 1:	// Fade in
            if (step < 8)
            {
             opa = (Opacity * step) / 8;
             flag = false; // Too early to tell
            }
            break;
      }
     }
     float imgopa = ((float)opa / (float)255);
     // Shadow brush uses one eighth of the current opacity, as for text.
     Color col = Color.FromArgb(opa/8, 0, 0, 0);
     SolidBrush brush   = new SolidBrush(col);
     ColorMatrix matrix = new ColorMatrix();
     matrix.Matrix00 = 1.0F;
     matrix.Matrix11 = 1.0F;
     matrix.Matrix22 = 1.0F;
     // Matrix33 scales the alpha channel, applying the frame opacity to the whole bitmap.
     matrix.Matrix33 = imgopa;
     matrix.Matrix44 = 1.0F;
     ImageAttributes atts = new ImageAttributes();
     atts.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

     Bitmap img = Parent.Parent.Pool.ItemGet(ImageIndex);
     Bitmap new_img = null;
     switch (ImageMode)
     {
      case 1:   // Tiles
           new_img = new Bitmap(width, height);
           Graphics img_g = Graphics.FromImage(new_img);
           int th_xoff = 0;
           int th_yoff = 0;
           bool th_flag = false;
           // Tiles row by row until a row starts past the bottom, so the last row and column may
           // be partly clipped by the bitmap edge.
           do
           {
            img_g.DrawImage(img, th_xoff, th_yoff);
            th_xoff += img.Size.Width;
            if (th_xoff > width)
            {
             th_xoff = 0;
             th_yoff += img.Size.Height;
             if (th_yoff > height)
              th_flag = true;
            }
           } while (th_flag == false);
           img_g.Dispose();
           break;

      case 2:     // Stretch
           float area_ratio= ((float)width / (float)height);
           float img_ratio = ((float)img.Size.Width / (float)img.Size.Height);
           int img_width;
           int img_height;
           // Fits the image inside the area keeping its aspect ratio, e.g. a 2:1 image in a
           // 400x400 area becomes 400x200.
           if (img_ratio > area_ratio)
           { // Shorter on top and bottom
            img_width = width;
            img_height= (int)((float)width / img_ratio);
           }
           else
           {
            img_width = (int)((float)height * img_ratio);
            img_height= height;
           }
           new_img = new Bitmap(img_width, img_height);
           Graphics stretch_g = Graphics.FromImage(new_img);
           stretch_g.DrawImage(img, new Rectangle(0, 0, img_width, img_height));
           stretch_g.Dispose();
           break;
     }

     // The result is centred in the frame area; new_img is non-null only because ImageMode is 1 or
     // 2 here.
     Rectangle use_area = new Rectangle(x_off + ((width - new_img.Width)/2), y_off + ((height - new_img.Height)/2),
                                              new_img.Width, new_img.Height);
     // Shadow offset is 3% of the shorter side of the drawn image.
     int sd_off = (int)(System.Math.Min(use_area.Width, use_area.Height) * 0.03F);

     if (Shadow)
     {  // Follow three sets of lines behind the image
      g.FillRectangle(brush, use_area.X + sd_off, use_area.Y + sd_off, use_area.Width, use_area.Height);
      g.FillRectangle(brush, use_area.X + sd_off + 1, use_area.Y + sd_off + 1, use_area.Width, use_area.Height);
      g.FillRectangle(brush, use_area.X + sd_off + 2, use_area.Y + sd_off + 2, use_area.Width, use_area.Height);
     }

     g.DrawImage(new_img, use_area, 0, 0, use_area.Width, use_area.Height, GraphicsUnit.Pixel, atts);

     new_img.Dispose();
     brush.Dispose();
    }

    return flag;
   }

   // Special backup operations for the special case of media
   public override void DoCut()
   {
    if (ImageMode > 0)
     Parent.Parent.Pool.ItemOut(ImageIndex); // Bump down the counter
   }
   public override void DoPaste()
   {
    if (ImageMode > 0)
     Parent.Parent.Pool.ItemCopy(ImageIndex); // Bump up the counter
   }

   // Special function to keep the image index correct for this class when it is changed
   public override void DoUpdate(long index_from, long index_to)
   {
    // Keeps this frame pointing at the right entry when the pool renumbers an image.
    if (ImageMode > 0 && ImageIndex == index_from) ImageIndex = index_to;
   }

   // Put an image here
   public void ImageOn(int mode, Bitmap b)
   {
    // Releases any current pool entry first so its counter stays balanced.
    ImageOff();
    ImageMode = mode;
    ImageIndex= Parent.Parent.Pool.ItemIn(b);
   }

   // Remove an image from here
   public void ImageOff()
   {
    if (ImageMode > 0)
    {
     ImageMode  = 0;
     Parent.Parent.Pool.ItemOut(ImageIndex);
     ImageIndex = 0;
    }
   }

  } // End of PreFrameImage class
} // End of Library namespace
