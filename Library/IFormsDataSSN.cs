/*
 * Holds a field for a nine-digit number that is typed as free text and shown through a digit
 * template. Setting Style, Format or Text calls Design, which reruns Process on the stored text.
 * Process filters the edit string, keeps at most nine digits, pads them with underscores, fills in
 * the template, and shrinks the font until the text fits Area. Editing runs from InputOn through
 * InputChange, on each keystroke, to InputOff. The OnEntry, OnChange and OnExit scripts run
 * through Parent.Parent.DoScript, and a script that returns true vetoes the step.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Library;

namespace Library
{
public class IFormsDataSSN: IFormsData
{
	/// <summary>
	/// Scripts wraps each nonblank script body in a Sub block named after the field.
	/// </summary>
	public string	OnEntry;
	public string	OnExit;
	public string	OnChange;
	/// <summary>
	/// A value above zero sends drawing through the FixLen helpers; it is stored as 16 bits.
	/// </summary>
	public int		FixedLen;

	/// <summary>
	/// 0 selects the built-in "aaa-gg-ssss" template and 1 selects Format.
	/// </summary>
	private int my_style;
	private string my_format;
	/// <summary>
	/// Formatted result with underscores for missing digits, e.g. "12_-__-____" for the digits 12.
	/// </summary>
	private string my_text;
	/// <summary>
	/// The filtered edit string and the caret that Process derives from it seed the TextBox.
	/// </summary>
	private string my_edit;
	private int my_caret;
	/// <summary>
	/// Chosen by Process, ranging from font_size_max down to font_size_min.
	/// </summary>
	private int font_size;

// member functions of the class
////////////////////////////////

public IFormsDataSSN()
{
	OnEntry = string.Empty;
	OnExit = string.Empty;
	OnChange = string.Empty;
	FixedLen = 0;

	my_style = 0;
	my_format = string.Empty;
	my_text = string.Empty;
	my_edit = string.Empty;
	my_caret = 0;
	font_size = 0;
}

public override string Scripts { get
{
	string def = base.Scripts;
	string e;
	if (OnEntry.Trim().Length > 0) e = "\r\n\r\nSub "+Name+"_Entry  {}\r\n"+OnEntry+"\r\nEndSub\r\n";
	else e = string.Empty;
	string x;
	if (OnExit.Trim().Length > 0) x = "\r\n\r\nSub "+Name+"_Exit   {}\r\n"+OnExit+"\r\nEndSub\r\n";
	else x = string.Empty;
	string c;
	if (OnChange.Trim().Length > 0) c = "\r\n\r\nSub "+Name+"_Change {}\r\n"+OnChange+"\r\nEndSub\r\n";
	else c = string.Empty;

	string scr;
	scr = def+e+x+c;
	return(scr);
}}

public override string Status { get
{
	string sts;
	sts = string.Empty;
	if ((Visible) && (Enable) && (Require) && (Valid == false)) sts = "Enter the "+Title;
	return(sts);
}}

public int Style { get
{
	return(my_style);
} set
{
	// Any value other than 0 or 1 throws before Design runs.
	switch (value)
	{
	case 0:
	case 1:
		my_style = value;
		break;
	default:
		throw new Exception("Invalid \"Style\" for "+Type+"\""+Name+"\"");
	}
	Design();
}}
public string Format { get
{
	return(my_format);
} set
{
	my_format = value;
	Design();
}}
public string Text { get
{
	string txt;
	// Placeholder underscores read as spaces, so "12_-__-____" returns "12 -  -    ".
	txt = my_text.Replace("_"," ");
	return(txt);
} set
{
	my_text = value;
	Design();
}}
public bool Valid { get
{
	bool v;
	v = false;
	// True once text exists and no placeholder underscore is left, e.g. after all nine digits
	// under the default template.
	if ((my_text.Length > 0) && (my_text.IndexOf("_") == -1)) v = true;
	return(v);
}}

////
public override string Type { get
{
	return ("SSN");
}}
public override int Mode { get
{
	return(2);
}}
public override string ToString()
{
	return(Text);
}

////
public override void FileOut(FileStream f)
{
	byte[] b;
	int l;
	UTF8Encoding utf = new UTF8Encoding();

	//// parent
	base.FileOut(f);

	//// type
	ByteStream.PutByte(f, 0);

	//// strings
	b = utf.GetBytes(OnEntry);
	// Script lengths use 32-bit prefixes while Format and Text use 16-bit ones; FileIn must read
	// them in this exact order.
	l = b.Length;
	ByteStream.PutInt32(f, l);
	f.Write(b, 0, l);

	b = utf.GetBytes(OnExit);
	l = b.Length;
	ByteStream.PutInt32(f, l);
	f.Write(b, 0, l);

	b = utf.GetBytes(OnChange);
	l = b.Length;
	ByteStream.PutInt32(f, l);
	f.Write(b, 0, l);

	//// integers
	ByteStream.PutInt16(f, (short)FixedLen);

	//// design
	ByteStream.PutByte(f, (byte)Style);

	//// strings
	b = utf.GetBytes(Format);
	l = b.Length;
	ByteStream.PutInt16(f, (short)l);
	f.Write(b, 0, l);

	b = utf.GetBytes(Text);
	l = b.Length;
	ByteStream.PutInt16(f, (short)l);
	// The spaced Text getter value is written; on reading, Process re-extracts the leading digits
	// and pads them again, so the underscores come back.
	f.Write(b, 0, l);
}
public override void FileIn(FileStream f)
{
	byte[] b;
	int l;
	UTF8Encoding utf = new UTF8Encoding();

	//// parent
	base.FileIn(f);

	//// type
	ByteStream.GetByte(f);

	//// strings
	l = ByteStream.GetInt32(f);
	b = new byte[l];
	f.Read(b, 0, l);
	OnEntry = utf.GetString(b, 0, l);

	l = ByteStream.GetInt32(f);
	b = new byte[l];
	f.Read(b, 0, l);
	OnExit = utf.GetString(b, 0, l);

	l = ByteStream.GetInt32(f);
	b = new byte[l];
	f.Read(b, 0, l);
	OnChange = utf.GetString(b, 0, l);

	//// integers
	FixedLen = ByteStream.GetInt16(f);

	//// design
	Style = ByteStream.GetByte(f);

	//// strings
	l = ByteStream.GetInt16(f);
	b = new byte[l];
	f.Read(b, 0, l);
	Format = utf.GetString(b, 0, l);

	l = ByteStream.GetInt16(f);
	b = new byte[l];
	f.Read(b, 0, l);
	Text = utf.GetString(b, 0, l);
}

////
public override void DataOut(XmlElement e)
{
	//// parent
	base.DataOut(e);

	//// attributes
	e.SetAttribute("Text", Text);
}
public override void DataIn(XmlElement e)
{
	//// parent
	base.DataIn(e);

	//// attributes
	if (e.HasAttribute("Text")) Text = e.GetAttribute("Text");
}

////
public override object PropGet(string n)
{
	object data;

	data = null;
	// Property names match case-insensitively after trimming; unknown names go to the base class.
	switch (n.Trim().ToUpper())
	{
	case "TEXT":	data = Text;	break;
	case "VALID":	data = Valid;	break;
	default:		data = base.PropGet(n);	break;
	}
	return(data);
}
public override bool PropSet(string n, object data)
{
	bool used;
	string debug = "Property \""+n.Trim()+"\"";

	used = false;
	switch (n.Trim().ToUpper())
	{
	case "TEXT":
		{
			if (data == null) data = string.Empty;
			if (data is string)
			{
				used = true;
				string undo = Text;
				Text = (string)data;
				// The formatted values are compared, so input that formats the same (e.g. added
				// letters, which are filtered) runs no script.
				if (Text != undo)
				{
					// A true result from OnChange reverts the text and reports the property as
					// unused; otherwise the document is marked dirty.
					object ret = Parent.Parent.DoScript(OnChange, "Change for data "+Name);
					if ((ret is bool) && ((bool)ret == true))
					{
						Text = undo;
						used = false;
					}
					else Parent.Parent.Dirty = true;
				}
			}
			else throw new Exception(debug+" type mismatch");
		}
		break;
	case "VALID":
		{
			if (data == null) data = false;
			if (data is bool)
			{
				bool valid = (bool)data;
				// Valid can only be cleared, which empties the text; the call does nothing when
				// the field is already invalid.
				if (valid == true) throw new Exception(debug+" can only be set to false");
				used = true;
				if (Valid != valid)
				{
					string undo = Text;
					Text = string.Empty;
					if (Text != undo)
					{
						object ret = Parent.Parent.DoScript(OnChange, "Change for data "+Name);
						if ((ret is bool) && ((bool)ret == true))
						{
							Text = undo;
							used = false;
						}
						else Parent.Parent.Dirty = true;
					}
				}
			}
			else throw new Exception(debug+" type mismatch");
		}
		break;
	default:
		used = base.PropSet(n, data);
		break;
	}
	return(used);
}

////
public override void Import(object data)
{
	base.Import(data);
	// The cast throws unless data is this same field type.
	IFormsDataSSN src = (IFormsDataSSN)data;
	OnEntry = string.Copy(src.OnEntry);
	OnExit = string.Copy(src.OnExit);
	OnChange = string.Copy(src.OnChange);
	FixedLen = src.FixedLen;
	// As in FileIn, Style precedes Format and Text so that Design runs with the final template.
	Style = src.Style;
	Format = string.Copy(src.Format);
	Text = string.Copy(src.Text);
}

////
public override void ToCanvas(Canvas c)
{
	string text = Text;
	if (text.Length > 0)
	{
		c.FontSize = font_size;
		if (FixedLen > 0) FixLenCanvas(FixedLen, c, text);
		else
		{
			int x = my_area.Left;
			int y = my_area.Top;
			c.CursorX = x;
			c.CursorY = y;
			c.PutText(text);
		}
	}
}
public override void Show(int rx, int ry, Graphics gview, bool mark)
{
	if (Parent.Parent.Design)
	{
		if (mark)
		{
			if (FixedLen > 0) FixLenShow(FixedLen, rx, ry, gview);
		}
	}
}
public override void Paint(int rx, int ry, Graphics gview)
{
	string text;

	text = Text;
	if (text.Length > 0)
	{
		Color color;
		SolidBrush brush;
		float v;
		Font font;
		int ax, ay;

		color = Parent.Parent.ColorOfData;
		brush = new SolidBrush(color);
		// Points become pixels as points*ry/72: 12 pt at 96 dpi gives 16 px.
		v = font_size*ry/72.0f;
		font = new Font(font_name, v, System.Drawing.GraphicsUnit.Pixel);
		if (FixedLen > 0) FixLenPaint(FixedLen, rx, ry, gview, font, brush, text);
		else
		{
			// Area is in twips, 1440 per inch, so 1440 twips at rx 96 gives 96 px.
			ax = Area.Left*rx/1440;
			ay = Area.Top*ry/1440;
			gview.DrawString(text, font, brush, ax, ay);
		}
		font.Dispose();
		brush.Dispose();
	}
}

////
public override bool InputOn(int rx, int ry, Control parent, int cx, int cy)
{
	bool abort;

	abort = false;
	// OnEntry runs before any control exists; a true result cancels editing, and Clean runs either
	// way.
	object ret = Parent.Parent.DoScript(OnEntry, "Entry for data "+Name);
	Parent.Parent.Clean();
	if ((ret is bool) && ((bool)ret == true)) abort = true;
	else
	{
		InputTag tag;
		int b, ax, ay;
		TextBox tb;

		tag = new InputTag();
		tag.UndoText = Text;
		tag.rx = rx;
		tag.ry = ry;

		// calculate location
		b = 2;
		// The box starts 2 px up and left and is 4 px larger than Area, leaving room for its
		// border.
		cx = cx-b;
		cy = cy-b;

		// calculate size
		ax = Area.Width*rx/1440+b*2;
		ay = Area.Height*ry/1440+b*2;

		// create a text control
		tb = new TextBox();
		tb.Name = "input";
		tb.Tag = tag;
		tb.Location = new Point(cx, cy);
		tb.Size = new Size(ax, ay);
		tb.AutoSize = false;
		tb.Multiline = false;
		tb.TabStop = false;
		tb.WordWrap = false;
		// The tag must already be attached because InputSetup reads it; LastFSize 0 forces a font
		// to be built.
		InputSetup(tb, font_name, font_size, my_edit, my_caret);
		// The handler is attached after setup, so the initial text assignment does not trigger it.
		tb.TextChanged += new System.EventHandler(InputChange);

		// place the control
		parent.Controls.Add(tb);
		tb.BringToFront();
		tb.Show();
		tb.Focus();
	}
	return(abort);
}
public override bool InputOff(Control input, bool cancel)
{
	bool abort;
	TextBox tb;
	InputTag tag;

	abort = false;
	tb = (TextBox)input;
	tag = (InputTag)tb.Tag;

	// set output
	if (cancel == false)
	{
		// The raw box text is reformatted by the Text setter before it is compared with the undo
		// copy.
		Text = tb.Text;
		if (Text != tag.UndoText)
		{
			object ret = Parent.Parent.DoScript(OnChange, "Change for data "+Name);
			// A veto keeps the control open and restores the earlier text.
			if ((ret is bool) && ((bool)ret == true))
			{
				abort = true;
				Text = tag.UndoText;
			}
			else Parent.Parent.Dirty = true;
		}
		Parent.Parent.Clean();
	}

	// kill the control
	if (abort == false)
	{
		InputDump(tb);

		// the OnExit script may create or destroy controls
		Parent.Parent.DoScript(OnExit, "Exit for data "+Name);
		Parent.Parent.Clean();
	}
	return(abort);
}

////
protected override void Design()
{
	string text = my_text;
	// A caret of -1 maps no caret, so c_out ends up at the end of the edit string.
	int caret = -1;
	Process(text, caret, Area.Width, Area.Height, font_name, ref font_size, ref my_text, ref my_edit, ref my_caret);
}
private bool Process(string e_in, int c_in, int xmax, int ymax, string fname, ref int fsize, ref string text, ref string e_out, ref int c_out)
{
	string digits;
	int n, i;
	bool l;

	digits = string.Empty;
	e_out = string.Empty;
	c_out = -1;

	// filter the edit text
	n = e_in.Length;
	for (i = 0; i < n; i++)
	{
		bool keep = false;
		char ch = e_in[i];
		// Control characters become spaces; leading spaces and repeated spaces are dropped.
		if (ch <= ' ')
		{
			ch = ' ';
			if ((e_out.Length > 0) && (e_out[e_out.Length-1] != ch)) keep = true;
		}
		else if ((ch >= '0') && (ch <= '9'))
		{
			// Digits after the ninth are dropped from the edit string as well.
			if (digits.Length < 9)
			{
				digits = digits+ch;
				keep = true;
			}
		}
		else if ((ch != '_') && (char.IsLetter(ch) == false)) keep = true;
		if (keep)
		{
			// The caret moves to the first kept character at or after it: for "1a2" with caret 2,
			// the '2' is kept at index 1, so c_out is 1.
			if ((c_out == -1) && (c_in != -1) && (c_in <= i)) c_out = e_out.Length;
			e_out = e_out+ch;
		}
	}
	// A caret past every kept character goes to the end.
	if (c_out == -1) c_out = e_out.Length;

	// format the number
	if (digits.Length > 0)
	{
		if (my_style == 0) text = "aaa-gg-ssss";
		else text = my_format;
		// For example, "12345" becomes "12345____" and formats as "123-45-____".
		digits = digits.PadRight(9, '_');
		string area = digits.Substring(0, 3);
		string group = digits.Substring(3, 2);
		string serial = digits.Substring(5, 4);
		text = text.Replace("aaa", area);
		text = text.Replace("gg", group);
		text = text.Replace("ssss", serial);
	}
	else text = string.Empty;

	// fit the font size
	Bitmap bmp = new Bitmap(1, 1);
	Graphics g = Graphics.FromImage(bmp);
	// The font shrinks one point at a time until both the edit text and the formatted text fit;
	// the method returns true if the text still overflows at the minimum.
	fsize = font_size_max;
	do
	{
		float v;
		Font font;
		Size se, st;
		int w, h;

		l = false;
		// Points are converted to 96-dpi pixels with a 5% margin; the measured sizes are converted
		// back to twips via *1440/96.
		v = fsize*96/72.0f;
		v *= 1.05f;
		font = new Font(fname, v, System.Drawing.GraphicsUnit.Pixel);
		se = g.MeasureString(e_out, font, 0, StringFormat.GenericTypographic).ToSize();
		st = g.MeasureString(text, font, 0, StringFormat.GenericTypographic).ToSize();
		w = Math.Max(se.Width, st.Width)*1440/96;
		h = Math.Max(se.Height, st.Height)*1440/96;
		if ((w > xmax) || (h > ymax)) l = true;
		font.Dispose();
		if (l)
		{
			if (fsize == font_size_min) break;
			fsize = fsize-1;
		}
	} while (l);
	g.Dispose();
	bmp.Dispose();
	return(l);
}

////
private void InputSetup(TextBox i, string fname, int fsize, string edit, int caret)
{
	InputTag tag;

	tag = (InputTag)i.Tag;
	// The font is rebuilt only when the size changes.
	if (tag.LastFSize != fsize)
	{
		float v;
		Font font;

		tag.LastFSize = fsize;
		v = fsize*tag.ry/72.0f;
		font = new Font(fname, v, System.Drawing.GraphicsUnit.Pixel);
		i.Font = font;
	}
	tag.LastEdit = edit;
	tag.LastCaret = caret;
	i.Text = edit;
	i.Select(caret, 0);
}
private void InputChange(object sender, System.EventArgs e)
{
	TextBox input;
	InputTag tag;

	input = (TextBox)sender;
	tag = (InputTag)input.Tag;
	// InputSetup assigns Text, which fires this handler again; matching text ends that recursion.
	if (tag.LastEdit != input.Text)
	{
		string text, fname, efld;
		int fsize, caret;
		bool refine;

		text = input.Text;
		caret = input.SelectionStart;
		fname = font_name;
		fsize = font_size_max;
		efld = string.Empty;
		refine = Process(text, caret, Area.Width, Area.Height, fname, ref fsize, ref text, ref efld, ref caret);
		// If the text cannot fit even at the minimum size, the previous edit text and caret are
		// restored, rejecting the keystroke.
		if (refine) InputSetup(input, fname, tag.LastFSize, tag.LastEdit, tag.LastCaret);
		else InputSetup(input, fname, fsize, efld, caret);
	}
}

// member classes of the class
//////////////////////////////

protected class InputTag
{
	/// <summary>
	/// Per-control editing state, carried in the TextBox Tag.
	/// </summary>
	public string UndoText;
	public int LastFSize;
	public string LastEdit;
	public int LastCaret;
	public int rx;
	public int ry;

	public InputTag()
	{
		UndoText = string.Empty;
		LastFSize = 0;
		LastEdit = string.Empty;
		LastCaret = 0;
		rx = 0;
		ry = 0;
	}
}
} // class IFormsDataSSN
} // namespace Library
