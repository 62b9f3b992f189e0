using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
    /// <summary>
    /// Provides a credit card expiration (month and year) input control, the sibling of CtrlDate:
    /// a text box for "MM/yyyy" (CreditCardDate) and a drop-down button that offers the months.
    /// </summary>
    public class CtrlCCExpire : System.Windows.Forms.Control
    {
        /// <summary>
        /// The years a value may take: the window of the two-digit years that CreditCardDate.Parse
        /// reads ("80" is 1980, "79" is 2079).
        /// </summary>
        public static int MinYear = 1980;
        public static int MaxYear = 2079;

        /// <summary>
        /// Embedded editor; its text is kept in step with the value by Value2Input and Input2Value.
        /// </summary>
        public CtrlDateText TextExp;

        private bool input_dirty;

        private Rectangle hot_text;
        private Rectangle hot_push;

        private bool state_mouse;
        private bool state_push;

        private bool allow_null;
        private bool null_value;

        private DateTime my_value;

        #region Public methods

        /// <summary>
        /// Initialize a new instance of the CtrlCCExpire class, showing the current month.
        /// </summary>
        public CtrlCCExpire()
        {
            // Focus goes to the inner text box, which is the tab stop.
            this.TabStop = false;

            this.Paint += new PaintEventHandler(this.Ctrl_Paint);

            this.Resize += new EventHandler(this.Ctrl_Resize);
            this.FontChanged += new EventHandler(this.Ctrl_FontChanged);

            this.MouseMove += new MouseEventHandler(this.Ctrl_MouseMove);
            this.MouseDown += new MouseEventHandler(this.Ctrl_MouseDown);
            this.MouseUp += new MouseEventHandler(this.Ctrl_MouseUp);
            this.MouseLeave += new EventHandler(this.Ctrl_MouseLeave);

            this.TextExp = new CtrlDateText();
            this.TextExp.Name = "TextExp";
            this.TextExp.TabIndex = 0;
            this.TextExp.TabStop = true;
            this.TextExp.Location = Point.Empty;
            this.TextExp.Size = Size.Empty;
            this.TextExp.Font = this.Font;
            this.TextExp.BorderStyle = BorderStyle.None;

            this.TextExp.TextChanged += new EventHandler(this.Text_Changed);
            this.TextExp.Leave += new EventHandler(this.Text_Leave);
            this.TextExp.KeyDown += new KeyEventHandler(this.Text_KeyDown);

            this.Controls.Add(this.TextExp);

            this.input_dirty = false;

            this.hot_text = Rectangle.Empty;
            this.hot_push = Rectangle.Empty;

            this.state_mouse = false;
            this.state_push = false;

            this.allow_null = false;
            this.null_value = false;

            this.my_value = this.Limit(DateTime.Today);

            this.Value2Input();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control can hold no value (empty text).
        /// </summary>
        public bool AllowNull
        {
            get
            {
                return (this.allow_null);
            }
            set
            {
                if (this.allow_null != value)
                {
                    this.allow_null = value;

                    if (this.null_value)
                    {
                        this.null_value = false;
                        this.Value2Input();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the control holds no value.
        /// </summary>
        /// <exception cref="System.Exception">This control does not allow null values</exception>
        public bool NullValue
        {
            get
            {
                this.Input2Value();
                return (this.null_value);
            }
            set
            {
                if (!this.allow_null)
                {
                    if (value)
                    {
                        throw new Exception("Library.CtrlCCExpire - Null value is not allowed");
                    }
                }
                else if (this.null_value != value)
                {
                    this.null_value = value;
                    this.Value2Input();
                }
            }
        }

        /// <summary>
        /// Gets or sets the month: always the last day of a month between January of MinYear and
        /// December of MaxYear. Setting it clears the null state.
        /// </summary>
        public DateTime Value
        {
            get
            {
                this.Input2Value();
                return (this.my_value);
            }
            set
            {
                this.my_value = this.Limit(value);
                this.null_value = false;
                this.Value2Input();
            }
        }

        /// <summary>
        /// The typed text. Setting it (even to itself) commits it to the value at once.
        /// </summary>
        public override string Text
        {
            get
            {
                if (this.TextExp == null) return (base.Text);
                return (this.TextExp.Text);
            }
            set
            {
                // The base constructor may set the text before the editor exists.
                if (this.TextExp == null)
                {
                    base.Text = value;
                    return;
                }
                if (this.TextExp.Text != value)
                {
                    this.TextExp.Text = value;
                }
                this.Input2Value();
            }
        }

        #endregion

        #region Event processing

        private void Ctrl_Paint(object sender, PaintEventArgs e)
        {
            int w = this.ClientSize.Width;
            int h = this.ClientSize.Height;
            if (w <= 0 || h <= 0) return;

            Bitmap display = new Bitmap(w, h);
            Graphics g = Graphics.FromImage(display);

            ControlPaint.DrawBorder3D(g, 0, 0, w, h, Border3DStyle.Sunken,
                (Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom | Border3DSide.Middle));

            Color cs = SystemColors.Control;
            if (this.Enabled) cs = SystemColors.Window;

            Brush b = new SolidBrush(cs);
            g.FillRectangle(b, this.hot_text);
            b.Dispose();

            ButtonState st = ButtonState.Inactive;
            if (this.Enabled)
            {
                st = this.state_push ? ButtonState.Pushed : ButtonState.Normal;
            }
            if (!this.hot_push.IsEmpty)
            {
                ControlPaint.DrawComboButton(g, this.hot_push, st);
            }

            g.Dispose();

            e.Graphics.DrawImage(display, 0, 0);
            display.Dispose();
        }

        private void Ctrl_Resize(object sender, EventArgs e)
        {
            if (!this.ClientSize.IsEmpty)
            {
                this.DisplayLayout();
            }
        }

        private void Ctrl_FontChanged(object sender, EventArgs e)
        {
            this.TextExp.Font = this.Font;
            this.DisplayLayout();
        }

        private void Ctrl_MouseLeave(object sender, EventArgs e)
        {
            if (this.state_push)
            {
                this.state_push = false;
                this.DisplayDraw();
            }
        }

        private void Ctrl_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.state_mouse)
            {
                bool on = this.hot_push.Contains(e.X, e.Y);
                if (on != this.state_push)
                {
                    this.state_push = on;
                    this.DisplayDraw();
                }
            }
        }

        private void Ctrl_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.hot_push.Contains(e.X, e.Y))
            {
                this.state_mouse = true;
                this.state_push = true;
                this.DisplayDraw();
            }

            this.TextExp.Focus();
        }

        /// <summary>
        /// A release over the button drops down the months: the years around the value, each with
        /// its twelve months; picking one sets the value.
        /// </summary>
        private void Ctrl_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.state_mouse)
            {
                this.state_mouse = false;

                if (this.state_push)
                {
                    this.state_push = false;
                    this.DisplayDraw();

                    if (this.hot_push.Contains(e.X, e.Y))
                    {
                        DateTime v = this.Value;
                        ContextMenu m = new ContextMenu();
                        int y0 = Math.Max(MinYear, v.Year - 2);
                        int y1 = Math.Min(MaxYear, v.Year + 10);
                        for (int y = y0; y <= y1; y++)
                        {
                            MenuItem my = new MenuItem(y.ToString());
                            for (int i = 1; i <= 12; i++)
                            {
                                DateTime d = CreditCardDate.Normalize(y, i);
                                MenuItem mi = new MenuItem(CreditCardDate.ToString(d));
                                mi.Tag = d;
                                mi.Checked = !this.null_value && d == v;
                                mi.Click += new EventHandler(this.Month_Click);
                                my.MenuItems.Add(mi);
                            }
                            m.MenuItems.Add(my);
                        }
                        m.Show(this, new Point(0, this.Height));
                        this.TextExp.Focus();
                    }
                }
            }
        }

        private void Month_Click(object sender, EventArgs e)
        {
            this.Value = (DateTime)((MenuItem)sender).Tag;
            this.TextExp.Focus();
        }

        private void Text_Changed(object sender, EventArgs e)
        {
            this.input_dirty = true;
        }

        private void Text_Leave(object sender, EventArgs e)
        {
            this.Input2Value();
        }

        private void Text_KeyDown(object sender, KeyEventArgs e)
        {
            this.OnKeyDown(e);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The text box takes the client area inside the border less the button, which is as wide
        /// as a scroll bar.
        /// </summary>
        private void DisplayLayout()
        {
            int w = this.ClientSize.Width;
            int h = this.ClientSize.Height;
            int bw = Math.Min(SystemInformation.VerticalScrollBarWidth, Math.Max(0, w - 4));

            this.hot_text = new Rectangle(2, 2, Math.Max(0, w - 4 - bw), Math.Max(0, h - 4));
            this.hot_push = new Rectangle(w - 2 - bw, 2, bw, Math.Max(0, h - 4));

            int th = Math.Min(this.TextExp.PreferredHeight, this.hot_text.Height);
            this.TextExp.Location = new Point(this.hot_text.X + 1, this.hot_text.Y + (this.hot_text.Height - th) / 2);
            this.TextExp.Size = new Size(Math.Max(0, this.hot_text.Width - 2), th);

            this.Invalidate(false);
        }

        private void DisplayDraw()
        {
            this.Invalidate(false);
            this.Update();
        }

        private DateTime Limit(DateTime d)
        {
            DateTime x = CreditCardDate.Normalize(d);
            DateTime minimum = CreditCardDate.Normalize(MinYear, 1);
            DateTime maximum = CreditCardDate.Normalize(MaxYear, 12);
            if (x < minimum) x = minimum;
            if (x > maximum) x = maximum;
            return x;
        }

        /// <summary>
        /// Commits typed text: empty text is no value when that is allowed, text that
        /// CreditCardDate.Parse cannot read (or a year out of range) keeps the previous month.
        /// </summary>
        private void Input2Value()
        {
            if (this.input_dirty)
            {
                string txt = this.TextExp.Text.Trim();

                if (txt.Length == 0)
                {
                    if (this.allow_null)
                    {
                        this.null_value = true;
                    }
                }
                else
                {
                    DateTime x = CreditCardDate.Parse(txt, MinYear, MaxYear);
                    if (x.Ticks != 0)
                    {
                        this.my_value = this.Limit(x);
                        this.null_value = false;
                    }
                }

                this.Value2Input();
            }
        }

        private void Value2Input()
        {
            string txt = String.Empty;

            if (!this.null_value)
            {
                txt = CreditCardDate.ToString(this.my_value);
            }

            if (this.TextExp.Text != txt)
            {
                this.TextExp.Text = txt;
                this.TextExp.SelectAll();
            }

            this.input_dirty = false;
        }

        #endregion
    }
}
