/*
 * Holds a numeric entry field that stores a decimal value, shows it as text built by NumberText
 * from the current style and precision, and checks it against a minimum and a maximum. DoEnter
 * loads the value from the grandparent's named variable, and DoExit stores it back. InputOn places
 * a right-aligned TextBox holding the formatted text over the field, and InputOff parses the typed
 * text back into the value unless cancelled. Setters of the value or its format call Design, which
 * refreshes my_text, the string used by both Paint and InputOn.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// The number frame.
	/// </summary>
	public class PreFrameNumber : PreFrame
	{
		public string Name;
		public string Variable;
		public Color TheColor;
		
/// <summary>
/// The stored value; my_text is derived from it by Design and is not parsed back except in
/// InputOff.
/// </summary>
protected decimal my_value;
protected string my_text;
protected string my_fname;
protected int my_fsize;
protected bool my_bold;
protected bool my_under;
protected bool my_italic;
/// <summary>
/// Style and precision are passed to NumberText and each is saved as one byte.
/// </summary>
protected int my_style;
protected int my_precision;
/// <summary>
/// Bounds are kept in order by the Min and Max setters; both start at zero.
/// </summary>
protected decimal my_min;
protected decimal my_max;

protected Control my_input;

	public PreFrameNumber () : base ()
	{
		Name = String.Empty;
		Variable = String.Empty;
		TheColor = Color.Black;
my_value = 0;
my_style = 0;
my_precision = 0;
my_min = 0;
my_max = 0;
my_text = String.Empty;
my_fname = "Microsoft Sans Serif";
my_fsize = 10;
my_bold = false;
my_under = false;
my_italic = false;

my_input = null;
	}

public override string Type
{
	get {return "Number";}
}

public int Version
{
	get {return 0;}
}

public override int Mode
{
	get {return BehaveMode.OnInputClient;}
}


public decimal Value
{
	get {return my_value;}
	// Calls Design so the displayed text is reformatted from the new value.
	set {my_value = value; Design ();}
}

public string FontName
{
	get {return my_fname;}
	set {my_fname = value; Design ();}
}

public int FontSize
{
	get {return my_fsize;}
	set {my_fsize = value; Design ();}
}

public bool IsBold
{
	get {return my_bold;}
	set {my_bold = value; Design ();}
}

public bool IsUnder
{
	get {return my_under;}
	set {my_under = value; Design ();}
}

public bool IsItalic
{
	get {return my_italic;}
	set {my_italic = value; Design ();}
}

public int Style
{
	get {return my_style;}
	set {my_style = value; Design ();}
}

public int Precision
{
	get {return my_precision;}
	set {my_precision = value; Design ();}
}

public decimal Min
{
	get {return my_min;}
	// Raising Min above Max drags Max up with it: with Max 5, setting Min to 8 makes both 8.
	// Design is not called, because the text does not depend on the bounds.
	set {my_min = value; if (my_max < my_min) my_max = my_min;}
}

public decimal Max
{
	get {return my_max;}
	// Lowering Max below Min drags Min down, so Min never exceeds Max.
	set {my_max = value; if (my_min > my_max) my_min = my_max;}
}


	/// <summary>
	/// Stream the frame out to a file.
	/// </summary>
	/// <param name="f">The file.</param>
	public override void FileOut (FileStream f)
	{
		base.FileOut (f);
		UTF8Encoding enc = (new UTF8Encoding ());

		// Same layout as the edit frame up to the three style flags, then Style and Precision
		// bytes and the Min and Max decimals; FileIn must read them in this order.
		ByteStream.PutByte (f, (byte) Version);
		byte [] bytes = enc.GetBytes (Name);
		int Lng = bytes.Length;
		ByteStream.PutInt16 (f, (short) Lng);
		f.Write (bytes, 0, Lng);
		bytes = enc.GetBytes (Variable);
		Lng = bytes.Length;
		ByteStream.PutInt16 (f, (short) Lng);
		f.Write (bytes, 0, Lng);

		ByteStream.PutInt32 (f, TheColor.ToArgb ());
bytes = enc.GetBytes (FontName);
Lng = bytes.Length;
ByteStream.PutInt16 (f, (short) Lng);
f.Write (bytes, 0, Lng);
ByteStream.PutByte (f, (byte) FontSize);
if (IsBold) ByteStream.PutByte (f, 255); else ByteStream.PutByte (f, 0);
if (IsUnder) ByteStream.PutByte (f, 255); else ByteStream.PutByte (f, 0);
if (IsItalic) ByteStream.PutByte (f, 255); else ByteStream.PutByte (f, 0);
ByteStream.PutByte (f, (byte) Style);
ByteStream.PutByte (f, (byte) Precision);
ByteStream.PutDecimal (f, Min);
ByteStream.PutDecimal (f, Max);
	}

	/// <summary>
	/// Stream the frame in from a file.
	/// </summary>
	/// <param name="f">The file.</param>
	public override void FileIn (FileStream f)
	{
		base.FileIn (f);
		UTF8Encoding enc = (new UTF8Encoding ());
		byte [] bytes;
		int Lng;
		
		int Ver;
		Ver = ByteStream.GetByte (f);
		if (Ver > Version) throw new Exception ("Library.PreFrameEdit.FileIn - Updated version required");
		Lng = ByteStream.GetInt16 (f);
		bytes = new byte [Lng];
		f.Read (bytes, 0, Lng);
		Name = enc.GetString (bytes, 0, Lng);
		Lng = ByteStream.GetInt16 (f);
		bytes = new byte [Lng];
		f.Read (bytes, 0, Lng);
		Variable = enc.GetString (bytes, 0, Lng);

		TheColor = Color.FromArgb (ByteStream.GetInt32 (f));
Lng = ByteStream.GetInt16 (f);
bytes = new byte [Lng];
f.Read (bytes, 0, Lng);
FontName = enc.GetString (bytes, 0, Lng);
FontSize = ByteStream.GetByte (f);
if (ByteStream.GetByte (f) == 0) IsBold = false; else IsBold = true;
if (ByteStream.GetByte (f) == 0) IsUnder = false; else IsUnder = true;
if (ByteStream.GetByte (f) == 0) IsItalic = false; else IsItalic = true;
Style = ByteStream.GetByte (f);
Precision = ByteStream.GetByte (f);
// Min is read before Max. With a current Max of 0 and a saved pair of 5 and 10, setting Min to 5
// first lifts Max to 5, and then Max is set to 10. Because the saved pair was already ordered, the
// result equals what was saved.
Min = ByteStream.GetDecimal (f);
Max = ByteStream.GetDecimal (f);
	}

	/// <summary>
	/// Copy from another frame.
	/// </summary>
	/// <param name="data">The other frame.</param>
	public override void Import (object data)
	{
		base.Import (data);
		PreFrameNumber PF = (PreFrameNumber) data;
		
		Name = String.Copy (PF.Name);
		Variable = String.Copy (PF.Variable);
		TheColor = PF.TheColor;
FontName = String.Copy (PF.FontName);
FontSize = PF.FontSize;
IsBold = PF.IsBold;
IsUnder = PF.IsUnder;
IsItalic = PF.IsItalic;
Style = PF.Style;
Precision = PF.Precision;
// Copied in the same Min-then-Max order as FileIn, with the same effect of the setters adjusting
// each other.
Min = PF.Min;
Max = PF.Max;

	}




	/// <summary>
	/// Enter a page.
	/// </summary>
	public override void DoEnter ()
	{
	// A null result keeps the current value; a value that cannot be converted becomes 0. Design
	// then refreshes the text.
	if ((Variable.Length > 0) && (Parent.Parent.GetObject != null))
	{
		object obj = Parent.Parent.GetObject (Variable);
		if (obj != null)
		{
			my_value = 0;
			try
			{
				my_value = Convert.ToDecimal (obj);
			}
			catch
			{
			}
			Design ();
		}
	}
	}

	/// <summary>
	/// Exit a page.
	/// </summary>
	public override void DoExit ()
	{
	if ((Variable.Length > 0) && (Parent.Parent.SetObject != null))
	{
		// Stores the decimal value, not the formatted text.
		Parent.Parent.SetObject (Variable, my_value);
	}
	}


	/// <summary>
	/// Uses the same box geometry as the edit frame but sets no length limit; right alignment
	/// matches the right-aligned text in Paint.
	/// </summary>
	public override bool InputOn (int mx, int my, Control parent, Point p_pos, Size p_size)
	{
		if (my_input != null)
		{
			throw new Exception ("PreFrameNumber.InputOn () - input already on");
		}
int myx = my_area.X * p_size.Width / 1000;
int myy = my_area.Y * p_size.Height / 1000;
int myw = my_area.Width * p_size.Width / 1000;
int myh = my_area.Height * p_size.Height / 1000;
float me_size = Font_Size (p_size.Height, my_fsize);
int tt_size = (int) (me_size * (float) 1.2);

Rectangle near_r = new Rectangle (p_pos.X + myx, p_pos.Y + myy, myw, Math.Min (myh, tt_size));
		int inflate_px = 2;
		near_r.Inflate (inflate_px, inflate_px);


TextBox tb = new TextBox ();
tb.Name = "input";
tb.Location = new Point (near_r.X, near_r.Y);
tb.Size = new Size (near_r.Width, near_r.Height);
tb.TextAlign = HorizontalAlignment.Right;
tb.AutoSize = false;
tb.TabStop = false;
tb.WordWrap = false;
tb.ForeColor = TheColor;
tb.Font = Make_Font (my_fname, me_size, Font_Style (my_bold, my_under, my_italic));
// The box opens with the formatted text, fully selected, rather than the raw value.
tb.Text = my_text;
tb.Select (0, my_text.Length);
parent.Controls.Add (tb);
tb.BringToFront ();
tb.Show ();
tb.Focus ();
my_input = tb;

		return false;
	}
	
	/// <summary>
	/// Stop input.
	/// </summary>
	/// <param name="cancel">If set then cancel changed values.</param>
	/// <returns>Always false.</returns>
	public override bool InputOff (bool cancel)
	{
		if (my_input != null)
		{
			TextBox tb = (TextBox) my_input;
			if (! cancel)
			{
// The typed text is parsed by TextForm.GetDecimal, and Design then reformats it, so the field
// shows the NumberText form of the parsed value rather than the text as typed.
my_value = TextForm.GetDecimal (tb.Text);
Design ();
			}
			tb.Parent.Focus ();
			tb.Hide ();
			tb.Parent.Controls.Remove (tb);
			tb.Dispose ();
			my_input = null;
		}
		return false;
	}
	
	/// <summary>
	/// Validate the frame.
	/// </summary>
	/// <returns>True if errors, otherwise false.</returns>
	public override bool Validate ()
	{
		bool flag = false;
// Starts with the stored bounds. Each is replaced by the grandparent's Variable + "Min" or
// Variable + "Max" value when that exists and converts; a failed conversion keeps the stored
// bound.
decimal min = my_min;
decimal max = my_max;
if ((Variable.Length > 0) && (Parent.Parent.GetObject != null))
{
	object obj = Parent.Parent.GetObject (Variable + "Min");
	if (obj != null)
	{
		try
		{
			min = Convert.ToDecimal (obj);
		}
		catch
		{
		}
	}
	object obj2 = Parent.Parent.GetObject (Variable + "Max");
	if (obj2 != null)
	{
		try
		{
			max = Convert.ToDecimal (obj2);
		}
		catch
		{
		}
	}
}
// Both bounds are inclusive. With the default bounds of 0 and 0 and no override variables, only 0
// passes. The message formats the bounds the same way as the value.
if ((my_value < min) || (my_value > max))
{
	MessageBox.Show ("Enter the " + Name + " from " + NumberText (min, my_style, my_precision) + " to " + NumberText (max, my_style, my_precision));
	flag = true;
}
		return flag;
	}

	/// <summary>
	/// Paint the frame.
	/// </summary>
	/// <param name="g">The graphics device.</param>
	/// <param name="p_size">The parent control size.</param>
	/// <param name="step">The step.</param>
	public override bool Paint (Graphics g, Size p_size, int step)
	{
		bool flag = true;
	
int myx = my_area.X * p_size.Width / 1000;
int myy = my_area.Y * p_size.Height / 1000;
int myw = my_area.Width * p_size.Width / 1000;
int myh = my_area.Height * p_size.Height / 1000;
float me_size = Font_Size (p_size.Height, my_fsize);
int tt_size = (int) (me_size * (float) 1.2);
Rectangle near_r = new Rectangle (myx, myy, myw, Math.Min (myh, tt_size));
int inflate_px = 2;
near_r.Inflate (inflate_px, inflate_px);
	
		Draw_Input (g, near_r);
Font FT = Make_Font (my_fname, me_size, Font_Style (my_bold, my_under, my_italic));
// Drops alpha so the brush is fully opaque.
Color clr = Color.FromArgb (TheColor.R, TheColor.G, TheColor.B);
SolidBrush br = new SolidBrush (clr);
// Right-aligns the text by subtracting its measured width from the area's right edge: with myx
// 200, myw 300 and a text width of 80, drawing starts at x 420.
Size si = Measure (g, FT, my_text);
Draw_Text (g, FT, br, my_text, myx + myw - si.Width, myy);
br.Dispose ();
FT.Dispose ();

		return flag;
	}

	/// <summary>
	/// Design the frame.
	/// </summary>
protected override void Design ()
{
// Rebuilds the displayed text from the value, style and precision; every setter of those three,
// along with the loaders, passes through here.
my_text = NumberText (my_value, my_style, my_precision);
}
}
}
