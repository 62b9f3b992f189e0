/*
 * Shows a group of radio options, one per laid-out line of text, with my_value holding the
 * selected line index or -1 for none. DoEnter reads the host variable either as an index (Storage
 * 0) or as option text matched without regard to case (Storage 1), and DoExit writes it back in
 * the same form. MouseDown selects the line under a click, Validate reports when nothing is
 * selected, and Paint draws a circle and text per line, spaced 1.2 times the font size apart.
 * Every property setter reruns Design, and FileOut and FileIn handle the same fields in the same
 * order.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace Library
{
    public class PreFrameRadio: PreFrame
    {
        // FIELDS

        public string Name;         // Name of Radio Option (For reference)
        public string Variable;     // Variable linked to Radio Option (indexed or text)
        /// <summary>
        /// FileIn clamps this to 0 or 1.
        /// </summary>
        public int Storage;         // Stored as 0 = Index, 1 = String
        public Color TheColor;      // Color of Radio Option

        protected string my_text;   // Text to display, one option per line
        /// <summary>
        /// One entry per option; indices into this list are the selected values.
        /// </summary>
        protected ArrayList my_line;
        protected string my_fname;  // Font name
        protected int my_fsize;     // Font size
        protected bool my_bold;     // Bold ?
        protected bool my_under;    // Underline ?
        protected bool my_italic;   // Italic ?

        /// <summary>
        /// Index of the selected line, or -1 when none is selected.
        /// </summary>
        protected int my_value;     // Option selected or not

        // CONSTRUCTOR

        public PreFrameRadio()
        {
            Name = string.Empty;
            Variable = string.Empty;
            Storage = 0;
            TheColor = Color.Black;

            my_text = string.Empty;
            my_line = new ArrayList();
            my_fname = "Microsoft Sans Serif";
            my_fsize = 10;
            my_bold = false;
            my_under = false;
            my_italic = false;

            // Starts with nothing selected, which Validate reports.
            my_value = -1;
        }

        // PROPERTIES

        public override string Type
        {
            get { return "Radio"; }
        }

        public int Version
        {
            get { return 0; }
        }

        public override int Mode
        {
            get { return BehaveMode.OnMouseClient; }
        }

        public string Text
        {
            get { return my_text; }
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
            base.FileOut(f);

            UTF8Encoding utf8 = new UTF8Encoding();

            ByteStream.PutByte(f, (byte)Version);

            int num;      
            byte[] text;

            {
                text = utf8.GetBytes(Name);
                num = text.Length;

                // Each string is an Int16 count of its UTF-8 bytes followed by those bytes.
                ByteStream.PutInt16(f, (Int16)num);
                f.Write(text, 0, num);
            }

            {
                text = utf8.GetBytes(Variable);
                num = text.Length;

                ByteStream.PutInt16(f, (Int16)num);
                f.Write(text, 0, num);
            }

            // Storage sits between Variable and Text in the record; FileIn reads it at the same
            // point.
            ByteStream.PutByte(f, (byte)Storage);

            {
                text = utf8.GetBytes(Text);
                num = text.Length;

                ByteStream.PutInt16(f, (Int16)num);
                f.Write(text, 0, num);
            }

            ByteStream.PutInt32(f, TheColor.ToArgb());

            {
                text = utf8.GetBytes(FontName);
                num = text.Length;

                ByteStream.PutInt16(f, (Int16)num);
                f.Write(text, 0, num);
            }

            ByteStream.PutByte(f, (byte)FontSize);

            // Flags are written as 255 or 0; any nonzero byte reads back as true.
            if (IsBold) ByteStream.PutByte(f, 255); else ByteStream.PutByte(f, 0);
            if (IsUnder) ByteStream.PutByte(f, 255); else ByteStream.PutByte(f, 0);
            if (IsItalic) ByteStream.PutByte(f, 255); else ByteStream.PutByte(f, 0);
        }

        public override void FileIn(FileStream f)
        {
            base.FileIn(f);

            UTF8Encoding utf8 = new UTF8Encoding();

            int ver = (int)ByteStream.GetByte(f);
            // Accepts records of this version or older and throws on newer ones.
            if (ver > Version) throw new Exception("Library.PreFrameRadio.FileIn - Updated version required");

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

            // Clamped, e.g. a stored 7 becomes 1 (string storage).
            Storage = Math.Min(1, Math.Max(0, (int)ByteStream.GetByte(f)));

            {
                num = (int)ByteStream.GetInt16(f);
                text = new byte[num];
                f.Read(text, 0, num);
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

            // The source must be a PreFrameRadio or this cast throws; the selection itself is not
            // copied.
            PreFrameRadio cf = (PreFrameRadio)data;

            Name = string.Copy(cf.Name);
            Variable = string.Copy(cf.Variable);
            Storage = cf.Storage;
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
            // Relays out first so index checks and text matches use the current substituted lines.
            Design();

            if (Variable.Length > 0) if (Parent.Parent.GetObject != null)
            {
                object var = Parent.Parent.GetObject(Variable);
                if (var != null)
                {
                    // Starts at -1 so an unconvertible value or a failed match clears the
                    // selection.
                    int select = -1;
                    try
                    {
                        if (Storage == 0)
                        {
                            select = Convert.ToInt32(var);
                            // Out-of-range indices become -1, e.g. with three options the value 3
                            // selects nothing.
                            if (select < 0) select = -1;
                            if (select > my_line.Count - 1) select = -1;
                        }
                        else
                        {
                            string s = Convert.ToString(var);
                            for (int i = 0, n = my_line.Count; i < n; i++)
                            {
                                // Case-insensitive, first match wins, e.g. "yes" selects a line
                                // "Yes".
                                if (string.Compare(((PreFrame.LineItem)my_line[i]).the_text, s, true) == 0)
                                {
                                    select = i;
                                    break;
                                }
                            }
                        }
                    }
                    catch { }

                    // Assigned even when nothing matched, replacing any earlier selection.
                    my_value = select;
                }
            }
        }

        public override void DoExit()
        {
            if (Variable.Length > 0) if (Parent.Parent.SetObject != null)
            {
                if (Storage == 0)
                {
                    // Index form writes -1 when nothing is selected.
                    Parent.Parent.SetObject(Variable, my_value);
                }
                else
                {
                    string s = string.Empty;
                    // String form writes an empty string when nothing is selected, otherwise the
                    // selected line's text.
                    if (my_value != -1) s = ((PreFrame.LineItem)my_line[my_value]).the_text;
                    Parent.Parent.SetObject(Variable, s);
                }
            }
        }

        public override bool MouseDown(int mx, int my, Control parent, Point p_pos, Size p_size)
        {
            bool change = false;

            if (my_line.Count > 0)
            {
                int xx = (int)my_area.X * p_size.Width / 1000;
                int yy = (int)my_area.Y * p_size.Height / 1000;
                int ww = (int)my_area.Width * p_size.Width / 1000;
                int hh = (int)my_area.Height * p_size.Height / 1000;

                // Row height is 1.2 times the scaled font size, the same spacing Paint uses.
                float fsize = Font_Size(p_size.Height, my_fsize);
                int step = (int)(fsize * 1.2f);

                // Row under the click, e.g. step 18 and a click 40 px below the top gives row 2.
                int which = (my - yy) / step;
                if (which < my_line.Count)
                {
                    // Clicking the selected option changes nothing, so the user cannot clear a
                    // selection by clicking.
                    if (my_value != which)
                    {
                        Font font = Make_Font(my_fname, fsize, Font_Style(my_bold, my_under, my_italic));

                        Bitmap b = new Bitmap(1, 1);
                        Graphics g = Graphics.FromImage(b);

                        int ex = mx - xx;
                        // Selects only when the horizontal offset from the left edge is within the
                        // measured width of that line's text.
                        if (ex < Measure(g, font, ((PreFrame.LineItem)my_line[which]).the_text).Width)
                        {
                            my_value = which;
                            change = true;
                        }

                        g.Dispose();
                        b.Dispose();

                        font.Dispose();
                    }
                }
            }

            // True only when the selection changed.
            return change;
        }

        public override bool Validate()
        {
            bool result = false;
            // True here means the check failed: nothing is selected, and a message box naming the
            // element has been shown.
            if (my_value == -1)
            {
                MessageBox.Show("Select the " + Name);
                result = true;
            }
            return result;
        }

        public override bool Paint(Graphics g, Size p_size, int step)
        {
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
                // Built from R, G and B only, so the option text is always opaque.
                Color col = Color.FromArgb((int)TheColor.R, (int)TheColor.G, (int)TheColor.B);
                SolidBrush tb = new SolidBrush(col);

                int i, n;
                // Each row gets a circle 0.6 of a row high, inset 0.2 of a row, at the same
                // spacing MouseDown uses to find rows.
                for (n = my_line.Count, i = 0; i < n; i++)
                {
                    Rectangle area = new Rectangle(xx + (int)(space * 0.2f), yy + (int)(space * 0.2f), (int)(space * 0.6f), (int)(space * 0.6f));
                    g.FillEllipse(Brushes.White, area);
                    // Dark upper-left and light lower-right arcs (angles from 135 and 315 degrees)
                    // give the circle a sunken look.
                    g.DrawArc(Pens.DarkGray, area, 135, 180);
                    area.Inflate(-1, -1);
                    g.DrawArc(Pens.Black, area, 135, 180);
                    g.DrawArc(Pens.LightGray, area, 315, 180);
                    // The dot is half the inner circle's size, inset 30%, and appears only on the
                    // selected row.
                    if (my_value == i) g.FillEllipse(Brushes.Black, area.X + (int)(area.Width * 0.3f), area.Y + (int)(area.Height * 0.3f), (int)(area.Width * 0.5f), (int)(area.Height * 0.5f));
                    Draw_Text(g, font, tb, ((PreFrame.LineItem)my_line[i]).the_text, xx, yy);
                    // Moves down one row so the next option sits below this one.
                    yy += space;
                }

                tb.Dispose();
                font.Dispose();
            }

            // No animation, so every step is final.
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

            // Replaces the option list, so any stored index refers to the new lines.
            my_line = Text_Form(text, false, false, 4, my_fname, my_fsize, my_bold, my_under, my_italic);

        }
    }
}
