/*
 * Shows a Graph kept as bytes in a host variable, centred in the largest 4:3 box that fits the
 * element's area. DoEnter stages the bytes in a temporary file for Graph.FileIn, and DoExit does
 * the reverse through Graph.FileOut, writing the bytes back and dropping both the graph and its
 * cached bitmap. Paint keeps TheImage rendered at the box size, rebuilding it on steps 0 and 1,
 * can fade in over later steps, and draws a grey labelled placeholder while there is no image.
 * When Adjust is set, a click inside the box opens FormGraphView and re-renders after OK. FileOut
 * and FileIn persist only the settings, never the graph itself.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Library
{
    public class PreFrameGraph: PreFrame
    {
        // FIELDS

        public string Variable;     // Name of Variable containing .grf as a bytes
        public bool Adjust;         // Allow the graph to be opened and adjusted on click
        public bool Border;         // Show border
        public bool Shadow;         // Show shadow
        public int Animate;         // Fade in animation (0 = none, 1 = fade in)

        /// <summary>
        /// Set only by DoEnter after a successful load and cleared by DoExit.
        /// </summary>
        public Graph TheGraph;      // The Graph itself
        /// <summary>
        /// Cached render owned by this element; disposed on resize, after the dialog and in DoExit.
        /// </summary>
        public Bitmap TheImage;     // Bitmap of TheGraph at the current size

        // CONSTRUCTOR

        public PreFrameGraph()
        {
            Variable = string.Empty;
            Adjust = false;
            Border = false;
            Shadow = false;
            Animate = 0;

            TheGraph = null;
            TheImage = null;
        }

        // PROPERTIES

        public override string Type
        {
            get { return "Graph"; }
        }

        public int Version
        {
            get { return 0; }
        }

        public override int Mode
        {
            get { return BehaveMode.OnMouseClient; }
        }

        // METHODS

        public override void FileOut(FileStream f)
        {
            base.FileOut(f);

            UTF8Encoding utf8 = new UTF8Encoding();

            // A version byte after the base record lets FileIn reject records newer than this
            // code.
            ByteStream.PutByte(f, (byte)Version);

            byte[] array = utf8.GetBytes(Variable);
            int num = array.Length;

            // The variable name is an Int16 byte count followed by UTF-8 bytes.
            ByteStream.PutInt16(f, (Int16)num);
            f.Write(array, 0, num);

            // Flags are written as 255 or 0; FileIn treats any nonzero byte as true.
            if (Adjust) ByteStream.PutByte(f, 255); else ByteStream.PutByte(f, 0);
            if (Border) ByteStream.PutByte(f, 255); else ByteStream.PutByte(f, 0);
            if (Shadow) ByteStream.PutByte(f, 255); else ByteStream.PutByte(f, 0);

            ByteStream.PutByte(f, (byte)Animate);
        }

        public override void FileIn(FileStream f)
        {
            base.FileIn(f);

            UTF8Encoding utf8 = new UTF8Encoding();

            int ver = (int)ByteStream.GetByte(f);
            if (ver > Version) throw new Exception("Library.PreFrameGraph.FileIn - Updated version required");

            {
                int num = (int)ByteStream.GetInt16(f);
                byte[] array = new byte[num];
                f.Read(array, 0, num);
                Variable = utf8.GetString(array, 0, num);
            }
            if (ByteStream.GetByte(f) == 0) Adjust = false; else Adjust = true;
            if (ByteStream.GetByte(f) == 0) Border = false; else Border = true;
            if (ByteStream.GetByte(f) == 0) Shadow = false; else Shadow = true;
            // Clamped to 0 or 1, e.g. a stored 5 reads back as 1.
            Animate = Math.Min(1, Math.Max(0, (int)ByteStream.GetByte(f)));
        }

        public override void Import(object data)
        {
            base.Import(data);

            PreFrameGraph cf = (PreFrameGraph)data;

            Variable = string.Copy(cf.Variable);
            Adjust = cf.Adjust;
            Border = cf.Border;
            Shadow = cf.Shadow;
            // Only settings are copied; the graph and its bitmap are left as they are.
            Animate = cf.Animate;
        }

        public override void DoEnter()
        {
            if (Variable.Length > 0) if (Parent.Parent.GetObject != null)
            {
                object var = Parent.Parent.GetObject(Variable);
                // Only byte arrays are accepted; any other value leaves TheGraph as it was.
                if (var != null) if (var is byte[])
                {
                    byte[] bytes = (byte[])var;
                    int size = bytes.Length;

                    // Graph.FileIn takes a path, so the bytes are first written to a temporary
                    // file.
                    string temp = Path.GetTempFileName();
                  
                    FileStream f = new FileStream(temp, FileMode.Create, FileAccess.Write);
                    f.Write(bytes, 0, size);
                    f.Close();

                    try
                    {
                        Graph graph = new Graph();
                        graph.FileIn(temp);
                        // Assigned only after a successful load; a failing load is swallowed and
                        // the previous graph stays.
                        TheGraph = graph;
                    }
                    catch { }

                    // Runs whether or not the load succeeded, since the catch swallows the error.
                    File.Delete(temp);
                }
            }
        }

        public override void DoExit()
        {
            if (TheImage != null)
            {
                // Disposed so the next entry renders a fresh bitmap.
                TheImage.Dispose();
                TheImage = null;
            }

            if (TheGraph != null)
            {
                // Mirrors DoEnter: Graph.FileOut writes a temporary file that is read back into
                // bytes.
                string temp = Path.GetTempFileName();
                TheGraph.FileOut(temp);

                FileStream f = new FileStream(temp, FileMode.Open, FileAccess.Read);

                int size = (int)f.Length;

                byte[] bytes = new byte[size];
                f.Read(bytes, 0, size);

                f.Close();

                File.Delete(temp);

                Parent.Parent.SetObject(Variable, bytes);

                // Cleared so the next DoEnter reloads the graph from the variable.
                TheGraph = null;
            }
        }

        public override bool MouseDown(int mx, int my, Control parent, Point p_pos, Size p_size)
        {
            bool change = false;

            if (Adjust)
            {
                int xx = (int)my_area.X * p_size.Width / 1000;
                int yy = (int)my_area.Y * p_size.Height / 1000;
                int ww = (int)my_area.Width * p_size.Width / 1000;
                int hh = (int)my_area.Height * p_size.Height / 1000;

                int width = 0;
                int height = 0;

                // Fits a 4:3 box, e.g. 400x200 gives ratio 2, wider than 1.33, so the box is
                // 266x200 offset 67 px right; 300x300 gives 300x225 offset 37 px down.
                float f1 = (float)ww / (float)hh;
                float f2 = 4.0f / 3.0f;

                if (f1 > f2)
                {
                    width = (int)((float)hh * f2);
                    height = hh;
                }
                else
                {
                    width = ww;
                    height = (int)((float)ww / f2);
                }

                Rectangle area = new Rectangle(xx + (ww - width) / 2, yy + (hh - height) / 2, width, height);

                // Only clicks inside the fitted box open the graph, and only if one is loaded.
                if (area.Contains(mx, my))
                {
                    if (TheGraph != null)
                    {
                        FormGraphView dlg = new FormGraphView();
                        dlg.TheGraph = TheGraph;
                        if (dlg.ShowDialog(parent) == DialogResult.OK)
                        {
                            if (TheImage != null)
                            {
                                TheImage.Dispose();
                                TheImage = null;
                            }

                            // Re-rendered at the box size so the edited graph shows at once; only
                            // this path returns true.
                            TheImage = TheGraph.Draw(width, height);
                            change = true;
                        }
                    }
                }
            }

            return change;
        }

        public override bool Paint(Graphics g, Size p_size, int step)
        {
            bool final = true;

            int xx = (int)(my_area.X * p_size.Width / 1000);
            int yy = (int)(my_area.Y * p_size.Height / 1000);
            int ww = (int)(my_area.Width * p_size.Width / 1000);
            int hh = (int)(my_area.Height * p_size.Height / 1000);

            int width = 0;
            int height = 0;

            float f1 = (float)ww / (float)hh;
            float f2 = 4.0f / 3.0f;

            if (f1 > f2)
            {
                width = (int)((float)hh * f2);
                height = hh;
            }
            else
            {
                width = ww;
                height = (int)((float)ww / f2);
            }

            Rectangle area = new Rectangle(xx + (ww - width) / 2, yy + (hh - height) / 2, width, height);

            // The bitmap is created or resized only on steps 0 and 1; later fade steps reuse it.
            switch (step)
            {
                case 0:
                case 1:

                    if (TheImage != null)
                    {
                        // A bitmap of another size is replaced, e.g. after the parent is resized.
                        if (TheImage.Width != width || TheImage.Height != height)
                        {
                            TheImage.Dispose();
                            TheImage = null;
                            if (TheGraph != null) TheImage = TheGraph.Draw(width, height);
                        }
                    }
                    else
                    {
                        if (TheGraph != null) TheImage = TheGraph.Draw(width, height);
                    }
                    break;
            }

            int alpha = 255;
            float delta = 1.0f;

            // With Animate 1, steps 1 to 7 fade in, e.g. step 4 gives alpha 127 and opacity 0.5,
            // and final stays false until step 8; step 0 draws at full opacity.
            if (step > 0)
            {
                switch (Animate)
                {
                    case 1:
                        if (step < 8)
                        {
                            alpha = 255 * step / 8;
                            delta = 1.0f * step / 8;
                            final = false;
                        }
                        break;
                }
            }

            if (step >= 0)
            {
                if (Shadow)
                {
                    // Shadow offset is 3% of the shorter side; three fills of alpha/8 (31 at full)
                    // shifted one pixel apart soften its edge.
                    int offset = (int)((float)Math.Min(area.Width, area.Height) * 0.03f);

                    Color shadow = Color.FromArgb(alpha / 8, 0, 0, 0);
                    SolidBrush b5 = new SolidBrush(shadow);
                    g.FillRectangle(b5, area.X + offset, area.Y + offset, area.Width, area.Height);
                    g.FillRectangle(b5, area.X + offset + 1, area.Y + offset + 1, area.Width, area.Height);
                    g.FillRectangle(b5, area.X + offset + 2, area.Y + offset + 2, area.Width, area.Height);
                    b5.Dispose();
                }
            }

            if (TheImage != null)
            {
                // create a color matrix object:
                ColorMatrix cm = new ColorMatrix();
                // Identity matrix except Matrix33, which scales the bitmap's alpha by the fade
                // factor.
                cm.Matrix00 = 1.0F;
                cm.Matrix11 = 1.0F;
                cm.Matrix22 = 1.0F;
                cm.Matrix33 = delta;
                cm.Matrix44 = 1.0F;

                // create image attributes:
                ImageAttributes ia = new ImageAttributes();

                // set the color matrix attribute:
                ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                // The bitmap is stretched to the fitted box, though it normally already matches
                // its size.
                g.DrawImage(TheImage, area, 0, 0, TheImage.Width, TheImage.Height, GraphicsUnit.Pixel, ia);
            }
            else
            {
                // Placeholder is a grey box labelled "Graph", plus the quoted variable name when
                // one is set, centred by its measured size.
                Color mid = Color.FromArgb(alpha, 160, 160, 160);
                SolidBrush b1 = new SolidBrush(mid);
                g.FillRectangle(b1, area.X, area.Y, area.Width, area.Height);

                Color fore = Color.FromArgb(alpha, 0, 0, 0);
                SolidBrush b4 = new SolidBrush(fore);
                // Placeholder text height is 1/16 of the box height, at least 1 px for boxes under
                // 16 px high.
                Font font = new Font("Arial", (float)Math.Max(1, area.Height / 16), FontStyle.Regular, GraphicsUnit.Pixel);
                string txt = "Graph";
                if (Variable.Length > 0) txt += " \"" + Variable + "\"";
                Size size = g.MeasureString(txt, font, 0, StringFormat.GenericTypographic).ToSize();
                Draw_Text(g, font, b4, txt, area.X + area.Width / 2 - size.Width / 2, area.Y + area.Height / 2 - size.Height / 2);
                font.Dispose();
                b4.Dispose();

                b1.Dispose();
            }

            if (Border)
            {
                // draw border:
                Color border = Color.FromArgb(alpha, 0, 0, 0);
                // One-pixel border with the same fade alpha as the rest.
                Pen p4 = new Pen(border, 1f);
                g.DrawRectangle(p4, area);
                p4.Dispose();
            }

            return final;
        }
    }
}
