using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;

namespace Library
{
  /// <summary>
  /// Text frame that keeps its raw text and font settings, and rebuilds the displayable lines
  /// whenever one of them changes.
  /// </summary>
  public class PreFrameText : PreFrame
  {
   // Values set in main program
   public Color     TheColor;
   public int       Align;
   public bool      Shadow;
   public int       Animate;
   public int       Opacity;

   // Local variables
   protected string     my_text;    // The text - may have formatting codes in it
   /// <summary>
   /// Rebuilt by Design from my_text; Paint reads only this list, so it must be refreshed after any
   /// text or font change.
   /// </summary>
   protected ArrayList  my_line;    // The text - Displayable items for each line on the screen
   protected string     my_fname;   // The font name
   protected int        my_fsize;   // The font size
   protected bool       my_bold;    // Set if the font is bold
   protected bool       my_under;   // Set if the text is underlined
   protected bool       my_italic;  // Set if the font is italiced
   protected int        my_indent;  // Number of paragraph tabs

   // The constructor - to give a brand new object
   public PreFrameText()
          : base()
   {
    TheColor  = Color.Black;
    Align     = 0;
    Shadow    = false;
    Animate   = 0;
    Opacity   = 255;

    my_text   = string.Empty;
    my_line   = new ArrayList();
    my_fname  = "Microsoft Sans Serif";
    my_fsize  = 10;
    my_bold   = false;
    my_under  = false;
    my_italic = false;
    my_indent = 0;
   }

   public override string Type { get { return "Text"; } }
   /// <summary>
   /// FileIn rejects any stream whose version byte is higher than this, so raise it whenever fields
   /// are appended to FileOut.
   /// </summary>
   public int Version { get { return 1; } }   // Update this when new fields added

   // The text used to show the object
   public string Text
   {
    get
    {
     return my_text;
    }
    set
    {
     my_text = value;	// Store the entire new string
     // Each setter re-runs Design, so loading or importing several fields rebuilds the lines once
     // per field.
     Design(); // Do all the work
    }
   }

   // The name of the font
   public string FontName
   {
    get
    {
     return my_fname;
    }
    set
    {
     my_fname = value;
     Design(); // Do all the work
    }
   }

   public int FontSize
   {
    get
    {
     return my_fsize;
    }
    set
    {
     my_fsize = value;
     Design(); // Do all the work
    }
   }

   public bool IsBold
   {
    get
    {
     return my_bold;
    }
    set
    {
     my_bold = value;
     Design(); // Do all the work
    }
   }

   public bool IsUnder
   {
    get
    {
     return my_under;
    }
    set
    {
     my_under = value;
     Design(); // Do all the work
    }
   }

   public bool IsItalic
   {
    get
    {
     return my_italic;
    }
    set
    {
     my_italic = value;
     Design(); // Do all the work
    }
   }

   public int Indent
   {
    get
    {
     return my_indent;
    }
    set
    {
     my_indent = value;
     Design(); // Do all the work
    }
   }

   // Output this frame object to a file
   public override void FileOut(FileStream f)
   {
    base.FileOut(f);	// Do the base class first (eg object type)
    UTF8Encoding Msg = new UTF8Encoding();

    // Field order below must match FileIn exactly, since the stream carries no field names.
    ByteStream.PutByte(f, (byte)Version);	// This in case we make fields for future
    // The text - first the number of bytes to read back in next
    byte[] text = Msg.GetBytes(Text);
    int count = text.Length;
    // The length is written as 16 bits, so text longer than 32767 UTF-8 bytes would not read back
    // correctly.
    ByteStream.PutInt16(f, (short)count);
    f.Write(text, 0, count);

    ByteStream.PutInt32(f, TheColor.ToArgb());

    // Font name described in the same way
    text = Msg.GetBytes(FontName);
    count = text.Length;
    ByteStream.PutInt16(f, (short)count);
    f.Write(text, 0, count);

    // Font size, indent, align and animate are each cut to one byte, so values above 255 wrap when
    // written.
    ByteStream.PutByte(f, (byte)FontSize);
    if (IsBold)
     ByteStream.PutByte(f, 0xFF);
    else
     ByteStream.PutByte(f, 0x00);
    if (IsUnder)
     ByteStream.PutByte(f, 0xFF);
    else
     ByteStream.PutByte(f, 0x00);
    if (IsItalic)
     ByteStream.PutByte(f, 0xFF);
    else
     ByteStream.PutByte(f, 0x00);
    ByteStream.PutByte(f, (byte)Indent);

    ByteStream.PutByte(f, (byte)Align);
    if (Shadow)
     ByteStream.PutByte(f, 0xFF);
    else
     ByteStream.PutByte(f, 0x00);
    ByteStream.PutByte(f, (byte)Animate);
    // Opacity takes 16 bits here but FileIn keeps only the remainder mod 256.
    ByteStream.PutInt16(f, (short)Opacity);
   }

   // Input this frame object from a file
   public override void FileIn(FileStream f)
   {
    base.FileIn(f);	// Do the base class first (eg object type)
    UTF8Encoding Msg = new UTF8Encoding();
    byte[] text_in;
    int count;
    int ver = ByteStream.GetByte(f);
    // Older versions are accepted; only a newer writer's stream is refused.
    if (ver > this.Version) throw new Exception("Library.PreFrameText.FileIn - Updated version required");

    // The text string
    count = ByteStream.GetInt16(f);
    text_in = new byte[count];
    f.Read(text_in, 0, count);
    Text = Msg.GetString(text_in, 0, count);

    TheColor = System.Drawing.Color.FromArgb(ByteStream.GetInt32(f));

    // And the font name
    count = ByteStream.GetInt16(f);
    text_in = new byte[count];
    f.Read(text_in, 0, count);
    FontName = Msg.GetString(text_in, 0, count);
    FontSize = ByteStream.GetByte(f);
    if (ByteStream.GetByte(f) == 0)
     IsBold = false;
    else
     IsBold = true;
    if (ByteStream.GetByte(f) == 0)
     IsUnder = false;
    else
     IsUnder = true;
    if (ByteStream.GetByte(f) == 0)
     IsItalic = false;
    else
     IsItalic = true;
    Indent = ByteStream.GetByte(f);

    // Align is clamped to 0..2 (left, centre, right as Paint handles them), so a bad byte cannot
    // pick an unknown alignment.
    Align = Math.Min(2, Math.Max(0, (int)ByteStream.GetByte(f)));
    if (ByteStream.GetByte(f) == 0)
     Shadow = false;
    else
     Shadow = true;
    // Animate is clamped to 0..4, matching the cases Paint handles.
    Animate = Math.Min(4, Math.Max(0, (int)ByteStream.GetByte(f)));

    // Version 0 streams have no opacity field, so Opacity keeps its default of 255.
    if (ver > 0)
     Opacity = (int)ByteStream.GetInt16(f) % 256;   // Coded in 16-bits, but only use 8
   }

   // Take over the identity of the object of the same type provided
   public override void Import(object data)
   {
    base.Import(data);	// Do the base class first (eg the size/position)
    PreFrameText item = (PreFrameText)data;

    Text = string.Copy(item.Text);
    TheColor = item.TheColor;
    FontName = string.Copy(item.FontName);
    FontSize = item.FontSize;
    IsBold = item.IsBold;
    IsUnder = item.IsUnder;
    IsItalic = item.IsItalic;
    Indent = item.Indent;
    Align = item.Align;	// Leave to the last to do update
    Shadow = item.Shadow;
    Animate = item.Animate;
    Opacity = item.Opacity;
   }

   public override void DoEnter()
   {
    // Design runs again on entry because the text substitution may give a different result now
    // than when the text was set.
    Design();   // Just in case parameters are dependant on outside effects
   }

   // Paint the item onto the canvas
   public override bool Paint(Graphics g, Size p_size, int step)
   {
    bool flag = true;
    int lines = my_line.Count;
    if (lines > 0)
    {
     // my_area is held in thousandths of the canvas, e.g. X=250 on an 800-pixel width gives x_off
     // 200.
     int  x_off    = (my_area.X     * p_size.Width)  / 1000;
     int  y_off    = (my_area.Y     * p_size.Height) / 1000;
     int  width    = (my_area.Width * p_size.Width)  / 1000;
     int  height   = (my_area.Height* p_size.Height) / 1000;
     float size    = Font_Size(p_size.Height, my_fsize);

     int use_ani = Animate;
     int opa = Opacity;
     // Step 0 or less draws the finished frame with no animation.
     if (use_ani > 0 && step > 0)
     {
      switch (use_ani)
      {
       case 1:	// Fade in
            if (step < 8)
            {
             // Opacity ramps in eighths, e.g. Opacity 255 at step 4 gives 127; from step 8 the
             // full value is used.
             opa = (Opacity * step) / 8;
             flag = false; // Too early to tell
            }
            break;

       case 2:	// Grow
       case 3:	// Fall
            if (step < 8)
            {
             float[] y_gap = new float[] {0.66F, 0.5F, 0.42F, 0.38F,
                                          0.36F, 0.38F, 0.42F};
             float[] f_grow = new float[7];
             if (Animate == 2)
             {  // Grow
              f_grow[0] = 0.25F;
              f_grow[1] = 0.45F;
              f_grow[2] = 0.65F;
              f_grow[3] = 0.75F;
              f_grow[4] = 0.85F;
              f_grow[5] = 0.90F;
              f_grow[6] = 0.95F;
             }
             else
             {  // Fall
              // Fall factors above 1 start the text larger than its box and shrink toward full
              // size.
              f_grow[0] = 5.0F;
              f_grow[1] = 3.0F;
              f_grow[2] = 2.0F;
              f_grow[3] = 1.5F;
              f_grow[4] = 1.2F;
              f_grow[5] = 1.1F;
              f_grow[6] = 1.05F;
             }
             // With width 400 and grow factor 0.25 at step 1, 300 pixels are removed and x_off
             // moves 150 to stay centred.
             int x_change = (int)((float)width * (1.0F - f_grow[step-1]));
             int y_change = (int)((float)height* (1.0F - f_grow[step-1]));
             x_off  += (int)(x_change * 1.0F/2.0F);
             y_off  += (int)((float)y_change * y_gap[step-1]);
             width  -= x_change;
             height -= y_change;
             size   *= f_grow[step-1];
             opa = (Opacity * step) / 8;
             flag = false; // Too early to tell
            }
            break;

       case 4:  // Type
            break; // Done later
      }
     }

     // Line spacing is 1.2 times the font size.
     int line_gap = (int)(size * 1.2F);
     // Make a system font
     Font font    = Make_Font(my_fname, size, Font_Style(my_bold, my_under, my_italic));

     Color col = Color.FromArgb(opa, (int)TheColor.R, (int)TheColor.G, (int)TheColor.B);
     // The shadow is black at one eighth of the text opacity, e.g. 31 for opacity 255.
     Color sha = Color.FromArgb(opa/8, 0, 0, 0);
     SolidBrush brush   = new SolidBrush(col);
     SolidBrush s_brush = new SolidBrush(sha);

     int   sd_off  = (int)(size * 0.03F);

     // First measure all the lines so we can align them as needed
     int count = 0;
     for (int t = 0; t < lines; t++)
     {
      string the_text = ((PreFrame.LineItem)my_line[t]).the_text;
      int x2 = 0;
      switch (Align)
      {
       // Centre alignment; no case for 0 leaves x2 at 0 for left alignment.
       case 1: x2 = (width - (Measure(g, font, the_text).Width)) / 2;
               break;

       case 2: x2 = width - (Measure(g, font, the_text).Width);
               break;
      }

      bool end_flag = false;
      if (step > 0 && use_ani == 4)
      {  // Cut out of the text if not reached this step yet
       // For typing, step counts characters shown across all lines; the line holding the last
       // shown character is cut short.
       if (count + the_text.Length > step)
       {  // End of the display (at the last character)
        end_flag = true;
        the_text = the_text.Substring(0, step - count);
        flag = false; // Too early to tell
       }
       count += the_text.Length;
      }

      // Three shadow copies one pixel apart give a soft offset edge behind the letters.
      if (step >= 0 && Shadow)
      {  // Given a little more space and behind the letters
       Draw_Text(g, font, s_brush, the_text,  x_off + x2 + sd_off,  y_off + sd_off);
       Draw_Text(g, font, s_brush, the_text,  x_off + x2 + sd_off + 1,  y_off + sd_off + 1);
       Draw_Text(g, font, s_brush, the_text,  x_off + x2 + sd_off + 2,  y_off + sd_off + 2);
      }

      Draw_Text(g, font, brush, the_text,  x_off + x2,  y_off);

      // No later lines are drawn once the typing position is reached.
      if (end_flag) break; // Until more steps done

      y_off += line_gap; 	// Count another line down
     }

     // Done with the system resources
     font.Dispose();
     brush.Dispose();
     s_brush.Dispose();
    }

    return flag;   // Return if entire object is painted with no animation in progress
   }

   // The text can change when copied to another type, update the lines
   protected override void Design()
   {
    string filtered = my_text;
    // Substitute, when set, rewrites the text before layout so the saved text keeps its original
    // codes.
    if (Parent.Parent.Substitute != null)
     filtered = Parent.Parent.Substitute(filtered);
    my_line = Text_Form(filtered, true, false, my_indent, my_fname, my_fsize, my_bold, my_under, my_italic);
   }

  } // End of PreFrameText class
} // End of Library namespace
