using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;

namespace Library
{
public class PreFrameLink : PreFrame
{
	// persistant

	public string Name;
	public string Variable;
	public string Link;
	public bool Visit;
	public int Action;

	// not-persistant

	protected string my_text;
	protected ArrayList my_line;

	protected string my_fname;
	protected int my_fsize;

	// construction

	public PreFrameLink () : base ()
	{
	// persistant

	Name = string.Empty;
	Variable = string.Empty;
	Link = string.Empty;
	Visit = false;
	Action = 0;

	// not-persistant

	my_text = string.Empty;
	my_line = new ArrayList ();

	my_fname = "Microsoft Sans Serif";
	my_fsize = 12;
	}

	// virtual implementation

	public override string Type
	{
	get	{
		// returns the object type name

		return "Hyperlink";
		}
	}

	public int Version
	{
	get	{
		// returns the object instance version

		return 1;
		}
	}

	public override int Mode
	{
	get	{
		// returns the frame interactive  mode

		return BehaveMode.OnMouseClient;
		}
	}

	public string Text
	{
	get	{
		// returns the content

		return my_text;
		}

	set	{
		// sets the content

		my_text = value;

		Design ();
		}
	}

	public string FontName
	{
	get	{
		// returns the font name

		return my_fname;
		}

	set	{
		// sets the font name

		my_fname = value;

		Design ();
		}
	}

	public int FontSize
	{
	get	{
		// returns the font size

		return my_fsize;
		}

	set	{
		// sets the font size

		my_fsize = value;

		Design ();
		}
	}

	public override void FileOut (FileStream f)
	{
	//  writes the object instance

	base.FileOut (f);

	byte[] data;
	Int32 size;

	UTF8Encoding utf8 = new UTF8Encoding ();

	ByteStream.PutByte (f, (byte) Version);

	data = utf8.GetBytes (Name);
	size = data.Length;
	ByteStream.PutInt16 (f, (Int16) size);
	f.Write (data, 0, size);

	data = utf8.GetBytes (Variable);
	size = data.Length;
	ByteStream.PutInt16 (f, (Int16) size);
	f.Write (data, 0, size);

	data = utf8.GetBytes (Text);
	size = data.Length;
	ByteStream.PutInt16 (f, (Int16) size);
	f.Write (data, 0, size);

	data = utf8.GetBytes (Link);
	size = data.Length;
	ByteStream.PutInt16 (f, (Int16) size);
	f.Write (data, 0, size);

	ByteStream.PutByte (f, (byte) Action);

	data = utf8.GetBytes (FontName);
	size = data.Length;
	ByteStream.PutInt16 (f, (Int16) size);
	f.Write (data, 0, size);

	ByteStream.PutByte (f, (byte) FontSize);
	}

	public override void FileIn (FileStream f)
	{
	//  reads the object instance

	base.FileIn (f);

	byte[] data;
	Int32 size;

	UTF8Encoding utf8 = new UTF8Encoding ();

	// read the object version

	int version = (int) ByteStream.GetByte (f);

	if (version > Version)
		throw (new Exception ("Library.PreFrameLink.FileIn - Updated version required"));

	// translate & apply

	size = (Int32) ByteStream.GetInt16 (f);
	data = new byte[size];
	f.Read (data, 0, size);
	Name = utf8.GetString (data, 0, size);

	size = (Int32) ByteStream.GetInt16 (f);
	data = new byte[size];
	f.Read (data, 0, size);
	Variable = utf8.GetString (data, 0, size);

	size = (Int32) ByteStream.GetInt16 (f);
	data = new byte[size];
	f.Read (data, 0, size);
	Text = utf8.GetString (data, 0, size);

	size = (Int32) ByteStream.GetInt16 (f);
	data = new byte[size];
	f.Read (data, 0, size);
	Link = utf8.GetString (data, 0, size);

	if (version > 0)
		Action = (int) ByteStream.GetByte (f);

	size = (Int32) ByteStream.GetInt16 (f);
	data = new byte[size];
	f.Read (data, 0, size);
	FontName = utf8.GetString (data, 0, size);

	FontSize = (int) ByteStream.GetByte (f);
	}

	public override void Import (object data)
	{
	// imports data

	base.Import (data);

	PreFrameLink my = (PreFrameLink) data;

	Name = string.Copy (my.Name);
	Variable = string.Copy (my.Variable);

	Text = string.Copy (my.Text);
	Link = string.Copy (my.Link);
	Action = my.Action;

	FontName = string.Copy (my.FontName);
	FontSize = my.FontSize;
	}

	public override void DoEnter ()
	{
	Design ();

	if (Variable.Length > 0 && Parent.Parent.GetObject != null) {
		object o = Parent.Parent.GetObject (Variable);

		if (o != null) {
			Visit = false;

			try	{
				Visit = Convert.ToBoolean (o);
				}

			catch {}
			}
		}
	}

	public override void DoExit ()
	{
	if (Variable.Length > 0 && Parent.Parent.SetObject != null)
		Parent.Parent.SetObject (Variable, (object) Visit);
	}

	public override bool HotSpot (int mx, int my, Size p_size)
	{
	// is called to help the mouse position, return true when the spot is found

	bool yes = false;

	if (my_line.Count > 0) {
	// my absolute coordinates

	int x = ((my_area.X * p_size.Width) / 1000);
	int y = ((my_area.Y * p_size.Height) / 1000);

	int w = ((my_area.Width * p_size.Width) / 1000);
	int h = ((my_area.Height * p_size.Height) / 1000);

	float font_size = Font_Size (p_size.Height, my_fsize);

	// which line am I in?

	int i_height = (int) (font_size * 1.2f);
	int index = ((my - y) / i_height);

	// only the first line counts

	if (index == 0) {
	// get graphic capability

	Font font = Make_Font (my_fname, font_size, FontStyle.Regular);

	Bitmap bitmap = new Bitmap (1, 1);
	Graphics g = Graphics.FromImage (bitmap);

	// am i in the text?

	int i = (int) (mx - x);

	SizeF area = Measure (g, font, ((PreFrame.LineItem) my_line[index]).the_text);

	if (i < area.Width)
		yes = true;

	// clean-up

	g.Dispose ();
	bitmap.Dispose ();

	font.Dispose ();
	}}

	// normal return, 

	return (yes);
	}

	public override bool MouseDown (int mx, int my, Control parent, Point p_pos, Size p_size)
	{
	// is called when the mouse is being pressed on my, returns true when consumed

	bool yes = false;

	if (my_line.Count > 0) {
	// my absolute coordinates

	int x = ((my_area.X * p_size.Width) / 1000);
	int y = ((my_area.Y * p_size.Height) / 1000);

	int w = ((my_area.Width * p_size.Width) / 1000);
	int h = ((my_area.Height * p_size.Height) / 1000);

	float font_size = Font_Size (p_size.Height, my_fsize);

	// which line am I in?

	int i_height = (int) (font_size * 1.2f);
	int index = ((my - y) / i_height);

	// only the first line counts

	if (index == 0) {
	// get graphic capability

	Font font = Make_Font (my_fname, font_size, FontStyle.Regular);

	Bitmap bitmap = new Bitmap (1, 1);
	Graphics g = Graphics.FromImage (bitmap);

	// am i in the text?

	int i = (int) (mx - x);

	SizeF area = Measure (g, font, ((PreFrame.LineItem) my_line[index]).the_text);

	if (i < area.Width) {
		// diddle the variable

		Visit = true;

		// do something first

		if (Link.Length > 0)
			Process.Start (Link);

		// then do something second

		switch (Action)	{
		case 1:

			Parent.Parent.DoAction ("Next");

			break;

		case 2:

			Parent.Parent.DoAction ("Stop");

			break;
			}

		// done

		yes = true;
		}

	// clean-up

	g.Dispose ();
	bitmap.Dispose ();

	font.Dispose ();
	}}

	// normal return, 

	return (yes);
	}

	public override bool Paint (Graphics g, Size p_size, int step)
	{
	// is called to paint, returns false if this might be the last time

	bool ok = true;

	if (my_line.Count > 0) {
	// my absolute coordinates

	int x = ((my_area.X * p_size.Width) / 1000);
	int y = ((my_area.Y * p_size.Height) / 1000);

	int w = ((my_area.Width * p_size.Width) / 1000);
	int h = ((my_area.Height * p_size.Height) / 1000);

	// convert the font size

	float font_size = Font_Size (p_size.Height, my_fsize);

	// my text

	Font f = Make_Font (my_fname, font_size, FontStyle.Regular);
	Color c;

	if (Visit == true)
		c = Color.Purple;
	else	c = Color.Blue;

	SolidBrush b = new SolidBrush (c);

	Draw_Text (g, f, b, ((PreFrame.LineItem) my_line[0]).the_text, x, y);

	b.Dispose ();
	f.Dispose ();
	}

	// normal return

	return (ok);
	}

	// support

	protected override void Design ()
	{
	string text = my_text;

	if (Parent.Parent.Substitute != null)
		text = Parent.Parent.Substitute (text);

	my_line = Text_Form (text, false, false, 0, my_fname, my_fsize, false, false, false);
	}
}
}
