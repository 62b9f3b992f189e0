/*
 * Shows a borderless window that waits on a web service call and, once told the call has timed
 * out, offers to retry or fail. Start centres the window on a point and shows it under an owner
 * form, and Stop takes the window handle down again. The Timeout property switches between a short
 * waiting view with a wait cursor and a taller timed-out view. In the timed-out view, the paint
 * handler draws the elapsed time from DateStart to DateNow, and clicks on the two underlined links
 * raise TimeoutRetry or TimeoutFail.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Library
{
    public class FormProxy : Form
    {
        private Bitmap b_image;
        private DateTime  d_start;
        /// <summary>
        /// Setting either date repaints at once only in the timed-out view, because only that view
        /// draws the elapsed counter. Update forces the paint to happen now instead of waiting for
        /// the message queue.
        /// </summary>
        public DateTime DateStart
        {
            get
            {
                return d_start;
            }
            set
            {
                d_start = value;
                if (timeout)
                {
                    Invalidate();
                    Update();
                }
            }
        }
        private DateTime  d_now;
        public DateTime DateNow
        {
            get
            {
                return d_now;
            }
            set
            {
                d_now = value;
                if (timeout)
                {
                    Invalidate();
                    Update();
                }
            }
        }
        private bool timeout;
        /// <summary>
        /// Setting true grows the window to 264x158 so the text drawn from y=48 down fits below the
        /// 48-pixel waiting view. Setting false shrinks it back and shows the wait cursor. This
        /// setter does not invalidate the window itself.
        /// </summary>
        public bool Timeout
        {
            get
            {
                return timeout;
            }
            set
            {
                timeout = value;
                if (timeout)
                {
                    ClientSize = new Size(264, 158);
                    Cursor = Cursors.Default;
                }
                else
                {
                    Cursor = Cursors.WaitCursor;
                    ClientSize = new Size(264, 48);
                }
            }
        }

        /// <summary>
        /// Link hit areas in client coordinates, computed once in the constructor and used for the
        /// underlines, the hand cursor and the clicks.
        /// </summary>
        private Rectangle mouse_retry, mouse_fail;

        /// <summary>
        /// These backing delegates hold the handlers directly so the mouse-down handler can test
        /// them for null and invoke them.
        /// </summary>
        private EventProxyTimeoutRetry timeoutRetry;
        public event EventProxyTimeoutRetry TimeoutRetry
        {
            add { timeoutRetry += value; }
            remove { timeoutRetry -= value; }
        }
        private EventProxyTimeoutFail timeoutFail;
        public event EventProxyTimeoutFail TimeoutFail
        {
            add { timeoutFail += value; }
            remove { timeoutFail -= value; }
        }

        public FormProxy()
        {
            InitializeComponent();

            // The panel's picture and its reflection fill the 48-pixel waiting view; its art is
            // not in the tree, so it is a blank placeholder of that size.
            b_image = new Bitmap(160, 20);

            // The links of the timed-out view are the words "Click here" of the two lines the
            // paint handler draws at 28,104 and 28,118, measured in the font it draws them in.
            mouse_retry = LinkBounds("\u2022 Click here to retry.", 104);
            mouse_fail = LinkBounds("\u2022 Click here to fail with an error.", 118);
        }

        /// <summary>
        /// Measures only the "Click here" part of a line, with the same font and anti-alias hint
        /// the paint handler uses. The layout box starts at (28, y), so the returned bounds are
        /// already in client coordinates. A 1x1 bitmap supplies a Graphics object without needing a
        /// window handle.
        /// </summary>
        private static Rectangle LinkBounds(string line, int y)
        {
            using (Bitmap b = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(b))
            using (Font f = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point))
            using (StringFormat sf = new StringFormat())
            {
                g.TextRenderingHint = TextRenderingHint.AntiAlias;
                sf.SetMeasurableCharacterRanges(new CharacterRange[] { new CharacterRange(line.IndexOf("Click here"), "Click here".Length) });
                Region[] r = g.MeasureCharacterRanges(line, f, new RectangleF(28, y, 400, 40), sf);
                return Rectangle.Round(r[0].GetBounds(g));
            }
        }

        /// <summary>
        /// Centres the window on (x, y). With no border, Size equals ClientSize, so for the 264x48
        /// waiting view and a point of (500, 300) the top-left corner is at (368, 276). Owner must
        /// be set here before any click, because the mouse-down handler calls Owner.Activate.
        /// </summary>
        public void Start(Form f, int x, int y)
        {
            Owner = f;
            Size s = Size;
            Point p = new Point(x - s.Width / 2, y - s.Height / 2);
            CreateHandle();
            WinAPI.MoveWindow(Handle, p.X, p.Y, s.Width, s.Height, false);
            WinAPI.ShowWindow(Handle, 4);
        }

        public void Stop()
        {
            DestroyHandle();
        }

        protected override void Dispose(bool disposing)
        {
            b_image.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            AutoScaleBaseSize = new Size(5, 13);
            ClientSize = new Size(264, 48);
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormProxy";
            Opacity = 0;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            MouseDown += new MouseEventHandler(FormProxy_MouseDown);
            Paint += new PaintEventHandler(FormProxy_Paint);
            MouseMove += new MouseEventHandler(FormProxy_MouseMove);
            MouseLeave += new EventHandler(FormProxy_MouseLeave);
        }

        /// <summary>
        /// Left empty so nothing erases the window before the paint handler covers every pixel with
        /// its finished off-screen bitmap.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        /// <summary>
        /// Everything is drawn onto a bitmap the size of the client area and then copied to the
        /// screen in one call. The edge is drawn before the content and the face after it.
        /// </summary>
        private void FormProxy_Paint(object sender, PaintEventArgs e)
        {
            // Create a off screen bitmap and graphics
            int w = ClientSize.Width;
            int h = ClientSize.Height;
            Bitmap b = new Bitmap(w, h);
            Graphics g = Graphics.FromImage(b);

            // Paint the background
            Brush br = new SolidBrush(Color.FromArgb(96, 96, 96));
            g.FillRectangle(br, 0, 0, w, h);
            br.Dispose();

            // Set the graphics mode
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.InterpolationMode = InterpolationMode.HighQualityBilinear;
            g.TextRenderingHint = TextRenderingHint.AntiAlias;

            // Create 3d edge
            Effects.Make3dEdge(g, new Rectangle(0, 0, w, h));

            // Bitmaps
            Bitmap fade = new Bitmap(b_image);
            // The reflection is a vertically flipped copy, faded by Imaging.AlphaFade, placed
            // directly under the picture. With the 160x20 picture and a width of 264, both are at
            // x=52, the picture at y=4 and the reflection at y=24.
            fade.RotateFlip(RotateFlipType.RotateNoneFlipY);
            Imaging.AlphaFade(fade, ImagingFade.FadeLinear, 64, 0);

            // Draw the main bitmap
            int x = (w - b_image.Width) / 2, y = 4;
            g.DrawImage(b_image, x, y);

            //Draw the fade bitmap
            y = y + b_image.Height;
            g.DrawImage(fade, x, y);
            fade.Dispose();

            if (timeout)
            {
                // Create fonts
                Font f_timeout = new Font("Microsoft Sans Serif", 12, FontStyle.Bold, GraphicsUnit.Point);
                Font f_normal = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point);
                Font f_small = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point);

                // Create a brush
                Brush bb = new SolidBrush(Color.FromArgb(240, 240, 240));

                // Draw the text
                int x1 = 0, y1 = 0;
                x1 = 4;
                y1 = 48;
                g.DrawString("The web service has timed out.", f_timeout, bb, x1, y1);
                x1 = 20;
                y1 = 72;
                g.DrawString("You can:", f_normal, bb, x1, y1);
                x1 = 28;
                y1 = 90;
                g.DrawString("• Continue waiting.", f_normal, bb, x1, y1);
                x1 = 28;
                y1 = 104;
                // These two strings must match the ones passed to LinkBounds, or the underlines
                // and hit areas will not line up with the words.
                g.DrawString("• Click here to retry.", f_normal, bb, x1, y1);
                x1 = 28;
                y1 = 118;
                g.DrawString("• Click here to fail with an error.", f_normal, bb, x1, y1);

                //Draw the links
                Pen p = new Pen(bb, 0);
                g.DrawLine(p, mouse_retry.Left, mouse_retry.Bottom, mouse_retry.Right, mouse_retry.Bottom);
                g.DrawLine(p, mouse_fail.Left, mouse_fail.Bottom, mouse_fail.Right, mouse_fail.Bottom);
                p.Dispose();

                //Draw in the timer
                int t_seconds = (int)(d_now - d_start).TotalSeconds;
                int t_minutes = t_seconds / 60;
                t_seconds = t_seconds % 60;
                x1 = 4;
                y1 = 140;
                g.DrawString(t_minutes.ToString() + " Minutes " + t_seconds.ToString() + " Seconds", f_small, bb, x1, y1);

                // Free resources
                bb.Dispose();
                f_small.Dispose();
                f_normal.Dispose();
                f_timeout.Dispose();
            }

            // Create 3d face
            Effects.Make3dFace(g, new Rectangle(0, 0, w, h));

            // Free resources
            g.Dispose();

            // Output the bitmap
            e.Graphics.DrawImage(b, 0, 0);
            b.Dispose();
        }

        private void FormProxy_MouseLeave(object sender, EventArgs e)
        {
            if (timeout)
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Shows the hand cursor only over a link in the timed-out view. In the waiting view, the
        /// wait cursor set by Timeout is left alone.
        /// </summary>
        private void FormProxy_MouseMove(object sender, MouseEventArgs e)
        {
            if (timeout)
            {
                bool link = false;
                if (mouse_retry.Contains(e.X, e.Y))
                {
                    link = true;
                }
                if (mouse_fail.Contains(e.X, e.Y))
                {
                    link = true;
                }
                if (link)
                {
                    Cursor = Cursors.Hand;
                }
                else
                {
                    Cursor = Cursors.Default;
                }
            }
        }

        private void FormProxy_MouseDown(object sender, MouseEventArgs e)
        {
            // Every click hands activation back to the owner form, whichever view is showing.
            Owner.Activate();
            if (timeout)
            {
                // Each link is tested on its own. If a link is clicked and nobody has subscribed
                // to its event, an exception is thrown from inside the mouse event.
                if (mouse_retry.Contains(e.X, e.Y))
                {
                    if (timeoutRetry != null)
                    {
                        timeoutRetry();
                    }
                    else
                    {
                        throw new Exception("Library.FormProxy - Web service retry request ignored");
                    }
                }
                if (mouse_fail.Contains(e.X, e.Y))
                {
                    if (timeoutFail != null)
                    {
                        timeoutFail();
                    }
                    else
                    {
                        throw new Exception("Library.FormProxy - Web service timed out");
                    }
                }
            }
        }
    }
}
