using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace Library {
/// <summary>
/// How a field reacts to the user, as its Mode reports it: Display fields only draw, Action
/// fields run on a click (Click), Input fields open an editor (InputOn/InputOff).
/// </summary>
public enum IFormsMode {
	Display = 0,
	Action = 1,
	Input = 2
}
/// <summary>
/// The mode of the display-only fields (string and image): the same value as IFormsMode.Display.
/// </summary>
public enum EMode {
	String = (int) IFormsMode.Display
}
/// <summary>
/// Horizontal alignment of a string field's lines within its area.
/// </summary>
public enum EState {
	Left = 0,
	Center = 1,
	Right = 2
}
/// <summary>
/// The values of IFormsForm.SignatureStatus: Required when no signature is made yet, Pending when
/// some are, Completed when all are; -1 (no value here) when the form asks for none.
/// </summary>
public enum IFormsSignature {
	Required = 0,
	Pending = 1,
	Completed = 2
}
/// <summary>
/// The base of every field on a form page. Area is in twips (1440 per inch) on the page; Parent is
/// the page, and Parent.Parent the form, whose font and scripts the fields use. FileOut writes the
/// base record (a version byte, the name and title with 16-bit lengths, the area as four 16-bit
/// values and the Visible, Enable and Require flags as 0xFF or 0x00) before the field's own
/// record, and FileIn reads it back in the same order.
/// </summary>
public abstract class IFormsData {
	// Properties
	public IFormsPage Parent;
	public string Name;
	public string Title;
	public bool Visible;
	public bool Enable;
	public bool Require;
	protected Rectangle my_area;
	protected const int twips = 1440;

	// Functions
	public IFormsData () {
		Parent = null;
		Name = string.Empty;
		Title = string.Empty;
		Visible = true;
		Enable = true;
		Require = false;
		my_area = Rectangle.Empty;
	}
	/// <summary>
	/// Moving or sizing a field lays its contents out again for the new area.
	/// </summary>
	public Rectangle Area {
		get {
			return my_area;
		}
		set {
			my_area = value;
			Design();
		}
	}
	public abstract string Type { get; }
	public abstract int Mode { get; }
	public virtual string Scripts {
		get {
			return string.Empty;
		}
	}
	/// <summary>
	/// The message that keeps the form from being complete; empty when the field is satisfied.
	/// </summary>
	public virtual string Status {
		get {
			return string.Empty;
		}
	}
	/// <summary>
	/// Whether the page outlines the field when tracking is on.
	/// </summary>
	public virtual bool Track {
		get {
			return true;
		}
	}
	// The form's font settings, which every field sizes its text with; the form's defaults stand
	// in while the field has no form.
	protected string font_name {
		get {
			if (Parent != null && Parent.Parent != null) return Parent.Parent.FontName;
			return "Microsoft Sans Serif";
		}
	}
	protected int font_size_min {
		get {
			if (Parent != null && Parent.Parent != null) return Parent.Parent.FontSizeMin;
			return 8;
		}
	}
	protected int font_size_max {
		get {
			if (Parent != null && Parent.Parent != null) return Math.Max(Parent.Parent.FontSizeMin, Parent.Parent.FontSizeMax);
			return 11;
		}
	}
	public virtual void Free () {
	}
	public virtual void FileOut (FileStream f) {
		UTF8Encoding b = new UTF8Encoding();
		byte[] a;
		int n;
		ByteStream.PutByte(f, 0);       // version
		a = b.GetBytes(Name); n = a.Length;
		ByteStream.PutInt16(f, (short) n);
		f.Write(a, 0, n);
		a = b.GetBytes(Title); n = a.Length;
		ByteStream.PutInt16(f, (short) n);
		f.Write(a, 0, n);
		ByteStream.PutInt16(f, (short) my_area.X);
		ByteStream.PutInt16(f, (short) my_area.Y);
		ByteStream.PutInt16(f, (short) my_area.Width);
		ByteStream.PutInt16(f, (short) my_area.Height);
		if (Visible) ByteStream.PutByte(f, 0xFF);
		else ByteStream.PutByte(f, 0x00);
		if (Enable) ByteStream.PutByte(f, 0xFF);
		else ByteStream.PutByte(f, 0x00);
		if (Require) ByteStream.PutByte(f, 0xFF);
		else ByteStream.PutByte(f, 0x00);
	}
	public virtual void FileIn (FileStream f) {
		UTF8Encoding b = new UTF8Encoding();
		byte[] a;
		int n;
		ByteStream.GetByte(f);          // version
		n = ByteStream.GetInt16(f);
		a = new byte[n];
		f.Read(a, 0, n);
		Name = b.GetString(a, 0, n);
		n = ByteStream.GetInt16(f);
		a = new byte[n];
		f.Read(a, 0, n);
		Title = b.GetString(a, 0, n);
		int x = ByteStream.GetInt16(f);
		int y = ByteStream.GetInt16(f);
		int w = ByteStream.GetInt16(f);
		int h = ByteStream.GetInt16(f);
		Visible = ByteStream.GetByte(f) != 0x00;
		Enable = ByteStream.GetByte(f) != 0x00;
		Require = ByteStream.GetByte(f) != 0x00;
		Area = new Rectangle(x, y, w, h);
	}
	/// <summary>
	/// The data element carries the field's Name, which DataIn of the form matches it by; each
	/// field adds its value.
	/// </summary>
	public virtual void DataOut (XmlElement e) {
		e.SetAttribute("Name", Name);
	}
	public virtual void DataIn (XmlElement e) {
	}
	public virtual object PropGet (string n) {
		object r = null;
		string msg = "Property \"" + n.Trim() + "\"";
		switch (n.Trim().ToUpper()) {
		case "NAME": r = Name; break;
		case "TYPE": r = Type; break;
		case "TITLE": r = Title; break;
		case "VISIBLE": r = Visible; break;
		case "ENABLE": r = Enable; break;
		case "REQUIRE": r = Require; break;
		default: throw new Exception(msg + " not found");
		}
		return r;
	}
	public virtual bool PropSet (string n, object data) {
		bool r = false;
		string msg = "Property \"" + n.Trim() + "\"";
		string p = n.Trim().ToUpper();
		switch (p) {
		case "NAME":
		case "TYPE":
		case "TITLE":
			throw new Exception(msg + " is read-only");
		case "VISIBLE":
		case "ENABLE":
		case "REQUIRE":
			// A null value counts as false, and only an actual change marks the form as modified.
			if (data == null) data = false;
			if (data is bool) {
				bool s = (bool) data;
				bool o = (p == "VISIBLE") ? Visible : (p == "ENABLE") ? Enable : Require;
				if (o != s) {
					if (p == "VISIBLE") Visible = s;
					else if (p == "ENABLE") Enable = s;
					else Require = s;
					if (Parent != null && Parent.Parent != null) Parent.Parent.Dirty = true;
				}
				r = true;
			} else throw new Exception(msg + " type mismatch");
			break;
		default: throw new Exception(msg + " not found");
		}
		return r;
	}
	/// <summary>
	/// Copies another field of the same type; the Parent stays this field's own.
	/// </summary>
	public virtual void Import (object data) {
		IFormsData d = (IFormsData) data;
		Name = string.Copy(d.Name);
		Title = string.Copy(d.Title);
		Visible = d.Visible;
		Enable = d.Enable;
		Require = d.Require;
		Area = d.Area;
	}
	public virtual void ToCanvas (Canvas c) {
	}
	/// <summary>
	/// Draws the field's marks over the tracking outline (mark is true for the highlighted field).
	/// </summary>
	public virtual void Show (int rx, int ry, Graphics gview, bool mark) {
	}
	public virtual void Paint (int rx, int ry, Graphics gview) {
	}
	/// <summary>
	/// x and y are in twips; a hidden field is hit only while the form is designed.
	/// </summary>
	public virtual bool HitTest (int x, int y) {
		bool r = false;
		if (Visible || (Parent != null && Parent.Parent != null && Parent.Parent.Design)) {
			r = my_area.Contains(x, y);
		}
		return r;
	}
	/// <summary>
	/// Returns true when the pointer over the field should become a hand.
	/// </summary>
	public virtual bool HoverOn () {
		return Visible && Enable;
	}
	public virtual void HoverOff () {
	}
	/// <summary>
	/// An Action field's click; ax and ay are the click's offset in the field in twips.
	/// </summary>
	public virtual void Click (int rx, int ry, Control parent, int cx, int cy, int ax, int ay) {
	}
	/// <summary>
	/// Opens the field's editor on parent at cx, cy; true means no editor was opened.
	/// </summary>
	public virtual bool InputOn (int rx, int ry, Control parent, int cx, int cy) {
		return true;
	}
	/// <summary>
	/// Closes the editor; true means the field keeps it open.
	/// </summary>
	public virtual bool InputOff (Control input, bool cancel) {
		if (input != null) InputDump(input);
		return false;
	}
	/// <summary>
	/// Lays the field's contents out again for its area and the form's font sizes.
	/// </summary>
	protected virtual void Design () {
	}
	/// <summary>
	/// Removes a closed editor from the control it was put on, and disposes it.
	/// </summary>
	public void InputDump (Control input) {
		Control p = input.Parent;
		if (p != null) {
			p.Controls.Remove(input);
			p.Focus();
		}
		input.Dispose();
	}
	/// <summary>
	/// The field's outline at rx, ry pixels per inch with corners of 4 pixels, as DrawView draws it.
	/// </summary>
	public GraphicsPath GetPathRounded (int rx, int ry) {
		int b2 = 4;
		int x = my_area.Left * rx / twips;
		int y = my_area.Top * ry / twips;
		int w = my_area.Width * rx / twips;
		int h = my_area.Height * ry / twips;
		GraphicsPath p = new GraphicsPath();
		p.StartFigure();
		p.AddArc(x, y, b2 * 2, b2 * 2, 180, 90);
		p.AddArc(x + w - b2 * 2, y, b2 * 2, b2 * 2, 270, 90);
		p.AddArc(x + w - b2 * 2, y + h - b2 * 2, b2 * 2, b2 * 2, 0, 90);
		p.AddArc(x, y + h - b2 * 2, b2 * 2, b2 * 2, 90, 90);
		p.CloseFigure();
		return p;
	}
	// Fixed length fields: the area is divided into len equal boxes, one character centred in each;
	// justify 1 puts the text in the last boxes, any other value in the first.
	private static int FixLenStart (int len, string text, int justify) {
		int s = 0;
		if (justify == 1) s = Math.Max(0, len - text.Length);
		return s;
	}
	public void FixLenCanvas (int len, Canvas c, string text) {
		FixLenCanvas(len, c, text, 0);
	}
	public void FixLenCanvas (int len, Canvas c, string text, int justify) {
		int w = my_area.Width / len;
		int s = FixLenStart(len, text, justify);
		int i, n = text.Length;
		for (i = 0; i < n && s + i < len; i++) {
			string t = text.Substring(i, 1);
			if (t.Trim().Length == 0) continue;
			int cw = c.Measure(t).Width;
			c.CursorX = my_area.Left + (s + i) * w + (w - cw) / 2;
			c.CursorY = my_area.Top;
			c.PutText(t);
		}
	}
	public void FixLenPaint (int len, int rx, int ry, Graphics gview, Font font, SolidBrush brush, string text) {
		FixLenPaint(len, rx, ry, gview, font, brush, text, 0);
	}
	public void FixLenPaint (int len, int rx, int ry, Graphics gview, Font font, SolidBrush brush, string text, int justify) {
		float w = (float) my_area.Width * rx / twips / len;
		float x = (float) my_area.Left * rx / twips;
		float y = (float) my_area.Top * ry / twips;
		int s = FixLenStart(len, text, justify);
		int i, n = text.Length;
		for (i = 0; i < n && s + i < len; i++) {
			string t = text.Substring(i, 1);
			if (t.Trim().Length == 0) continue;
			SizeF z = gview.MeasureString(t, font, 0, StringFormat.GenericTypographic);
			gview.DrawString(t, font, brush, x + (s + i) * w + (w - z.Width) / 2, y, StringFormat.GenericTypographic);
		}
	}
	/// <summary>
	/// Draws the dividers between the boxes of a fixed length field.
	/// </summary>
	public void FixLenShow (int len, int rx, int ry, Graphics gview) {
		float w = (float) my_area.Width * rx / twips / len;
		float x = (float) my_area.Left * rx / twips;
		float y = (float) my_area.Top * ry / twips;
		float h = (float) my_area.Height * ry / twips;
		Pen p = new Pen(Color.DimGray);
		p.DashStyle = DashStyle.Dot;
		for (int i = 1; i < len; i++) {
			gview.DrawLine(p, x + i * w, y, x + i * w, y + h);
		}
		p.Dispose();
	}
	// Conversions of the data attributes; a value that does not convert gives false, 0 or today.
	public bool ToBoolean (string s) {
		bool r = false;
		try { r = Convert.ToBoolean(s); }
		catch { }
		return r;
	}
	public int ToInt32 (string s) {
		int r = 0;
		try { r = Convert.ToInt32(s); }
		catch { }
		return r;
	}
	public decimal ToDecimal (string s) {
		decimal r = 0;
		try { r = Convert.ToDecimal(s); }
		catch { }
		return r;
	}
	public DateTime ToDateTime (string s) {
		DateTime r = DateTime.Today;
		try { r = Convert.ToDateTime(s); }
		catch { }
		return r;
	}
}
}
