/*
 * Defines rectangular items placed on a slide, whose positions and sizes are stored in thousandths
 * of the page, and two concrete kinds: a filled rectangle or ellipse, and a straight line. Each
 * frame saves itself as a run of binary fields and reads them back in the same order, with every
 * class level writing and checking its own version byte after the levels above it. Painting scales
 * the stored area to the pixel size it is given and can be run in numbered steps to fade a shape
 * in or grow it. The base class also offers helpers for drawing text fields, choosing fonts,
 * breaking text into measured lines and formatting numbers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;
using System.IO;

namespace Library
{
    /// <summary>
    /// Base for every frame: keeps the area and stamp flag, does the shared part of saving, loading
    /// and copying, and supplies virtual mouse, input and paint hooks whose defaults do nothing and
    /// report false, or true for Paint.
    /// </summary>
    public abstract class PreFrame
    {
        /// <summary>
        /// The values Mode returns: how the player treats a frame under the mouse. Default frames
        /// only show, mouse frames (check, radio, graph, hyperlink) take clicks, input frames
        /// (edit, number, list) open an input box; an action frame takes input as well.
        /// </summary>
        public class BehaveMode
        {
            public const int Default = 0;
            public const int OnMouseClient = 1;
            public const int OnInputClient = 2;
            public const int OnInputAction = 3;
        }

        /// <summary>
        /// Text_Form reads Parent.Parent.AspectX and AspectY, so it needs both parent links set
        /// before it runs.
        /// </summary>
        public PreSlide Parent;
        /// <summary>
        /// Stored in thousandths of the page in each direction; Paint turns it into pixels as value
        /// * page size / 1000, so 500 on an 800-pixel-wide page gives 400.
        /// </summary>
        protected Rectangle my_area;
        /// <summary>
        /// Saved as a byte of 255 or 0; on load, any nonzero byte reads back as true.
        /// </summary>
        public bool Stamp;

        public PreFrame()
        {
            Parent = null;
            my_area = Rectangle.Empty;
            Stamp = false;
        }

        /// <summary>
        /// Subclasses override this with their own kind name, such as "Mat" or "Line".
        /// </summary>
        public virtual string Type
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Not virtual, so subclasses hide it with new; the base FileOut and FileIn always see 0
        /// here, and each level writes and checks its own separate version byte.
        /// </summary>
        public int Version
        {
            get { return 0; }
        }

        /// <summary>
        /// Reports one of the BehaveMode values; the base frame uses Default.
        /// </summary>
        public virtual int Mode
        {
            get { return BehaveMode.Default; }
        }

        public Rectangle Area
        {
            get { return my_area; }
            // Assigning runs Design, so loading or copying a frame also redoes its layout.
            set
            {
                my_area = value;
                Design();
            }
        }

        /// <summary>
        /// Writes a version byte of 0, then left, top, width and height as 16-bit values, then the
        /// stamp byte; FileIn must read them in this order. Convert.ToInt16 throws
        /// OverflowException for a coordinate outside the Int16 range.
        /// </summary>
        public virtual void FileOut(FileStream f)
        {
            ByteStream.PutByte(f, Convert.ToByte(Version));
            ByteStream.PutInt16(f, Convert.ToInt16(Area.Left));
            ByteStream.PutInt16(f, Convert.ToInt16(Area.Top));
            ByteStream.PutInt16(f, Convert.ToInt16(Area.Width));
            ByteStream.PutInt16(f, Convert.ToInt16(Area.Height));
            if (Stamp == true)
            {
                ByteStream.PutByte(f, Convert.ToByte(255));
            }
            else
            {
                ByteStream.PutByte(f, Convert.ToByte(0));
            }
        }

        public virtual void FileIn(FileStream f)
        {
            int v = ByteStream.GetByte(f);
            // A version number newer than this class knows stops the load before any other field
            // is read.
            if (v > Version)
            {
                throw new Exception("Library.PreFrame.FileIn - Updated version required");
            }
            int x = ByteStream.GetInt16(f);
            int y = ByteStream.GetInt16(f);
            int w = ByteStream.GetInt16(f);
            int h = ByteStream.GetInt16(f);
            // Goes through the Area setter, so Design runs once for the loaded rectangle.
            Area = new Rectangle(x, y, w, h);
            if (ByteStream.GetByte(f) == 0)
            {
                Stamp = false;
            }
            else
            {
                Stamp = true;
            }
        }

        /// <summary>
        /// data must be a PreFrame or a subclass; any other type makes the cast throw
        /// InvalidCastException, and null fails on the first P.Area access.
        /// </summary>
        public virtual void Import(object data)
        {
            PreFrame P = (PreFrame)data;
            // Assigning through Area rather than my_area makes Design run for the copied
            // rectangle.
            Area = new Rectangle(P.Area.X, P.Area.Y, P.Area.Width, P.Area.Height);
            Stamp = P.Stamp;
        }

        /// <summary>
        /// DoCut, DoPaste, DoUpdate, DoEnter and DoExit are empty hooks here; subclasses override
        /// the ones they need.
        /// </summary>
        public virtual void DoCut()
        {
        }

        public virtual void DoPaste()
        {
        }

        public virtual void DoUpdate(long index_from, long index_to)
        {
        }

        public virtual void DoEnter()
        {
        }

        public virtual void DoExit()
        {
        }

        /// <summary>
        /// By default a frame reports no hotspot at any point.
        /// </summary>
        public virtual bool HotSpot(int mx, int my, Size p_size)
        {
            return false;
        }

        /// <summary>
        /// The mouse and input handlers below do nothing in the base class and return false; the
        /// subclasses that need them override them to match their Mode.
        /// </summary>
        public virtual bool MouseOn(int mx, int my, Control parent, Point p_pos, Size p_size)
        {
            return false;
        }

        public virtual bool MouseOff()
        {
            return false;
        }

        public virtual bool MouseDown(int mx, int my, Control parent, Point p_pos, Size p_size)
        {
            return false;
        }

        public virtual bool MouseDrag(int mx, int my, Control parent, Point p_pos, Size p_size)
        {
            return false;
        }

        public virtual bool MouseUp()
        {
            return false;
        }

        public virtual bool InputOn(int mx, int my, Control parent, Point p_pos, Size p_size)
        {
            return false;
        }

        public virtual bool InputOff(bool cancel)
        {
            return false;
        }

        public virtual bool Validate()
        {
            return false;
        }

        /// <summary>
        /// Returns true once the frame is fully drawn; the subclasses return false while an
        /// animation step is still in progress, and step 0 draws the finished state.
        /// </summary>
        public virtual bool Paint(Graphics g, Size p_size, int step)
        {
            return true;
        }

        /// <summary>
        /// Called from the Area setter each time the area changes; the base version does nothing.
        /// </summary>
        protected virtual void Design()
        {
        }

        /// <summary>
        /// Draws a sunken field: a white fill, a dark gray then a black edge along the top and
        /// left, and a light gray edge along the right and bottom.
        /// </summary>
        protected void Draw_Input(Graphics g, Rectangle r)
        {
            g.FillRectangle(Brushes.White, r);

            g.DrawLine(Pens.DarkGray, r.X, r.Y + r.Height, r.X, r.Y);
            g.DrawLine(Pens.DarkGray, r.X, r.Y, r.X + r.Width, r.Y);

            g.DrawLine(Pens.Black, r.X + 1, r.Y + r.Height - 1, r.X + 1, r.Y + 1);
            g.DrawLine(Pens.Black, r.X + 1, r.Y + 1, r.X + r.Width - 1, r.Y + 1);

            g.DrawLine(Pens.LightGray, r.X + r.Width - 1, r.Y + 1, r.X + r.Width - 1, r.Y + r.Height - 1);
            g.DrawLine(Pens.LightGray, r.X + r.Width - 1, r.Y + r.Height - 1, r.X + 1, r.Y + r.Height - 1);
        }

        /// <summary>
        /// GenericTypographic keeps GDI+ from adding padding, so the text lands where Measure
        /// predicts.
        /// </summary>
        protected void Draw_Text(Graphics g, Font f, Brush b, string t, int dx, int dy)
        {
            g.DrawString(t, f, b, Convert.ToSingle(dx), Convert.ToSingle(dy), StringFormat.GenericTypographic);
        }

        /// <summary>
        /// Uses the same typographic format as Draw_Text, so measured widths match drawn text.
        /// </summary>
        protected Size Measure(Graphics g, Font f, string t)
        {
            return g.MeasureString(t, f, 0, StringFormat.GenericTypographic).ToSize();
        }

        /// <summary>
        /// Scales a point size by the display height against a 300-unit base: a 480-pixel display
        /// at 12 points gives 480 / 300 * 12 = 19.2.
        /// </summary>
        protected float Font_Size(int d_size, int f_point)
        {
            return (float)d_size / 300F * f_point;
        }

        protected FontStyle Font_Style(bool f_bold, bool f_under, bool f_italic)
        {
            // A new FontStyle is Regular (zero); each flag is ORed in on top of it.
            FontStyle style = new FontStyle();
            if (f_bold == true)
            {
                style |= FontStyle.Bold;
            }
            if (f_under == true)
            {
                style |= FontStyle.Underline;
            }
            if (f_italic == true)
            {
                style |= FontStyle.Italic;
            }
            return style;
        }

        protected Font Make_Font(string f_name, float f_size, FontStyle f_style)
        {
            return new Font(f_name, f_size, f_style, GraphicsUnit.Point);
        }

        /// <summary>
        /// Breaks text into LineItems that fit the frame's area on a 640 by 480 reference display
        /// cut to the presentation's aspect ratio. Words are separated by carriage return, line
        /// feed, space or tab; each line width is returned in thousandths of the display width.
        /// Returns an empty list when even one line is taller than the area.
        /// </summary>
        protected ArrayList Text_Form(string text, bool word_wrap, bool scroll, int indent, string font_name, int font_point, bool font_bold, bool font_under, bool font_italic)
        {
            ArrayList list = new ArrayList();
            // Set Display Criteria //
            int r_width = 640;
            int r_height = 480;
            int d_width = 0;
            int d_height = 0;
            float cf = (float)r_width / (float)r_height;
            float c = (float)Parent.Parent.AspectX / (float)Parent.Parent.AspectY;
            // A presentation wider than 4:3 keeps 640 pixels of width: for 16:9, c = 1.778 and
            // d_height = 640 / 1.778 = 360. Narrower ones keep 480 pixels of height: for 1:1,
            // d_width = 480.
            if (c > cf)
            {
                d_width = r_width;
                d_height = (int)((float)r_width / c);
            }
            else
            {
                d_width = (int)((float)r_height * c);
                d_height = r_height;
            }
            // The area in reference pixels: a width of 500 thousandths on a 640-wide display gives
            // B_width = 320.
            int B_width = my_area.Width * d_width / 1000;
            int B_height = my_area.Height * d_height / 1000;
            // Select Font //
            float f_size = Font_Size(d_height, font_point);
            // Line pitch is 1.2 times the font size: a 19.2 size gives a pitch of 23 pixels.
            int l_height = (int)(f_size * 1.2F);
            if (l_height < B_height)
            {
                Font f = Make_Font(font_name, f_size, Font_Style(font_bold, font_under, font_italic));
                // Make Graphics Container //
                Bitmap p = new Bitmap(1, 1);
                Graphics g = Graphics.FromImage(p);
                // Make Line Array //
                string w = String.Empty;
                string l = String.Empty;
                bool overflow = false;
                // The indent is applied only to the first line of each paragraph; it is cleared on
                // wrap and restored after a carriage return.
                string z = new String(' ', indent);
                int y = 0;
                int L = text.Length;
                // Runs one past the end and feeds a NUL character there, so the last word and line
                // are flushed through the same delimiter branch.
                for (int n = 0; n <= L; n++)
                {
                    char c1 = new char();
                    if (n < L)
                    {
                        c1 = text[n];
                    }
                    else
                    {
                        c1 = System.Convert.ToChar(0);
                    }
                    switch (c1)
                    {
                        case '\r':
                        case '\n':
                        case ' ':
                        case '\t':
                        case (char)0:
                            {
                                // w holds the word being built; on a delimiter it is joined onto
                                // the current line l.
                                if (w.Length > 0)
                                {
                                    // Check for Delim //
                                    string d = String.Empty;
                                    if (l.Length > 0)
                                    {
                                        char c2 = l[l.Length - 1];
                                        // A line ending in '.' or ':' gets two spaces before the
                                        // next word, any other ending gets one.
                                        if (c2 == '.' || c2 == ':')
                                        {
                                            d = new String(' ', 2);
                                        }
                                        else
                                        {
                                            d = new String(' ', 1);
                                        }
                                    }
                                    // Process Word //
                                    string s1 = l + d + w;
                                    // The first word of a line is taken without measuring, so a
                                    // single word wider than the area still stays on its own line.
                                    if (l.Length > 0)
                                    {
                                        // The width is measured with the indent in front, so the
                                        // first line of a paragraph wraps earlier.
                                        int width = Measure(g, f, z + s1).Width;
                                        if (width > B_width)
                                        {
                                            // With word wrap off, the first word that overflows
                                            // sets overflow, and the default branch then drops every
                                            // later character until the next carriage return.
                                            if (word_wrap == true)
                                            {
                                                // Stored width is in thousandths of the display
                                                // width: 160 pixels on a 640-wide display gives 250.
                                                list.Add(new LineItem(z + l, (Measure(g, f, z + l).Width * 1000) / d_width));
                                                y += l_height;
                                                if (scroll == false)
                                                {
                                                    // Without scrolling, text stops once another line
                                                    // would pass the bottom; n = L makes the loop end
                                                    // after this pass, and the words still pending are
                                                    // not output.
                                                    if (y + l_height > B_height)
                                                    {
                                                        n = L;
                                                        break;
                                                    }
                                                }
                                                z = String.Empty;
                                                // The word that did not fit starts the next line.
                                                l = w;
                                            }
                                            else
                                            {
                                                overflow = true;
                                            }
                                        }
                                        else
                                        {
                                            l = s1;
                                        }
                                    }
                                    else
                                    {
                                        l = s1;
                                    }
                                    w = String.Empty;
                                }
                                // Only '\r' ends a line; '\n' acts like a space, so a "\r\n" pair
                                // gives one break, not two.
                                if (c1 == '\r')
                                {
                                    if (l.Length > 0)
                                    {
                                        list.Add(new LineItem(z + l, (Measure(g, f, z + l).Width * 1000) / d_width));
                                    }
                                    else
                                    {
                                        // An empty LineItem keeps blank lines in the list so
                                        // paragraph spacing is preserved.
                                        list.Add(new LineItem());
                                    }
                                    y += l_height;
                                    if (scroll == false)
                                    {
                                        if (y + l_height > B_height)
                                        {
                                            n = L;
                                            break;
                                        }
                                    }
                                    z = new String(' ', indent);
                                    overflow = false;
                                    l = String.Empty;
                                }
                                // The end sentinel flushes whatever is left in the line buffer.
                                if (c1 == (char)0)
                                {
                                    if (l.Length > 0)
                                    {
                                        list.Add(new LineItem(z + l, (Measure(g, f, z + l).Width * 1000) / d_width));
                                    }
                                }
                                break;
                            }
                        default:
                            {
                                if (overflow == false)
                                {
                                    w += c1;
                                }
                                break;
                            }
                    }
                }
                // Both are created only when the area is tall enough for one line, so they are
                // released inside the same branch.
                g.Dispose();
                p.Dispose();
            }
            return list;
        }

        /// <summary>
        /// s selects the style: 0 uses the current culture's number format, 1 to 3 hand off to
        /// TextForm, and any other value returns an empty string. p is the number of decimals.
        /// </summary>
        protected string NumberText(decimal n, int s, int p)
        {
            string t = String.Empty;
            switch (s)
            {
                case 0:
                    {
                        // The culture's format is cloned because the current culture's
                        // NumberFormatInfo can be read-only and must not be changed for the whole
                        // thread.
                        NumberFormatInfo f = (NumberFormatInfo)System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone();
                        f.NumberDecimalDigits = p;
                        // An empty group-size array removes thousands separators: with p = 2,
                        // 1234.5 becomes "1234.50" in a culture that uses a dot for decimals.
                        f.NumberGroupSizes = new int[0];
                        t = n.ToString("N", f);
                        break;
                    }
                case 1:
                    {
                        t = TextForm.SetReal(n, p);
                        break;
                    }
                case 2:
                    {
                        t = TextForm.SetDollar(n, p);
                        break;
                    }
                case 3:
                    {
                        t = TextForm.SetPercent(n, p);
                        break;
                    }
            }
            return t;
        }

        /// <summary>
        /// One laid-out line: the_text includes any indent, and the_size is its width in
        /// thousandths of the display width; the empty form stands for a blank line.
        /// </summary>
        protected class LineItem
        {
            public string the_text;
            public int the_size;

            public LineItem()
            {
                the_text = String.Empty;
                the_size = 0;
            }

            public LineItem(string the_text, int the_size)
            {
                this.the_text = the_text;
                this.the_size = the_size;
            }

            public LineItem(LineItem item)
            {
                the_text = item.the_text;
                the_size = item.the_size;
            }
        }
    }

    /// <summary>
    /// A filled rectangle or ellipse with optional drop shadow and bevelled edge, which can fade in
    /// or zoom out from its center.
    /// </summary>
    public class PreFrameMat : PreFrame
    {
        /// <summary>
        /// 0 draws nothing, 1 a rectangle, 2 an ellipse; loading clamps it to 0..2.
        /// </summary>
        public int Shape;
        public Color TheColor;
        public bool Edge;
        public bool Shadow;
        /// <summary>
        /// 0 none, 1 fade in, 2 zoom from the center; loading clamps it to 0..2.
        /// </summary>
        public int Animate;
        /// <summary>
        /// Alpha of the fill and edge from 0 to 255; the shadow uses one eighth of it.
        /// </summary>
        public int Opacity;

        public PreFrameMat()
        {
            Shape = 0;
            TheColor = Color.Black;
            Edge = false;
            Shadow = false;
            Animate = 0;
            Opacity = 255;
        }

        public override string Type
        {
            get { return "Mat"; }
        }

        /// <summary>
        /// Version 1 added the Opacity field at the end of this frame's record.
        /// </summary>
        public new int Version
        {
            get { return 1; }
        }

        /// <summary>
        /// The mat's record follows the base block: its version, shape, ARGB color, edge and shadow
        /// bytes, animation byte, then opacity as a 16-bit value.
        /// </summary>
        public override void FileOut(FileStream f)
        {
            base.FileOut(f);
            ByteStream.PutByte(f, Convert.ToByte(Version));
            ByteStream.PutByte(f, Convert.ToByte(Shape));
            ByteStream.PutInt32(f, TheColor.ToArgb());
            if (Edge == true)
            {
                ByteStream.PutByte(f, Convert.ToByte(255));
            }
            else
            {
                ByteStream.PutByte(f, Convert.ToByte(0));
            }
            if (Shadow == true)
            {
                ByteStream.PutByte(f, Convert.ToByte(255));
            }
            else
            {
                ByteStream.PutByte(f, Convert.ToByte(0));
            }
            ByteStream.PutByte(f, Convert.ToByte(Animate));
            ByteStream.PutInt16(f, Convert.ToInt16(Opacity));
        }

        public override void FileIn(FileStream f)
        {
            base.FileIn(f);
            int v = ByteStream.GetByte(f);
            if (v > Version)
            {
                throw new Exception("Library.PreFrameMat.FileIn - Updated version required");
            }
            Shape = Math.Min(2, Math.Max(0, (int)ByteStream.GetByte(f)));
            TheColor = Color.FromArgb(ByteStream.GetInt32(f));
            if (ByteStream.GetByte(f) == 0)
            {
                Edge = false;
            }
            else
            {
                Edge = true;
            }
            if (ByteStream.GetByte(f) == 0)
            {
                Shadow = false;
            }
            else
            {
                Shadow = true;
            }
            Animate = Math.Min(2, Math.Max(0, (int)ByteStream.GetByte(f)));

            // Version 0 records stop before opacity, so the frame keeps its current value, 255 for
            // a newly built one.
            if (v > 0)
            {
                // Reduced modulo 256 so the value fits the alpha range.
                Opacity = ByteStream.GetInt16(f) % 256;
            }
        }

        public override void Import(object data)
        {
            base.Import(data);
            PreFrameMat P = (PreFrameMat)data;
            Shape = P.Shape;
            TheColor = P.TheColor;
            Edge = P.Edge;
            Shadow = P.Shadow;
            Animate = P.Animate;
            Opacity = P.Opacity;
        }

        /// <summary>
        /// Draws nothing when Shape is 0. With step above 0, returns false while the animation
        /// still needs frames, so the caller keeps calling with higher steps.
        /// </summary>
        public override bool Paint(Graphics g, Size p_size, int step)
        {
            bool done = true;
            if (Shape > 0)
            {
                // Converts thousandths to pixels: an area at X 250 on an 800-wide page starts at
                // 200.
                int x = my_area.X * p_size.Width / 1000;
                int y = my_area.Y * p_size.Height / 1000;
                int w = my_area.Width * p_size.Width / 1000;
                int h = my_area.Height * p_size.Height / 1000;
                // Set Opacity //
                int o = Opacity;
                // Animate //
                if (step > 0)
                {
                    switch (Animate)
                    {
                        case 1:
                            {
                                // Fade runs over steps 1 to 7: at step 4 an opacity of 255 becomes
                                // 255 * 4 / 8 = 127; step 8 and beyond paint fully and report
                                // done.
                                if (step < 8)
                                {
                                    o = Opacity * step / 8;
                                    done = false;
                                }
                                break;
                            }
                        case 2:
                            {
                                if (step < 9)
                                {
                                    // Scale factors for steps 1 to 8, overshooting to 1.05 and
                                    // settling at 0.98 before step 9 paints full size.
                                    double[] I = new double[8] { 0.1, 0.2, 0.4, 0.7, 0.9, 1.0, 1.05, 0.98 };
                                    int cx = x + (w >> 1);
                                    int cy = y + (h >> 1);
                                    // Sizes are scaled around the saved center: a 200-wide shape
                                    // at step 3 becomes 80 wide, shifted so its center stays put.
                                    w = (int)((double)w * I[step - 1]);
                                    h = (int)((double)h * I[step - 1]);
                                    x = cx - (w >> 1);
                                    y = cy - (h >> 1);
                                    done = false;
                                }
                                break;
                            }
                    }
                }
                // Set Colors //
                Color c1 = Color.FromArgb(o, Convert.ToInt32(TheColor.R), Convert.ToInt32(TheColor.G), Convert.ToInt32(TheColor.B));
                // The shadow is black at one eighth of the opacity, so three overlapping passes
                // build a soft dark edge.
                Color c2 = Color.FromArgb(o >> 3, 0, 0, 0);
                // The top-left edge color is the fill lightened by 25 percent and capped at 255;
                // c4 is the fill at half brightness for the bottom-right edge.
                Color c3 = Color.FromArgb(o, Math.Min(255, TheColor.R * 125 / 100), Math.Min(255, TheColor.G * 125 / 100), Math.Min(255, TheColor.B * 125 / 100));
                Color c4 = Color.FromArgb(o, TheColor.R * 50 / 100, TheColor.G * 50 / 100, TheColor.B * 50 / 100);
                // Paint Mat //
                SolidBrush b1 = new SolidBrush(c1);
                SolidBrush b2 = new SolidBrush(c2);
                Pen p1 = new Pen(c3, 2F);
                Pen p2 = new Pen(c4, 2F);
                // The shadow offset is 5 percent of the shorter side: a 200 by 100 shape is offset
                // 5 pixels.
                int s = (int)((float)Math.Min(w, h) * 0.05F);
                switch (Shape)
                {
                    case 1:
                        {
                            // Shadow, then edge, then fill; the fill is drawn last so it covers
                            // the inner half of both edge strokes and leaves a bevel around it.
                            if (Shadow)
                            {
                                g.FillRectangle(b2, x + s, y + s, w, h);
                                g.FillRectangle(b2, x + s + 1, y + s + 1, w, h);
                                g.FillRectangle(b2, x + s + 2, y + s + 2, w, h);
                            }
                            if (Edge)
                            {
                                // The light pen sits one pixel up-left and the dark one one pixel
                                // down-right, which gives a raised look.
                                g.DrawRectangle(p1, x - 1, y - 1, w, h);
                                g.DrawRectangle(p2, x + 1, y + 1, w, h);
                            }
                            g.FillRectangle(b1, x, y, w, h);
                            break;
                        }
                    case 2:
                        {
                            if (Shadow)
                            {
                                g.FillEllipse(b2, x + s, y + s, w, h);
                                g.FillEllipse(b2, x + s + 1, y + s + 1, w, h);
                                g.FillEllipse(b2, x + s + 2, y + s + 2, w, h);
                            }
                            if (Edge)
                            {
                                g.DrawEllipse(p1, x - 1, y - 1, w, h);
                                g.DrawEllipse(p2, x + 1, y + 1, w, h);
                            }
                            g.FillEllipse(b1, x, y, w, h);
                            break;
                        }
                }
                // Clean Up //
                b1.Dispose();
                b2.Dispose();
                p1.Dispose();
                p2.Dispose();
            }
            return done;
        }
    }

    /// <summary>
    /// A straight line across the frame's area in one of eight directions, with optional end caps,
    /// shadow, and a fade or grow animation.
    /// </summary>
    public class PreFrameLine : PreFrame
    {
        /// <summary>
        /// 0 draws nothing; 1 to 8 choose the start and end points around the area, as the switch
        /// in Paint lays out.
        /// </summary>
        public int Direction;
        /// <summary>
        /// Thickness in thousandths of the page height; Paint uses at least one pixel.
        /// </summary>
        public int Width;
        public Color TheColor;
        /// <summary>
        /// EndStart applies to the start point and EndStop to the end point: 0 leaves the pen's
        /// default cap, 1 is round, 2 is a triangle.
        /// </summary>
        public int EndStart;
        public int EndStop;
        public bool Shadow;
        public int Animate;
        public int Opacity;

        public PreFrameLine()
        {
            Direction = 0;
            Width = 0;
            TheColor = Color.Black;
            EndStart = 0;
            EndStop = 0;
            Shadow = false;
            Animate = 0;
            Opacity = 255;
        }

        public override string Type
        {
            get { return "Line"; }
        }

        public new int Version
        {
            get { return 1; }
        }

        public override void FileOut(FileStream f)
        {
            base.FileOut(f);
            ByteStream.PutByte(f, Convert.ToByte(Version));
            ByteStream.PutByte(f, Convert.ToByte(Direction));
            ByteStream.PutByte(f, Convert.ToByte(Width));
            ByteStream.PutInt32(f, TheColor.ToArgb());
            ByteStream.PutByte(f, Convert.ToByte(EndStart));
            ByteStream.PutByte(f, Convert.ToByte(EndStop));
            if (Shadow == true)
            {
                ByteStream.PutByte(f, Convert.ToByte(255));
            }
            else
            {
                ByteStream.PutByte(f, Convert.ToByte(0));
            }
            ByteStream.PutByte(f, Convert.ToByte(Animate));
            ByteStream.PutInt16(f, Convert.ToInt16(Opacity));
        }

        public override void FileIn(FileStream f)
        {
            base.FileIn(f);
            int v = ByteStream.GetByte(f);
            if (v > Version)
            {
                throw new Exception("Library.PreFrameLine.FileIn - Updated version required");
            }
            // Direction and the cap styles are clamped on load; Width is stored as read.
            Direction = Math.Min(8, Math.Max(0, (int)ByteStream.GetByte(f)));
            Width = ByteStream.GetByte(f);
            TheColor = Color.FromArgb(ByteStream.GetInt32(f));
            EndStart = Math.Min(2, Math.Max(0, (int)ByteStream.GetByte(f)));
            EndStop = Math.Min(2, Math.Max(0, (int)ByteStream.GetByte(f)));
            if (ByteStream.GetByte(f) == 0)
            {
                Shadow = false;
            }
            else
            {
                Shadow = true;
            }
            // 0 none, 1 fade, 2 grow from the middle, 3 grow from the start point.
            Animate = Math.Min(3, Math.Max(0, (int)ByteStream.GetByte(f)));

            if (v > 0)
            {
                Opacity = ByteStream.GetInt16(f) % 256;
            }
        }

        public override void Import(object data)
        {
            base.Import(data);
            PreFrameLine P = (PreFrameLine)data;
            Direction = P.Direction;
            Width = P.Width;
            TheColor = P.TheColor;
            EndStart = P.EndStart;
            EndStop = P.EndStop;
            Shadow = P.Shadow;
            Animate = P.Animate;
            Opacity = P.Opacity;
        }

        /// <summary>
        /// Same step scheme as the mat: false while animation frames remain, true when drawn in
        /// full.
        /// </summary>
        public override bool Paint(Graphics g, Size p_size, int step)
        {
            bool done = true;
            if (Direction > 0)
            {
                int x = my_area.X * p_size.Width / 1000;
                int y = my_area.Y * p_size.Height / 1000;
                int w = my_area.Width * p_size.Width / 1000;
                int h = my_area.Height * p_size.Height / 1000;
                // Set Points //
                Point p0 = Point.Empty;
                Point p1 = Point.Empty;
                // p0 is the start and p1 the end: 1 runs down the center, 3 right to left through
                // the middle, 5 up the center, 7 left to right; 2, 4, 6 and 8 are the diagonals
                // from top-right, bottom-right, bottom-left and top-left.
                switch (Direction)
                {
                    case 1:
                        {
                            p0.X = x + (w >> 1);
                            p0.Y = y;
                            p1.X = x + (w >> 1);
                            p1.Y = y + h;
                            break;
                        }
                    case 2:
                        {
                            p0.X = x + w;
                            p0.Y = y;
                            p1.X = x;
                            p1.Y = y + h;
                            break;
                        }
                    case 3:
                        {
                            p0.X = x + w;
                            p0.Y = y + (h >> 1);
                            p1.X = x;
                            p1.Y = y + (h >> 1);
                            break;
                        }
                    case 4:
                        {
                            p0.X = x + w;
                            p0.Y = y + h;
                            p1.X = x;
                            p1.Y = y;
                            break;
                        }
                    case 5:
                        {
                            p0.X = x + (w >> 1);
                            p0.Y = y + h;
                            p1.X = x + (w >> 1);
                            p1.Y = y;
                            break;
                        }
                    case 6:
                        {
                            p0.X = x;
                            p0.Y = y + h;
                            p1.X = x + w;
                            p1.Y = y;
                            break;
                        }
                    case 7:
                        {
                            p0.X = x;
                            p0.Y = y + (h >> 1);
                            p1.X = x + w;
                            p1.Y = y + (h >> 1);
                            break;
                        }
                    case 8:
                        {
                            p0.X = x;
                            p0.Y = y;
                            p1.X = x + w;
                            p1.Y = y + h;
                            break;
                        }
                }
                // Set Opacity //
                int o = Opacity;
                // Animate //
                if (step > 0)
                {
                    switch (Animate)
                    {
                        case 1:
                            {
                                if (step < 8)
                                {
                                    o = Opacity * step / 8;
                                    done = false;
                                }
                                break;
                            }
                        case 2:
                            {
                                if (step < 9)
                                {
                                    double[] I = new double[8] { 0.1, 0.2, 0.4, 0.7, 0.9, 1.0, 1.05, 0.98 };
                                    // Grows from the midpoint in both directions: dist is half the
                                    // length scaled by the table, so at step 1 a 200-pixel line
                                    // spans 20 pixels.
                                    double dist = I[step - 1] * 0.5F * Math.Sqrt(Math.Pow(p1.X - p0.X, 2) + Math.Pow(p1.Y - p0.Y, 2));
                                    double angle = GetTheAngle(p0, p1);
                                    int mx = (p0.X + p1.X) >> 1;
                                    int my = (p0.Y + p1.Y) >> 1;
                                    p0.X = mx + Convert.ToInt32(dist * Math.Cos(angle + Math.PI));
                                    p0.Y = my + Convert.ToInt32(dist * Math.Sin(angle + Math.PI));
                                    p1.X = mx + Convert.ToInt32(dist * Math.Cos(angle));
                                    p1.Y = my + Convert.ToInt32(dist * Math.Sin(angle));
                                    done = false;
                                }
                                break;
                            }
                        case 3:
                            {
                                if (step < 9)
                                {
                                    double[] I = new double[8] { 0.1, 0.2, 0.4, 0.7, 0.9, 1.0, 1.05, 0.98 };
                                    // Keeps p0 fixed and moves p1 along the line: at step 3 a
                                    // 200-pixel line is drawn 80 pixels long.
                                    double dist = I[step - 1] * Math.Sqrt(Math.Pow(p1.X - p0.X, 2) + Math.Pow(p1.Y - p0.Y, 2));
                                    double angle = GetTheAngle(p0, p1);
                                    p1.X = p0.X + Convert.ToInt32(dist * Math.Cos(angle));
                                    p1.Y = p0.Y + Convert.ToInt32(dist * Math.Sin(angle));
                                    done = false;
                                }
                                break;
                            }
                    }
                }
                // Set Width //
                int s = Math.Max(1, Width * p_size.Height / 1000);
                // Set Color //
                Color c = Color.FromArgb(o, Convert.ToInt32(TheColor.R), Convert.ToInt32(TheColor.G), Convert.ToInt32(TheColor.B));
                // Paint Line //
                Pen p = new Pen(c, Convert.ToSingle(s));
                // Caps are set on both the line pen and the shadow pen so the shadow follows the
                // same ends.
                SetPenCaps(p);
                if (Shadow == true)
                {
                    Color c1 = Color.FromArgb(o >> 3, 0, 0, 0);
                    Pen shadow_pen = new Pen(c1, Convert.ToSingle(s));
                    SetPenCaps(shadow_pen);
                    // The shadow starts about half the pen width down-right of the line, then
                    // three passes step one more pixel each: with s = 4 the offsets are 2, 3 and
                    // 4.
                    int d = (int)((float)s * 0.5F) - 1;
                    Point p2 = p0;
                    p2.Offset(d, d);
                    Point p3 = p1;
                    p3.Offset(d, d);
                    for (int n = 0; n < 3; n++)
                    {
                        p2.Offset(1, 1);
                        p3.Offset(1, 1);
                        g.DrawLine(shadow_pen, p2, p3);
                    }
                    shadow_pen.Dispose();
                }
                g.DrawLine(p, p0, p1);
                p.Dispose();
            }
            return done;
        }

        /// <summary>
        /// Caps follow EndStart and EndStop; 0 leaves the pen's default flat caps.
        /// </summary>
        private void SetPenCaps(Pen p)
        {
            switch (EndStart)
            {
                case 1:
                    {
                        p.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                        break;
                    }
                case 2:
                    {
                        p.StartCap = System.Drawing.Drawing2D.LineCap.Triangle;
                        break;
                    }
            }
            switch (EndStop)
            {
                case 1:
                    {
                        p.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                        break;
                    }
                case 2:
                    {
                        p.EndCap = System.Drawing.Drawing2D.LineCap.Triangle;
                        break;
                    }
            }
        }

        /// <summary>
        /// Returns the direction from a to b in radians in screen coordinates, where y grows
        /// downward; a to (-10, 10) gives atan(-1) + PI = 3PI/4.
        /// </summary>
        private double GetTheAngle(Point a, Point b)
        {
            double d = Convert.ToDouble(b.X - a.X);
            double e = Convert.ToDouble(b.Y - a.Y);
            double angle;
            if (e == 0.0F)
            {
                if (d > 0)
                {
                    angle = 0.0F;
                }
                else
                {
                    angle = Math.PI;
                }
            }
            else
            {
                // A vertical line divides by zero and gives an infinite ratio, which Atan turns
                // into plus or minus PI/2.
                angle = Math.Atan(e / d);
                if (d < 0.0F)
                {
                    angle += Math.PI;
                }
            }
            return angle;
        }

        /// <summary>
        /// Fills a circle of radius w centered on a.
        /// </summary>
        private void Draw_Dot(Graphics g, Color c, int w, Point a)
        {
            Rectangle r = new Rectangle(a.X - w, a.Y - w, w * 2, w * 2);
            SolidBrush b = new SolidBrush(c);
            g.FillEllipse(b, r);
            b.Dispose();
        }

        /// <summary>
        /// Fills a triangle whose corner lies 3w behind a, away from b, and whose other two corners
        /// lie 4w from it, 20 degrees either side of the a-to-b direction.
        /// </summary>
        private void Draw_Arrow(Graphics g, Color c, int w, Point a, Point b)
        {
            double alpha1 = GetTheAngle(a, b);
            double alpha2 = 20.0F * Math.PI / 180.0F;
            double len = Convert.ToDouble(w * 4);
            Point[] pt = new Point[3];
            pt[0].X = a.X + Convert.ToInt32(len * 0.75F * Math.Cos(alpha1 + Math.PI));
            pt[0].Y = a.Y + Convert.ToInt32(len * 0.75F * Math.Sin(alpha1 + Math.PI));
            pt[1].X = pt[0].X + Convert.ToInt32(len * Math.Cos(alpha1 + alpha2));
            pt[1].Y = pt[0].Y + Convert.ToInt32(len * Math.Sin(alpha1 + alpha2));
            pt[2].X = pt[0].X + Convert.ToInt32(len * Math.Cos(alpha1 - alpha2));
            pt[2].Y = pt[0].Y + Convert.ToInt32(len * Math.Sin(alpha1 - alpha2));
            SolidBrush b1 = new SolidBrush(c);
            g.FillPolygon(b1, pt);
            b1.Dispose();
        }
    }
}
