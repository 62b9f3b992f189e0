using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Windows.Forms;

namespace Library
	{
	//*************************************************************************
	/// <summary>
	/// The painting half of the FormCalendar: the month and year bar with
	/// their arrows, the week day names, the grid of days and the today line.
	/// Painting also sets the hit areas that the mouse code tests.
	/// </summary>
	//*************************************************************************
	public partial class FormCalendar
		{
		//********************************************************************
		// PAINT
		//********************************************************************
		private void FormCalendar_Paint(Object sender, PaintEventArgs e)
			{
			int w = ClientSize.Width;
			int h = ClientSize.Height;
			if(w <= 0 || h <= 0)
				return;

			// Everything is drawn in a bitmap first, then put on the form at once.
			Bitmap display = new Bitmap(w, h);
			Graphics g = Graphics.FromImage(display);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = TextRenderingHint.AntiAlias;

			// The parts are sized from the form (204 x 160 at 8.25 point): a bar of 18,
			// the week day names 14, six grid rows of 17 and the today line under them.
			int edge = 2;
			int bar_h = h * 18 / 160;
			int week_h = h * 14 / 160;
			int dx = (w - edge * 4) / 7;
			int dy = (h - edge * 2 - bar_h - week_h - bar_h) / 6;
			int grid_x = (w - dx * 7) / 2;
			int grid_y = edge + bar_h + week_h;

			Font f_bold = Font;
			Font f_norm = new Font(Font, FontStyle.Regular);
			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;

			Brush b_back = new SolidBrush(SystemColors.Window);
			Brush b_text = new SolidBrush(SystemColors.WindowText);
			Brush b_gray = new SolidBrush(SystemColors.GrayText);
			Brush b_bar = new SolidBrush(SystemColors.ActiveCaption);
			Brush b_bar_text = new SolidBrush(SystemColors.ActiveCaptionText);
			Brush b_sel = new SolidBrush(SystemColors.Highlight);
			Brush b_sel_text = new SolidBrush(SystemColors.HighlightText);
			Brush b_arrow = new SolidBrush(SystemColors.Control);
			Pen e_high = new Pen(SystemColors.ControlLightLight);
			Pen e_low = new Pen(SystemColors.ControlDark);
			Pen e_dark = new Pen(SystemColors.ControlDarkDark);

			// back and border
			g.FillRectangle(b_back, 0, 0, w, h);
			g.DrawRectangle(e_dark, 0, 0, w - 1, h - 1);

			// the bar: month on the left, year on the right, each between its arrows
			Rectangle bar = new Rectangle(edge, edge, w - edge * 2, bar_h);
			g.FillRectangle(b_bar, bar);
			int a = Math.Max(4, bar_h / 2);
			int a_y = bar.Y + (bar.Height - a) / 2;
			int split = bar.X + bar.Width * 62 / 100;

			Rectangle r_m_down = new Rectangle(bar.X + edge, a_y, a, a);
			Rectangle r_m_up = new Rectangle(split - edge - a, a_y, a, a);
			Rectangle r_y_down = new Rectangle(split + edge, a_y, a, a);
			Rectangle r_y_up = new Rectangle(bar.Right - edge - a, a_y, a, a);
			ArrowDown(g, r_m_down, b_arrow, e_high, e_low, e_dark);
			ArrowUp(g, r_m_up, b_arrow, e_high, e_low, e_dark);
			ArrowDown(g, r_y_down, b_arrow, e_high, e_low, e_dark);
			ArrowUp(g, r_y_up, b_arrow, e_high, e_low, e_dark);

			h_month = new Rectangle(r_m_down.Right, bar.Y, r_m_up.Left - r_m_down.Right, bar.Height);
			Rectangle r_year = new Rectangle(r_y_down.Right, bar.Y, r_y_up.Left - r_y_down.Right, bar.Height);
			g.DrawString(my_value.ToString("MMMM", CultureInfo.CurrentCulture), f_bold, b_bar_text, h_month, sf);
			g.DrawString(my_value.Year.ToString(), f_bold, b_bar_text, r_year, sf);

			// The arrow hit areas take the whole bar height around each arrow, so they are easy
			// to press.
			h_m_down = new Rectangle(bar.X, bar.Y, r_m_down.Right + edge - bar.X, bar.Height);
			h_m_up = new Rectangle(r_m_up.X - edge, bar.Y, split - (r_m_up.X - edge), bar.Height);
			h_y_down = new Rectangle(split, bar.Y, r_y_down.Right + edge - split, bar.Height);
			h_y_up = new Rectangle(r_y_up.X - edge, bar.Y, bar.Right - (r_y_up.X - edge), bar.Height);

			// week day names, Sunday first as the grid
			string[] names = DateTimeFormatInfo.CurrentInfo.ShortestDayNames;
			for(int c = 0; c < 7; c++)
				{
				Rectangle r = new Rectangle(grid_x + c * dx, edge + bar_h, dx, week_h);
				g.DrawString(names[c], f_norm, b_gray, r, sf);
				}
			g.DrawLine(e_low, grid_x, grid_y - 1, grid_x + dx * 7, grid_y - 1);

			// the grid: days of the chosen month, with the days of the months around it in gray;
			// only the month's own days are kept for the hit test, the others stay 0
			h_grid = new Rectangle(grid_x, grid_y, dx * 7, dy * 6);
			DateTime first = new DateTime(my_value.Year, my_value.Month, 1);
			int offset = (int)first.DayOfWeek;
			int days = DateTime.DaysInMonth(my_value.Year, my_value.Month);
			int days_before = 31;
			if(first > DateTime.MinValue)
				days_before = DateTime.DaysInMonth(first.AddDays(-1).Year, first.AddDays(-1).Month);
			for(int row = 0; row < 6; row++)
				for(int col = 0; col < 7; col++)
					{
					int k = row * 7 + col - offset;
					int day = k + 1;
					if(k < 0)
						day = days_before + k + 1;
					else if(k >= days)
						day = k - days + 1;
					Rectangle r = new Rectangle(grid_x + col * dx, grid_y + row * dy, dx, dy);
					Brush b = b_text;
					if(k >= 0 && k < days)
						{
						DateTime d = first.AddDays(k);
						h_days[col, row] = k + 1;
						// Days out of the allowed range are gray; choosing one goes to the limit.
						if(d < my_min.Date || d > my_max.Date)
							b = b_gray;
						if(d == my_value.Date)
							{
							g.FillRectangle(b_sel, r.X + 1, r.Y + 1, r.Width - 2, r.Height - 2);
							b = b_sel_text;
							}
						if(d == DateTime.Today)
							g.DrawRectangle(Pens.Red, r.X + 1, r.Y + 1, r.Width - 3, r.Height - 3);
						}
					else
						{
						h_days[col, row] = 0;
						b = b_gray;
						}
					g.DrawString(day.ToString(), f_norm, b, r, sf);
					}

			// the today line under the grid
			int today_y = grid_y + dy * 6 + 1;
			g.DrawLine(e_low, grid_x, today_y - 1, grid_x + dx * 7, today_y - 1);
			string today = "Today: " + DateTime.Today.ToString(my_format);
			Size ts = g.MeasureString(today, f_bold).ToSize();
			Rectangle r_today = new Rectangle(grid_x, today_y, dx * 7, Math.Max(ts.Height, h - edge - today_y));
			g.DrawString(today, f_bold, b_text, r_today, sf);
			h_today = new Rectangle(r_today.X + (r_today.Width - ts.Width) / 2, r_today.Y, ts.Width, r_today.Height);

			// clean up
			e_dark.Dispose();
			e_low.Dispose();
			e_high.Dispose();
			b_arrow.Dispose();
			b_sel_text.Dispose();
			b_sel.Dispose();
			b_bar_text.Dispose();
			b_bar.Dispose();
			b_gray.Dispose();
			b_text.Dispose();
			b_back.Dispose();
			sf.Dispose();
			f_norm.Dispose();
			g.Dispose();

			e.Graphics.DrawImage(display, 0, 0);
			display.Dispose();
			}

		} // End of class FormCalendar.
	} // End of namespace Library.
