/*
 * Implements a date entry control made of an embedded CtrlDateText box and a combo-style button
 * that the control paints itself. The date is kept in my_value, and the separate null_value flag
 * marks that no date is shown. Edits mark the text dirty, and Input2Value parses it back into
 * my_value when focus leaves the box or when Value or NullValue is read. Value2Input rewrites the
 * text from my_value using my_format. Every setter and the parser clamp the date into [my_min,
 * my_max], and ValueChanged is raised only when the shown value or null state really changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace Library
{
    /// <summary>
    /// Provides a Windows time value input control.
    /// </summary>
    public partial class CtrlDate : System.Windows.Forms.Control
    {
        /// <summary>
        /// Public field for the embedded text box; it receives focus and keyboard input in place of
        /// the container.
        /// </summary>
        public CtrlDateText TextDate;

        /// <summary>
        /// Set by every TextChanged of TextDate and cleared at the end of Value2Input, so true
        /// means the text was typed by the user and not yet parsed.
        /// </summary>
        private bool input_dirty;

        /// <summary>
        /// Client rectangles used to fill the text background and to hit-test and draw the
        /// drop-down button; both start empty.
        /// </summary>
        private Rectangle hot_text;
        private Rectangle hot_push;

        /// <summary>
        /// state_mouse records that the current press began on the button; state_push says whether
        /// the button is drawn pushed.
        /// </summary>
        private bool state_mouse;
        private bool state_push;

        private bool allow_null;
        /// <summary>
        /// When true the text is empty, but my_value still keeps the last date, which reappears if
        /// the null state is left.
        /// </summary>
        private bool null_value;

        private string my_format;
        private DateTime my_min;
        private DateTime my_max;
        /// <summary>
        /// Kept between my_min and my_max by each setter and by Input2Value, which all clamp before
        /// storing.
        /// </summary>
        private DateTime my_value;

        #region Public methods

        /// <summary>
        /// Initialize a new instance of the CtrlDate class.
        /// </summary>
        public CtrlDate()
        {
            // The container itself takes no tab stop, so tabbing lands on TextDate, which has
            // TabStop set to true.
            this.TabStop = false;

            this.Paint += new PaintEventHandler(this.Ctrl_Paint);

            this.Resize += new EventHandler(this.Ctrl_Resize);
            this.FontChanged += new EventHandler(this.Ctrl_FontChanged);

            this.MouseMove += new MouseEventHandler(this.Ctrl_MouseMove);
            this.MouseDown += new MouseEventHandler(this.Ctrl_MouseDown);
            this.MouseUp += new MouseEventHandler(this.Ctrl_MouseUp);
            this.MouseLeave += new EventHandler(this.Ctrl_MouseLeave);

            // The text box starts at zero size at the origin and has no border, because the
            // container draws the sunken border itself.
            this.TextDate = new CtrlDateText();
            this.TextDate.Name = "TextDate";
            this.TextDate.TabIndex = 0;
            this.TextDate.TabStop = true;
            this.TextDate.Location = Point.Empty;
            this.TextDate.Size = Size.Empty;
            this.TextDate.Font = this.Font;
            this.TextDate.BorderStyle = BorderStyle.None;

            // These handlers are attached before the first Value2Input call, so that call's text
            // assignment sets input_dirty, which Value2Input then clears.
            this.TextDate.TextChanged += new EventHandler(this.Text_Changed);
            this.TextDate.Leave += new EventHandler(this.Text_Leave);
            this.TextDate.KeyDown += new KeyEventHandler(this.Text_KeyDown);

            this.Controls.Add(this.TextDate);

            this.input_dirty = false;

            this.hot_text = Rectangle.Empty;
            this.hot_push = Rectangle.Empty;

            this.state_mouse = false;
            this.state_push = false;

            this.allow_null = false;
            this.null_value = false;

            // The default format is the current culture's short date pattern, and the default
            // value is today's date with no limits.
            this.my_format = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
            this.my_min = DateTime.MinValue;
            this.my_max = DateTime.MaxValue;
            this.my_value = DateTime.Today;

            // Fills the text box with today's date and leaves the input marked clean.
            this.Value2Input();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control can display no value.
        /// </summary>
        public bool AllowNull
        {
            get
            {
                return (this.allow_null);
            }
            set
            {
                // Changing the flag in either direction while the control is null also leaves the
                // null state, showing the stored date again and raising ValueChanged.
                if (this.allow_null != value)
                {
                    this.allow_null = value;

                    if (this.null_value)
                    {
                        this.null_value = false;
                        this.Value2Input();

                        // fire the ValueChanged event...

                        if (this.ValueChanged != null) this.ValueChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value of the control is null.
        /// </summary>
        /// <exception cref="System.Exception">This control does not allow null values</exception>
        public bool NullValue
        {
            get
            {
                // Commits any pending typed text first, so clearing the box and then reading this
                // property returns true when nulls are allowed.
                this.Input2Value();
                return (this.null_value);
            }
            set
            {
                // When nulls are not allowed, setting true throws, while setting false is quietly
                // ignored because the control is already non-null.
                if (!allow_null)
                {
                    if (value)
                    {
                        throw new Exception("Library.CtrlDate - Null value is not allowed");
                    }
                }
                else
                {
                    if (this.null_value != value)
                    {
                        this.null_value = value;
                        this.Value2Input();

                        // fire the ValueChanged event...

                        if (this.ValueChanged != null) this.ValueChanged(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the custom format string.
        /// </summary>
        public string CustomFormat
        {
            get
            {
                return (this.my_format);
            }
            set
            {
                // While the control is null, the text stays empty, and the new format is used the
                // next time a value is shown.
                if (this.my_format != value)
                {
                    // set the input format...

                    this.my_format = value;

                    // update if control has value...

                    if (!this.null_value)
                    {
                        this.Value2Input();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum date/time value.
        /// </summary>
        public DateTime MinDate
        {
            get
            {
                return (this.my_min);
            }
            set
            {
                DateTime x = value;

                if (this.my_min != x)
                {
                    // set the new limit...

                    this.my_min = x;

                    // The maximum is raised when needed so min never exceeds max: with max at
                    // 2019-06-01, setting min to 2020-01-01 moves max to 2020-01-01, and the value
                    // is clamped to that date.
                    if (this.my_max < x)
                    {
                        this.my_max = x;
                    }

                    // keep within the limits...

                    x = this.my_value;

                    if (x < this.my_min) x = this.my_min;
                    if (x > this.my_max) x = this.my_max;

                    // update if control has value...

                    if (this.my_value != x)
                    {
                        this.my_value = x;

                        // When the control is null, the clamped date is stored without redisplay
                        // or event, because nothing visible changed.
                        if (!this.null_value)
                        {
                            this.Value2Input();

                            // fire the ValueChanged event...

                            if (this.ValueChanged != null) this.ValueChanged(this, new EventArgs());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum date/time value.
        /// </summary>
        public DateTime MaxDate
        {
            get
            {
                return (this.my_max);
            }
            set
            {
                DateTime x = value;

                if (this.my_max != x)
                {
                    // set the new limit...

                    this.my_max = x;

                    // Mirror of MinDate: lowering max below min drags min down with it, then the
                    // value is clamped into the new range.
                    if (this.my_min > x)
                    {
                        this.my_min = x;
                    }

                    // keep within the limits...

                    x = this.my_value;

                    if (x < this.my_min) x = this.my_min;
                    if (x > this.my_max) x = this.my_max;

                    // update if control has value...

                    if (this.my_value != x)
                    {
                        this.my_value = x;

                        if (!this.null_value)
                        {
                            this.Value2Input();

                            // fire the ValueChanged event...

                            if (this.ValueChanged != null) this.ValueChanged(this, new EventArgs());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the current value.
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
                DateTime x = value;

                // keep within the limits...

                if (x < this.my_min) x = this.my_min;
                if (x > this.my_max) x = this.my_max;

                // update if control does not have value, or if they are different...

                bool fire = false;

                // Assigning any date leaves the null state, so ValueChanged fires even when the
                // clamped date equals the stored one.
                if (this.null_value)
                {
                    this.null_value = false;
                    fire = true;
                }

                if (this.my_value != x)
                {
                    this.my_value = x;
                    fire = true;
                }

                if (fire)
                {
                    this.Value2Input();

                    // fire the ValueChanged event...

                    if (this.ValueChanged != null) this.ValueChanged(this, new EventArgs());
                }
            }
        }

        #region Event handling

        public event EventHandler ValueChanged;

        #endregion

        #endregion

        #region Event processing

        private void Ctrl_Paint(object sender, PaintEventArgs e)
        {
            int w = this.ClientSize.Width;
            int h = this.ClientSize.Height;

            // nothing to draw at size 0 (Mono paints even then)...

            if (w <= 0 || h <= 0) return;

            // create temporary bitmap...

            Bitmap display = new Bitmap(w, h);
            // Drawing into an off-screen bitmap and blitting it once avoids flicker from drawing
            // the border, background and button separately.
            Graphics g = Graphics.FromImage(display);

            // draw border...

            ControlPaint.DrawBorder3D(g, 0, 0, w, h, Border3DStyle.Sunken,
                (Border3DSide.Left | Border3DSide.Top | Border3DSide.Right | Border3DSide.Bottom | Border3DSide.Middle));

            // draw text box background...

            Color cs = SystemColors.Control;
            // A disabled control shows the text area in the control color, like a disabled text
            // box.
            if (this.Enabled) cs = SystemColors.Window;

            Brush b = new SolidBrush(cs);

            g.FillRectangle(b, this.hot_text);
            b.Dispose();

            // draw down arrow...

            ButtonState st = ButtonState.Inactive;

            if (this.Enabled)
            {
                if (this.state_push)
                {
                    st = ButtonState.Pushed;
                }
                else
                {
                    st = ButtonState.Normal;
                }
            }

            // The button looks inactive when the control is disabled, pushed while state_push is
            // set, and normal otherwise.
            ControlPaint.DrawComboButton(g, this.hot_push, st);

            g.Dispose();

            // blit to the window...

            e.Graphics.DrawImage(display, 0, 0);
            display.Dispose();
        }

        private void Ctrl_Resize(object sender, EventArgs e)
        {
            // Layout is skipped while the client area is empty, such as when the control is
            // minimized or has zero size.
            if (!this.ClientSize.IsEmpty)
            {
                this.DisplayLayout();
            }
        }

        private void Ctrl_FontChanged(object sender, EventArgs e)
        {
            // The child box does not follow the container's font here on its own, so it is copied
            // and the layout recomputed for the new height.
            this.TextDate.Font = this.Font;
            this.DisplayLayout();
        }

        private void Ctrl_MouseLeave(object sender, EventArgs e)
        {
            // Leaving the control only clears the pushed look; state_mouse stays set, so coming
            // back over the button while still holding it pushes it again.
            if (this.state_push)
            {
                this.state_push = false;
                this.DisplayDraw();
            }
        }

        private void Ctrl_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a press that began on the button tracks the pointer, toggling the pushed look
            // as it enters or leaves the button rectangle and repainting only on a change.
            if (this.state_mouse)
            {
                if (this.hot_push.Contains(e.X, e.Y))
                {
                    if (!this.state_push)
                    {
                        this.state_push = true;
                        this.DisplayDraw();
                    }
                }
                else
                {
                    if (this.state_push)
                    {
                        this.state_push = false;
                        this.DisplayDraw();
                    }
                }
            }
        }

        private void Ctrl_MouseDown(object sender, MouseEventArgs e)
        {
            // Any click on the control, on the button or not, moves focus to the text box.
            if (this.hot_push.Contains(e.X, e.Y))
            {
                this.state_mouse = true;
                this.state_push = true;
                this.DisplayDraw();
            }

            // give the focus to the text control...

            this.TextDate.Focus();
        }

        private void Ctrl_MouseUp(object sender, MouseEventArgs e)
        {
            // The calendar opens only if the press started on the button and the release is still
            // inside it, as with a normal push button.
            if (this.state_mouse)
            {
                this.state_mouse = false;

                if (this.state_push)
                {
                    this.state_push = false;
                    this.DisplayDraw();

                    // Climbs the parent chain to the nearest Form to own the popup; if there is
                    // none, nothing opens.
                    if (this.hot_push.Contains(e.X, e.Y))
                    {
                        // find the form...

                        for (Control p = this.Parent; p != null; p = p.Parent)
                        {
                            if (p is Form)
                            {
                                PopupCalendar f = new PopupCalendar((Form)p, this.Font.Size);

                                // Reading Value first parses any typed text, so the calendar opens
                                // on the date as currently edited.
                                DateTime date_min = this.MinDate;
                                DateTime date_max = this.MaxDate;
                                DateTime date_value = this.Value;

                                // The popup is placed at the cursor's screen position and shown
                                // with the control's format; only a DialogResult of OK assigns the
                                // chosen date, which the Value setter clamps.
                                if (f.User(Cursor.Position.X, Cursor.Position.Y, this.my_format,
                                    date_min, date_max, ref date_value) == DialogResult.OK)
                                {
                                    this.Value = date_value;
                                }

                                this.TextDate.Focus();
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void Text_Changed(object sender, EventArgs e)
        {
            // Any change, including one made by Value2Input, sets the flag; Value2Input clears it
            // afterwards.
            this.input_dirty = true;
        }

        private void Text_Leave(object sender, EventArgs e)
        {
            // Commits typed text when focus leaves the box, which normalizes the display and may
            // raise ValueChanged.
            this.Input2Value();
        }

        private void Text_KeyDown(object sender, KeyEventArgs e)
        {
            // Re-raises the text box's key events as the container's own KeyDown, so handlers on
            // CtrlDate see keys typed into the date.
            this.OnKeyDown(e);
        }

        #endregion

        #region Private methods

        private void DisplayDraw()
        {
            // Invalidate followed by Update repaints at once, so the pushed state shows during the
            // mouse event and not later.
            this.Invalidate(false);
            this.Update();
        }

        private void Input2Value()
        {
            // Untouched text is not parsed again, so reading Value repeatedly costs nothing and
            // does not reformat the box.
            if (this.input_dirty)
            {
                bool fire = false;

                // get the entered value...

                string txt = this.TextDate.Text.Trim();

                // Blank text becomes null only when nulls are allowed; otherwise nothing changes
                // here, and Value2Input below puts the previous date back.
                if (txt.Length == 0)
                {
                    if (this.allow_null)
                    {
                        if (!this.null_value)
                        {
                            this.null_value = true;
                            fire = true;
                        }
                    }
                }
                else
                {
                    // parse input...

                    DateTime x = this.my_value;

                    try
                    {
                        // Parses with my_format first, then with current culture rules; unreadable
                        // text keeps the previous value. Example: typing "abc" reverts to the last date.
                        DateTime y;
                        if (DateTime.TryParseExact(txt, this.my_format, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out y))
                        {
                            x = y;
                        }
                        else
                        {
                            // DateTime.Parse throws on text it cannot read; the empty catch then
                            // leaves x at the previous value.
                            x = DateTime.Parse(txt);
                        }
                    }
                    catch
                    {
                    }

                    // keep within the limits...

                    if (x < this.my_min) x = this.my_min;
                    // A parsed date outside the limits is replaced by the nearest limit, and that
                    // limit is what Value2Input then shows.
                    if (x > this.my_max) x = this.my_max;

                    // update if control does not have value, or if they are different...

                    if (this.my_value != x)
                    {
                        this.my_value = x;
                        fire = true;
                    }

                    // Typing any text into a null control leaves the null state, even when the
                    // parsed date equals the stored one.
                    if (this.null_value)
                    {
                        this.null_value = false;
                        fire = true;
                    }
                }

                // update display...

                this.Value2Input();

                // fire the ValueChanged event...

                if (fire && this.ValueChanged != null) this.ValueChanged(this, new EventArgs());
            }
        }

        private void Value2Input()
        {
            // Empty text stands for the null state and is also the result when the format is
            // blank.
            string txt = String.Empty;

            // A format of only spaces counts as blank, so no date text is produced.
            if ((!this.null_value) && (this.my_format.Trim().Length > 0))
            {
                txt = this.my_value.ToString(this.my_format);
            }

            // set the control text...

            if (this.TextDate.Text != txt)
            {
                // The text is assigned only when it differs, which avoids a needless TextChanged;
                // this assignment sets input_dirty through Text_Changed, so the flag must be
                // cleared after it, and SelectAll lets the next keystroke replace the whole date.
                this.TextDate.Text = txt;
                this.TextDate.SelectAll();
            }

            // clear the dirty flag...

            this.input_dirty = false;
        }

        #endregion
    }
}
