/*
 * Shows a list of bitmaps as pages stacked top to bottom on a coloured desk, each with an optional
 * title, a drop shadow and a border, and scrolls over them with scroll bars, the mouse wheel or
 * animated glides. Most editing methods keep the view steady: they record which band of which item
 * sits at the top (a ViewPoint), rebuild positions with CalcLayout, put that band back at the top
 * with SetViewPoint, clamp and sync the scroll bars with ScrollResolve, and redraw only when
 * something visible changed. VPos is the layout point shown at the client's top-left. The scroll
 * bar ValueChanged handlers write it, and the SmoothScroll and SmoothWheel glides reach it through
 * SubScrollToPoint on a 15 ms timer. Pointer movement is hit-tested against the items and reported
 * through ImageOver and ImageClick.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Library {
	/// <summary>
	/// index is -1 when the pointer is over no image; target is the point inside the image and
	/// pointer is the client point, both (0,0) in that case.
	/// </summary>
	public delegate void EventPreviewImageOver (int index, Point target, Point pointer);
	/// <summary>
	/// Raised only when the pointer is over an image.
	/// </summary>
	public delegate void EventPreviewImageClick (int index, Point target, Point pointer, MouseButtons button);
	public delegate void EventPreviewScrolled ();

	public class CtrlPreview : Control {
		// Components and helper classes
		private Timer TimerAnim;
		private VScrollBar ScrollV;
		private HScrollBar ScrollH;
		private SmoothWheel MyWheel;
		private SmoothScroll MyScroll;
		// Members and properties
		private System.Collections.ArrayList ImageList;
		/// <summary>
		/// Total layout size from CalcLayout: width is edge + widest title or image + edge, height
		/// is every margin, title and image stacked.
		/// </summary>
		private Size PSize;
		/// <summary>
		/// Kept between 0 and PSize minus the visible size by ScrollResolve.
		/// </summary>
		private Point VPos;
		/// <summary>
		/// Client area minus both scroll bar strips, set by ScrollResize.
		/// </summary>
		private Size VSize;
		private Font TFont;
		private int MFocus;
		/// <summary>
		/// Last reported points, compared in MousePointer so ImageOver fires only on change.
		/// </summary>
		private Point ITarget, CTarget;
		public CtrlPreview()
		{
			// Pages on a grey desk, each with a thin border and a drop shadow; the edge is the
			// space around and between the pages.
			ImageList = new System.Collections.ArrayList();
			PSize = Size.Empty;
			VPos = Point.Empty;
			VSize = Size.Empty;
			TFont = Control.DefaultFont;
			MFocus = -1;
			ITarget = Point.Empty;
			CTarget = Point.Empty;
			// The 20 px edge lies above the first title, between pages and below the last one;
			// GetViewPoint splits each inner gap into two 10 px halves.
			p_edge = 20;
			p_shadow = 4;
			c_paper = Color.White;
			c_border = Color.Black;
			c_edge = SystemColors.AppWorkspace;
			c_shadow = Color.DimGray;
			suspended = false;
			// With the empty OnPaintBackground, Preview_Paint draws every pixel itself; Selectable
			// lets the control take focus, which the wheel handler requires.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
				| ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			// Both glides report each step through the same scroll bar setter.
			MyScroll = new SmoothScroll();
			MyScroll.ScrollToPoint = new CallbackScrollToPoint(SubScrollToPoint);
			MyWheel = new SmoothWheel();
			MyWheel.ScrollToPoint = new CallbackScrollToPoint(SubScrollToPoint);
			TimerAnim = new Timer();
			// One timer drives both glides and turns itself off in TimerAnim_Tick once neither has
			// work left.
			TimerAnim.Interval = 15;
			TimerAnim.Enabled = false;
			TimerAnim.Tick += new EventHandler(TimerAnim_Tick);
			ScrollV = new VScrollBar();
			ScrollV.Visible = false;
			ScrollV.ValueChanged += new EventHandler(ScrollV_ValueChanged);
			ScrollH = new HScrollBar();
			ScrollH.Visible = false;
			ScrollH.ValueChanged += new EventHandler(ScrollH_ValueChanged);
			// As child controls the bars are seen by GetChildAtPoint, so MouseResolve treats the
			// pointer over them as over no image.
			Controls.Add(ScrollV);
			Controls.Add(ScrollH);
			Paint += new PaintEventHandler(Preview_Paint);
			Resize += new EventHandler(Preview_Resize);
			MouseMove += new MouseEventHandler(Preview_MouseMove);
			MouseDown += new MouseEventHandler(Preview_MouseDown);
			MouseLeave += new EventHandler(Preview_MouseLeave);
			MouseWheel += new MouseEventHandler(Preview_MouseWheel);
		}
		public bool IsSuspended { get { return suspended; } }
		public int Count { get { return ImageList.Count; } }
		public Font TitleFont {
			get {
				return TFont;
			}
			// Re-measures every non-empty title with a window Graphics; empty titles keep a zero
			// size, so nothing moves if every title is empty.
			set {
				TFont = value;
				int count = ImageList.Count;
				if (count > 0) {
					// Captured before sizes change so the same band of the same item stays at the
					// top afterwards.
					ViewPoint view = GetViewPoint();
					bool adjust = false;
					Graphics gfx = CreateGraphics();
					for (int i = 0; i < count; i++) {
						ImageItem item = (ImageItem)ImageList[i];
						if (item.Title.Length != 0) {
							Size size = gfx.MeasureString(item.Title, TFont).ToSize();
							// Adds 20% line spacing in integer arithmetic, e.g. 16 px becomes 19.
							size.Height = size.Height * 120 / 100;
							item.TSize.Width = size.Width;
							item.TSize.Height = size.Height;
							adjust = true;
						}
					}
					gfx.Dispose();
					if (adjust) {
						CalcLayout();
						SetViewPoint(view);
						ScrollResolve();
						DisplayDraw();
					}
				}
			}
		}
		// Public methods and delegates
		public void Reset()
		{
			// Disposes each bitmap through the BShow setter before clearing; an already empty list
			// is not redrawn.
			Free();
			if(ImageList.Count != 0) {
				ImageList.Clear();
				PSize.Width = 0;
				PSize.Height = 0;
				VPos.X = 0;
				VPos.Y = 0;
				ScrollResolve();
				DisplayDraw();
			}
		}
		public int Add(string fname)
		{
			return Add(fname, PreviewAlign.Center);
		}
		/// <summary>
		/// Throws when the file is absent; otherwise returns the list index of the new item.
		/// </summary>
		public int Add(string fname, PreviewAlign align)
		{
			int n = 0;
			if(File.Exists (fname)) {
				Bitmap bshow = Picture.SafeLoad(fname);
				n = Add(bshow, align);
			} else throw new Exception("Library.CtrlPreview - Image file \""
				+ fname + "\" not found");
			return n;
		}
		public int Add(Bitmap bshow)
		{
			return Add(bshow, PreviewAlign.Center);
		}
		/// <summary>
		/// The control takes ownership of the bitmap: it is disposed when replaced, deleted or
		/// reset. Appending changes nothing above, so no ViewPoint is needed.
		/// </summary>
		public int Add(Bitmap bshow, PreviewAlign align)
		{
			int n;
			ImageItem item = new ImageItem(bshow, align);
			n = ImageList.Add(item);
			// True only when the total width changed, which shifts centred and right-aligned
			// items.
			bool a = CalcLayout();
			bool b = IsVisible(item);
			bool c = ScrollResolve();
			if(a || b || c) {
				DisplayDraw();
			}
			return n;
		}
		public Bitmap GetAt(int n)
		{
			Bitmap bshow;
			int min = 0;
			int max = ImageList.Count - 1;
			if(n < min || n > max) {
				throw new Exception("Library.CtrlPreview - Invalid image index");
			}
			ImageItem item = (ImageItem)ImageList[n];
			bshow = item.BShow;
			return bshow;
		}
		/// <summary>
		/// The old bitmap is disposed by the BShow setter, so callers must not use it afterwards.
		/// </summary>
		public void SetAt(int n, Bitmap bshow)
		{
			int min = 0;
			int max = ImageList.Count - 1;
			if(n < min || n > max) {
				throw new Exception("Library.CtrlPreview - Invalid image index");
			}
			ViewPoint view = GetViewPoint();
			ImageItem item = (ImageItem)ImageList[n];
			// Taken before the swap, so a previously visible old image still triggers a redraw.
			bool a = IsVisible(item);
			if(view.Item == n) {
				// Keeps the same relative spot in the image at the top; see ViewPoint.Scale.
				view.Scale(bshow.Height, item.BShow.Height);
			}
			item.BShow = bshow;
			bool b = CalcLayout();
			bool c = SetViewPoint(view);
			bool d = ScrollResolve();
			if(a || b || c || d) {
				DisplayDraw();
			}
		}
		public Bitmap this[int n] {
			get {
				return this.GetAt(n);
			}
			set {
				this.SetAt(n, value);
			}
		}
		/// <summary>
		/// Valid n is 1 to Count-1; swaps item n with its predecessor.
		/// </summary>
		public void MoveUp(int n)
		{
			int min = 0;
			int max = ImageList.Count - 1;
			min++;
			if(n < min || n > max) {
				throw new Exception("Library.CtrlPreview - Invalid image index");
			}
			ViewPoint view = GetViewPoint();
			ImageItem item1 = (ImageItem)ImageList[n - 1];
			ImageItem item2 = (ImageItem)ImageList[n];
			bool a = false;
			if(IsVisible(item1) || IsVisible(item2)) {
				a = true;
			}
			ImageList[n - 1] = item2;
			ImageList[n] = item1;
			// The anchor follows its item, so the same content stays at the top after the swap.
			if(view.Item == n) {
				view.Item--;
			} else if(view.Item == n - 1) {
				view.Item++;
			}
			bool b = CalcLayout();
			bool c = SetViewPoint(view);
			bool d = ScrollResolve();
			if(a || b || c || d) {
				DisplayDraw();
			}
		}
		/// <summary>
		/// Valid n is 0 to Count-2; swaps item n with its successor.
		/// </summary>
		public void MoveDown(int n)
		{
			int min = 0;
			int max = ImageList.Count - 1;
			max--;
			if(n < min || n > max) {
				throw new Exception("Library.CtrlPreview - Invalid image index");
			}
			ViewPoint view = GetViewPoint();
			ImageItem item1 = (ImageItem)ImageList[n];
			ImageItem item2 = (ImageItem)ImageList[n + 1];
			bool a = false;
			if(IsVisible(item1) || IsVisible(item2)) {
				a = true;
			}
			ImageList[n] = item2;
			ImageList[n + 1] = item1;
			if(view.Item == n) {
				view.Item++;
			} else if(view.Item == n + 1) {
				view.Item--;
			}
			bool b = CalcLayout();
			bool c = SetViewPoint(view);
			bool d = ScrollResolve();
			if(a || b || c || d) {
				DisplayDraw();
			}
		}
		public void InsertAt(int n, Bitmap bshow)
		{
			InsertAt(n, bshow, PreviewAlign.Center);
		}
		/// <summary>
		/// n may equal Count, which appends.
		/// </summary>
		public void InsertAt(int n, Bitmap bshow, PreviewAlign align)
		{
			int min = 0;
			int max = ImageList.Count - 1;
			max++;
			if(n < min || n > max) {
				throw new Exception("Library.CtrlPreview - Invalid image index");
			}
			ViewPoint view = GetViewPoint();
			ImageItem item = new ImageItem(bshow, align);
			if(n == max) {
				ImageList.Add(item);
			} else {
				ImageList.Insert(n, item);
			}
			// Every item at or after n moved down one index, so the anchor index moves with it.
			if(view.Item >= n) {
				view.Item++;
			}
			bool a = CalcLayout();
			bool b = SetViewPoint(view);
			bool c = IsVisible(item);
			bool d = ScrollResolve();
			if(a || b || c || d) {
				DisplayDraw();
			}
		}
		/// <summary>
		/// The removed bitmap is disposed by Free(n).
		/// </summary>
		public void DeleteAt(int n)
		{
			int min = 0;
			int max = ImageList.Count - 1;
			if(n < min || n > max) {
				throw new Exception("Library.CtrlPreview - Invalid image index");
			}
			ViewPoint view = GetViewPoint();
			ImageItem item = (ImageItem)ImageList[n];
			bool a = IsVisible(item);
			Free(n);
			ImageList.RemoveAt(n);
			// An anchor on the deleted item moves to whatever now holds its index, or to the
			// previous item when the last was removed (Item 2 of 3 becomes 1), and restarts at
			// that item's top margin. With the list now empty, Item stays 0 and SetViewPoint falls
			// back to PSize.Height, which CalcLayout has set to 0.
			if(view.Item > n) {
				view.Item--;
			} else if(view.Item == n) {
				if(view.Item == ImageList.Count) {
					view.Item = Math.Max(0, view.Item - 1);
				}
				view.Mode = 0;
				view.Index = 0;
			}
			bool b = CalcLayout();
			bool c = SetViewPoint(view);
			bool d = ScrollResolve();
			if(a || b || c || d) {
				DisplayDraw();
			}
		}
		/// <summary>
		/// Redraws only if the item is on screen, for bitmaps changed in place by the caller.
		/// </summary>
		public void UpdateAt(int n)
		{
			int min = 0;
			int max = ImageList.Count - 1;
			if(n < min || n > max) {
				throw new Exception("Library.CtrlPreview - Invalid image index");
			}
			ImageItem item = (ImageItem)ImageList[n];
			bool a = IsVisible(item);
			if(a) {
				DisplayDraw();
			}
		}
		public string TitleGet(int n)
		{
			string t = string.Empty;
			int min = 0;
			int max = ImageList.Count - 1;
			if(n < min || n > max) {
				throw new Exception("Library.CtrlPreview - Invalid image index");
			}
			ImageItem item = (ImageItem)ImageList[n];
			t = item.Title;
			return t;
		}
		public void TitleSet(int n, string t)
		{
			int min = 0;
			int max = ImageList.Count - 1;
			if(n < min || n > max) {
				throw new Exception("Library.CtrlPreview - Invalid image index");
			}
			// An empty title keeps a zero size, so it takes no vertical space.
			Size size = new Size(0, 0);
			if(t.Length != 0) {
				Graphics gfx = CreateGraphics();
				size = gfx.MeasureString(t, TFont).ToSize();
				size.Height = size.Height * 120 / 100;
				gfx.Dispose();
			}
			ViewPoint view = GetViewPoint();
			ImageItem item = (ImageItem)ImageList[n];
			bool a = IsVisible(item);
			item.Title = t;
			item.TSize.Width = size.Width;
			item.TSize.Height = size.Height;
			bool b = CalcLayout();
			bool c = SetViewPoint(view);
			bool d = ScrollResolve();
			if(a || b || c || d) {
				DisplayDraw();
			}
		}
		/// <summary>
		/// The point is treated as an empty rectangle at that spot inside the image.
		/// </summary>
		public Point BringIntoView(int n, Point p)
		{
			Rectangle rect = Rectangle.Empty;
			rect.X = p.X;
			rect.Y = p.Y;
			return BringIntoView(n, rect);
		}
		/// <summary>
		/// Scrolls as little as possible so the rectangle, given relative to the image, is visible;
		/// the left/top checks run last, so an oversized rectangle shows its top-left. Example:
		/// view 400 high, image at Y 1000, rect Y 50 height 100, VPos.Y 0: y becomes
		/// 1000+50+100-400 = 750 and the returned Y is 1050-750 = 300 in client coordinates.
		/// </summary>
		public Point BringIntoView(int n, Rectangle r)
		{
			Point p;
			p = new Point();
			int min = 0;
			int max = ImageList.Count - 1;
			if(n < min || n > max) {
				throw new Exception("Library.CtrlPreview - Invalid image index");
			}
			int x = VPos.X, y = VPos.Y;
			ImageItem item = (ImageItem)ImageList[n];
			int ix = item.BPos.X, iy = item.BPos.Y;
			if(x < ix + r.X + r.Width - VSize.Width) {
				x = ix + r.X + r.Width - VSize.Width;
			}
			if(y < iy + r.Y + r.Height - VSize.Height) {
				y = iy + r.Y + r.Height - VSize.Height;
			}
			if(x > ix + r.X) {
				x = ix + r.X;
			}
			if(y > iy + r.Y) {
				y = iy + r.Y;
			}
			// Blocks, pumping through AnimWait.DoEvents, until TimerAnim_Tick switches the timer
			// off when the glide ends; the result is computed from the target, not the final VPos.
			if(VPos.X != x || VPos.Y != y) {
				MyWheel.Reset();
				Point TPos = new Point(x, y);
				MyScroll.Setup(VPos, TPos);
				MyScroll.Begin();
				TimerAnim.Enabled = true;
				while(TimerAnim.Enabled) {
					AnimWait.DoEvents();
				}
			}
			p.X = ix + r.X - x;
			p.Y = iy + r.Y - y;
			return p;
		}
		/// <summary>
		/// Decimal division; e.g. visible width 620 with edge 20 gives 580 / 8.5 = 68 after
		/// truncation. An inch of 0 throws DivideByZeroException.
		/// </summary>
		public int PixelPerInch(decimal inch)
		{
			return (int)((decimal)(VSize.Width - p_edge * 2) / inch);
		}
		public void MouseRefresh()
		{
			// MouseResolve already raises ImageOver when the state changed, so this covers the
			// unchanged case and always reports once.
			if(!MouseResolve()) {
				if(ImageOver != null) {
					ImageOver(MFocus, ITarget, CTarget);
				}
			}
		}
		public event EventPreviewImageOver ImageOver;
		public event EventPreviewImageClick ImageClick;
		public event EventPreviewScrolled Scrolled;
		// Custom properties
		private int p_edge;
		private int p_shadow;
		private Color c_paper;
		private Color c_border;
		private Color c_edge;
		private Color c_shadow;
		// Suspend/Resume support
		private bool suspended;
		/// <summary>
		/// Gates only DisplayDraw; Windows paint messages still run Preview_Paint.
		/// </summary>
		public void Suspend()
		{
			suspended = true;
		}
		public void Resume()
		{
			suspended = false;
			DisplayDraw();
		}
		// Overridden control painting
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}
		/// <summary>
		/// Builds the visible area off-screen at VSize with the desk colour, draws each visible
		/// item shifted by -VPos, then copies it to a full-size bitmap whose remaining strips take
		/// BackColor and paints that once; the empty OnPaintBackground relies on this covering
		/// every pixel.
		/// </summary>
		private void Preview_Paint(object sender, PaintEventArgs e)
		{
			Brush b;
			Pen p;
			Bitmap bsource = new Bitmap(VSize.Width, VSize.Height);
			Graphics gfx = Graphics.FromImage(bsource);
			b = new SolidBrush(c_edge);
			gfx.FillRectangle(b, 0, 0, VSize.Width, VSize.Height);
			b.Dispose();
			int count = ImageList.Count;
			if(count > 0) {
				for(int i = 0; i < count; i++) {
					ImageItem item = (ImageItem)ImageList[i];
					// Visible portion
					if(IsVisible(item)) {
						// Draw title
						if(item.Title.Length != 0) {
							int ix = item.TPos.X - VPos.X;
							int iy = item.TPos.Y - VPos.Y;
							// A light grey copy one pixel down-right sits under the black text as
							// a shadow.
							gfx.DrawString(item.Title, TFont,
								Brushes.LightGray, ix + 1, iy + 1);
							gfx.DrawString(item.Title, TFont,
								Brushes.Black, ix, iy);
						}
						// Draw image
						int x = item.BPos.X - VPos.X;
						int y = item.BPos.Y - VPos.Y;
						// Draw shadow
						long sx = x + p_shadow;
						long sy = y + p_shadow;
						b = new SolidBrush(c_shadow);
						gfx.FillRectangle(b, sx, sy, item.BShow.Width, item.BShow.Height);
						b.Dispose();
						// Draw paper
						b = new SolidBrush(c_paper);
						// Paper goes under the image so transparent pixels show white.
						gfx.FillRectangle(b, x, y, item.BShow.Width, item.BShow.Height);
						b.Dispose();
						// Draw image
						gfx.DrawImage(item.BShow, x, y);
						// Draw border
						p = new Pen(c_border);
						// One pixel outside the image on every side, hence the -1 offset and +1
						// size.
						gfx.DrawRectangle(p, x - 1, y - 1, item.BShow.Width + 1, item.BShow.Height + 1);
						p.Dispose();
					}
				}
			}
			gfx.Dispose();
			Bitmap bdisp = new Bitmap(this.Size.Width, this.Size.Height);
			gfx = Graphics.FromImage(bdisp);
			b = new SolidBrush(this.BackColor);
			gfx.FillRectangle(b, 0, 0, this.Size.Width, this.Size.Height);
			b.Dispose();
			gfx.DrawImage(bsource, 0, 0);
			bsource.Dispose();
			gfx.Dispose();
			e.Graphics.DrawImage(bdisp, 0, 0);
			bdisp.Dispose();
		}
		private void Preview_Resize(object sender, EventArgs e)
		{
			// Skips zero client sizes such as a minimized form, where the bar bounds would be
			// meaningless.
			if(this.ClientSize.Width != 0 && this.ClientSize.Height != 0) {
				this.ScrollResize();
				this.DisplayDraw();
				if(Scrolled != null) {
					Scrolled();
				}
			}
		}
		private void Preview_MouseMove(object sender, MouseEventArgs e)
		{
			MousePointer(e.X, e.Y);
		}
		private void Preview_MouseDown(object sender, MouseEventArgs e)
		{
			if(!Focused) {
				// Focus is required for the wheel handler to act.
				Focus();
			}
			MousePointer(e.X, e.Y);
			if(MFocus != -1 && ImageClick != null) {
				ImageClick(MFocus, ITarget, CTarget, e.Button);
			}
		}
		private void Preview_MouseLeave(object sender, EventArgs e)
		{
			MousePointer(-1, -1);
		}
		private void Preview_MouseWheel(object sender, MouseEventArgs e)
		{
			// Acts only when focused and the vertical bar is shown.
			if(Focused && ScrollV.Visible) {
				Size area = Size.Empty;
				if(ScrollH.Visible) {
					// area is the largest VPos in each direction, zero where no bar shows.
					area.Width = PSize.Width - ScrollH.Size.Width;
				}
				if(ScrollV.Visible) {
					area.Height = PSize.Height - ScrollV.Size.Height;
				}
				// One 120-unit notch with 3 lines per notch gives lines = 3 and a force of -15;
				// wheeling away gives a negative Y, moving up. Ignored while a BringIntoView glide
				// is busy.
				int lines = e.Delta * SystemInformation.MouseWheelScrollLines / 120;
				if(lines != 0 && !MyScroll.Busy) {
					MyWheel.Force(VPos, area, new Point(0, -lines*5));
					TimerAnim.Enabled = true;
				}
			}
		}
		// Animation timer
		private void TimerAnim_Tick(object sender, EventArgs e)
		{
			// Short-circuit: the wheel glide advances only on ticks when the scroll glide reports
			// nothing to do.
			if (!MyScroll.Timer() && !MyWheel.Timer()) {
				TimerAnim.Enabled = false;
			}
		}
		// Scrollbar events
		private void ScrollV_ValueChanged (object sender, EventArgs e)
		{
			// Setting Value in ScrollResolve or SubScrollToPoint also lands here, so VPos follows
			// the bar.
			VPos.Y = ScrollV.Value;
			DisplayDraw();
			if(Scrolled != null) {
				Scrolled();
			}
		}
		private void ScrollH_ValueChanged (object sender, EventArgs e)
		{
			VPos.X = ScrollH.Value;
			DisplayDraw();
			if(Scrolled != null) {
				Scrolled();
			}
		}
		// Scrollbar sub
		private void SubScrollToPoint (Point TPos)
		{
			// Only changed values are written, so each axis raises at most one redraw and
			// Scrolled; the glides must stay within the bar range or WinForms throws.
			if (ScrollH.Value != TPos.X) {
				ScrollH.Value = TPos.X;
			}
			if (ScrollV.Value != TPos.Y) {
				ScrollV.Value = TPos.Y;
			}
		}
		// Private mouse support methods
		private bool MouseResolve()
		{
			// Uses the real cursor position; outside the client area or over a scroll bar counts
			// as over no image. Returns whether the state changed.
			bool value = false;
			Point p = PointToClient(Cursor.Position);
			if(ClientRectangle.Contains(p)) {
				if(GetChildAtPoint(p) == null) {
					value = MousePointer(p.X, p.Y);
				} else value = MousePointer(-1, -1);
			} else value = MousePointer(-1, -1);
			return value;
		}
		private bool MousePointer(int x, int y)
		{
			bool value = false;
			int focus = -1;
			Point itarget = new Point(0, 0);
			Point ctarget = new Point(0, 0);
			if(x >= 0
			&& x < this.Size.Width
			&& y >= 0
			&& y < this.Size.Height) {
				int xp, yp;
				// Client point to layout point.
				xp = VPos.X + x;
				yp = VPos.Y + y;
				int count = ImageList.Count;
				if(count > 0) {
					for(int i = 0; i < count; i++) {
						ImageItem item = (ImageItem)ImageList[i];
						// Every item is tested and a later hit overwrites an earlier one.
						if(xp >= item.BPos.X && xp < item.BPos.X + item.BShow.Width
						&& yp >= item.BPos.Y && yp < item.BPos.Y + item.BShow.Height) {
							focus = i;
							itarget.X = xp - item.BPos.X;
							itarget.Y = yp - item.BPos.Y;
							ctarget.X = x;
							ctarget.Y = y;
						}
					}
				}
			}
			// Events and a true result only when focus or either point changed.
			if(MFocus != focus || ITarget != itarget || CTarget != ctarget) {
				MFocus = focus;
				ITarget = itarget;
				CTarget = ctarget;
				if(ImageOver != null) {
					ImageOver(MFocus, ITarget, CTarget);
				}
				value = true;
			}
			return value;
		}
		// Scrollbar support methods
		private void ScrollResize() {
			// Both strips are always reserved even when a bar is hidden. Example: client 500x400
			// with 17 px bars gives VSize 483x383.
			int vsize = SystemInformation.VerticalScrollBarWidth;
			int hsize = SystemInformation.HorizontalScrollBarHeight;
			ScrollV.SetBounds(this.ClientSize.Width - vsize, 0, vsize, this.ClientSize.Height - hsize);
			ScrollH.SetBounds(0, this.ClientSize.Height - hsize, this.ClientSize.Width - vsize, hsize);
			VSize.Width = ScrollH.Size.Width;
			VSize.Height = ScrollV.Size.Height;
			ScrollResolve();
		}
		private bool ScrollResolve()
		{
			// Resets both glides because their ranges may change, clamps VPos into range and
			// returns true only when clamping moved it.
			bool value = false;
			MyScroll.Reset();
			MyWheel.Reset();
			if(PSize.Height > ScrollV.Size.Height) {
				// Example: PSize.Height 2000, bar height 383 gives ymax 1617.
				int ymax = PSize.Height - ScrollV.Size.Height;
				if(VPos.Y > ymax) {
					VPos.Y = ymax;
					value = true;
				}
				// When the range grows, Maximum rises before Value is set; when it shrinks, the
				// clamped Value goes first, so Value never leaves Minimum..Maximum, which would
				// throw.
				if(ScrollV.Maximum < PSize.Height - 1) {
					ScrollV.Minimum = 0;
					ScrollV.Maximum = PSize.Height - 1;
					ScrollV.Value = VPos.Y;
				} else {
					ScrollV.Value = VPos.Y;
					ScrollV.Minimum = 0;
					ScrollV.Maximum = PSize.Height - 1;
				}
				ScrollV.SmallChange = 16;
				// Maximum = PSize-1 with LargeChange = bar height makes the highest reachable
				// Value 1999-383+1 = 1617, equal to ymax.
				ScrollV.LargeChange = ScrollV.Size.Height;
				// In the designer the bar's enabled state is toggled rather than its visibility.
				if(base.DesignMode) {
					ScrollV.Enabled = true;
				} else ScrollV.Visible = true;
			} else {
				if(VPos.Y > 0) {
					VPos.Y = 0;
					value = true;
				}
				if(base.DesignMode) {
					ScrollV.Enabled = false;
				} else ScrollV.Visible = false;
				ScrollV.Value = 0;
				ScrollV.Minimum = 0;
				ScrollV.Maximum = 0;
			}
			if(PSize.Width > ScrollH.Size.Width) {
				int xmax = PSize.Width - ScrollH.Size.Width;
				if(VPos.X > xmax) {
					VPos.X = xmax;
					value = true;
				}
				if(ScrollH.Maximum < PSize.Width - 1) {
					ScrollH.Minimum = 0;
					ScrollH.Maximum = PSize.Width - 1;
					ScrollH.Value = VPos.X;
				} else {
					ScrollH.Value = VPos.X;
					ScrollH.Minimum = 0;
					ScrollH.Maximum = PSize.Width - 1;
				}
				ScrollH.SmallChange = 16;
				ScrollH.LargeChange = ScrollH.Size.Width;
				if(base.DesignMode) {
					ScrollH.Enabled = true;
				} else ScrollH.Visible = true;
			} else {
				if(VPos.X > 0) {
					VPos.X = 0;
					value = true;
				}
				if(base.DesignMode) {
					ScrollH.Enabled = false;
				} else ScrollH.Visible = false;
				ScrollH.Value = 0;
				ScrollH.Minimum = 0;
				ScrollH.Maximum = 0;
			}
			return value;
		}
		// Update different components upon events
		private void DisplayDraw()
		{
			// Invalidates only the image area, paints it synchronously with Update, then
			// re-hit-tests because content moved under a still pointer.
			if (!suspended) {
				Rectangle rect = new Rectangle(ScrollH.Location.X, ScrollV.Location.Y,
					ScrollH.Size.Width, ScrollV.Size.Height);
				Invalidate(rect, false);
				Update();
				MouseResolve();
			}
		}
		// Visibility testing
		private bool IsVisible(ImageItem i)
		{
			bool result = false;
			// The item block runs from the title top over the wider of title and image, grown by
			// p_edge on every side, so an item counts as visible when its margin shows.
			Point p = new Point(i.TPos.X - p_edge, i.TPos.Y - p_edge);
			Size s = new Size(p_edge + Math.Max(i.TSize.Width, i.BShow.Width) + p_edge,
				p_edge + i.TSize.Height + i.BShow.Height + p_edge);
			if (VPos.X + VSize.Width > p.X && VPos.X < p.X + s.Width &&
				VPos.Y + VSize.Height > p.Y && VPos.Y < p.Y + s.Height) {
				// This image part of control display area
				result = true;
			}
			return result;
		}
		// Display ViewPoint save and restore
		private ViewPoint GetViewPoint()
		{
			// Finds the band containing VPos.Y: top margin (p_edge for the first item, p_edge/2
			// otherwise), title, image, then bottom margin (p_edge for the last, p_edge/2
			// otherwise). Example: edge 20, second title at Y 500, VPos.Y 495 gives Item 1, Mode
			// 0, Index 5. No match leaves Item 0, Mode 0, Index 0.
			ViewPoint view = new ViewPoint();
			int count = ImageList.Count;
			if(count > 0) {
				for(int i = 0; i < count; i++) {
					ImageItem item = (ImageItem)ImageList[i];
					int o1;
					if(i == 0) {
						o1 = p_edge;
					} else o1 = p_edge / 2;
					int s1 = item.TPos.Y - o1;
					int s4; 
					if(i == ImageList.Count - 1) {
						s4 = p_edge;
					} else s4 = p_edge / 2;
					int s3 = item.BPos.Y + item.BShow.Height;
					// In Top margin of the first image else
					// top margin of the item
					if(VPos.Y >= s1 && VPos.Y < s1 + o1) {
						view.Item = i;
						view.Mode = 0;
						view.Index = VPos.Y - s1;
						break;
					}
					// In Title
					if(VPos.Y >= item.TPos.Y
					&& VPos.Y < item.TPos.Y + item.TSize.Height) {
						view.Item = i;
						view.Mode = 1;
						view.Index = VPos.Y - item.TPos.Y;
						break;
					}
					// In Image
					if(VPos.Y >= item.BPos.Y
					&& VPos.Y < item.BPos.Y + item.BShow.Height) {
						view.Item = i;
						view.Mode = 2;
						view.Index = VPos.Y - item.BPos.Y;
						break;
					}
					// Bottom margin of the item
					if(VPos.Y >= s3 && VPos.Y < s3 + s4) {
						view.Item = i;
						view.Mode = 3;
						view.Index = VPos.Y - s3;
						break;
					}
				}
			}
			return view;
		}
		/// <summary>
		/// Rebuilds VPos.Y from the anchor in the new layout, capping Index at the band height; X
		/// is untouched. An out-of-range Item yields PSize.Height, which ScrollResolve then clamps.
		/// Returns true when VPos.Y moved.
		/// </summary>
		private bool SetViewPoint(ViewPoint view)
		{
			bool value = false;
			int ypos = PSize.Height;
			int i = view.Item;
			if(ImageList.Count > i) {
				ImageItem item = (ImageItem)ImageList[i];
				int o1, s1, s2, o2;
				switch(view.Mode) {
				case 0:
					// In top margin of the first image else
					// topmost margin of the item
					if(i == 0) {
						o1 = p_edge;
					} else o1 = p_edge / 2;
					s1 = item.TPos.Y - o1;
					if(view.Index > o1) {
						view.Index = o1;
					}
					ypos = s1 + view.Index;
					break;
				case 1:
					// In Title
					if(view.Index > item.TSize.Height) {
						view.Index = item.TSize.Height;
					}
					ypos = item.TPos.Y + view.Index;
					break;
				case 2:
					// In Image
					if(view.Index > item.BShow.Height) {
						view.Index = item.BShow.Height;
					}
					ypos = item.BPos.Y + view.Index;
					break;
				case 3:
					s2 = item.BPos.Y + item.BShow.Height;
					// Bottom margin of the item
					if(i == ImageList.Count - 1) {
						o2 = p_edge;
					} else o2 = p_edge / 2;
					if(view.Index > o2) {
						view.Index = o2;
					}
					ypos = s2 + view.Index;
					break;
				}
			}
			if(VPos.Y != ypos) {
				VPos.Y = ypos;
				value = true;
			}
			return value;
		}
		/// <summary>
		/// First pass finds the widest title or image, the second stacks items. Example: edge 20,
		/// images 600 and 400 wide, centred: the second gets BPos.X 120 and PSize.Width 640.
		/// Returns true only when the width changed; height changes surface through ScrollResolve.
		/// </summary>
		private bool CalcLayout()
		{
			bool t = false;
			PSize.Width = 0;
			PSize.Height = 0;
			int count = ImageList.Count;
			if(count > 0) {
				int i;
				int max = 0;
				for(i = 0; i < count; i++) {
					ImageItem item = (ImageItem)ImageList[i];
					max = Math.Max(max, Math.Max(item.TSize.Width, item.BSize.Width));
				}
				PSize.Height += p_edge;
				for (i = 0; i < count; i++) {
					ImageItem item = (ImageItem)ImageList[i];
					switch(item.Align) {
					case PreviewAlign.Left:
						item.BPos.X = p_edge;
						break;
					case PreviewAlign.Center:
						item.BPos.X = p_edge + (max - item.BSize.Width) / 2;
						break;
					case PreviewAlign.Right:
						item.BPos.X = p_edge + (max - item.BSize.Width);
						break;
					}
					// The title is centred over its own image.
					item.TPos.X = item.BPos.X + (item.BSize.Width - item.TSize.Width) / 2;
					item.TPos.Y = PSize.Height;
					PSize.Height += item.TSize.Height;
					item.BPos.Y = PSize.Height;
					PSize.Height += item.BShow.Height;
					PSize.Height += p_edge;
				}
				int s = p_edge + max + p_edge;
				if(PSize.Width != s) {
					PSize.Width = s;
					t = true;
				}
			}
			return t;
		}
		private void Free()
		{
			// Leaves items in the list with null bitmaps, so callers must clear or remove them
			// afterwards.
			int count = ImageList.Count;
			if(count > 0) {
				for(int i = 0; i < count; i++) {
					this.Free (i);
				}
			}
		}
		private void Free(int n)
		{
			((ImageItem)ImageList[n]).BShow = null;
		}
		~CtrlPreview()
		{
			TimerAnim.Dispose();
			Free();
		}
		// Helper classes
		protected class ImageItem {
			/// <summary>
			/// TPos and BPos are layout coordinates written by CalcLayout.
			/// </summary>
			public string Title;
			public Point TPos;
			public Size TSize;
			private Bitmap BDraw;
			public Point BPos;
			public PreviewAlign Align;
			public ImageItem(Bitmap b, PreviewAlign a)
			{
				Title = string.Empty;
				TPos = Point.Empty;
				TSize = Size.Empty;
				this.BDraw = b;
				this.BPos = Point.Empty;
				this.Align = a;
			}
			public Bitmap BShow {
				get {
					return BDraw;
				}
				set {
					// Disposes the replaced bitmap; Free assigns null to release it.
					if(BDraw != null) {
						BDraw.Dispose();
					}
					BDraw = value;
				}
			}
			/// <summary>
			/// Reads the bitmap directly, so it needs a non-null bitmap.
			/// </summary>
			public Size BSize { get { return BDraw.Size; } }
		}
		protected class ViewPoint {
			/// <summary>
			/// Mode 0 top margin, 1 title, 2 image, 3 bottom margin; Index is the offset within
			/// that band.
			/// </summary>
			public int Item, Mode, Index;
			public ViewPoint()
			{
				this.Item = 0;
				this.Mode = 0;
				this.Index = 0;
			}
			public void Scale(int multiply, int divide)
			{
				// Only the image band depends on bitmap height. Example: offset 300 in a 600 px
				// image replaced by a 1200 px one becomes 300*1200/600 = 600.
				if(this.Mode == 2) {
					this.Index = this.Index * multiply / divide;
				}
			}
		}
	}
}
