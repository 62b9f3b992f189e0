/*
 * Holds one slide of a show: its background settings, an optional picture held in the show's pool,
 * and an ordered list of PreFrame items, and it saves, loads, copies and renders them. FileOut and
 * FileIn share one byte layout, a version byte followed by the fields and then each frame behind a
 * marker byte and its type name, so the two methods must change together. Import and FileIn
 * rebuild frames by type name and point each at this slide. DrawSlide paints the background, the
 * picture, the show's header and footer images and then the frames into a bitmap sized by the
 * parent show. The Do methods pass editing events to every frame and keep the slide's own pool
 * reference in step.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Text;

namespace Library {
    // An slide in a managed sequence of show slides
    //
    public class PreSlide {
        // The values of Animate: how the player brings the slide in over the last one; 0 shows
        // it at once.
        public class AnimateMode {
            public const int None = 0;
            public const int Fade = 1;
            public const int WeaveOut = 2;
            public const int WeaveIn = 3;
            public const int SlideU = 4;
            public const int SlideUR = 5;
            public const int SlideUL = 6;
            public const int SlideD = 7;
        }

        /// <summary>
        /// Owning show. The constructor leaves it null, and DrawSlide, ImageOn, ImageOff, DoCut and
        /// DoPaste all dereference it, so it must be set before any of them runs.
        /// </summary>
        public PreShow Parent;
        // The slide name
        public string Name;
        /// <summary>
        /// 0 fills with ColorBack, 1 fills with a ColorFrom to ColorTo gradient chosen by FadeMode;
        /// FileIn clamps it to 0..1.
        /// </summary>
        public int BackMode;
        public Color ColorBack;
        /// <summary>
        /// 0 fades top to bottom, 1 left to right, 2 from ColorTo at the edges inwards to ColorFrom
        /// at the centre; FileIn clamps it to 0..2.
        /// </summary>
        public int FadeMode;
        public Color ColorFrom;
        public Color ColorTo;
        /// <summary>
        /// 0 means no picture; 1 tiles it, 2 scales it to fit, 3 draws it at its own size, all
        /// centred; FileIn clamps it to 0..3.
        /// </summary>
        public int ImageMode;
        // The background picture
        public long ImageIndex;
        /// <summary>
        /// Alpha scale for the background picture, 255 opaque and 0 invisible, applied through a
        /// colour matrix in DrawSlide.
        /// </summary>
        public int ImageOpacity;
        /// <summary>
        /// Holds an AnimateMode value; FileIn stores the byte unchecked.
        /// </summary>
        public int Animate;
        public string ExtEnter;
        public string ExtExit;
        public string GoNext;
        /// <summary>
        /// PreFrame items in drawing order; the same order is kept on save, load and copy, and
        /// HitTest returns positions in it.
        /// </summary>
        public ArrayList List;

        public PreSlide() {
            Parent = null;
            Name = String.Empty;
            BackMode = 0;
            ColorBack = Color.White;
            FadeMode = 0;
            ColorFrom = Color.White;
            ColorTo = Color.White;
            ImageMode = 0;
            ImageIndex = 0;
            ImageOpacity = 255;
            Animate = 0;
            ExtEnter = String.Empty;
            ExtExit = String.Empty;
            GoNext = String.Empty;
            List = new ArrayList();
        }

        // Version History
        // ---------------
        // V0: Initial release
        // V1: ExtExit added
        // V2: Image opacity used for background images

        public int Version {
            // Written as the first byte by FileOut. FileIn refuses data with a higher number and
            // uses a lower one to skip fields added later: ExtExit needs 1 or more, ImageOpacity
            // needs 2 or more.
            get {
                return 2;
            }
        }

        // Save the object to disk
        //
        public void FileOut(FileStream f) {
            UTF8Encoding u = new UTF8Encoding();

            // Get version of this implementation
            //
            ByteStream.PutByte(f, (byte) Version);

            // Get object name
            //
            Byte[] b = u.GetBytes(Name);
            // Every string is stored as an Int16 byte count followed by its UTF-8 bytes, and
            // FileIn reads them back the same way.
            int l = b.Length;
            ByteStream.PutInt16(f, (short) l);
            f.Write(b, 0, l);

            // Modes go out as single bytes and colours as their 32-bit ARGB value, so the alpha
            // channel travels with the colour.
            ByteStream.PutByte(f, (byte) BackMode);

            ByteStream.PutInt32(f, ColorBack.ToArgb());

            ByteStream.PutByte(f, (byte) FadeMode);

            ByteStream.PutInt32(f, ColorFrom.ToArgb());
            ByteStream.PutInt32(f, ColorTo.ToArgb());

            ByteStream.PutByte(f, (byte) ImageMode);

            ByteStream.PutInt64(f, ImageIndex);
            // ImageIndex is written even when ImageMode is 0, so the layout is the same for slides
            // with and without a picture.
            ByteStream.PutInt16(f, (short) ImageOpacity);

            ByteStream.PutByte(f, (byte) Animate);

            b = u.GetBytes(ExtEnter);
            l = b.Length;
            ByteStream.PutInt16(f, (short) l);
            f.Write(b, 0, l);

            b = u.GetBytes(ExtExit);
            l = b.Length;
            ByteStream.PutInt16(f, (short) l);
            f.Write(b, 0, l);

            b = u.GetBytes(GoNext);
            l = b.Length;
            ByteStream.PutInt16(f, (short) l);
            f.Write(b, 0, l);

            // The list of frames
            //
            for (int ln = List.Count, n = 0; n < ln; n++) {
                // Indicate next frame
                //
                PreFrame pf = (PreFrame) List[n];
                // Marker byte 1 announces another frame; FileIn stops at the 0 written after the
                // loop and rejects any other value.
                ByteStream.PutByte(f, (byte) 1);

                // The type name goes before the frame's own data because FileIn needs it to pick
                // which PreFrame subclass to create before that subclass reads its fields.
                b = u.GetBytes(pf.Type);
                l = b.Length;
                ByteStream.PutInt16(f, (short) l);
                f.Write(b, 0, l);

                // Save frame
                //
                pf.FileOut(f);
            }

            // Indicate end of list
            //
            ByteStream.PutByte(f, (byte) 0);
        }

        // Load the object from disk
        //
        public void FileIn(FileStream f) {
            UTF8Encoding u = new UTF8Encoding();

            // Find out about the data
            //
            int v = (int) ByteStream.GetByte(f);
            // Data from a newer layout would hold fields this code cannot place, so loading stops
            // here rather than misreading the rest of the stream.
            if (v > Version) {
                throw new Exception("Library.PreSlide.FileIn - Updated version required");
            }

            // Get object name
            //
            int l = (int) ByteStream.GetInt16(f);
            Byte[] b = new Byte[l];
            f.Read(b, 0, l);
            Name = u.GetString(b, 0, l);

            // Out-of-range modes are clamped instead of rejected, so a stored 5 becomes 1 and
            // DrawSlide always meets a case it handles.
            BackMode = Math.Min(1, Math.Max(0, (int) ByteStream.GetByte(f)));

            ColorBack = Color.FromArgb(ByteStream.GetInt32(f));

            FadeMode = Math.Min(2, Math.Max(0, (int) ByteStream.GetByte(f)));

            ColorFrom = Color.FromArgb(ByteStream.GetInt32(f));
            ColorTo = Color.FromArgb(ByteStream.GetInt32(f));

            ImageMode = Math.Min(3, Math.Max(0, (int) ByteStream.GetByte(f)));

            ImageIndex = ByteStream.GetInt64(f);
            if (v > 1) {
                // Only layout 2 and later carry opacity. For older data ImageOpacity keeps its
                // current value, 255 on a freshly built slide. The modulo keeps a stored 300 at
                // 44.
                ImageOpacity = (int) (ByteStream.GetInt16(f) % 256);
            }

            Animate = (int) ByteStream.GetByte(f);

            l = (int) ByteStream.GetInt16(f);
            b = new Byte[l];
            f.Read(b, 0, l);
            ExtEnter = u.GetString(b, 0, l);

            // ExtExit exists only from layout 1 on; version 0 data leaves the field as it was.
            if (v > 0) {
                l = (int) ByteStream.GetInt16(f);
                b = new Byte[l];
                f.Read(b, 0, l);
                ExtExit = u.GetString(b, 0, l);
            }

            l = (int) ByteStream.GetInt16(f);
            b = new Byte[l];
            f.Read(b, 0, l);
            GoNext = u.GetString(b, 0, l);

            // The list of frames
            //
            List.Clear();
            bool stop = false;
            while (!stop) {
                string s;
                PreFrameMat m;
                PreFrameLine p;
                PreFrameText t;
                PreFrameImage i;
                PreFrameFile e;
                PreFrameGraph g;
                PreFrameCheck z;
                PreFrameRadio r;
                PreFrameEdit y;
                PreFrameNumber n;
                PreFrameList l1;
                PreFrameLink l2;

                // Each pass reads one marker: 0 ends the list, 1 is followed by a type name and a
                // frame, and any other byte means the stream is out of step and is reported as an
                // error.
                byte c = ByteStream.GetByte(f);
                switch (c) {
                    case 0:
                        stop = true;
                        break;

                    case 1:
                        l = (int) ByteStream.GetInt16(f);
                        b = new Byte[l];
                        f.Read(b, 0, l);
                        s = u.GetString(b, 0, l);

                        switch (s) {
                            case "Mat":
                                m = new PreFrameMat();
                                // Parent is set before FileIn so the frame can reach this slide,
                                // and through it the show, while it loads.
                                m.Parent = this;
                                m.FileIn(f);
                                List.Add(m);
                                break;

                            case "Line":
                                p = new PreFrameLine();
                                p.Parent = this;
                                p.FileIn(f);
                                List.Add(p);
                                break;

                            case "Text":
                                t = new PreFrameText();
                                t.Parent = this;
                                t.FileIn(f);
                                List.Add(t);
                                break;

                            case "Image":
                                i = new PreFrameImage();
                                i.Parent = this;
                                i.FileIn(f);
                                List.Add(i);
                                break;

                            case "File":
                                e = new PreFrameFile();
                                e.Parent = this;
                                e.FileIn(f);
                                List.Add(e);
                                break;

                            case "Graph":
                                g = new PreFrameGraph();
                                g.Parent = this;
                                g.FileIn(f);
                                List.Add(g);
                                break;

                            case "Check":
                                z = new PreFrameCheck();
                                z.Parent = this;
                                z.FileIn(f);
                                List.Add(z);
                                break;

                            case "Radio":
                                r = new PreFrameRadio();
                                r.Parent = this;
                                r.FileIn(f);
                                List.Add(r);
                                break;

                            case "Edit":
                                y = new PreFrameEdit();
                                y.Parent = this;
                                y.FileIn(f);
                                List.Add(y);
                                break;

                            case "Number":
                                n = new PreFrameNumber();
                                n.Parent = this;
                                n.FileIn(f);
                                List.Add(n);
                                break;

                            case "List":
                                l1 = new PreFrameList();
                                l1.Parent = this;
                                l1.FileIn(f);
                                List.Add(l1);
                                break;

                            case "Hyperlink":
                                l2 = new PreFrameLink();
                                l2.Parent = this;
                                l2.FileIn(f);
                                List.Add(l2);
                                break;

                            default:
                                // An unknown name cannot be skipped because its data length is not
                                // known here, so the whole load fails.
                                throw new Exception("Library.PreSlide.FileIn - Unknown list item \"" + s + "\"");
                        }

                        break;

                    default:
                        throw new Exception("Library.PreSlide.FileIn - Unknown record type");
                }
            }
        }

        // Copy in an object
        //
        public void Import(PreSlide d) {
            // Strings are copied and colours and numbers assigned; Parent is not copied, so the
            // slide keeps its own owner. ImageIndex is copied as a number only, and nothing in
            // Import calls the pool.
            Name = String.Copy(d.Name);
            BackMode = d.BackMode;
            ColorBack = d.ColorBack;
            FadeMode = d.FadeMode;
            ColorFrom = d.ColorFrom;
            ColorTo = d.ColorTo;
            ImageMode = d.ImageMode;
            ImageIndex = d.ImageIndex;
            ImageOpacity = d.ImageOpacity;
            Animate = d.Animate;
            ExtEnter = String.Copy(d.ExtEnter);
            ExtExit = String.Copy(d.ExtExit);
            GoNext = String.Copy(d.GoNext);

            // The list of frames
            //
            List.Clear();
            for (int ln = d.List.Count, n = 0; n < ln; n++) {
                // Creat frame to match type
                //
                string s = ((PreFrame) d.List[n]).Type;
                switch (s) {
                    case "Mat":
                        PreFrameMat m = new PreFrameMat();
                        m.Parent = this;
                        // Import on each new frame receives the source entry as a plain list
                        // element and is given this slide as Parent first.
                        m.Import(d.List[n]);
                        List.Add(m);
                        break;

                    case "Line":
                        PreFrameLine p = new PreFrameLine();
                        p.Parent = this;
                        p.Import(d.List[n]);
                        List.Add(p);
                        break;

                    case "Text":
                        PreFrameText t = new PreFrameText();
                        t.Parent = this;
                        t.Import(d.List[n]);
                        List.Add(t);
                        break;

                    case "Image":
                        PreFrameImage i = new PreFrameImage();
                        i.Parent = this;
                        i.Import(d.List[n]);
                        List.Add(i);
                        break;

                    case "File":
                        PreFrameFile e = new PreFrameFile();
                        e.Parent = this;
                        e.Import(d.List[n]);
                        List.Add(e);
                        break;

                    case "Graph":
                        PreFrameGraph g = new PreFrameGraph();
                        g.Parent = this;
                        g.Import(d.List[n]);
                        List.Add(g);
                        break;

                    case "Check":
                        PreFrameCheck z = new PreFrameCheck();
                        z.Parent = this;
                        z.Import(d.List[n]);
                        List.Add(z);
                        break;

                    case "Radio":
                        PreFrameRadio r = new PreFrameRadio();
                        r.Parent = this;
                        r.Import(d.List[n]);
                        List.Add(r);
                        break;

                    case "Edit":
                        PreFrameEdit y = new PreFrameEdit();
                        y.Parent = this;
                        y.Import(d.List[n]);
                        List.Add(y);
                        break;

                    case "Number":
                        PreFrameNumber l = new PreFrameNumber();
                        l.Parent = this;
                        l.Import(d.List[n]);
                        List.Add(l);
                        break;

                    case "List":
                        PreFrameList l1 = new PreFrameList();
                        l1.Parent = this;
                        l1.Import(d.List[n]);
                        List.Add(l1);
                        break;

                    case "Hyperlink":
                        PreFrameLink l2 = new PreFrameLink();
                        l2.Parent = this;
                        l2.Import(d.List[n]);
                        List.Add(l2);
                        break;

                    default:
                        throw new Exception("Library.PreSlide.Import - Unknown list item \"" + s + "\"");
                }
            }
        }

        // Draw this slide into a new bitmap
        //
        public Bitmap DrawSlide(Size cs, SlideMode m) {
            int i, k, n;
            int wi = 0;
            int ht = 0;
            // The parent show turns the canvas size cs into the slide's pixel width and height,
            // and the bitmap and all later positions use those two values.
            Parent.GetSize(cs, ref wi, ref ht);
            Bitmap b = new Bitmap(wi, ht);
            Graphics g = Graphics.FromImage(b);

            // Only preview and template rendering get antialiased shapes, bilinear scaling and
            // smoothed text; other modes keep the Graphics defaults.
            switch (m) {
                case SlideMode.MakePreview:
                case SlideMode.MakeTemplate:
                	g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                	g.TextRenderingHint = TextRenderingHint.AntiAlias;
                    break;
            }

            switch (BackMode) {
                case 0:
                    // Clear with flat color
                    //
                    SolidBrush br = new SolidBrush(ColorBack);
                    g.FillRectangle(br, 0, 0, wi, ht);
                    br.Dispose();
                    break;

                case 1:
                    // Clear with gradient color
                    //
                    const int BS = 64;

                    int r1;
                    int g1;
                    int b1;
                    int x1;
                    int x2;
                    int y1;
                    int y2;
                    int cw;
                    int ch;
                    int wh;
                    int ew;
                    int eh;
                    int w1;
                    int w2;

                    switch (FadeMode) {
                        case 0:
                            // Fade down
                            for (i = 0; i < BS; i++) {
                                // Channel value for step i is From plus (To minus From) times i/64
                                // in integer maths; with From.R 0 and To.R 255, step 32 gives 127.
                                // The last step, 63, stops short of To.
                                r1 = ColorFrom.R + (ColorTo.R - ColorFrom.R) * i / BS;
                                g1 = ColorFrom.G + (ColorTo.G - ColorFrom.G) * i / BS;
                                b1 = ColorFrom.B + (ColorTo.B - ColorFrom.B) * i / BS;
                                br = new SolidBrush(Color.FromArgb(r1, g1, b1));
                                // Band i starts at ht*i/64; with ht 600, band 1 starts at 9 and
                                // band 2 at 18.
                                y1 = ht * i / BS;
                                y2 = ht * (i + 1) / BS;
                                g.FillRectangle(br, 0, y1, wi, y2);
                                br.Dispose();
                            }
                            break;

                        case 1:
                            // Fade right
                            for (i = 0; i < BS; i++) {
                                r1 = ColorFrom.R + (ColorTo.R - ColorFrom.R) * i / BS;
			                    g1 = ColorFrom.G + (ColorTo.G - ColorFrom.G) * i / BS;
			                    b1 = ColorFrom.B + (ColorTo.B - ColorFrom.B) * i / BS;
                                br = new SolidBrush(Color.FromArgb(r1, g1, b1));
                                x1 = wi * i / BS;
                                x2 = wi * (i + 1) / BS;
			                    g.FillRectangle(br, x1, 0, x2, ht);
                                br.Dispose();
                            }
                            break;

                        case 2:
                            // Fade out
                            cw = wi / 2 + 1;
                            ch = ht / 2 + 1;
                            wh = (int) Math.Sqrt(cw * cw + ch * ch);
			                ew = wh * 2 * 4 / 3;
			                eh = wh * 2;
                            for (i = 0; i < BS; i++) {
                                // Colours run from ColorTo at i 0 towards ColorFrom, while each
                                // ellipse shrinks by 1/64 of the largest, so smaller ellipses are
                                // painted over larger ones and ColorFrom ends up near the centre.
                                r1 = ColorTo.R + (ColorFrom.R - ColorTo.R) * i / BS;
			                    g1 = ColorTo.G + (ColorFrom.G - ColorTo.G) * i / BS;
			                    b1 = ColorTo.B + (ColorFrom.B - ColorTo.B) * i / BS;
                                br = new SolidBrush(Color.FromArgb(r1, g1, b1));
                                w1 = ew * (BS - i) / BS;
                                w2 = eh * (BS - i) / BS;
                                g.FillEllipse(br, cw - w1 / 2, ch - w2 / 2, w1, w2);
                                br.Dispose();
                            }
                            break;
                    }
                    break;
            }

            if (ImageMode > 0) {
                // Overlay the slide background picture
                //
                ColorMatrix sm = new ColorMatrix();
                sm.Matrix00 = 1.0f;
                sm.Matrix11 = 1.0f;
                sm.Matrix22 = 1.0f;
                // Matrix33 scales the alpha channel, so ImageOpacity 128 draws the picture at
                // about half strength; the other diagonal entries leave colour unchanged.
                sm.Matrix33 = (float) ImageOpacity / 255.0f;
                sm.Matrix44 = 1.0f;

                ImageAttributes ia = new ImageAttributes();
                ia.SetColorMatrix(sm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                
                Bitmap bx = Parent.Pool.ItemGet(ImageIndex);
                Bitmap by = null;
                switch (ImageMode) {
                    case 1:
                        // Clear with tiled background picture
                        //
                        by = new Bitmap(wi, ht);
                        Graphics gz = Graphics.FromImage(by);
                        int x = 0;
                        int y = 0;
                        bool stop = false;
                        do {
                            gz.DrawImage(bx, x, y);
                            x = x + bx.Size.Width;
                            if (x > wi) {
                                x = 0;
                                y = y + bx.Size.Height;
                                if (y > ht) {
                                    stop = true;
                                }
                            }
                        } while (!stop);
                        gz.Dispose();
                        break;

                    case 2:
                        // Clear with fit picture
                        //
                        float fx = (float) wi / (float) ht;
                        float fy = (float) bx.Size.Width / (float) bx.Size.Height;

                        int w, h;
                        if (fy > fx) {
                            w = wi;
                            h = (int) (wi / fy);
                        } else {
                            w = (int) (ht * fy);
                            h = ht;
                        }

                        by = new Bitmap(w, h);
                        Graphics gy = Graphics.FromImage(by);
                        gy.DrawImage(bx, new Rectangle(0, 0, w, h));
                        gy.Dispose();
                        break;

                    case 3:
                        // Clear with plain background picture
                        //
                        by = new Bitmap(bx);
                        break;
                }

                // The result is centred: a tiled image matches the slide so sits at 0,0, while a
                // plain picture larger than the slide gets a negative offset and loses equal
                // margins on each side.
                Rectangle rs = new Rectangle((wi - by.Width) / 2, (ht - by.Height) / 2, by.Width, by.Height);
                g.DrawImage(by, rs, 0, 0, rs.Width, rs.Height, GraphicsUnit.Pixel, ia);

                by.Dispose();
            }

            if (Parent.HeadMode > 0) {
                // Overlay the show header image
                //
                ColorMatrix hm = new ColorMatrix();
                hm.Matrix00 = 1.0f;
                hm.Matrix11 = 1.0f;
                hm.Matrix22 = 1.0f;
                hm.Matrix33 = (float) Parent.HeadOpacity / 255.0f;
                hm.Matrix44 = 1.0f;

                ImageAttributes ha = new ImageAttributes();
                ha.SetColorMatrix(hm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                
                Bitmap bh = Parent.Pool.ItemGet(Parent.HeadIndex);
                // HeadSize is in thousandths of the slide height; with ht 600 and HeadSize 100 the
                // header is 60 pixels high, and a 200 by 50 image becomes 240 wide to keep its
                // shape.
                int hw = ht * Parent.HeadSize / 1000;
                int wx = hw * bh.Size.Width / bh.Size.Height;
                int hx = 0;
                int wy;
                // Mode 2 centres the header, 3 pushes it to the right edge, and 1 or any other
                // positive value puts it at the left.
                switch (Parent.HeadMode) {
                    case 2:
                        // Centered
                        wy = (wi - wx) / 2;
                        break;

                    case 3:
                        // Right Justified
                        wy = wi - wx;
                        break;

                    default:
                        // Left justified
                        wy = 0;
                        break;
                }

                g.DrawImage(bh, new Rectangle(wy, hx, wx, hw), 0, 0, bh.Width, bh.Height, GraphicsUnit.Pixel, ha);
            }

            if (Parent.FootMode > 0) {
                // Overlay the show footer image
                //
                ColorMatrix fm = new ColorMatrix();
                fm.Matrix00 = 1.0f;
                fm.Matrix11 = 1.0f;
                fm.Matrix22 = 1.0f;
                fm.Matrix33 = (float) Parent.FootOpacity / 255.0f;
                fm.Matrix44 = 1.0f;

                ImageAttributes fa = new ImageAttributes();
                fa.SetColorMatrix(fm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
                
                Bitmap bf = Parent.Pool.ItemGet(Parent.FootIndex);
                int hw = ht * Parent.FootSize / 1000;
                int wx = hw * bf.Size.Width / bf.Size.Height;
                // The footer is sized like the header but from FootSize, and its top is placed so
                // that its bottom edge meets the bottom of the slide.
                int hx = ht - hw;
                int wy;
                switch (Parent.FootMode) {
                    case 2:
                        // Centered
                        wy = (wi - wx) / 2;
                        break;

                    case 3:
                        // Right Justified
                        wy = wi - wx;
                        break;

                    default:
                        // Left justified
                        wy = 0;
                        break;
                }

                g.DrawImage(bf, new Rectangle(wy, hx, wx, hw), 0, 0, bf.Width, bf.Height, GraphicsUnit.Pixel, fa);
            }

            // Draw in all the background items
            //
            PreFrame f;

            n = List.Count;
            i = 0;
            // Frames with Stamp set are drawn in every mode, in list order, before any others.
            for (k = 0; k < n; k++) {
                f = (PreFrame) List[k];
                if (f.Stamp) {
                    f.Paint(g, b.Size, i);
                }
            }

            // Draw in all the foreground items if no stampometer
            //
            switch (m) {
                // Only previews add the frames without Stamp, so template and other renders hold
                // just the background and stamped frames.
                case SlideMode.MakePreview:
                    for (k = 0; k < n; k++) {
                        f = (PreFrame) List[k];
                        if (!f.Stamp) {
                            f.Paint(g, b.Size, i);
                        }
                    }
                    break;
            }

            // Done, return the bitmap to the caller
            //
            g.Dispose();
            return b;
        }

        // Do a hit test on the object and return it's index
        //
        public int HitTest(int tx, int ty) {
            // Every frame is tested and a later match overwrites an earlier one, so the highest
            // list index containing the point wins; -1 means no frame was hit.
            int z = -1;
            for (int ln = List.Count, n = 0; n < ln; n++) {
                PreFrame f = (PreFrame) List[n];
                if (f.Area.Contains(tx, ty)) {
                    z = n;
                }
            }
            return (z);
        }

        // Do on a cut operation
        //
        public void DoCut() {
            // Frames are told first, then the slide releases its own picture from the pool, but
            // only when a picture is attached.
            for (int ln = List.Count, n = 0; n < ln; n++) {
                PreFrame f = (PreFrame) List[n];
                f.DoCut();
            }
            if (ImageMode > 0) {
                Parent.Pool.ItemOut(ImageIndex);
            }
        }

        // Do on a paste operation
        //
        public void DoPaste() {
            // Mirrors DoCut: each frame handles the paste, then the slide asks the pool for its
            // picture again by the same index.
            for (int ln = List.Count, n = 0; n < ln; n++) {
                PreFrame f = (PreFrame) List[n];
                f.DoPaste();
            }
            if (ImageMode > 0) {
                Parent.Pool.ItemCopy(ImageIndex);
            }
        }

        // Update resource index
        //
        public void DoUpdate(long index_from, long index_to) {
            // Moves references from pool index index_from to index_to, in the frames and in the
            // slide's picture when one is attached.
            for (int ln = List.Count, n = 0; n < ln; n++) {
                PreFrame f = (PreFrame) List[n];
                f.DoUpdate(index_from, index_to);
            }
            if ((ImageMode > 0) && (ImageIndex == index_from)) {
                ImageIndex = index_to;
            }
        }

        // Attach an image to the slise
        //
        public void ImageOn(int mode, Bitmap b) {
            // Releasing any earlier picture first keeps the slide from holding two pool entries at
            // once; the new index comes from the pool's ItemIn.
            ImageOff();
            ImageMode = mode;
            ImageIndex = Parent.Pool.ItemIn(b);
        }

        // Attach no image to the slide
        //
        public void ImageOff() {
            // With no picture attached nothing is released, so calling this twice is harmless;
            // otherwise the mode and index reset to 0 after the pool entry is given back.
            if (ImageMode > 0) {
                ImageMode = 0;
                Parent.Pool.ItemOut(ImageIndex);
                ImageIndex = 0;
            }
        }

        // Stop on enter
        //
        public void DoEnter() {
            // Forwards entry to each frame in list order; the slide itself keeps no state for it.
            for (int ln = List.Count, n = 0; n < ln; n++) {
                PreFrame f = (PreFrame) List[n];
                f.DoEnter();
            }
        }

        // Stop on exit
        //
        public void DoExit() {
            // Forwards exit to each frame in list order, the same way DoEnter forwards entry.
            for (int ln = List.Count, n = 0; n < ln; n++) {
                PreFrame f = (PreFrame) List[n];
                f.DoExit();
            }
        }
    }
}
