/*
 * Shows a single check box with one line of text inside an area given in thousandths of the parent
 * size, and links its ticked state to a host variable. Design passes the text through the host's
 * optional Substitute callback and lays it out with Text_Form, and every property setter reruns
 * Design. DoEnter reads the variable into my_value through GetObject, MouseDown toggles it, and
 * DoExit writes it back through SetObject. FileOut and FileIn handle the same fields in the same
 * order after the base record, starting with a version byte.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace Library
{
    public class PreFrameCheck: PreFrame
    {
        // FIELDS

        public string Name;         // Name of Check Box (For reference)
        public string Variable;     // Variable linked to Check Box
        public Color TheColor;      // Color of Check Box Text

        protected string my_text;   // Text to display
        /// <summary>
        /// Laid-out lines built by Design; MouseDown and Paint use only the first entry and do
        /// nothing while the list is empty.
        /// </summary>
        protected ArrayList my_line;
        protected string my_fname;  // Font name
        protected int my_fsize;     // Font size
        protected bool my_bold;     // Bold ?
        protected bool my_under;    // Underline ?
        protected bool my_italic;   // Italic ?

        /// <summary>
        /// Ticked state; filled by DoEnter from the variable, flipped by MouseDown, written back by
        /// DoExit.
        /// </summary>
        protected bool my_value;    // Check is it or not

        // CONSTRUCTOR

        public PreFrameCheck()
        {
            Name = string.Empty;
            Variable = string.Empty;
            TheColor = Color.Black;

            my_text = string.Empty;
            my_line = new ArrayList();
            my_fname = "Microsoft Sans Serif";
            my_fsize = 10;
            my_bold = false;
            my_under = false;
            my_italic = false;

            my_value = false;
        }

        // PROPERTIES

        public override string Type
        {
            get { return "Check"; }
        }

        public int Version
        {
            // Written as the first byte after the base record; FileIn throws on any stored version
            // greater than this and accepts equal or lower ones.
            get { return 0; }
        }

        public override int Mode
        {
            get { return BehaveMode.OnMouseClient; }
        }

        public string Text
        {
            get { return my_text; }
            // Each setter reruns Design so the laid-out lines always match the current text and
            // font; FileIn and Import therefore lay the text out again once per property they set.
            set { my_text = value; Design(); }
        }

        public string FontName
        {
            get { return my_fname; }
            set { my_fname = value; Design(); }
        }

        public int FontSize
        {
            get { return my_fsize; }
            set { my_fsize = value; Design(); }
        }

        public bool IsBold
        {
            get { return my_bold; }
            set { my_bold = value; Design(); }
        }

        public bool IsUnder
        {
            get { return my_under; }
            set { my_under = value; Design(); }
        }

        public bool IsItalic
        {
            get { return my_italic; }
            set { my_italic = value; Design(); }
        }

        // METHODS

        public override void FileOut(FileStream f)
        {
            // The base record comes first, and FileIn reads it first, so both sides stay aligned.
            base.FileOut(f);

            UTF8Encoding utf8 = new UTF8Encoding();

            ByteStream.PutByte(f, (byte)Version);

            int num;

            byte[] name = utf8.GetBytes(Name);
            num = name.Length;

            // Each string is stored as an Int16 count of its UTF-8 bytes followed by those bytes,
            // e.g. "Yes" becomes the count 3 then 3 bytes.
            ByteStream.PutInt16(f, (Int16)num);
            f.Write(name, 0, num);

            byte[] variable = utf8.GetBytes(Variable);
            num = variable.Length;

            ByteStream.PutInt16(f, (Int16)num);
            f.Write(variable, 0, num);

            byte[] text = utf8.GetBytes(Text);
            num = text.Length;

            ByteStream.PutInt16(f, (Int16)num);
            f.Write(text, 0, num);

            // Colour is stored as one 32-bit ARGB value, so alpha is kept as well.
            ByteStream.PutInt32(f, TheColor.ToArgb());

            byte[] font = utf8.GetBytes(FontName);
            num = font.Length;

            ByteStream.PutInt16(f, (Int16)num);
            f.Write(font, 0, num);

            // Font size takes a single byte, so only sizes 0 to 255 come back unchanged.
            ByteStream.PutByte(f, (byte)FontSize);

            // Flags are written as 255 or 0; FileIn treats any nonzero byte as true.
            if (IsBold) ByteStream.PutByte(f, 255); else ByteStream.PutByte(f, 0);
            if (IsUnder) ByteStream.PutByte(f, 255); else ByteStream.PutByte(f, 0);
            if (IsItalic) ByteStream.PutByte(f, 255); else ByteStream.PutByte(f, 0);
        }

        public override void FileIn(FileStream f)
        {
            base.FileIn(f);

            UTF8Encoding utf8 = new UTF8Encoding();

            int ver = (int)ByteStream.GetByte(f);
            if (ver > Version) throw new Exception("Library.PreFrameCheck.FileIn - Updated version required");

            int num;
            byte[] text;

            {
                num = (int)ByteStream.GetInt16(f);
                text = new byte[num];
                f.Read(text, 0, num);
                Name = utf8.GetString(text, 0, num);
            }

            {
                num = (int)ByteStream.GetInt16(f);
                text = new byte[num];
                f.Read(text, 0, num);
                Variable = utf8.GetString(text, 0, num);
            }

            {
                num = (int)ByteStream.GetInt16(f);
                text = new byte[num];
                f.Read(text, 0, num);
                // Setting Text runs Design, which reads Parent.Parent, so the parent chain must be
                // in place before FileIn or Import runs.
                Text = utf8.GetString(text, 0, num);
            }

            TheColor = Color.FromArgb(ByteStream.GetInt32(f));

            {
                num = (int)ByteStream.GetInt16(f);
                text = new byte[num];
                f.Read(text, 0, num);
                FontName = utf8.GetString(text, 0, num);
            }

            FontSize = (int)ByteStream.GetByte(f);

            if (ByteStream.GetByte(f) == 0) IsBold = false; else IsBold = true;
            if (ByteStream.GetByte(f) == 0) IsUnder = false; else IsUnder = true;
            if (ByteStream.GetByte(f) == 0) IsItalic = false; else IsItalic = true;
        }

        public override void Import(object data)
        {
            base.Import(data);

            // The source must be a PreFrameCheck or this cast throws; the ticked state is not
            // copied, only the settings.
            PreFrameCheck cf = (PreFrameCheck)data;

            Name = string.Copy(cf.Name);
            Variable = string.Copy(cf.Variable);
            Text = string.Copy(cf.Text);

            TheColor = cf.TheColor;
            FontName = string.Copy(cf.FontName);
            FontSize = cf.FontSize;
            IsBold = cf.IsBold;
            IsUnder = cf.IsUnder;
            IsItalic = cf.IsItalic;
        }

        public override void DoEnter()
        {
            // Relays out first so substituted text reflects the host's current values before the
            // element is shown.
            Design();

            // Linking happens only when a variable name is set and the host supplies a GetObject
            // callback; otherwise my_value keeps its previous state.
            if (Variable.Length > 0) if (Parent.Parent.GetObject != null)
            {
                object var = Parent.Parent.GetObject(Variable);
                if (var != null)
                {
                    // Reset before converting so a value Convert.ToBoolean rejects leaves the box
                    // unticked instead of keeping an old state.
                    my_value = false;
                    try
                    {
                        // Accepts bools, numbers (nonzero is true) and the strings "True"/"False"
                        // in any case.
                        my_value = Convert.ToBoolean(var);
                    }
                    catch { }
                }
            }
        }

        public override void DoExit()
        {
            if (Variable.Length > 0) if (Parent.Parent.SetObject != null)
            {
                // Stores the state as a boxed bool, whatever type the variable held on entry.
                Parent.Parent.SetObject(Variable, my_value);
            }
        }

        public override bool MouseDown(int mx, int my, Control parent, Point p_pos, Size p_size)
        {
            bool change = false;

            if (my_line.Count > 0)
            {
                // Area values are thousandths of the parent size, e.g. X 100 on an 800 px wide
                // parent gives 80 px.
                int xx = (int)my_area.X * p_size.Width / 1000;
                int yy = (int)my_area.Y * p_size.Height / 1000;
                int ww = (int)my_area.Width * p_size.Width / 1000;
                int hh = (int)my_area.Height * p_size.Height / 1000;

                float fsize = Font_Size(p_size.Height, my_fsize);
                // Row height is 1.2 times the scaled font size, the same spacing Paint uses.
                int step = (int)(fsize * 1.2f);

                // Row under the click, e.g. step 14 and a click 10 px below the top gives row 0;
                // only row 0 can toggle.
                int which = (my - yy) / step;
                if (which == 0)
                {
                    Font font = Make_Font(my_fname, fsize, Font_Style(my_bold, my_under, my_italic));

                    // A 1x1 bitmap supplies a Graphics object for measuring text without drawing.
                    Bitmap b = new Bitmap(1, 1);
                    Graphics g = Graphics.FromImage(b);

                    int ex = mx - xx;
                    // Toggles only when the horizontal offset from the element's left edge is less
                    // than the measured width of the first line.
                    if (ex < Measure(g, font, ((PreFrame.LineItem)my_line[which]).the_text).Width)
                    {
                        my_value = !my_value;
                        change = true;
                    }

                    g.Dispose();
                    b.Dispose();

                    font.Dispose();
                }
            }

            // True only when the state flipped.
            return change;
        }

        public override bool Paint(Graphics g, Size p_size, int step)
        {
            // No animation, so every step is final.
            bool final = true;
          
            if (my_line.Count > 0)
            {
                int xx = (int)(my_area.X * p_size.Width / 1000);
                int yy = (int)(my_area.Y * p_size.Height / 1000);
                int ww = (int)(my_area.Width * p_size.Width / 1000);
                int hh = (int)(my_area.Height * p_size.Height / 1000);

                float fsize = Font_Size(p_size.Height, my_fsize);
                int space = (int)(fsize * 1.2f);

                Font font = Make_Font(my_fname, fsize, Font_Style(my_bold, my_under, my_italic));
                // Rebuilt from R, G and B only, so any alpha in TheColor is ignored and the text
                // is opaque.
                Color col = Color.FromArgb((int)TheColor.R, (int)TheColor.G, (int)TheColor.B);
                SolidBrush tb = new SolidBrush(col);

                // Box is 0.6 of a row high and inset 0.2 of a row, e.g. a 20 px row gives a 12x12
                // box at (xx+4, yy+4).
                Rectangle area = new Rectangle(xx + (int)(space * 0.2f), yy + (int)(space * 0.2f), (int)(space * 0.6f), (int)(space * 0.6f));
                Draw_Input(g, area);
                if (my_value)
                {
                    // The tick runs through 20%/50%, 50%/80% and 80%/20% of the box; drawing it
                    // three times, each one pixel further right, makes it 3 px thick.
                    int size = 3;
                    for (int i = 0; i < size; i++)
                    {
                        g.DrawLine(Pens.Black, area.X + (int)(area.Width * 0.2) + i - 1, area.Y + (int)(area.Width * 0.5), area.X + (int)(area.Width * 0.5) + i - 1, area.Y + (int)(area.Width * 0.8));
                        g.DrawLine(Pens.Black, area.X + (int)(area.Width * 0.5) + i - 1, area.Y + (int)(area.Width * 0.8), area.X + (int)(area.Width * 0.8) + i - 1, area.Y + (int)(area.Width * 0.2));
                    }
                }

                // Only the first laid-out line is drawn.
                Draw_Text(g, font, tb, ((PreFrame.LineItem)my_line[0]).the_text, xx, yy);

                tb.Dispose();
                font.Dispose();
            }

            return final;
        }

        // INTERNAL METHODS

        protected override void Design()
        {
            string text = my_text;

            // Substitution is optional; without the callback the raw text is laid out.
            if (Parent.Parent.Substitute != null)
            {
                text = Parent.Parent.Substitute(text);
            }

            // Replaces the line list entirely, so earlier layouts are discarded.
            my_line = Text_Form(text, false, false, 4, my_fname, my_fsize, my_bold, my_under, my_italic);
        }
    }
}
