using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Library
{
  /// <summary>
  /// Image frame loaded from a file name or resource each time it is entered, and released on exit.
  /// </summary>
  public class PreFrameFile : PreFrame
  {
   // Values set in main program
   public int       ImageMode;
   public string    FileName;
   public bool      Shadow;
   public int       Animate;
   public int       Opacity;
   public Bitmap    TheImage;

   // The constructor - to give a brand new object
   public PreFrameFile()
          : base()
   {
    ImageMode = 0;
    FileName  = string.Empty;
    Shadow    = false;
    Animate   = 0;
    Opacity   = 255;
    TheImage  = null;
   }

   public override string Type { get { return "File"; } }
   public int Version { get { return 1; } } // update this when new fields added
   // Report this object as a media type
   public override int Mode { get { return BehaveMode.Default; } }

   // Output this frame object to a file
   public override void FileOut(FileStream f)
   {
    base.FileOut(f);	// Do the base class first (eg object type)
    UTF8Encoding Msg = new UTF8Encoding();
    ByteStream.PutByte(f, (byte)Version);	// This in case we make fields for future
    ByteStream.PutByte(f, (byte)ImageMode);
    // FileName is a string, put it out as length+bytes
    byte[] text = Msg.GetBytes(FileName);
    int count = text.Length;
    // Same 16-bit length prefix as text frames, so the path is limited to 32767 UTF-8 bytes.
    ByteStream.PutInt16(f, (short)count);
    f.Write(text, 0, count);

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
    UTF8Encoding Msg = new UTF8Encoding();
    byte[] data;
    int count;
    int ver = ByteStream.GetByte(f);
    if (ver > this.Version) throw new Exception("Library.PreFrameFile.FileIn - Updated version required");

    // Mode and animate are clamped the same way as the pooled image frame.
    ImageMode = Math.Min(2, Math.Max(0, (int)ByteStream.GetByte(f)));
    count = ByteStream.GetInt16(f);
    data = new byte[count];
    f.Read(data, 0, count);
    FileName = Msg.GetString(data, 0, count);
    if (ByteStream.GetByte(f) == 0)
     Shadow = false;
    else
     Shadow = true;
    Animate = Math.Min(1, Math.Max(0, (int)ByteStream.GetByte(f)));

    if (ver > 0)
     Opacity = (int)ByteStream.GetInt16(f) % 256;   // Coded in 16-bits, but only use 8
   }

   // Take over the identity of the object of the same type provided
   public override void Import(object data)
   {
    base.Import(data);	// Do the base class first (eg the size/position)
    PreFrameFile item = (PreFrameFile)data;

    ImageMode  = item.ImageMode;
    FileName   = string.Copy(item.FileName);
    Shadow     = item.Shadow;
    Animate    = item.Animate;
    Opacity    = item.Opacity;
   }

   public override void DoEnter()
   {
    // Try to load up the image if needed
    if (ImageMode > 0 && FileName.Length > 0)
    {
     string fname = FileName;
     if (Parent.Parent.Substitute != null)
      fname = Parent.Parent.Substitute(fname);
     try
     {
      // A name containing '|' is treated as a resource reference and loaded through ResLoad,
      // otherwise as a disk path.
      if (fname.IndexOf('|') == -1)
       TheImage = new Bitmap(fname);
      else
      {
       ResLoad rs = new Library.ResLoad();
       TheImage = rs.LoadImage(fname);
      }
     }
     catch
     {
     }
    }
   }

   /// <summary>
   /// Disposes the bitmap on exit so the file is not held open between entries.
   /// </summary>
   public override void DoExit()
   {
    // Clear the image if needed
    if (TheImage != null)
    {
     TheImage.Dispose();
     TheImage = null;
    }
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

     if (TheImage != null)
     {  // A real image has been loaded
      float imgopa = ((float)opa / (float)255);
      Color col = Color.FromArgb(opa/8, 0, 0, 0);
      SolidBrush brush   = new SolidBrush(col);
      ColorMatrix matrix = new ColorMatrix();
      matrix.Matrix00 = 1.0F;
      matrix.Matrix11 = 1.0F;
      matrix.Matrix22 = 1.0F;
      matrix.Matrix33 = imgopa;
      matrix.Matrix44 = 1.0F;
      ImageAttributes atts = new ImageAttributes();
      atts.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

      Bitmap img = TheImage;
      Bitmap new_img = null;
      switch (ImageMode)
      {
       case 1:   // Tiles
            new_img = new Bitmap(width, height);
            Graphics img_g = Graphics.FromImage(new_img);
            int th_xoff = 0;
            int th_yoff = 0;
            bool th_flag = false;
            do
            {
             img_g.DrawImage(img, th_xoff, th_yoff);
             th_xoff += img.Size.Width;
             if (th_xoff > width)
             {
              th_xoff =0;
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

      Rectangle use_area = new Rectangle(x_off + ((width - new_img.Width)/2), y_off + ((height - new_img.Height)/2),
                                               new_img.Width, new_img.Height);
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
     else if (Parent.Parent.Design)
     {  // Only draw if in Design mode
      Color back = Color.FromArgb(opa, 160, 160, 160);	// Soft grey
      SolidBrush brush = new SolidBrush(back);
      g.FillRectangle(brush, x_off, y_off, width, height);

      Color text = Color.FromArgb(opa, 0, 0, 0);	// Black
      SolidBrush text_brush = new SolidBrush(text);
      // Label height is one sixteenth of the frame height in pixels.
      Font font = new Font("Arial", Math.Max(1, height / 16), FontStyle.Regular, GraphicsUnit.Pixel);
      string disp_str = "File";
      if (FileName.Length > 0)
      {
       string fname = FileName;
       if (Parent.Parent.Substitute != null)
        fname = Parent.Parent.Substitute(fname);
       disp_str += " \"" + fname + "\"";
      }
      Size size = g.MeasureString(disp_str, font, 0, StringFormat.GenericTypographic).ToSize();
      Draw_Text(g, font, text_brush, disp_str, x_off + width/2 - size.Width/2,  y_off + height/2 - size.Height/2);
      font.Dispose();
      text_brush.Dispose();
      brush.Dispose();
     }
    }

    return flag;
   }

  } // End of PreFrameFile class
} // End of Library namespace
