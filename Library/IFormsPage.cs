/*
 * A form page: it holds the page's settings, its ordered list of fields and a canvas holding the
 * page image. FileOut and FileIn write and read the same record layout, and Import rebuilds the
 * page from another page. Drawing is layered: MakePage renders the canvas, DrawData paints fields
 * over that, and DrawView adds highlights, number badges and hatching on top. Free releases the
 * bitmaps, the canvas and each field, and it runs before every reload and in the finalizer. Parent
 * is dereferenced by FileOut, PropSet, DataStatus and every drawing method, so it must be set
 * before they are called.
 */
using System;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
namespace Library {
public class IFormsPage {
	// Properties
	public IFormsForm Parent;
	public string Name;
	public string Title;
	/// <summary>
	/// Page size in units of 1/1440. PropGet divides by 1440, and DrawView scales field areas by
	/// resolution/1440.
	/// </summary>
	public Size Paper;
	public bool Visible;
	public bool Enable;
	/// <summary>
	/// Fields of type IFormsData, in order. A field's index is the number used by HitTest,
	/// DataStatus, DrawView's i argument and the badge, which shows index+1.
	/// </summary>
	public System.Collections.ArrayList List;
	public Canvas TheCanvas;
	/// <summary>
	/// Cached layers owned by the page. Each is replaced through its property, which disposes the
	/// old bitmap.
	/// </summary>
	private Bitmap b_page;
	private Bitmap b_data;
	private Bitmap b_view;

	// Functions
	public IFormsPage () {
		Parent = null;
		Name = string.Empty;
		Title = string.Empty;
		Paper = Size.Empty;
		Visible = true;
		Enable = true;
		List = new System.Collections.ArrayList();
		TheCanvas = new Canvas();
		b_page = null;
		b_data = null;
		b_view = null;
	}
	~IFormsPage () {
		Free();
	}
	/// <summary>
	/// Joins each field's Scripts in list order with no separator, so an empty list gives an empty
	/// string.
	/// </summary>
	public string Scripts {
		get {
			string s = string.Empty;
			int i, n = List.Count;
			for (i = 0; i < n; i++) {
				IFormsData a = (IFormsData) List[i];
				s += a.Scripts;
			}
			return s;
		}
	}
	public Bitmap BPage {
		// The previous bitmap is disposed before the new one is stored, so a replaced bitmap must
		// not be used again. Assigning null just releases it.
		set {
			if (b_page != null) b_page.Dispose();
			b_page = value;
		}
		get {
			return b_page;
		}
	}
	public Bitmap BData {
		set {
			if (b_data != null) b_data.Dispose();
			b_data = value;
		}
		get {
			return b_data;
		}
	}
	public Bitmap BView {
		set {
			if (b_view != null) b_view.Dispose();
			b_view = value;
		}
		get {
			return b_view;
		}
	}
	/// <summary>
	/// Fields are freed but left in List, so FileIn and Import clear List after calling this.
	/// </summary>
	public void Free () {
		TheCanvas.Reset();
		BPage = null;
		BData = null;
		BView = null;
		int i, n = List.Count;
		for (i = 0; i < n; i++) {
			IFormsData a = (IFormsData) List[i];
			a.Free();
		}
	}
	/// <summary>
	/// Layout: byte 0x01; Name and Title, each as an Int16 byte count then UTF-8 bytes; paper width
	/// and height as Int16; Visible and Enable as 0xFF or 0x00; for each field a 0x01 marker, its
	/// type name in the same length-prefixed form and the field's own record; a 0x00 terminator;
	/// then an Int32 length and the canvas image bytes.
	/// </summary>
	public void FileOut (FileStream f) {
		int i, n;
		byte[] a;
		UTF8Encoding b = new UTF8Encoding();
		string fname;
		ByteStream.PutByte(f, 0x01);
		a = b.GetBytes(Name); n = a.Length;
		ByteStream.PutInt16(f, (short) n);
		f.Write(a, 0, n);
		a = b.GetBytes(Title); n = a.Length;
		ByteStream.PutInt16(f, (short) n);
		f.Write(a, 0, n);
		ByteStream.PutInt16(f, (short) Paper.Width);
		ByteStream.PutInt16(f, (short) Paper.Height);
		if (Visible) ByteStream.PutByte(f, 0xFF);
		else ByteStream.PutByte(f, 0x00);
		if (Enable) ByteStream.PutByte(f, 0xFF);
		else ByteStream.PutByte(f, 0x00);
		IFormsData d;
		int k = List.Count;
		for (i = 0; i < k; i++) {
			d = (IFormsData) List[i];
			ByteStream.PutByte(f, 0x01);
			a = b.GetBytes(d.Type); n = a.Length;
			ByteStream.PutInt16(f, (short) n);
			f.Write(a, 0, n);
			d.FileOut(f);
		}
		ByteStream.PutByte(f, 0x00);
		// The canvas is saved, in the form's image type, to a temporary file whose bytes are
		// copied into the stream and then deleted.
		fname = Path.GetTempFileName();
		TheCanvas.ImageType = Parent.ImageType;
		TheCanvas.FileOut(fname);
		FileStream c = new FileStream(fname, FileMode.Open, FileAccess.Read);
		n = (int) c.Length;
		a = new byte[n];
		c.Read(a, 0, n);
		c.Close();
		File.Delete(fname);
		ByteStream.PutInt32(f, n);
		f.Write(a, 0, n);
	}
	/// <summary>
	/// Reads the page record FileOut writes; each field is made from its type name and given this
	/// page as Parent before it reads its own record.
	/// </summary>
	public void FileIn (FileStream f) {
		int n;
		byte[] a;
		UTF8Encoding b = new UTF8Encoding();
		Free();
		List.Clear();
		// Leading record byte, read and not checked.
		ByteStream.GetByte(f);
		n = ByteStream.GetInt16(f);
		a = new byte[n];
		f.Read(a, 0, n);
		Name = b.GetString(a, 0, n);
		n = ByteStream.GetInt16(f);
		a = new byte[n];
		f.Read(a, 0, n);
		Title = b.GetString(a, 0, n);
		int w = ByteStream.GetInt16(f);
		int h = ByteStream.GetInt16(f);
		Paper = new Size(w, h);
		// Any nonzero byte reads as true, so the 0xFF that FileOut writes comes back as true.
		Visible = ByteStream.GetByte(f) != 0x00;
		Enable = ByteStream.GetByte(f) != 0x00;
		bool done = false;
		while (!done) {
			// One marker byte per field: 0x01 starts a field record and 0x00 ends the list.
			// Anything else throws, because the stream can't be followed past it.
			switch (ByteStream.GetByte(f)) {
			case 0x00: done = true; break;
			case 0x01:
				n = ByteStream.GetInt16(f);
				a = new byte[n];
				f.Read(a, 0, n);
				IFormsData d = NewData(b.GetString(a, 0, n));
				d.Parent = this;
				d.FileIn(f);
				List.Add(d);
				break;
			default: throw new Exception("Library.IFormsPage.FileIn - Unknown record type");
			}
		}
		// The canvas image comes back through a temporary file, as FileOut wrote it.
		n = ByteStream.GetInt32(f);
		a = new byte[n];
		f.Read(a, 0, n);
		string fname = Path.GetTempFileName();
		FileStream c = new FileStream(fname, FileMode.Create, FileAccess.Write);
		c.Write(a, 0, n);
		c.Close();
		TheCanvas.FileIn(fname);
		File.Delete(fname);
	}
	/// <summary>
	/// Makes this page a copy of p: its canvas and a new field of the same type for each field.
	/// Parent must be set first.
	/// </summary>
	public void Import (IFormsPage p) {
		Free();
		List.Clear();
		Name = string.Copy(p.Name);
		Title = string.Copy(p.Title);
		Paper = p.Paper;
		Visible = p.Visible;
		Enable = p.Enable;
		// The canvas is reset to this page's paper size before p's canvas is copied in.
		TheCanvas.Reset(string.Empty, Paper);
		TheCanvas.Import(p.TheCanvas);
		int i, n = p.List.Count;
		for (i = 0; i < n; i++) {
			IFormsData s = (IFormsData) p.List[i];
			// Each field is rebuilt from its type name, so this page gets new field objects rather
			// than references to p's.
			IFormsData d = NewData(s.Type);
			d.Parent = this;
			d.Import(s);
			List.Add(d);
		}
	}
	/// <summary>
	/// The field class for a type name, as each field's Type reports it.
	/// </summary>
	private static IFormsData NewData (string type) {
		IFormsData d;
		switch (type) {
		case "String": d = new IFormsDataString(); break;
		case "Image": d = new IFormsDataImage(); break;
		case "Text": d = new IFormsDataText(); break;
		case "Number": d = new IFormsDataNumber(); break;
		case "Date": d = new IFormsDataDate(); break;
		case "Phone": d = new IFormsDataPhone(); break;
		case "SSN": d = new IFormsDataSSN(); break;
		case "Zip": d = new IFormsDataZip(); break;
		case "List": d = new IFormsDataList(); break;
		case "Check": d = new IFormsDataCheck(); break;
		case "Hyperlink": d = new IFormsDataLink(); break;
		case "Signature": d = new IFormsDataSig(); break;
		case "CCNumber": d = new IFormsDataCCNumber(); break;
		case "CCExpire": d = new IFormsDataCCExpire(); break;
		case "CCSecurity": d = new IFormsDataCCSecurity(); break;
		case "CCType": d = new IFormsDataCCType(); break;
		default: throw new Exception("Library.IFormsPage - Unknown data type \"" + type + "\"");
		}
		return d;
	}
	/// <summary>
	/// Names are trimmed and matched without regard to case. PAPERX and PAPERY return decimals: a
	/// width of 12240 gives 12240/1440 = 8.5. Unknown names throw.
	/// </summary>
	public object PropGet (string n) {
		object r = null;
		string msg = "Property \"" + n.Trim() + "\"";
		switch (n.Trim().ToUpper()) {
		case "TITLE": r = Title; break;
		case "PAPERX": r = (decimal) Paper.Width / 1440.0M; break;
		case "PAPERY": r = (decimal) Paper.Height / 1440.0M; break;
		case "VISIBLE": r = Visible; break;
		case "ENABLE": r = Enable; break;
		default: throw new Exception(msg + " not found");
		}
		return r;
	}
	/// <summary>
	/// Title and paper size are read-only and throw. Visible and Enable take a bool, and null
	/// counts as false. Any other type throws. Parent.Dirty is set only when the value actually
	/// changes. Every accepted set returns true and every other path throws, so false is never
	/// returned.
	/// </summary>
	public bool PropSet (string n, object data) {
		bool r = false;
		string msg = "Property \"" + n.Trim() + "\"";
		switch (n.Trim().ToUpper()) {
		case "TITLE":
		case "PAPERX":
		case "PAPERY":
			throw new Exception(msg + " is read-only");
		case "VISIBLE":
			if (data == null) data = false;
			if (data is bool) {
				bool s = (bool) data;
				if (Visible != s) {
					Visible = s;
					Parent.Dirty = true;
				}
				r = true;
			} else throw new Exception(msg + " type mismatch");
			break;
		case "ENABLE":
			if (data == null) data = false;
			if (data is bool) {
				bool s = (bool) data;
				if (Enable != s) {
					Enable = s;
					Parent.Dirty = true;
				}
				r = true;
			} else throw new Exception(msg + " type mismatch");
			break;
		default: throw new Exception(msg + " not found");
		}
		return r;
	}
	/// <summary>
	/// Imports this page's canvas into c with the flag set, and sets c's PageNumber to its
	/// PageTotal. Each visible field then draws itself into c.
	/// </summary>
	public void ToCanvas (Canvas c) {
		c.Import(TheCanvas, true);
		c.PageNumber = c.PageTotal;
		int i, n = List.Count;
		for (i = 0; i < n; i++) {
			IFormsData o = (IFormsData) List[i];
			if (o.Visible) o.ToCanvas(c);
		}
	}
	/// <summary>
	/// Finds the first field whose Status is not empty and returns it with its index. The page
	/// title is appended only when the parent's List has more than one entry and the title is not
	/// blank. Returns null when every field's Status is empty.
	/// </summary>
	public IFormsStatus DataStatus () {
		IFormsStatus s = null;
		int i, n = List.Count;
		for (i = 0; i < n; i++) {
			IFormsData o = (IFormsData) List[i];
			string msg = o.Status;
			if (msg.Length > 0) {
				if (Parent.List.Count > 1 && Title.Length > 0) msg = msg + " on " + Title;
				s = new IFormsStatus();
				s.dnum = i;
				s.text = msg;
				break;
			}
		}
		return s;
	}
	/// <summary>
	/// The trimmed name is compared without regard to case, and the first match wins. A blank name
	/// returns null without searching.
	/// </summary>
	public IFormsData GetData (string name) {
		IFormsData r = null;
		string n = name.Trim();
		if (n.Length > 0) {
			int i, x = List.Count;
			for (i = 0; i < x; i++) {
				IFormsData d = (IFormsData) List[i];
				if (string.Compare(n, d.Name, true) == 0) {
					r = d;
					break;
				}
			}
		}
		return r;
	}
	public int HitTest (Point t) {
		return HitTest(t.X, t.Y);
	}
	/// <summary>
	/// Returns the index of the first field that accepts the point, or -1 if none does, so list
	/// order decides which of two overlapping fields is hit.
	/// </summary>
	public int HitTest (int x, int y) {
		int n = -1, i, k = List.Count;
		for (i = 0; i < k; i++) {
			IFormsData d = (IFormsData) List[i];
			if (d.HitTest(x, y)) {
				n = i;
				break;
			}
		}
		return n;
	}
	/// <summary>
	/// Prints only when the canvas holds exactly one page; otherwise it does nothing. A canvas
	/// built for the printer and paper size gets a copy of the page, and PageDraw paints the fields
	/// as each page is drawn.
	/// </summary>
	public void Print (string printer) {
		if (TheCanvas.PageTotal == 1) {
			Canvas c = new Canvas();
			c.Reset(printer, Paper.Width, Paper.Height);
			c.Import(TheCanvas);
			c.PrintWindow = false;
			c.PageDraw += new CallbackPageDraw(PageDraw);
			c.Print(Title);
			c.Reset();
		}
	}
	/// <summary>
	/// Renders canvas page 1 at resolution ry. Throws unless the canvas holds exactly one page.
	/// </summary>
	public Bitmap MakePage (int rx, int ry) {
		Bitmap r = null;
		if (TheCanvas.PageTotal == 1) {
			TheCanvas.DrawResolution = ry;
			r = TheCanvas.Draw(1);
		} else {
			throw new Exception("Library.IFormsPage.MakePage () - Canvas empty");
		}
		return r;
	}
	/// <summary>
	/// Copies bpage onto bdata at the origin, then paints fields with antialiasing. In design mode
	/// every field is painted, otherwise only visible ones. The caller owns both bitmaps.
	/// </summary>
	public void DrawData (Bitmap bpage, Bitmap bdata, int rx, int ry) {
		Graphics g = Graphics.FromImage(bdata);
		g.DrawImage(bpage, 0, 0);
		g.SmoothingMode = SmoothingMode.AntiAlias;
		g.InterpolationMode = InterpolationMode.HighQualityBilinear;
		g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
		int i, n = List.Count;
		for (i = 0; i < n; i++) {
			IFormsData a = (IFormsData) List[i];
			if (Parent.Design || a.Visible) {
				a.Paint(rx, ry, g);
			}
		}
		g.Dispose();
	}
	/// <summary>
	/// Mask bits: 0x01 outlines each tracked field, 0x02 highlights the field at index i instead,
	/// and 0x04 adds a number badge. A disabled page is hatched over the whole view, and a disabled
	/// field is hatched over its own rectangle.
	/// </summary>
	public void DrawView (Bitmap bdata, Bitmap bview, int rx, int ry, int mask, int i, Color c_mark, Color c_index) {
		Graphics g = Graphics.FromImage(bview);
		// A 1-by-16 strip, light near the top and dark near the bottom, stretched over each badge
		// to shade it.
		Bitmap m = new Bitmap(1, 16);
		m.SetPixel(0, 1, Color.FromArgb(0x50, 0xFF, 0xFF, 0xFF));
		m.SetPixel(0, 2, Color.FromArgb(0xA0, 0xFF, 0xFF, 0xFF));
		m.SetPixel(0, 3, Color.FromArgb(0x50, 0xFF, 0xFF, 0xFF));
		m.SetPixel(0, 4, Color.FromArgb(0x28, 0xFF, 0xFF, 0xFF));
		m.SetPixel(0, 13, Color.FromArgb(0x14, 0x00, 0x00, 0x00));
		m.SetPixel(0, 14, Color.FromArgb(0x28, 0x00, 0x00, 0x00));
		m.SetPixel(0, 15, Color.FromArgb(0x50, 0x00, 0x00, 0x00));
		Color c_track_a = Color.FromArgb(0x30, (int) c_mark.R, (int) c_mark.G, (int) c_mark.B);
		Color c_track_b = Color.FromArgb(0xA0, (int) c_mark.R, (int) c_mark.G, (int) c_mark.B);
		Color c_mark_a = Color.FromArgb(0x00, (int) c_mark.R, (int) c_mark.G, (int) c_mark.B);
		Color c_mark_b = Color.FromArgb(0x20, (int) c_mark.R, (int) c_mark.G, (int) c_mark.B);
		Color c_mark_c = Color.FromArgb(0x08, (int) c_mark.R, (int) c_mark.G, (int) c_mark.B);
		Color c_mark_d = Color.FromArgb(0x80, (int) c_mark.R, (int) c_mark.G, (int) c_mark.B);
		Color c_index_b = Color.FromArgb(0xFF, (int) c_index.R, (int) c_index.G, (int) c_index.B);
		HatchBrush b0 = new HatchBrush(HatchStyle.Percent20, Color.FromArgb(0x80, 0x50, 0x50, 0x50), Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF));
		SolidBrush b1 = new SolidBrush(c_index_b);
		Pen pen_track = new Pen(c_track_a);
		Pen pen_mark_b = new Pen(c_track_b);
		string fname = "Microsoft Sans Serif";
		int fsize = 8;
		// Eight points at ry dots per inch: at ry 96 the font is 8*96/72 = 10.67 pixels.
		float fpixel = fsize * ry / 72F;
		Font font = new Font(fname, fpixel, FontStyle.Regular, GraphicsUnit.Pixel);
		// Badge size as a fraction of resolution: at 96 it is (int)16.8 = 16 by (int)12.96 = 12
		// pixels.
		int ix = (int) (0.175 * rx);
		int iy = (int) (0.135 * ry);
		g.DrawImage(bdata, 0, 0);
		if (Enable == false) g.FillRectangle(b0, 0, 0, bview.Width, bview.Height);
		int b2 = 4;
		int i2, n = List.Count;
		for (i2 = 0; i2 < n; i2++) {
			IFormsData a = (IFormsData) List[i2];
			if (Parent.Design || a.Visible) {
				if (a.Track) {
					// The area is converted from 1/1440 units to pixels with integer division:
					// Left 1440 at rx 96 gives x = 96.
					int x = a.Area.Left * rx / 1440;
					int y = a.Area.Top * ry / 1440;
					int w = a.Area.Width * rx / 1440;
					int h = a.Area.Height * ry / 1440;
					Rectangle r = new Rectangle(x, y, w, h);
					GraphicsPath p = new GraphicsPath();
					p.StartFigure();
					// Four quarter arcs of radius b2, one at each corner, form a rounded
					// rectangle.
					p.AddArc(x, y, b2 * 2, b2 * 2, 180, 90);
					p.AddArc(x + w - b2 * 2, y, b2 * 2, b2 * 2, 270, 90);
					p.AddArc(x + w - b2 * 2, y + h - b2 * 2, b2 * 2, b2 * 2, 0, 90);
					p.AddArc(x, y + h - b2 * 2, b2 * 2, b2 * 2, 90, 90);
					p.CloseFigure();
					if (a.Enable == false) g.FillRectangle(b0, r);
					// The hot field is filled more strongly and shown with true. A field that
					// isn't hot falls through to the 0x01 outline, if that bit is set.
					if (i2 == i && (mask & 0x02) == 0x02) {
						Brush f_hot = new LinearGradientBrush(r, c_mark_c, c_mark_d, LinearGradientMode.Vertical);
						g.FillPath(f_hot, p);
						g.DrawPath(pen_mark_b, p);
						f_hot.Dispose();
						a.Show(rx, ry, g, true);
					} else if ((mask & 0x01) == 0x01) {
						Brush f_line = new LinearGradientBrush(r, c_mark_a, c_mark_b, LinearGradientMode.Vertical);
						g.FillPath(f_line, p);
						g.DrawPath(pen_track, p);
						f_line.Dispose();
						a.Show(rx, ry, g, false);
					}
					if ((mask & 0x04) == 0x04) {
						g.FillRectangle(b1, x, y, ix, iy);
						g.DrawString((i2 + 1).ToString(), font, Brushes.DimGray, x, y);
						g.DrawImage(m, new Rectangle(x, y, ix, iy), 0, 0, m.Width, m.Height, GraphicsUnit.Pixel);
					}
				}
			}
		}
		font.Dispose();
		pen_track.Dispose();
		pen_mark_b.Dispose();
		b0.Dispose();
		b1.Dispose();
		m.Dispose();
		g.Dispose();
	}
	/// <summary>
	/// Print's per-page callback: it paints fields with the same visibility rule as DrawData and
	/// always returns false.
	/// </summary>
	private bool PageDraw (int p, Graphics g, int rx, int ry, Canvas c) {
		int j, o = List.Count;
		for (j = 0; j < o; j++) {
			IFormsData d = (IFormsData) List[j];
			if (Parent.Design || d.Visible) {
				d.Paint(rx, ry, g);
			}
		}
		return false;
	}
}
}
