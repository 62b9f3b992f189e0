using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace Library
{
public class PreFrameList : PreFrame
{
	// persistant

	public string Name;
	public string Variable;
	public int Storage;
	public Color TheColor;

	// not-persistant

	protected string my_text;
	protected ArrayList my_line;

	protected string my_fname;
	protected int my_fsize;

	protected bool my_bold;
	protected bool my_under;
	protected bool my_italic;

	protected int my_value;

	protected Control my_input;

	// construction

	public PreFrameList () : base ()
	{
	// persistant

	Name = string.Empty;
	Variable = string.Empty;
	Storage = 0;
	TheColor = Color.Black;

	// not-persistant

	my_text = string.Empty;
	my_line = new ArrayList ();

	my_fname = "Microsoft Sans Serif";
	my_fsize = 10;

	my_bold = false;
	my_under = false;
	my_italic = false;

	my_value = -1;

	my_input = null;
	}

	// virtual implementation

	public override string Type
	{
	get	{
		// returns the object type name

		return "List";
		}
	}

	public int Version
	{
	get	{
		// returns the object instance version

		return 0;
		}
	}

	public override int Mode
	{
	get	{
		// returns the frame interactive  mode

		return BehaveMode.OnInputClient;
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

	public bool IsBold
	{
	get	{
		// returns the enable bold

		return my_bold;
		}

	set	{
		// sets the enable bold

		my_bold = value;

		Design ();
		}
	}

	public bool IsUnder
	{
	get	{
		// returns the enable underline

		return my_under;
		}

	set	{
		// sets the enable underline

		my_under = value;

		Design ();
		}
	}

	public bool IsItalic
	{
	get	{
		// returns the enable italic

		return my_italic;
		}

	set	{
		// sets the enable italic

		my_italic = value;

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

	ByteStream.PutByte (f, (byte) Storage);

	data = utf8.GetBytes (Text);
	size = data.Length;
	ByteStream.PutInt16 (f, (Int16) size);
	f.Write (data, 0, size);

	ByteStream.PutInt32 (f, TheColor.ToArgb ());

	data = utf8.GetBytes (FontName);
	size = data.Length;
	ByteStream.PutInt16 (f, (Int16) size);
	f.Write (data, 0, size);

	ByteStream.PutByte (f, (byte) FontSize);

	if (IsBold == true)
		ByteStream.PutByte (f, 0xFF);
	else	ByteStream.PutByte (f, 0x00);

	if (IsUnder == true)
		ByteStream.PutByte (f, 0xFF);
	else	ByteStream.PutByte (f, 0x00);

	if (IsItalic == true)
		ByteStream.PutByte (f, 0xFF);
	else	ByteStream.PutByte (f, 0x00);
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
		throw (new Exception ("Library.PreFrameList.FileIn - Updated version required"));

	// translate & apply

	size = (Int32) ByteStream.GetInt16 (f);
	data = new byte[size];
	f.Read (data, 0, size);
	Name = utf8.GetString (data, 0, size);

	size = (Int32) ByteStream.GetInt16 (f);
	data = new byte[size];
	f.Read (data, 0, size);
	Variable = utf8.GetString (data, 0, size);

	Storage = Math.Max (0, (int) ByteStream.GetByte (f));
	Storage = Math.Min (1, Storage);

	size = (Int32) ByteStream.GetInt16 (f);
	data = new byte[size];
	f.Read (data, 0, size);
	Text = utf8.GetString (data, 0, size);

	TheColor = Color.FromArgb (ByteStream.GetInt32 (f));

	size = (Int32) ByteStream.GetInt16 (f);
	data = new byte[size];
	f.Read (data, 0, size);
	FontName = utf8.GetString (data, 0, size);

	FontSize = (int) ByteStream.GetByte (f);

	if (ByteStream.GetByte (f) == 0)
		IsBold = false;
	else	IsBold = true;

	if (ByteStream.GetByte (f) == 0)
		IsUnder = false;
	else	IsUnder = true;

	if (ByteStream.GetByte (f) == 0)
		IsItalic = false;
	else	IsItalic = true;
	}

	public override void Import (object data)
	{
	// imports data

	base.Import (data);

	PreFrameList my = (PreFrameList) data;

	Name = string.Copy (my.Name);
	Variable = string.Copy (my.Variable);
	Storage = my.Storage;

	Text = string.Copy (my.Text);
	TheColor = my.TheColor;

	FontName = string.Copy (my.FontName);
	FontSize = my.FontSize;

	IsBold = my.IsBold;
	IsUnder = my.IsUnder;
	IsItalic = my.IsItalic;
	}

	public override void DoEnter ()
	{
	Design ();

	if (Variable.Length > 0 && Parent.Parent.GetObject != null) {
		object o = Parent.Parent.GetObject (Variable);

		if (o != null) {
			int obj = -1;

			try	{
				if (Storage == 0) {
					obj = Convert.ToInt32 (o);

					if (obj < 0)
						obj = -1;

					if (obj > (my_line.Count - 1))
						obj = -1;
					}
				else	{
					string text = Convert.ToString (o);

					for (int p = 0, n = my_line.Count; p < n; p = (p + 1))
					if (string.Compare (((PreFrame.LineItem) my_line[p]).the_text, text, true) == 0) {
						obj = p;
						break;
						}
					}
				}

			catch {}

			my_value = obj;
			}
		}
	}

	public override void DoExit ()
	{
	if (Variable.Length > 0 && Parent.Parent.SetObject != null) {
		if (Storage == 0)
			Parent.Parent.SetObject (Variable, (object) my_value);

		else	{
			string text = string.Empty;

			if (my_value != -1)
				text = ((PreFrame.LineItem) my_line[my_value]).the_text;

			Parent.Parent.SetObject (Variable, (object) text);
			}
		}
	}

	public override bool InputOn (int mx, int my_y, Control parent, Point p_pos, Size p_size)
	{
	// attaches an alias if possible

	if (my_input != null)
		throw (new Exception ("PreFrameList.InputOn () - input already on"));

	// my absolute coordinates

	int x = ((my_area.X * p_size.Width) / 1000);
	int y = ((my_area.Y * p_size.Height) / 1000);

	int w = ((my_area.Width * p_size.Width) / 1000);
	int h = ((my_area.Height * p_size.Height) / 1000);

	float font_size = Font_Size (p_size.Height, my_fsize);

	// adjust height to 1 line + clamp to my size
	
	int i_height = (int) (font_size * 1.2f);
	w = (w + SystemInformation.VerticalScrollBarWidth);

	if (h > i_height)
		h = i_height;

	// get my absolute coordinates

	Rectangle r_pos = new Rectangle (p_pos.X + x, p_pos.Y + y, w, h);
	int border = 2;
	r_pos.Inflate (border, border);

	// set-up the ComboBox

	ComboBox my = new ComboBox ();

	my.Name = "input";
	my.Location = new Point (r_pos.X, r_pos.Y);
	my.Size = new Size (r_pos.Width, r_pos.Height);

	my.DropDownStyle = ComboBoxStyle.DropDownList;
	my.TabStop = false;

	my.ForeColor = TheColor;
	my.Font = Make_Font (my_fname, font_size, Font_Style (my_bold, my_under, my_italic));

	// load the text

	for (int p = 0, n = my_line.Count; p < n; p = (p + 1))
		my.Items.Add (((PreFrame.LineItem) my_line[p]).the_text);

	my.SelectedIndex = my_value;

	// parent the ComboBox

	parent.Controls.Add (my);
	my.BringToFront ();

	// get the focus

	my.Show ();
	my.Focus ();

	// store

	my_input = my;

	// normal return

	return (false);
	}

	public override bool InputOff (bool cancel)
	{
	// removes the alias if possible

	if (my_input != null) {
		ComboBox my = (ComboBox) my_input;

		// get the value

		if (cancel == false)
			my_value = my.SelectedIndex;

		// give focus to my parent

		my.Parent.Focus ();

		// un-parent & clean-up

		my.Hide ();
		my.Parent.Controls.Remove (my);
		my.Dispose ();

		// forget

		my_input = null;
		}

	// normal return

	return (false);
	}

	public override bool Validate ()
	{
	// checks the alias, forcing focus if required

	bool focus = false;

	if (my_value == -1) {
		MessageBox.Show ("Select the " + Name);

		focus = true;
		}

	return (focus);
	}

	public override bool Paint (Graphics g, Size p_size, int step)
	{
	// is called to paint, returns false if this might be the last time

	bool ok = true;

	// my absolute coordinates

	int x = ((my_area.X * p_size.Width) / 1000);
	int y = ((my_area.Y * p_size.Height) / 1000);

	int w = ((my_area.Width * p_size.Width) / 1000);
	int h = ((my_area.Height * p_size.Height) / 1000);

	float font_size = Font_Size (p_size.Height, my_fsize);

	// adjust height to 1 line + clamp to my size

	int i_height = (int) (font_size * 1.2f);

	if (h > i_height)
		h = i_height;

	// routine background

	Rectangle pos = new Rectangle (x, y, w, h);
	int border = 2;
	pos.Inflate (border, border);

	Draw_Input (g, pos);

	// my text

	if (my_line.Count > 0 && my_value != -1) {
		Font f = Make_Font (my_fname, font_size, Font_Style (my_bold, my_under, my_italic));
		Color c = Color.FromArgb (TheColor.R, TheColor.G, TheColor.B);

		SolidBrush b = new SolidBrush (c);

		Draw_Text (g, f, b, ((PreFrame.LineItem) my_line[my_value]).the_text, x, y);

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

	my_line = Text_Form (text, false, true, 0, my_fname, my_fsize, my_bold, my_under, my_italic);
	}
}
}
