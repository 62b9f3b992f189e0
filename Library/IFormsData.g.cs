using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Media;


namespace Library
{
    // This is the string data class for an iForms document object

    public class IFormsDataString : IFormsData
    {
        // Members

        string my_fname;
        int my_fsize;
        bool my_bold;
        bool my_under;
        bool my_italic;
        Color my_color;
        int my_opacity;
        int my_align;
        string my_text;
        ArrayList my_draw;

        // Construction

        public IFormsDataString()
        {
            my_fname = "Microsoft Sans Serif";
            my_fsize = 12;
            my_bold = false;
            my_under = false;
            my_italic = false;
            my_color = Color.Black;
            my_opacity = 255;
            my_align = (int)EState.Left;
            my_text = String.Empty;
            my_draw = new ArrayList();
        }

        // Properties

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

        public FontStyle FontStyle
        {
            get
            {
                FontStyle s = 0;
                if (my_bold)
                    s |= FontStyle.Bold;
                if (my_under)
                    s |= FontStyle.Underline;
                if (my_italic)
                    s |= FontStyle.Italic;
                return s;
            }
            set
            {
                FontStyle s = value;
                my_bold = false;
                my_under = false;
                my_italic = false;
                int b = (int)s & (int)FontStyle.Bold;
                s = (FontStyle)b;
                if (b == (int)FontStyle.Bold)
                    my_bold = true;
                int u = (int)value & (int)FontStyle.Underline;
                s = (FontStyle)u;
                if (u == (int)FontStyle.Underline)
                    my_under = true;
                int i = (int)value & (int)FontStyle.Italic;
                s = (FontStyle)i;
                if (i == (int)FontStyle.Italic)
                    my_italic = true;
            }
        }
        public Color TheColor
        {
            get { return my_color; }
            set { my_color = value; }
        }
        public int Opacity
        {
            get { return my_opacity; }
            set { my_opacity = value; }
        }
        public int Align
        {
            get { return my_align; }
            set { my_align = value; }
        }
        public string Text
        {
            get { return my_text; }
            set { my_text = value; Design(); }
        }

        public override string Scripts
        {
            get
            {
                string s = String.Empty;
                return s;
            }
        }
        public override string Status
        {
            get
            {
                string s = string.Empty;
                return s;
            }
        }
        public override string Type
        {
            get { return "String"; }
        }
        public override int Mode
        {
            get { return (int)EMode.String; }
        }
        public override bool Track
        {
            get
            {
                bool b = false;
                if (Parent.Parent.Design)
                    b = true;
                return b;
            }
        }

        // Methods

        public override string ToString()
        {
            return Text;
        }
        public override void FileOut(System.IO.FileStream f)
        {
            base.FileOut(f);
            UTF8Encoding u = new UTF8Encoding();
            ByteStream.PutByte(f, (byte)0); // Version
            byte[] b = u.GetBytes(FontName);
            int n = b.Length;
            ByteStream.PutInt16(f, (short)n);
            f.Write(b, 0, n);
            ByteStream.PutByte(f, (byte)FontSize);
            if (IsBold) ByteStream.PutByte(f, (byte)0xff);
            else ByteStream.PutByte(f, 0);
            if (IsUnder) ByteStream.PutByte(f, (byte)0xff);
            else ByteStream.PutByte(f, 0);
            if (IsItalic) ByteStream.PutByte(f, (byte)0xff);
            else ByteStream.PutByte(f, 0);
            ByteStream.PutInt32(f, TheColor.ToArgb());
            ByteStream.PutInt16(f, (short)Opacity);
            ByteStream.PutByte(f, (byte)Align);
            b = u.GetBytes(Text);
            n = b.Length;
            ByteStream.PutInt16(f, (short)n);
            f.Write(b, 0, n);
        }
        public override void FileIn(System.IO.FileStream f)
        {
            base.FileIn(f);
            UTF8Encoding u = new UTF8Encoding();
            ByteStream.GetByte(f);
            byte[] b;
            int n = ByteStream.GetInt16(f);
            b = new byte[n];
            f.Read(b, 0, n);
            FontName = u.GetString(b, 0, n);
            FontSize = ByteStream.GetByte(f);
            if (ByteStream.GetByte(f) == 0) IsBold = false;
            else IsBold = true;
            if (ByteStream.GetByte(f) == 0) IsUnder = false;
            else IsUnder = true;
            if (ByteStream.GetByte(f) == 0) IsItalic = false;
            else IsItalic = true;
            TheColor = System.Drawing.Color.FromArgb(ByteStream.GetInt32(f));
            Opacity = ByteStream.GetInt16(f) % 256;
            Align = ByteStream.GetByte(f);
            n = ByteStream.GetInt16(f);
            b = new byte[n];
            f.Read(b, 0, n);
            Text = u.GetString(b, 0, n);
        }
        public override void DataOut(System.Xml.XmlElement e)
        {
            base.DataOut(e);
            e.SetAttribute("Text", Text);
        }
        public override void DataIn(System.Xml.XmlElement e)
        {
            base.DataIn(e);
            if (e.HasAttribute("Text"))
                Text = e.GetAttribute("Text");
        }
        public override object PropGet(string n)
        {
            object o = null;
            switch (n.Trim().ToUpper())
            {
                case "TEXT":
                    o = Text;
                    break;
                default:
                    o = base.PropGet(n);
                    break;
            }
            return o;
        }
        public override bool PropSet(string n, object data)
        {
            bool b = false;
            string S = "Property \"" + n.Trim() + "\"";
            string s;
            switch (n.Trim().ToUpper())
            {
                case "TEXT":
                    if (data == null) data = String.Empty;
                    if (data is string)
                    {
                        s = (string)data;
                        b = true;
                        if (Text != s)
                        {
                            Text = s;
                            Parent.Parent.Dirty = true;
                        }
                    }
                    else
                        throw new Exception(S + " type mismatch");
                    break;
                default:
                    b = base.PropSet(n, data);
                    break;
            }
            return b;
        }

        public override void Import(object data)
        {
            base.Import(data);
            IFormsDataString s = (IFormsDataString)data;
            FontName = String.Copy(s.FontName);
            FontSize = s.FontSize;
            IsBold = s.IsBold;
            IsUnder = s.IsUnder;
            IsItalic = s.IsItalic;
            TheColor = s.TheColor;
            Opacity = s.Opacity;
            Align = s.Align;
            Text = s.Text;
        }

        public override void ToCanvas(Canvas c)
        {
            if (my_text.Length > 0)
            {
                // save the current font properties
                string wf = c.FontName;
                int ws = c.FontSize;
                bool wb = c.FontBold;
                bool wu = c.FontUnder;
                bool wi = c.FontItalic;
                Color wc = c.ColorOfText;
                // set new font properties
                c.FontName = FontName;
                c.FontSize = FontSize;
                c.FontBold = IsBold;
                c.FontUnder = IsUnder;
                c.FontItalic = IsItalic;
                c.ColorOfText = Color.FromArgb(Opacity, TheColor);
                int x = Area.Left;
                int y = Area.Top;
                int m = my_draw.Count;
                for (int i = 0; i < m; i++)
                {
                    DrawItem d = (DrawItem)my_draw[i];
                    c.CursorX = x;
                    c.CursorY = y;
                    switch (Align)
                    {
                        case (int)EState.Center:
                            c.CursorX = x + (Area.Width - c.Measure(d.text).Width) / 2;
                            break;
                        case (int)EState.Right:
                            c.CursorX = x + (Area.Width - c.Measure(d.text).Width);
                            break;
                    }
                    c.PutText(d.text);
                    y += FontSize * 20;
                }
                // restore the current font properties
                c.FontName = wf;
                c.FontSize = ws;
                c.FontBold = wb;
                c.FontUnder = wu;
                c.FontItalic = wi;
                c.ColorOfText = wc;
            }
        }
        public override void Paint(int rx, int ry, Graphics gview)
        {
            if (my_text.Length > 0)
            {
                Color c = Color.FromArgb(Opacity, TheColor);
                SolidBrush sb = new SolidBrush(c);
                float f = (float)FontSize * (float)ry / 72F;
                Font n = new Font(FontName, f, FontStyle, GraphicsUnit.Pixel);
                int x = Area.Left * rx / 1440;
                int y = Area.Top * ry / 1440;
                int m = my_draw.Count;
                for (int i = 0; i < m; i++)
                {
                    DrawItem d = (DrawItem)my_draw[i];
                    int a = 0;
                    switch (Align)
                    {
                        case (int)EState.Center:
                            a = (Area.Width - d.size) / 2;
                            break;
                        case (int)EState.Right:
                            a = Area.Width - d.size;
                            break;
                    }
                    gview.DrawString(d.text, n, sb, x + a * rx / 1440, y);
                    y += (int)(f * 1.2F);
                }
                n.Dispose();
                sb.Dispose();
            }
        }
        public override bool HoverOn()
        {
            return false;
        }

        // Helper Methods

        protected override void Design()
        { // Redesigns the state string data into a list of strings around the fields based upon the flow properties
            Bitmap b = new Bitmap(1, 1);
            Graphics g = Graphics.FromImage(b);
            my_draw.Clear();
            float f = (float)FontSize * 96F / 72F;
            // do the incredibly lame GDI measure hack
            f *= 1.05F;
            int h = (int)(f * 1.2F) * 1440 / 96;
            Font n = new Font(FontName, f, FontStyle, GraphicsUnit.Pixel);
            int y = 0;
            string t = String.Empty;
            int l = my_text.Length;
            for (int i = 0; i < l; i++)
            {
                char c = my_text[i];
                if (c == '\r')
                {
                    y += h;
                    if ((y + h) > my_area.Height)
                        break;
                    my_draw.Add(new DrawItem(t, g, n));
                    t = String.Empty;
                }
                else
                {
                    bool x = false;
                    if (((int)c <= " ".ToCharArray()[0]))
                    {
                        c = ' ';
                        if (t.Length > 0 && t[t.Length - 1] != c)
                            x = true;
                    }
                    else
                        x = true;
                    if (x)
                    {
                        string s = t + c;
                        Size z = (g.MeasureString(s, n, 0, StringFormat.GenericTypographic)).ToSize();
                        int w = (z.Width * 1440 / 96);
                        if ((y + h) > my_area.Height) // Support single line editors without scroll functions
                            break;
                        if (w > my_area.Width)
                        {
                            y += h;
                            if ((y + h) > my_area.Height)
                                break;
                            string r = String.Empty;
                            int k = s.Length;
                            for (; k > 0; k--)
                            {
                                char v = s[k - 1];
                                if (v == ' ')
                                    break;
                            }
                            if (k == 0)
                            {
                                r = t;
                                t = new String(c, 1);
                            }
                            else
                            {
                                r = s.Substring(0, k);
                                t = s.Substring(k);
                            }
                            my_draw.Add(new DrawItem(r, g, n));
                        }
                        else
                            t = s;
                    }
                }
            }
            my_draw.Add(new DrawItem(t, g, n));
            n.Dispose();
            g.Dispose();
            b.Dispose();
        }

        // Types

        protected class DrawItem
        {
            // Members

            public string text;
            public int size;

            public DrawItem()
            {
                text = String.Empty;
                size = 0;
            }
            public DrawItem(string text, Graphics g, Font f)
            {
                this.text = text;
                size = 0;
                if (this.text.Length > 0)
                {
                    Size z = g.MeasureString(this.text, f, 0, StringFormat.GenericTypographic).ToSize();
                    size = z.Width * 1440 / 96;
                }
            }
        }
    }

    // This is the image data class for an iForms document object

    public class IFormsDataImage : IFormsData
    {
        // Members

        Bitmap my_bitmap;

        // Construction

        public IFormsDataImage()
        {
            my_bitmap = null;
        }

        // Properties

        public Bitmap TheBitmap
        {
            get { return my_bitmap; }
            set
            {
                if (my_bitmap != null)
                    my_bitmap.Dispose();
                my_bitmap = value;
            }
        }
        public bool Valid
        {
            get
            {
                bool b = false;
                if (my_bitmap != null)
                    b = true;
                return b;
            }
        }

        public override string Scripts
        {
            get
            {
                string s = String.Empty;
                return s;
            }
        }
        public override string Status
        {
            get
            {
                string s = string.Empty;
                return s;
            }
        }
        public override string Type
        {
            get { return "Image"; }
        }
        public override int Mode
        {
            get { return (int)EMode.String; }
        }
        public override bool Track
        {
            get
            {
                bool b = false;
                if (Parent.Parent.Design)
                    b = true;
                return b;
            }
        }

        // Methods

        public override string ToString()
        {
            return Valid.ToString();
        }
        public override void FileOut(System.IO.FileStream f)
        {
            base.FileOut(f);
            ByteStream.PutByte(f, (byte)0); // Version
            if (Valid)
            {
                ByteStream.PutByte(f, (byte)0xff);
                string n = Path.GetTempFileName();
                Picture.SafeSave(TheBitmap, n, ImageFormat.Png);
                FileStream d;
                d = new FileStream(n, FileMode.Open, FileAccess.Read);
                int l = (int)d.Length;
                byte[] b = new byte[l];
                d.Read(b, 0, l);
                d.Close();
                File.Delete(n);
                ByteStream.PutInt32(f, l);
                f.Write(b, 0, l);
            }
            else
                ByteStream.PutByte(f, (byte)0);
        }
        public override void FileIn(System.IO.FileStream f)
        {
            base.FileIn(f);
            ByteStream.GetByte(f);
            if (ByteStream.GetByte(f) == 0xff)
            {
                byte[] b;
                int n = ByteStream.GetInt32(f);
                b = new byte[n];
                f.Read(b, 0, n);
                string fn = Path.GetTempFileName();
                FileStream d = new FileStream(fn, FileMode.Create, FileAccess.Write);
                d.Write(b, 0, n);
                d.Close();
                TheBitmap = Picture.SafeLoad(fn);
                File.Delete(fn);
            }
        }
        public override void DataOut(System.Xml.XmlElement e)
        {
            base.DataOut(e);
        }
        public override void DataIn(System.Xml.XmlElement e)
        {
            base.DataIn(e);
        }
        public override object PropGet(string n)
        {
            object o = null;
            switch (n.Trim().ToUpper())
            {
                default:
                    o = base.PropGet(n);
                    break;
            }
            return o;
        }
        public override bool PropSet(string n, object data)
        {
            bool b = false;
            switch (n.Trim().ToUpper())
            {
                default:
                    b = base.PropSet(n, data);
                    break;
            }
            return b;
        }

        public override void Import(object data)
        {
            base.Import(data);
            IFormsDataImage o = (IFormsDataImage)data;
            if (o.Valid)
                TheBitmap = new Bitmap(o.TheBitmap);
        }
        public override void ToCanvas(Canvas c)
        {
            if (Valid)
            {
                Rectangle r = GetFrame();
                Bitmap b = new Bitmap(my_bitmap);
                c.PutImage(r.X, r.Y, r.Width, r.Height, b, true);
            }
        }
        public override void Paint(int rx, int ry, Graphics gview)
        {
            if (Valid)
            {
                Rectangle r = GetFrame();
                int x = r.Left * rx / 1440;
                int y = r.Top * ry / 1440;
                int x2 = r.Width * rx / 1440;
                int y2 = r.Height * ry / 1440;
                gview.DrawImage(TheBitmap, x, y, x2, y2);
            }
        }
        public override bool HoverOn()
        {
            return false;
        }

        public override void Free()
        {
            if (my_bitmap != null)
            {
                my_bitmap.Dispose();
                my_bitmap = null;
            }
        }

        // Helper Methods

        protected System.Drawing.Rectangle GetFrame()
        { // Get an ajusted frame for drawing
            Rectangle r = Rectangle.Empty;
            if (Valid)
            {
                // Get original image frame
                int aw = Area.Width;
                int ah = Area.Height;
                int bw = my_bitmap.Width;
                int bh = my_bitmap.Height;
                // Determine which best-fit method to use based on aspect ratios
                float ar1 = (float)aw / (float)ah;
                float ar2 = (float)bw / (float)bh;
                int w = 0;
                int h = 0;
                if (ar1 > ar2)
                {
                    w = (int)((float)ah * ar2);
                    h = ah;
                }
                else
                {
                    w = aw;
                    h = (int)((float)aw / ar2);
                }
                // Determine the shift to center the image
                int x = Area.X + (aw - w) / 2;
                int y = Area.Y + (ah - h) / 2;
                r = new Rectangle(x, y, w, h);
            }
            return r;
        }
    }
}
