using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Windows.Forms;

// The tests read what a page holds (Canvas.TextOf).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace Library
{
	/// <summary>
	/// Raised by Canvas.Print for each page once the canvas has drawn it: g is the page, rx and ry
	/// its pixels per inch. Returning true stops the print job after this page.
	/// </summary>
	public delegate bool CallbackPageDraw(int p, Graphics g, int rx, int ry, Canvas c);

	/// <summary>
	/// A page display list in twips (1440 to the inch): pages of their own sizes holding text, lines
	/// and images. Text flows from the cursor between the margins, line by line, onto new pages past
	/// the bottom margin. Pages are numbered from 1; after Reset there is none, and the first thing
	/// put on a page (or PageNumber set past the last page) appends the pages up to it, each the
	/// size of the page before it (the first the size given to Reset). The pages are drawn into
	/// bitmaps (Draw, ToPreview), printed on the device given to Reset (Print), written as a PDF
	/// (ExportToPDF) and stored in a file of their own (FileOut, FileIn).
	/// </summary>
	public class Canvas
	{
		public const int Twips = 1440;

		// Items on a page
		internal const byte KindText = 1;
		internal const byte KindLine = 2;
		internal const byte KindImage = 3;
		internal const byte KindFill = 4;

		internal class CanvasItem
		{
			public byte Kind;
			public int X, Y, W, H;			// text: top left; line: from X,Y to W,H; image and fill: frame
			public int Size;				// line width
			public string Text;
			public string Font;
			public int Em;					// text: em height in twips
			public byte Style;				// FontStyle bits
			public Color Color;
			public Bitmap Image;
			public bool Picture;			// image: may be stored as ImageType (else lossless)
		}

		internal class CanvasPage
		{
			public Size Size;
			public ArrayList Items;
			public CanvasPage(Size s)
			{
				Size = s;
				Items = new ArrayList();
			}
		}

		// A piece of the line being set: text of one format, or an inline image
		private class LineRun
		{
			public CanvasItem Item;
			public int DX;					// from the line start
			public int Width;
			public int Ascent, Descent;	// about the baseline
			public int Shift;				// super (-) and sub (+) script
		}

		private ArrayList pages;
		private int page_number;
		private Size page_default;
		private string device;
		private Hashtable fonts;
		private Graphics measure;
		private Bitmap measure_map;

		private ArrayList line;
		private bool line_open;
		private bool line_wrapped;		// the line opened at a break between words
		private int line_x0;
		private int line_w;
		private int cursor_x;
		private int cursor_y;

		public string FontName;
		public int FontSize;
		public bool FontBold;
		public bool FontItalic;
		public bool FontUnder;
		public bool FontSub;
		public bool FontSuper;
		public Color ColorOfText;
		public Color ColorOfLine;
		public int MarginLeft;
		public int MarginRight;
		public int MarginTop;
		public int MarginBottom;
		public int MarginIndent;
		public int Justify;				// 0 left, 1 centre, 2 right
		public int DrawResolution;		// pixels per inch of Draw and ToPreview
		public string ImageType;		// BMP, JPEG, TIFF, PNG or GIF: how FileOut stores pictures
		public bool PrintWindow;		// Print shows its progress window
		public event CallbackPageDraw PageDraw;

		// Text past the bottom margin goes on to the next page (the template turns it off in a
		// table row, which it moves whole).
		internal bool FlowBreak;

		public Canvas()
		{
			pages = new ArrayList();
			fonts = new Hashtable();
			line = new ArrayList();
			measure_map = new Bitmap(1, 1);
			measure = Graphics.FromImage(measure_map);
			measure.PageUnit = GraphicsUnit.Pixel;
			measure.TextRenderingHint = TextRenderingHint.AntiAlias;
			DrawResolution = 96;
			ImageType = "PNG";
			PrintWindow = true;
			PageDraw = null;
			Reset(string.Empty);
		}

		//  ........................................  ........................................
		//
		//    Device and pages
		//
		//  ........................................  ........................................

		public void Reset()
		{
			Reset(string.Empty);
		}

		/// <summary>
		/// Empties the canvas for the device (empty: none, a canvas in memory); its pages take the
		/// device's default paper size (Letter without a device).
		/// </summary>
		public void Reset(string a_device)
		{
			Reset(a_device, DevicePaper(a_device));
		}

		public void Reset(string a_device, int a_width, int a_height)
		{
			Reset(a_device, new Size(a_width, a_height));
		}

		public void Reset(string a_device, Size a_page)
		{
			device = a_device == null ? string.Empty : a_device;
			if (a_page.Width <= 0 || a_page.Height <= 0) a_page = new Size(12240, 15840);
			page_default = a_page;
			pages.Clear();
			page_number = 1;
			line.Clear();
			line_open = false;
			FontName = "Arial";
			FontSize = 10;
			FontBold = false;
			FontItalic = false;
			FontUnder = false;
			FontSub = false;
			FontSuper = false;
			ColorOfText = Color.Black;
			ColorOfLine = Color.Black;
			MarginLeft = Twips;
			MarginRight = Twips;
			MarginTop = Twips;
			MarginBottom = Twips;
			MarginIndent = 0;
			Justify = 0;
			FlowBreak = true;
			cursor_x = MarginLeft;
			cursor_y = MarginTop;
		}

		/// <summary>
		/// True when the device given to Reset cannot print: it is not installed or not valid. A
		/// canvas without a device has no such fault.
		/// </summary>
		public bool Status()
		{
			if (device.Length == 0) return false;
			try {
				string[] list = Printers;
				bool found = false;
				if (list != null) {
					foreach (string s in list) {
						if (string.Compare(s, device, true) == 0) found = true;
					}
				}
				if (!found) return true;
				PrinterSettings ps = new PrinterSettings();
				ps.PrinterName = device;
				return !ps.IsValid;
			} catch {
				return true;
			}
		}

		/// <summary>
		/// The installed printers, or null when there is none.
		/// </summary>
		public string[] Printers {
			get {
				string[] list = null;
				try {
					int n = PrinterSettings.InstalledPrinters.Count;
					if (n > 0) {
						list = new string[n];
						for (int i = 0; i < n; i++) list[i] = PrinterSettings.InstalledPrinters[i];
					}
				} catch {
					list = null;
				}
				return list;
			}
		}

		public string DefaultPrinter {
			get {
				string name = string.Empty;
				try {
					PrinterSettings ps = new PrinterSettings();
					if (ps.IsValid && ps.PrinterName != null) name = ps.PrinterName;
				} catch {
					name = string.Empty;
				}
				return name;
			}
		}

		private static Size DevicePaper(string a_device)
		{
			Size s = new Size(12240, 15840);
			if (a_device != null && a_device.Length > 0) {
				try {
					PrinterSettings ps = new PrinterSettings();
					ps.PrinterName = a_device;
					if (ps.IsValid) {
						PaperSize p = ps.DefaultPageSettings.PaperSize;
						// Paper sizes are in hundredths of an inch.
						if (p.Width > 0 && p.Height > 0) s = new Size(p.Width * Twips / 100, p.Height * Twips / 100);
					}
				} catch {
				}
			}
			return s;
		}

		public int PageTotal {
			get { return pages.Count; }
		}

		/// <summary>
		/// The page that takes what is put next; a number past the last page appends the pages up to
		/// it. Setting it puts the cursor at the top left margin of that page.
		/// </summary>
		public int PageNumber {
			get { return page_number; }
			set {
				Settle();
				page_number = Math.Max(1, value);
				while (pages.Count < page_number) AppendPage();
				cursor_x = MarginLeft + MarginIndent;
				cursor_y = MarginTop;
			}
		}

		/// <summary>
		/// The width of the widest page, in twips (the default page width while there is none).
		/// </summary>
		public decimal PageMaxWidth {
			get {
				int w = 0;
				foreach (CanvasPage p in pages) w = Math.Max(w, p.Size.Width);
				if (w == 0) w = page_default.Width;
				return (decimal)w;
			}
		}

		public Size GetPageSize(int a_page)
		{
			if (a_page >= 1 && a_page <= pages.Count) return ((CanvasPage)pages[a_page - 1]).Size;
			return page_default;
		}

		public void SetPageSize(int a_page, Size a_size)
		{
			if (a_page < 1) return;
			while (pages.Count < a_page) AppendPage();
			((CanvasPage)pages[a_page - 1]).Size = a_size;
		}

		/// <summary>
		/// Deletes page n; a negative number keeps page -n alone.
		/// </summary>
		public void Delete(int a_page)
		{
			Settle();
			if (a_page > 0) {
				if (a_page <= pages.Count) pages.RemoveAt(a_page - 1);
			} else if (a_page < 0) {
				int keep = -a_page;
				if (keep <= pages.Count) {
					CanvasPage p = (CanvasPage)pages[keep - 1];
					pages.Clear();
					pages.Add(p);
				} else pages.Clear();
			}
			page_number = Math.Max(1, Math.Min(page_number, pages.Count));
		}

		/// <summary>
		/// Puts the other canvas's pages on this one's from the current page on, drawn over what
		/// those pages hold, adding the pages that are missing in the other canvas's sizes.
		/// </summary>
		public void Import(Canvas a_canvas)
		{
			Import(a_canvas, false);
		}

		/// <summary>
		/// a_append true: the other canvas's pages are added after the last page.
		/// </summary>
		public void Import(Canvas a_canvas, bool a_append)
		{
			Settle();
			a_canvas.Settle();
			int first = a_append ? pages.Count + 1 : page_number;
			int n = a_canvas.pages.Count;
			for (int i = 0; i < n; i++) {
				CanvasPage s = (CanvasPage)a_canvas.pages[i];
				int t = first + i;
				while (pages.Count < t - 1) AppendPage();
				if (pages.Count < t) pages.Add(new CanvasPage(s.Size));
				((CanvasPage)pages[t - 1]).Items.AddRange(s.Items);
			}
		}

		// The text on page n, its pieces in the order they were set, each on a line of its own.
		internal string TextOf(int a_page)
		{
			Settle();
			System.Text.StringBuilder s = new System.Text.StringBuilder();
			if (a_page >= 1 && a_page <= pages.Count) {
				foreach (CanvasItem item in ((CanvasPage)pages[a_page - 1]).Items) {
					if (item.Kind == KindText) s.Append(item.Text).Append('\n');
				}
			}
			return s.ToString();
		}

		private void AppendPage()
		{
			Size s = pages.Count > 0 ? ((CanvasPage)pages[pages.Count - 1]).Size : page_default;
			pages.Add(new CanvasPage(s));
		}

		private CanvasPage Current {
			get {
				while (pages.Count < page_number) AppendPage();
				return (CanvasPage)pages[page_number - 1];
			}
		}

		//  ........................................  ........................................
		//
		//    Text
		//
		//  ........................................  ........................................

		/// <summary>
		/// The position where text goes next, in twips on the page; CursorY is the top of the line.
		/// Setting either places the line being set where it stands.
		/// </summary>
		public int CursorX {
			get { return line_open ? line_x0 + line_w : cursor_x; }
			set { Settle(); cursor_x = value; }
		}

		public int CursorY {
			get { return cursor_y; }
			set { Settle(); cursor_y = value; }
		}

		/// <summary>
		/// Sets the text at the cursor in the current font, breaking lines between words at the right
		/// margin; a line break ("\n") starts a new line and a tab goes to the next half inch.
		/// </summary>
		public void PutText(string a_text)
		{
			if (a_text == null || a_text.Length == 0) return;
			string t = a_text.Replace("\r\n", "\n").Replace('\r', '\n');
			int i = 0, n = t.Length;
			while (i < n) {
				char c = t[i];
				if (c == '\n') {
					NewLine();
					i++;
				} else if (c == '\t') {
					PutTab(null);
					i++;
				} else {
					// A word with the spaces before it, so spaces at a break stay on the line above.
					int j = i;
					while (j < n && t[j] == ' ') j++;
					while (j < n && t[j] != ' ' && t[j] != '\n' && t[j] != '\t') j++;
					PutWord(t.Substring(i, j - i));
					i = j;
				}
			}
		}

		/// <summary>
		/// Ends the line and the paragraph: the next text starts on a new line at the left margin plus
		/// the indent. With no text on the line it leaves a blank line of the current font.
		/// </summary>
		public void NewParagraph()
		{
			EndLine(true);
			cursor_x = MarginLeft + MarginIndent;
		}

		/// <summary>
		/// The width and line height of the text in the current font, in twips.
		/// </summary>
		public Size Measure(string text)
		{
			Font f = GetFont(FontName, FontEm, FontStyleNow);
			return new Size(MeasureWidth(text, f), LineHeight(f));
		}

		// Ends the line: the next text goes to the left margin of the next line.
		internal void NewLine()
		{
			EndLine(true);
			cursor_x = MarginLeft;
		}

		/// <summary>
		/// Moves the line to the next tab stop past it (twips from the left margin, in order; past the
		/// last, or with none, every half inch).
		/// </summary>
		internal void PutTab(int[] a_stops)
		{
			OpenLine();
			int at = line_x0 + line_w - MarginLeft;
			int stop = -1;
			if (a_stops != null) {
				foreach (int s in a_stops) {
					if (s > at) { stop = s; break; }
				}
			}
			if (stop < 0) stop = (at / 720 + 1) * 720;
			line_w = MarginLeft + stop - line_x0;
		}

		/// <summary>
		/// An image in the line of text, standing on the base line (moved by dx, dy), as wide and
		/// high as w and h.
		/// </summary>
		internal void PutImageInline(Bitmap a_bitmap, int w, int h, int dx, int dy, bool picture)
		{
			OpenLine();
			if (line.Count > 0 && line_x0 + line_w + w > RightLimit) {
				EndLine(true);
				cursor_x = MarginLeft;
				OpenLine();
			}
			CanvasItem item = new CanvasItem();
			item.Kind = KindImage;
			item.W = w;
			item.H = h;
			item.Image = a_bitmap;
			item.Picture = picture;
			LineRun r = new LineRun();
			r.Item = item;
			r.DX = line_w + dx;
			r.Width = w + Math.Max(0, dx);
			r.Ascent = h - dy;
			r.Descent = Math.Max(0, dy);
			r.Shift = 0;
			line.Add(r);
			line_w += r.Width;
		}

		private int RightLimit {
			get { return Current.Size.Width - MarginRight; }
		}

		internal int BottomLimit {
			get { return Current.Size.Height - MarginBottom; }
		}

		internal int PageWidth {
			get { return Current.Size.Width; }
		}

		private void OpenLine()
		{
			if (!line_open) {
				line_open = true;
				line_wrapped = false;
				line_x0 = cursor_x;
				line_w = 0;
				line.Clear();
			}
		}

		private int FontEm {
			get {
				int em = FontSize * 20;
				// Scripts are set at two thirds of the size.
				if (FontSub || FontSuper) em = em * 2 / 3;
				return Math.Max(1, em);
			}
		}

		private FontStyle FontStyleNow {
			get {
				FontStyle s = FontStyle.Regular;
				if (FontBold) s |= FontStyle.Bold;
				if (FontItalic) s |= FontStyle.Italic;
				if (FontUnder) s |= FontStyle.Underline;
				return s;
			}
		}

		private void PutWord(string a_word)
		{
			OpenLine();
			Font f = GetFont(FontName, FontEm, FontStyleNow);
			int w = MeasureWidth(a_word, f);
			if (line.Count > 0 && line_x0 + line_w + w > RightLimit && a_word.Trim().Length > 0) {
				EndLine(true);
				cursor_x = MarginLeft;
				OpenLine();
				line_wrapped = true;
			}
			// Spaces that open a line after a break are dropped.
			if (line.Count == 0 && line_wrapped) {
				string s = a_word.TrimStart(' ');
				if (s.Length == 0) return;
				if (s.Length != a_word.Length) {
					a_word = s;
					w = MeasureWidth(a_word, f);
				}
			}
			int em = FontSize * 20;
			int shift = 0;
			if (FontSuper) shift = -em / 3;
			else if (FontSub) shift = em / 6;
			LineRun last = line.Count > 0 ? (LineRun)line[line.Count - 1] : null;
			if (last != null && last.Item.Kind == KindText && last.DX + last.Width == line_w
				&& last.Item.Font == FontName && last.Item.Em == FontEm
				&& last.Item.Style == (byte)FontStyleNow && last.Item.Color == ColorOfText && last.Shift == shift) {
				last.Item.Text += a_word;
				last.Width = MeasureWidth(last.Item.Text, f);
				line_w = last.DX + last.Width;
				return;
			}
			CanvasItem item = new CanvasItem();
			item.Kind = KindText;
			item.Text = a_word;
			item.Font = FontName;
			item.Em = FontEm;
			item.Style = (byte)FontStyleNow;
			item.Color = ColorOfText;
			LineRun r = new LineRun();
			r.Item = item;
			r.DX = line_w;
			r.Width = w;
			r.Ascent = Ascent(f) - shift;
			r.Descent = LineHeight(f) - Ascent(f) + shift;
			r.Shift = shift;
			line.Add(r);
			line_w += w;
		}

		// Places the line being set at the cursor; advance moves the cursor to the next line
		// (else it stays on this line, after the text).
		private void EndLine(bool advance)
		{
			int asc = 0, desc = 0;
			if (line_open && line.Count > 0) {
				foreach (LineRun r in line) {
					asc = Math.Max(asc, r.Ascent);
					desc = Math.Max(desc, r.Descent);
				}
			} else {
				Font f = GetFont(FontName, FontEm, FontStyleNow);
				asc = Ascent(f);
				desc = LineHeight(f) - asc;
			}
			int height = asc + desc;
			if (line_open && line.Count > 0) {
				if (advance && FlowBreak && cursor_y > MarginTop && cursor_y + height > BottomLimit) {
					page_number++;
					while (pages.Count < page_number) AppendPage();
					cursor_y = MarginTop;
				}
				int x = line_x0;
				// The line is centred or set right between where it starts and the right margin.
				if (Justify == 1) x = line_x0 + (RightLimit - line_x0 - line_w) / 2;
				else if (Justify == 2) x = RightLimit - line_w;
				int baseline = cursor_y + asc;
				CanvasPage page = Current;
				foreach (LineRun r in line) {
					CanvasItem item = r.Item;
					item.X = x + r.DX;
					if (item.Kind == KindText) {
						Font f = GetFont(item.Font, item.Em, (FontStyle)item.Style);
						item.Y = baseline + r.Shift - Ascent(f);
						item.W = r.Width;
						item.H = LineHeight(f);
					} else {
						item.Y = baseline - r.Ascent;
					}
					page.Items.Add(item);
				}
				if (!advance) cursor_x = x + line_w;
			}
			line.Clear();
			line_open = false;
			if (advance) cursor_y += height;
		}

		// What is being set goes on the page where it stands (before the cursor moves, a page is
		// drawn or read, or the pages change).
		internal void Settle()
		{
			if (line_open) EndLine(false);
		}

		private Font GetFont(string name, int em, FontStyle style)
		{
			string key = name + "|" + em.ToString() + "|" + ((int)style).ToString();
			Font f = (Font)fonts[key];
			if (f == null) {
				// Sizes are in twips, drawn in a space of twips.
				try {
					f = new Font(name, (float)em, style, GraphicsUnit.Pixel);
				} catch {
					f = new Font(FontFamily.GenericSansSerif, (float)em, style, GraphicsUnit.Pixel);
				}
				fonts[key] = f;
			}
			return f;
		}

		// Text measured and drawn as set: no padding, spaces counted, no wrapping.
		private static StringFormat typographic = null;
		private static StringFormat Typographic {
			get {
				if (typographic == null) {
					StringFormat s = (StringFormat)StringFormat.GenericTypographic.Clone();
					s.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
					typographic = s;
				}
				return typographic;
			}
		}

		private int MeasureWidth(string text, Font f)
		{
			if (text.Length == 0) return 0;
			SizeF s = measure.MeasureString(text, f, new PointF(0, 0), Typographic);
			return (int)Math.Ceiling(s.Width);
		}

		private static int LineHeight(Font f)
		{
			FontFamily ff = f.FontFamily;
			return (int)Math.Ceiling(f.Size * ff.GetLineSpacing(f.Style) / ff.GetEmHeight(f.Style));
		}

		private static int Ascent(Font f)
		{
			FontFamily ff = f.FontFamily;
			return (int)Math.Ceiling(f.Size * ff.GetCellAscent(f.Style) / ff.GetEmHeight(f.Style));
		}

		//  ........................................  ........................................
		//
		//    Lines and images
		//
		//  ........................................  ........................................

		public void PutLine(int x1, int y1, int x2, int y2, int width)
		{
			Settle();
			CanvasItem item = new CanvasItem();
			item.Kind = KindLine;
			item.X = x1;
			item.Y = y1;
			item.W = x2;
			item.H = y2;
			item.Size = width;
			item.Color = ColorOfLine;
			Current.Items.Add(item);
		}

		/// <summary>
		/// The bitmap in the frame (twips on the page). picture: a photograph, stored in ImageType;
		/// else stored without loss, so sharp edges and transparency survive.
		/// </summary>
		public void PutImage(int x, int y, int w, int h, Bitmap a_bitmap, bool picture)
		{
			Settle();
			CanvasItem item = new CanvasItem();
			item.Kind = KindImage;
			item.X = x;
			item.Y = y;
			item.W = w;
			item.H = h;
			item.Image = a_bitmap;
			item.Picture = picture;
			Current.Items.Add(item);
		}

		public void PutImage(Point a_point, Size a_size, Bitmap a_bitmap, bool picture)
		{
			PutImage(a_point.X, a_point.Y, a_size.Width, a_size.Height, a_bitmap, picture);
		}

		// The template's hold on the current page: a mark, a return to it (a table row that goes
		// to the next page), and a fill put under what follows the mark.
		internal int ItemMark()
		{
			Settle();
			return Current.Items.Count;
		}

		internal void ItemRollback(int mark)
		{
			line.Clear();
			line_open = false;
			ArrayList items = Current.Items;
			if (items.Count > mark) items.RemoveRange(mark, items.Count - mark);
		}

		internal void ItemFill(int mark, Rectangle r, Color c)
		{
			Settle();
			CanvasItem item = new CanvasItem();
			item.Kind = KindFill;
			item.X = r.X;
			item.Y = r.Y;
			item.W = r.Width;
			item.H = r.Height;
			item.Color = c;
			ArrayList items = Current.Items;
			items.Insert(Math.Min(mark, items.Count), item);
		}

		//  ........................................  ........................................
		//
		//    Drawing
		//
		//  ........................................  ........................................

		// A resolution not yet known (a preview not laid out) is drawn at 72; more than 1200 at 1200.
		private int Resolution {
			get {
				if (DrawResolution < 1) return 72;
				return Math.Min(DrawResolution, 1200);
			}
		}

		/// <summary>
		/// Page n (from 1) drawn at DrawResolution pixels per inch on white.
		/// </summary>
		public Bitmap Draw(int a_page)
		{
			return DrawAt(a_page, Resolution);
		}

		private Bitmap DrawAt(int a_page, int dpi)
		{
			Settle();
			Size s = GetPageSize(a_page);
			int w = Math.Max(1, (int)((long)s.Width * dpi / Twips));
			int h = Math.Max(1, (int)((long)s.Height * dpi / Twips));
			Bitmap b = new Bitmap(w, h, PixelFormat.Format24bppRgb);
			b.SetResolution(dpi, dpi);
			Graphics g = Graphics.FromImage(b);
			g.Clear(Color.White);
			Render(g, a_page, dpi, dpi);
			g.Dispose();
			return b;
		}

		private void Render(Graphics g, int a_page, float dpi_x, float dpi_y)
		{
			if (a_page < 1 || a_page > pages.Count) return;
			CanvasPage page = (CanvasPage)pages[a_page - 1];
			GraphicsState state = g.Save();
			g.PageUnit = GraphicsUnit.Pixel;
			g.ScaleTransform(dpi_x / Twips, dpi_y / Twips);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.TextRenderingHint = TextRenderingHint.AntiAlias;
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;
			g.PixelOffsetMode = PixelOffsetMode.HighQuality;
			StringFormat sf = Typographic;
			foreach (CanvasItem item in page.Items) {
				switch (item.Kind) {
				case KindText:
					using (SolidBrush b = new SolidBrush(item.Color)) {
						g.DrawString(item.Text, GetFont(item.Font, item.Em, (FontStyle)item.Style), b, item.X, item.Y, sf);
					}
					break;
				case KindLine:
					using (Pen p = new Pen(item.Color, Math.Max(1, item.Size))) {
						p.StartCap = LineCap.Round;
						p.EndCap = LineCap.Round;
						g.DrawLine(p, item.X, item.Y, item.W, item.H);
					}
					break;
				case KindImage:
					if (item.Image != null) {
						g.DrawImage(item.Image, new Rectangle(item.X, item.Y, item.W, item.H),
							0, 0, item.Image.Width, item.Image.Height, GraphicsUnit.Pixel);
					}
					break;
				case KindFill:
					using (SolidBrush b = new SolidBrush(item.Color)) {
						g.FillRectangle(b, item.X, item.Y, item.W, item.H);
					}
					break;
				}
			}
			g.Restore(state);
		}

		/// <summary>
		/// Shows the pages in the preview, drawn at DrawResolution.
		/// </summary>
		public void ToPreview(CtrlPreview a_preview)
		{
			Settle();
			a_preview.Suspend();
			a_preview.Reset();
			for (int i = 1; i <= pages.Count; i++) a_preview.Add(Draw(i));
			a_preview.Resume();
		}

		//  ........................................  ........................................
		//
		//    Printing and PDF
		//
		//  ........................................  ........................................

		/// <summary>
		/// Prints the pages on the device given to Reset (the default printer without one), each on
		/// paper of its size, raising PageDraw for each page.
		/// </summary>
		public void Print(string a_title)
		{
			Settle();
			if (pages.Count == 0) return;
			PrintDocument doc = new PrintDocument();
			if (device.Length > 0) doc.PrinterSettings.PrinterName = device;
			if (!doc.PrinterSettings.IsValid) throw new Exception("Library.Canvas.Print - Printer \"" + device + "\" not available");
			doc.DocumentName = a_title;
			if (PrintWindow) doc.PrintController = new PrintControllerWithStatusDialog(new StandardPrintController(), a_title);
			else doc.PrintController = new StandardPrintController();
			int next = 1;
			doc.QueryPageSettings += delegate(object sender, QueryPageSettingsEventArgs e) {
				SetPaper(e.PageSettings, doc.PrinterSettings, GetPageSize(next));
			};
			SetPaper(doc.DefaultPageSettings, doc.PrinterSettings, GetPageSize(1));
			doc.PrintPage += delegate(object sender, PrintPageEventArgs e) {
				e.HasMorePages = PrintPage(e, next);
				next++;
				if (next > pages.Count) e.HasMorePages = false;
			};
			doc.Print();
		}

		// The page is drawn at the printer's resolution (300 at most) into a bitmap that goes on
		// the paper, so it prints as it shows; PageDraw draws on that bitmap. True: more pages.
		private bool PrintPage(PrintPageEventArgs e, int a_page)
		{
			Graphics g = e.Graphics;
			int dpi = (int)Math.Min(300f, Math.Max(72f, g.DpiX));
			Bitmap b = DrawAt(a_page, dpi);
			bool stop = false;
			if (PageDraw != null) {
				Graphics gb = Graphics.FromImage(b);
				stop = PageDraw(a_page, gb, dpi, dpi, this);
				gb.Dispose();
			}
			Size s = GetPageSize(a_page);
			g.PageUnit = GraphicsUnit.Display;
			float hx = 0, hy = 0;
			try {
				hx = e.PageSettings.HardMarginX;
				hy = e.PageSettings.HardMarginY;
			} catch {
			}
			g.DrawImage(b, new RectangleF(-hx, -hy, s.Width * 100f / Twips, s.Height * 100f / Twips));
			b.Dispose();
			return !stop;
		}

		// The printer's paper of the page's size (either way round), else paper of that size.
		private static void SetPaper(PageSettings a_settings, PrinterSettings a_printer, Size a_page)
		{
			int w = a_page.Width * 100 / Twips;
			int h = a_page.Height * 100 / Twips;
			bool wide = w > h;
			int pw = Math.Min(w, h), ph = Math.Max(w, h);
			PaperSize use = null;
			try {
				foreach (PaperSize p in a_printer.PaperSizes) {
					int qw = Math.Min(p.Width, p.Height), qh = Math.Max(p.Width, p.Height);
					if (Math.Abs(qw - pw) <= 10 && Math.Abs(qh - ph) <= 10) { use = p; break; }
				}
			} catch {
			}
			if (use == null) use = new PaperSize("Custom", pw, ph);
			// Mono on Unix lays a landscape page out wide already and still asks CUPS to turn it,
			// which CUPS does from the second page on: there the paper itself is given wide.
			if (wide && Environment.OSVersion.Platform == PlatformID.Unix) { use = new PaperSize(use.PaperName, ph, pw); wide = false; }
			a_settings.PaperSize = use;
			a_settings.Landscape = wide;
			a_settings.Margins = new Margins(0, 0, 0, 0);
		}

		/// <summary>
		/// Writes the pages as a PDF file, each page drawn at 200 pixels per inch on paper of its size.
		/// </summary>
		public void ExportToPDF(string a_file)
		{
			Settle();
			const int dpi = 200;
			PdfSharp.Pdf.PdfDocument doc = new PdfSharp.Pdf.PdfDocument();
			ArrayList streams = new ArrayList();
			try {
				for (int i = 1; i <= pages.Count; i++) {
					Size s = GetPageSize(i);
					PdfSharp.Pdf.PdfPage page = doc.AddPage();
					// PDF pages are in points, 20 twips each.
					page.Width = PdfSharp.Drawing.XUnit.FromPoint(s.Width / 20.0);
					page.Height = PdfSharp.Drawing.XUnit.FromPoint(s.Height / 20.0);
					MemoryStream ms = new MemoryStream();
					using (Bitmap b = DrawAt(i, dpi)) b.Save(ms, ImageFormat.Png);
					ms.Position = 0;
					streams.Add(ms);
					using (PdfSharp.Drawing.XGraphics xg = PdfSharp.Drawing.XGraphics.FromPdfPage(page)) {
						PdfSharp.Drawing.XImage img = PdfSharp.Drawing.XImage.FromStream(ms);
						xg.DrawImage(img, 0, 0, s.Width / 20.0, s.Height / 20.0);
					}
				}
				doc.Save(a_file);
			} finally {
				foreach (MemoryStream ms in streams) ms.Dispose();
			}
		}

		//  ........................................  ........................................
		//
		//    File
		//
		//  ........................................  ........................................

		private const string FileMagic = "LibCanvas";
		private const int FileVersion = 1;

		/// <summary>
		/// Stores the pages in a file of the canvas's own: its pages with their sizes and items,
		/// pictures in ImageType and other images as PNG.
		/// </summary>
		public void FileOut(string a_file)
		{
			Settle();
			FileStream fs = new FileStream(a_file, FileMode.Create, FileAccess.Write);
			BinaryWriter w = new BinaryWriter(fs, System.Text.Encoding.UTF8);
			try {
				w.Write(FileMagic);
				w.Write(FileVersion);
				w.Write(ImageType);
				w.Write(page_default.Width);
				w.Write(page_default.Height);
				w.Write(pages.Count);
				foreach (CanvasPage p in pages) {
					w.Write(p.Size.Width);
					w.Write(p.Size.Height);
					w.Write(p.Items.Count);
					foreach (CanvasItem item in p.Items) {
						w.Write(item.Kind);
						w.Write(item.X);
						w.Write(item.Y);
						w.Write(item.W);
						w.Write(item.H);
						w.Write(item.Color.ToArgb());
						switch (item.Kind) {
						case KindText:
							w.Write(item.Text);
							w.Write(item.Font);
							w.Write(item.Em);
							w.Write(item.Style);
							break;
						case KindLine:
							w.Write(item.Size);
							break;
						case KindImage:
							string type = item.Picture ? ImageType : "PNG";
							byte[] data = ImageOut(item.Image, type);
							w.Write(item.Picture);
							w.Write(type);
							w.Write(data.Length);
							w.Write(data);
							break;
						}
					}
				}
			} finally {
				w.Close();
			}
		}

		/// <summary>
		/// Reads the pages a FileOut wrote, in place of this canvas's pages.
		/// </summary>
		public void FileIn(string a_file)
		{
			FileStream fs = new FileStream(a_file, FileMode.Open, FileAccess.Read);
			BinaryReader r = new BinaryReader(fs, System.Text.Encoding.UTF8);
			try {
				if (r.ReadString() != FileMagic) throw new Exception("not a canvas file");
				int version = r.ReadInt32();
				if (version != FileVersion) throw new Exception("canvas file version " + version.ToString() + " unknown");
				string type = r.ReadString();
				int dw = r.ReadInt32();
				int dh = r.ReadInt32();
				Reset(device, dw, dh);
				ImageType = type;
				int n = r.ReadInt32();
				for (int i = 0; i < n; i++) {
					CanvasPage p = new CanvasPage(new Size(r.ReadInt32(), r.ReadInt32()));
					int m = r.ReadInt32();
					for (int j = 0; j < m; j++) {
						CanvasItem item = new CanvasItem();
						item.Kind = r.ReadByte();
						item.X = r.ReadInt32();
						item.Y = r.ReadInt32();
						item.W = r.ReadInt32();
						item.H = r.ReadInt32();
						item.Color = Color.FromArgb(r.ReadInt32());
						switch (item.Kind) {
						case KindText:
							item.Text = r.ReadString();
							item.Font = r.ReadString();
							item.Em = r.ReadInt32();
							item.Style = r.ReadByte();
							break;
						case KindLine:
							item.Size = r.ReadInt32();
							break;
						case KindImage:
							item.Picture = r.ReadBoolean();
							r.ReadString();
							int len = r.ReadInt32();
							item.Image = ImageIn(r.ReadBytes(len));
							break;
						case KindFill:
							break;
						default:
							throw new Exception("item kind " + item.Kind.ToString() + " unknown");
						}
						p.Items.Add(item);
					}
					pages.Add(p);
				}
			} catch (Exception e) {
				throw new Exception("Library.Canvas.FileIn - Cannot read \"" + a_file + "\" {" + e.Message + "}");
			} finally {
				r.Close();
			}
		}

		private static byte[] ImageOut(Bitmap b, string type)
		{
			ImageFormat f;
			switch (type) {
			case "BMP": f = ImageFormat.Bmp; break;
			case "JPEG": f = ImageFormat.Jpeg; break;
			case "TIFF": f = ImageFormat.Tiff; break;
			case "GIF": f = ImageFormat.Gif; break;
			default: f = ImageFormat.Png; break;
			}
			MemoryStream ms = new MemoryStream();
			if (b == null) return new byte[0];
			if (f == ImageFormat.Jpeg || f == ImageFormat.Bmp) {
				// No transparency in these: the picture goes on white first.
				using (Bitmap o = new Bitmap(b.Width, b.Height, PixelFormat.Format24bppRgb)) {
					using (Graphics g = Graphics.FromImage(o)) {
						g.Clear(Color.White);
						g.DrawImage(b, 0, 0, b.Width, b.Height);
					}
					o.Save(ms, f);
				}
			} else b.Save(ms, f);
			return ms.ToArray();
		}

		private static Bitmap ImageIn(byte[] data)
		{
			if (data.Length == 0) return null;
			// A bitmap keeps reading its stream: it is copied so the stream can go.
			using (MemoryStream ms = new MemoryStream(data)) {
				using (Bitmap b = new Bitmap(ms)) {
					return new Bitmap(b);
				}
			}
		}
	}
}
