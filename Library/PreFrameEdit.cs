/*
 * Holds a single-line text entry field that is placed in thousandths of its parent's size, written
 * to and read from a binary file, and bound to a named variable held by the grandparent. DoEnter
 * copies the variable's value into the text, and DoExit writes the text back. Between them,
 * InputOn places a live TextBox over the field, and InputOff copies the typed text back unless
 * cancelled and then removes the box. Every setter of the text or font calls Design, which
 * rebuilds the cached lines that Paint draws, so the painted text matches the stored values.
 */
using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Collections;

namespace Library
{
	/// <summary>
	/// The edit frame.
	/// </summary>
	public class PreFrameEdit : PreFrame
	{
		public string Name;
		public string Variable;

		public Color TheColor;
		/// <summary>
		/// Maximum number of characters allowed in the input box; zero or less leaves the TextBox
		/// limit unchanged, and it is saved as a 16-bit value.
		/// </summary>
		public int Length;
		/// <summary>
		/// When set, Validate rejects text that is empty after trimming.
		/// </summary>
		public bool Required;
protected string my_text;
/// <summary>
/// Lines built by Text_Form from my_text and the font settings; Design rebuilds them, and Paint
/// draws only the first entry.
/// </summary>
protected ArrayList my_line;
protected string my_fname;
protected int my_fsize;
protected bool my_bold;
protected bool my_under;
protected bool my_italic;
		
/// <summary>
/// The TextBox while input is active, null otherwise; InputOn refuses to start a second one while
/// this is set.
/// </summary>
protected Control my_input;

	public PreFrameEdit () : base ()
	{
		Name = String.Empty;
		Variable = String.Empty;
		TheColor = Color.Black;
		Length = 0;
		Required = false;
my_text = String.Empty;
my_line = new ArrayList ();
my_fname = "Microsoft Sans Serif";
my_fsize = 10;
my_bold = false;
my_under = false;
my_italic = false;

my_input = null;
	}

public override string Type
{
	get {return "Edit";}
}

public int Version
{
	get {return 0;}
}

public override int Mode
{
	get {return BehaveMode.OnInputClient;}
}

public string Text
{
	get {return my_text;}
	// Calls Design after the assignment so my_line is rebuilt for the new text.
	set {my_text = value; Design ();}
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

	/// <summary>
	/// Stream the frame out to a file.
	/// </summary>
	/// <param name="f">The file.</param>
	public override void FileOut (FileStream f)
	{
		// After the base data, fields go out in a fixed order that FileIn must read back exactly:
		// version byte, Name and Variable each as a 16-bit byte count plus UTF-8 bytes, ARGB
		// colour, font name, size byte, three style flags, Length and Required.
		base.FileOut (f);
		UTF8Encoding enc = (new UTF8Encoding ());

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
// The size is stored in one byte, so only sizes 0 to 255 read back unchanged.
ByteStream.PutByte (f, (byte) FontSize);
if (IsBold) ByteStream.PutByte (f, 255); else ByteStream.PutByte (f, 0);
if (IsUnder) ByteStream.PutByte (f, 255); else ByteStream.PutByte (f, 0);
if (IsItalic) ByteStream.PutByte (f, 255); else ByteStream.PutByte (f, 0);
		ByteStream.PutInt16 (f, (short) Length);
		if (Required) ByteStream.PutByte (f, 255); else ByteStream.PutByte (f, 0);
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
		// A version byte above this class's Version means a newer layout, so reading stops; equal
		// or lower versions are read with this layout.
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
// Assigning through the properties runs Design after each one, so the line cache is rebuilt with
// the loaded font.
FontName = enc.GetString (bytes, 0, Lng);
FontSize = ByteStream.GetByte (f);
// Any nonzero byte reads as true, which matches the 255 written by FileOut.
if (ByteStream.GetByte (f) == 0) IsBold = false; else IsBold = true;
if (ByteStream.GetByte (f) == 0) IsUnder = false; else IsUnder = true;
if (ByteStream.GetByte (f) == 0) IsItalic = false; else IsItalic = true;
		Length = ByteStream.GetInt16 (f);
		
		if (ByteStream.GetByte (f) == 0) Required = false; else Required = true;
	}

	/// <summary>
	/// Copy from another frame.
	/// </summary>
	/// <param name="data">The other frame.</param>
	public override void Import (object data)
	{
		base.Import (data);
		PreFrameEdit PF = (PreFrameEdit) data;
		
		// String.Copy gives this frame its own string instances rather than sharing the source's.
		Name = String.Copy (PF.Name);
		Variable = String.Copy (PF.Variable);

		TheColor = PF.TheColor;
FontName = String.Copy (PF.FontName);
FontSize = PF.FontSize;
IsBold = PF.IsBold;
IsUnder = PF.IsUnder;
IsItalic = PF.IsItalic;
		Length = PF.Length;
		Required = PF.Required;
	}

	/// <summary>
	/// Enter a page.
	/// </summary>
	public override void DoEnter ()
	{
	// Binding happens only when Variable is non-empty and the grandparent supplies a getter. A
	// null result leaves the text unchanged, and a value that cannot be converted leaves it empty.
	if ((Variable.Length > 0) && (Parent.Parent.GetObject != null))
	{
		object obj = Parent.Parent.GetObject (Variable);
		if (obj != null)
		{
			my_text = String.Empty;
			try
			{
				my_text = Convert.ToString (obj);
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
		// Stores the current text, including any edit accepted by InputOff, under the same
		// variable name.
		Parent.Parent.SetObject (Variable, my_text);
	}
	}

	/// <summary>
	/// Start input.
	/// </summary>
	/// <param name="mx">The mouse x position.</param>
	/// <param name="my">The mouse y position.</param>
	/// <param name="parent">The parent control.</param>
	/// <param name="p_pos">The parent position relative to the Preview panel.</param>
	/// <param name="p_size">The parent size.</param>
	/// <returns>Always false.</returns>
	public override bool InputOn (int mx, int my, Control parent, Point p_pos, Size p_size)
	{
		if (my_input != null)
		{
			throw new Exception ("PreFrameEdit.InputOn () - input already on");
		}
// my_area is in thousandths of the parent size, so X = 250 on an 800-pixel-wide parent gives 200
// pixels.
int myx = my_area.X * p_size.Width / 1000;
int myy = my_area.Y * p_size.Height / 1000;
int myw = my_area.Width * p_size.Width / 1000;
int myh = my_area.Height * p_size.Height / 1000;
float me_size = Font_Size (p_size.Height, my_fsize);
// Caps the box height at 1.2 times the scaled font size (size 20 gives 24), so a tall area still
// gets a one-line box.
int tt_size = (int) (me_size * (float) 1.2);

Rectangle near_r = new Rectangle (p_pos.X + myx, p_pos.Y + myy, myw, Math.Min (myh, tt_size));
		int inflate_px = 2;
		// Grows each side by 2 pixels: a 200x24 box at (200,100) becomes 204x28 at (198,98), the
		// same rectangle Paint draws before offsetting by p_pos.
		near_r.Inflate (inflate_px, inflate_px);


TextBox tb = new TextBox ();
tb.Name = "input";
tb.Location = new Point (near_r.X, near_r.Y);
tb.Size = new Size (near_r.Width, near_r.Height);
tb.AutoSize = false;
tb.TabStop = false;
tb.WordWrap = false;
if (Length > 0) tb.MaxLength = Length;
tb.ForeColor = TheColor;
tb.Font = Make_Font (my_fname, me_size, Font_Style (my_bold, my_under, my_italic));
tb.Text = my_text;
// Selects all of the text so that typing replaces it.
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
				// With cancel set, the typed text is discarded; in both cases the box is removed.
				my_text = tb.Text;
				Design ();
			}
			// Moves focus to the parent first so focus is not left on the control that is being
			// removed and disposed.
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
		// Whitespace-only text counts as empty; the message uses Name to identify the field.
		if (Required && (my_text.Trim().Length == 0))
		{
			MessageBox.Show ("Enter the " + Name);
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
		if (my_line.Count > 0)
		{
			Font FT = Make_Font (my_fname, me_size, Font_Style (my_bold, my_under, my_italic));
			// Rebuilds the colour from RGB only, so the brush is fully opaque whatever alpha
			// TheColor holds.
			Color clr = Color.FromArgb (TheColor.R, TheColor.G, TheColor.B);
			SolidBrush br = new SolidBrush (clr);
			// Draws only the first line at the area's top-left; when my_line is empty, only the
			// input box is drawn.
			Draw_Text (g, FT, br, ((LineItem) my_line [0]).the_text, myx , myy);
			br.Dispose ();
			FT.Dispose ();
		}
		return flag;
	}
	
	/// <summary>
	/// Design the frame.
	/// </summary>
protected override void Design ()
{
my_line = Text_Form (my_text, false, false, 0, my_fname, my_fsize, my_bold, my_under, my_italic);
}
}
}
