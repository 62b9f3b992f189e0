/*
 * Shows a borderless pop-up calendar for choosing one date between a minimum and a maximum, with
 * its size scaled from a font size. A caller sets CustomFormat, MinDate, MaxDate and Value, then
 * calls Start to place and show the form and disable the owner, Wait to capture the mouse and loop
 * until a result is set, and Stop to re-enable the owner and hide. While the mouse is captured,
 * WndProc and the key and mouse-move handlers turn clicks and keys into moves through JumpTo,
 * using hit rectangles and the h_days grid table held in fields. Those handlers set DialogResult
 * to OK or Cancel, and that ends the Wait loop.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Resources;
using System.ComponentModel;
using Library;

namespace Library
	{
	//*************************************************************************
	/// <summary>
	/// The FormCalendar is used to allow a user to enter a choose a date for
	/// entry.  The form is sized so that it looks better (and allows faster
	/// entry).
	/// </summary>
	//*************************************************************************
	public partial class FormCalendar : Form
		{
		//********************************************************************
		// The variables are declared below.
		//********************************************************************
		int				wx, wy;					// to stop auto-resize (can't block .Hide())
		/// <summary>
		/// Shows the key hints near the cursor while the mouse is over the form.
		/// </summary>
		TipPopup		t_popup;				// tip popup
		int             t_offset;               // tip offset
		int             t_on;                   // tip on time
		int             t_off;                  // tip off time
		/// <summary>
		/// Last mouse position seen by the mouse-move handler; -1 means none yet, so the first move
		/// always counts as a change.
		/// </summary>
		int				hit_x, hit_y;			// hit mouse location

		public String	my_format;				// format for date value
		DateTime		my_min;					// min date
		DateTime		my_max;					// max date
		DateTime		my_value;				// chosen value

		/// <summary>
		/// Hit rectangles start empty, and an empty rectangle contains no point, so an area cannot
		/// be clicked until it is given real bounds.
		/// </summary>
		Rectangle		h_y_down;				// hit up for year
		Rectangle		h_y_up;					// hit down for year
		Rectangle		h_m_down;				// hit up for month
		Rectangle		h_m_up;					// hit down for month
		Rectangle		h_month;				// hit month
		Rectangle		h_grid;					// hit grid
		/// <summary>
		/// Day number for each of the 7 columns by 6 rows of the grid; a zero entry means that cell
		/// holds no day.
		/// </summary>
		int[,]			h_days;					// days for grid hit
		Rectangle		h_today;				// hit today area

		private System.ComponentModel.IContainer components = null;

		//********************************************************************
		// The constructor (size depends on our font size).
		//********************************************************************
		public FormCalendar(float font_point)
			{
			InitializeComponent();
			Font = new Font("Microsoft Sans Serif", font_point, FontStyle.Bold, GraphicsUnit.Point);
			// Scales the designer size by font_point / 8.25; for example, 12 point gives 204 × 12
			// / 8.25 = 296 wide and 160 × 12 / 8.25 = 232 high, since the form has no border.
			wx = (int)(Size.Width * font_point / 8.25f);
			wy = (int)(Size.Height * font_point / 8.25f);
			Size = new Size(wx, wy);
			t_popup = new TipPopup();
			t_offset = 24;
			t_on = 10;
			t_off = 200;
			hit_x = -1;
			hit_y = -1;
			my_format = "MM/dd/yyyy";
			// Min, max and value all start at today, so the range starts as a single day.
			my_min = DateTime.Today;
			my_max = DateTime.Today;
			my_value = DateTime.Today;
			h_y_down = Rectangle.Empty;
			h_y_up = Rectangle.Empty;
			h_m_down = Rectangle.Empty;
			h_m_up = Rectangle.Empty;
			h_month = Rectangle.Empty;
			h_grid = Rectangle.Empty;
			h_days = new int[7, 6];
			h_today = Rectangle.Empty;
			}

		//********************************************************************
		// Set the properties.
		//********************************************************************
		public String CustomFormat
			{
			get { return my_format; }
			set { my_format = value; }
			}

		public DateTime MinDate
			{
			get { return my_min; }
			set
				{
				// A minimum above the current maximum is pulled down to the maximum; for example,
				// with today as Jan 10 and the starting range, setting MinDate to Feb 1 gives Jan
				// 10, so a range wholly in the future needs MaxDate set first.
				DateTime temp = value;
				if(temp > my_max)
					temp = my_max;
				if(my_min != temp)
					{
					my_min = temp;
					// Passes the current value back through the Value setter so that it is clamped
					// into the new range.
					Value = Value;
					}
				}
			}

		public DateTime MaxDate
			{
			get { return my_max; }
			set
				{
				// A maximum below the current minimum is raised to the minimum, which keeps my_min
				// <= my_max.
				DateTime temp = value;
				if(temp < my_min)
					temp = my_min;
				if(my_max != temp)
					{
					my_max = temp;
					Value = Value;
					}
				}
			}

		public DateTime Value
			{
			get { return my_value; }
			set
				{
				// Clamps to [my_min, my_max], so a value outside the range is stored as the
				// nearest bound instead of being rejected.
				DateTime temp = value;
				if(temp < my_min)
					temp = my_min;
				if(temp > my_max)
					temp = my_max;
				if(my_value != temp)
					my_value = temp;
				}
			}

		//********************************************************************
		// The calendar is displayed.
		//********************************************************************
		public void Start(Form f, int x_pos, int y_pos)
			{
			Owner = f;
			Rectangle r = Screen.GetWorkingArea(f.Bounds);
			// Keeps the whole form inside the owner screen's working area; for example, with an
			// area 0–1920 wide and a form 296 wide, x_pos 1800 becomes 1624.
			x_pos = Math.Max(r.X, Math.Min(r.X + r.Width - Size.Width, x_pos));
			y_pos = Math.Max(r.Y, Math.Min(r.Y + r.Height - Size.Height, y_pos));
			SetBounds(x_pos, y_pos, Size.Width, Size.Height);
			WinAPI.ShowWindow(Handle, 4);
			Activate();
			// Disabling the owner sends input only to the calendar; Stop is the step that enables
			// it again.
			f.Enabled = false;
			}

		//********************************************************************
		// The calendar is waited for, and this function returns when done.
		//********************************************************************
		public DialogResult Wait()
			{
			// Cleared first so that a result left from an earlier use does not end the loop at
			// once.
			DialogResult = DialogResult.None;
			// Capture sends mouse messages here even when the pointer is outside the form, and
			// IsValid treats capture as the sign that input should be handled.
			Capture = true;
			do
				{
				PopupWait.DoEvents();
				}while(DialogResult == DialogResult.None);
			Capture = false;
			// Hides any tip still showing once a result has been chosen.
			t_popup.DisplayOff();
			return DialogResult;
			}

		//********************************************************************
		// The dialog is hidden.
		//********************************************************************
		public void Stop()
			{
			// Reads Owner as set by Start, so Start must be called before Stop.
			Form f = Owner;
			f.Enabled = true;
			f.Activate();
			Hide();
			}

		//********************************************************************
		// Clean up any resources being used.
		//********************************************************************
		protected override void Dispose(bool disposing)
			{
			if(disposing)
				if(components != null)
					components.Dispose();
			base.Dispose(disposing);
			}

		#region Windows Form Designer generated code
		//********************************************************************
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		//********************************************************************
		private void InitializeComponent()
			{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(204, 160);
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormCalendar";
			this.Opacity = 0.0;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.Manual;
			this.KeyDown += new KeyEventHandler(FormCalendar_KeyDown);
			this.Paint += new PaintEventHandler(FormCalendar_Paint);
			this.MouseMove += new MouseEventHandler(FormCalendar_MouseMove);
			}
		#endregion

		//********************************************************************
		// Handle windows messages.
		//********************************************************************
		protected override void WndProc(ref Message m)
			{
			int msg = m.Msg;
			// The listed messages are handled here and never reach the base handler; coordinates
			// are read from the low and high 16 bits of LParam, relative to the client area.
			if(msg == 0x0201 || msg == 0x0203 || msg == 0x0204 || msg == 0x0206 || msg == 0x0207 || msg == 0x0209)
				{
				// Ignores these messages when the mouse is not captured, that is, outside Wait.
				if(IsValid() == false)
					return;
				t_popup.DisplayOff();
				int x = m.LParam.ToInt32() & 0xFFFF;
				int y = (m.LParam.ToInt32() >> 16) & 0xFFFF;
				if(ClientRectangle.Contains(x, y))
					{
					if(h_y_down.Contains(x, y))
						{
						int Y = my_value.Year;
						int M = my_value.Month;
						int D = my_value.Day;
						Y--;
						// Year steps keep the month and clamp the day; for example, Feb 29 2024
						// one year back becomes Feb 28 2023.
						D = Math.Min(D, DateTime.DaysInMonth(Y, M));
						JumpTo(new DateTime(Y, M, D));
						}
					if(h_y_up.Contains(x, y))
						{
						int Y = my_value.Year;
						int M = my_value.Month;
						int D = my_value.Day;
						Y++;
						D = Math.Min(D, DateTime.DaysInMonth(Y, M));
						JumpTo(new DateTime(Y, M, D));
						}
					if(h_m_down.Contains(x, y))
						{
						int Y = my_value.Year;
						int M = my_value.Month;
						int D = my_value.Day;
						// Month steps wrap across the year, so January back one gives December of
						// the year before, and the day is clamped, so Mar 31 becomes the last day
						// of February.
						M--;
						if(M < 1)
							{
							M = 12;
							Y--;
							}
						D = Math.Min(D, DateTime.DaysInMonth(Y, M));
						JumpTo(new DateTime(Y, M, D));
						}
					if(h_m_up.Contains(x, y))
						{
						int Y = my_value.Year;
						int M = my_value.Month;
						int D = my_value.Day;
						M++;
						if(M > 12)
							{
							M = 1;
							Y++;
							}
						D = Math.Min(D, DateTime.DaysInMonth(Y, M));
						JumpTo(new DateTime(Y, M, D));
						}
					if(h_grid.Contains(x, y))
						{
						// Cells whose table entry is zero return 0 and are ignored.
						int day = GridHit(h_grid, x, y);
						if(day > 0)
							{
							int Y = my_value.Year;
							int M = my_value.Month;
							// The pick sets OK only when the message is 0x203 and JumpTo did not
							// have to clamp the date.
							if(JumpTo(new DateTime(Y, M, day)))
								if(msg == 0x203)
									DialogResult = DialogResult.OK;
							}
						}
					// Jumps to today, clamped into the range by JumpTo.
					if(h_today.Contains(x, y))
						JumpTo(DateTime.Today);
					}
				else
					DialogResult = DialogResult.Cancel;
				}
			else if(msg == 0x0202 || msg == 0x0205 || msg == 0x0208)
				{
				// button releases are swallowed
				}
			else
				base.WndProc(ref m);
			}

		//********************************************************************
		// The background is not painted.
		//********************************************************************
		protected override void OnPaintBackground(PaintEventArgs pevent)
			{
			}

		//********************************************************************
		// KEY DOWN
		//********************************************************************
		private void FormCalendar_KeyDown(Object sender, KeyEventArgs e)
			{
			// Keys act only while the mouse is captured during Wait.
			if(IsValid() == true)
				{
				t_popup.DisplayOff();
				switch(e.KeyData)
					{
					case Keys.Enter:
						DialogResult = DialogResult.OK;
						break;
					case Keys.Escape:
						DialogResult = DialogResult.Cancel;
						break;
					case Keys.Up:
						// Up and Down move by one week and Left and Right by one day; AddDays
						// carries across month and year ends, and JumpTo clamps to the range.
						JumpTo(my_value.AddDays(-7));
						break;
					case Keys.Down:
						JumpTo(my_value.AddDays(7));
						break;
					case Keys.Left:
						JumpTo(my_value.AddDays(-1));
						break;
					case Keys.Right:
						JumpTo(my_value.AddDays(1));
						break;
					case Keys.PageUp:
						// PageUp and PageDown step one month with the same wrap and day clamping
						// used by the month hit areas.
						int Y1 = my_value.Year;
						int M1 = my_value.Month;
						int D1 = my_value.Day;
						M1--;
						if(M1 < 1)
							{
							M1 = 12;
							Y1--;
							}
						D1 = Math.Min(D1, DateTime.DaysInMonth(Y1, M1));
						JumpTo(new DateTime(Y1, M1, D1));
						break;
					case Keys.PageDown:
						int Y2 = my_value.Year;
						int M2 = my_value.Month;
						int D2 = my_value.Day;
						M2++;
						if(M2 > 12)
							{
							M2 = 1;
							Y2++;
							}
						D2 = Math.Min(D2, DateTime.DaysInMonth(Y2, M2));
						JumpTo(new DateTime(Y2, M2, D2));
						break;
					}
				}
			}

		//********************************************************************
		// MOUSE MOVE
		//********************************************************************
		private void FormCalendar_MouseMove(Object sender, MouseEventArgs e)
			{
			if(IsValid() == true)
				{
				// Skips repeated events at the same point, so the tip timer is not restarted when
				// the mouse has not moved.
				if(hit_x != e.X || hit_y != e.Y)
					{
					hit_x = e.X;
					hit_y = e.Y;
					String s;
					if(ClientRectangle.Contains(e.X, e.Y))
						{
						s = "~Font,Microsoft Sans Serif," + Font.Height + ",false,false,false";
						s += "~~XTab,0~~YTab,-1~Press [Enter] for OK";
						s += "~XTab,0~~YTab,-1~Press [Esc] for Cancel";
						// Places the tip t_offset pixels below and to the right of the screen
						// cursor, with t_on and t_off passed as timings.
						t_popup.DisplayTimer(true, this, s, Cursor.Position.X + t_offset, Cursor.Position.Y + t_offset, t_on, t_off);

						if(h_y_down.Contains(e.X, e.Y))
							{ Cursor = Cursors.Hand; }
						else if(h_y_up.Contains(e.X, e.Y))
							{ Cursor = Cursors.Hand; }
						else if(h_m_down.Contains(e.X, e.Y))
							{ Cursor = Cursors.Hand; }
						else if(h_m_up.Contains(e.X, e.Y))
							{ Cursor = Cursors.Hand; }
						else if(h_grid.Contains(e.X, e.Y) && GridHit(h_grid, e.X, e.Y) > 0)
							{ Cursor = Cursors.Hand; }
						else if(h_today.Contains(e.X, e.Y))
							{ Cursor = Cursors.Hand; }
						else
							{ Cursor = Cursors.Default; }
						}
					else
						{
						// Because of capture, moves outside the form still arrive here; they hide
						// the tip and reset the cursor.
						t_popup.DisplayOff();
						Cursor = Cursors.Default;
						}
					}
				}
			}

		//********************************************************************
		// Draw a well ordered down arrow.
		//********************************************************************
		private void ArrowDown(Graphics g, Rectangle r, Brush b, Pen e_high, Pen e_low, Pen e_dark)
			{
			// Triangle with its point at the middle of the left edge and its base along the right
			// edge, filled and then outlined in three shades.
			Point[] p = new Point[3];
			p[0].X = r.Left;
			p[0].Y = (r.Top + r.Bottom) / 2;
			p[1].X = r.Right;
			p[1].Y = r.Top;
			p[2].X = r.Right;
			p[2].Y = r.Bottom;
			g.FillPolygon(b, p);
			g.DrawLine(e_high, p[0], p[1]);
			g.DrawLine(e_dark, p[1], p[2]);
			g.DrawLine(e_low, p[2], p[0]);
			}

		//********************************************************************
		// Draw a well ordered up arrow.
		//********************************************************************
		private void ArrowUp(Graphics g, Rectangle r, Brush b, Pen e_high, Pen e_low, Pen e_dark)
			{
			// Mirror of ArrowDown: the point is at the middle of the right edge and the base runs
			// along the left edge.
			Point[] p = new Point[3];
			p[0].X = r.Right;
			p[0].Y = (r.Top + r.Bottom) / 2;
			p[1].X = r.Left;
			p[1].Y = r.Top;
			p[2].X = r.Left;
			p[2].Y = r.Bottom;
			g.FillPolygon(b, p);
			g.DrawLine(e_low, p[0], p[1]);
			g.DrawLine(e_high, p[1], p[2]);
			g.DrawLine(e_dark, p[2], p[0]);
			}

		//********************************************************************
		// Change the date to a new date.
		//********************************************************************
		private bool JumpTo(DateTime d_jump)
			{
			// Out-of-range dates are clamped to the nearest bound and the method returns false,
			// which tells the grid handler not to accept a clamped pick.
			bool b = true;
			if(d_jump < my_min)
				{
				d_jump = my_min;
				b = false;
				}
			if(d_jump > my_max)
				{
				d_jump = my_max;
				b = false;
				}
			if(my_value != d_jump)
				{
				my_value = d_jump;
				Invalidate();
				// Update repaints at once instead of waiting for the queued paint, so the new date
				// is drawn right away.
				Update(); // force repaint below tip popup
				}
			return b;
			}

		//********************************************************************
		// Returns true when the FormCalendar is in control.
		//********************************************************************
		private bool IsValid()
			{
			bool valid = false;
			if(Capture == true)
				valid = true;
			return valid;
			}

		//********************************************************************
		// Returns the day in our FormCalendar grid ranging from 1 to 31.
		//********************************************************************
		private int GridHit(Rectangle r, int x, int y)
			{
			// find day based on hit rectangle
			int dx = r.Width / 7;
			// Cell size uses whole-pixel division; for example, a grid at X 10 and 196 wide gives
			// dx 28, so x 70 falls in column (70 − 10) / 28 = 2.
			int dy = r.Height / 6;
			int col = (x - r.X) / dx;
			int row = (y - r.Y) / dy;
			return h_days[col, row];
			}

		} // End of class FormCalendar.
	} // End of namespace Library.
