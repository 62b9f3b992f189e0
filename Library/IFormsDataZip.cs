/*
 * Holds a zip-code data field on a form: raw user input is reduced to digits, placed into a zip
 * pattern, and given the largest font that fits the field's area. The Style, Format and Text
 * setters each call Design, which runs Process on the stored text to rebuild my_text, my_edit,
 * my_caret and font_size. Interactive editing runs InputOn (entry script, then a TextBox),
 * InputChange on each keystroke (rejecting edits that overflow), then InputOff (commit, a change
 * script that can veto, then the exit script). FileOut and FileIn must keep the same field order.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Text;
namespace Library
{
// zip

public class IFormsDataZip: IFormsData
{
// constructors

public IFormsDataZip() : base()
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

// system

public override string Scripts
{
get
{
// Each handler with non-blank code is appended as a named Sub block after the base scripts; blank
// handlers add nothing.
string result = base.Scripts;

string code1;
if(OnEntry.Trim().Length != 0)
code1 = "\r\n\r\nSub " + Name + "_Entry  {}\r\n" + OnEntry + "\r\nEndSub\r\n";
else
code1 = string.Empty;

string code2;
if(OnExit.Trim().Length != 0)
code2 = "\r\n\r\nSub " + Name + "_Exit   {}\r\n" + OnExit + "\r\nEndSub\r\n";
else
code2 = string.Empty;

string code3;
if(OnChange.Trim().Length != 0)
code3 = "\r\n\r\nSub " + Name + "_Change {}\r\n" + OnChange + "\r\nEndSub\r\n";
else
code3 = string.Empty;

result = result + code1 + code2 + code3;

return result;
}
}

public override string Status
{
get
{
string result = string.Empty;

// A prompt is returned only when the field is visible, enabled, required and not yet fully filled
// in.
if(Visible && Enable && Require && !Valid)
result = "Enter the " + Title;

return result;
}
}

public string OnEntry, OnExit, OnChange;

public int FixedLen;

// style

public int Style
{
get
{
return my_style;
}
set
{
switch(value)
{
case 0:
case 1:
my_style = value;
break;
default:
// Only styles 0 and 1 exist; 0 builds its own pattern and 1 uses Format as the pattern.
throw new Exception("Invalid \"Style\" for " + Type +
                    "\"" + Name + "\"");
}

Design();
}
}

private int my_style;

public string Format
{
get
{
return my_format;
}
set
{
my_format = value;
Design();
}
}

private string my_format;

// text

public string Text
{
get
{
// my_text holds the formatted value with '_' for each missing digit, so callers see blanks
// instead, e.g. "12345-678_" reads as "12345-678 ".
return my_text.Replace("_", " ");
}
set
{
my_text = value;
Design();
}
}

public bool Valid
{
get
{
bool result = false;

// Valid means the pattern has no unfilled digit slot, so 5 or 9 digits were entered.
if(my_text.Length > 0 && my_text.IndexOf("_") == -1)
result = true;

return result;
}
}

private string my_text;

private string my_edit;

private int my_caret;

private int font_size;

// property

public override string Type
{
get
{
return "Zip";
}
}

public override int Mode
{
get
{
return 2;
}
}

public override string ToString()
{
return Text;
}

public override void FileOut(FileStream f)
{
base.FileOut(f);

// add

UTF8Encoding enc = new UTF8Encoding();

// Layout is a zero byte, three Int32-length-prefixed UTF-8 scripts, Int16 FixedLen, a style byte,
// then Int16-length-prefixed Format and Text; FileIn reads in exactly this order.
ByteStream.PutByte(f, (byte)0);

byte[] data = enc.GetBytes(OnEntry);
int byte_n = data.Length;
ByteStream.PutInt32(f, byte_n);
f.Write(data, 0, byte_n);

data = enc.GetBytes(OnExit);
byte_n = data.Length;
ByteStream.PutInt32(f, byte_n);
f.Write(data, 0, byte_n);

data = enc.GetBytes(OnChange);
byte_n = data.Length;
ByteStream.PutInt32(f, byte_n);
f.Write(data, 0, byte_n);

ByteStream.PutInt16(f, (short)FixedLen);

ByteStream.PutByte(f, (byte)Style);
data = enc.GetBytes(Format);
byte_n = data.Length;
ByteStream.PutInt16(f, (short)byte_n);
f.Write(data, 0, byte_n);
// Text is written with spaces for missing digits; on reload Process drops the spaces again, so
// "12345-678 " becomes "12345-678_" as before.
data = enc.GetBytes(Text);
byte_n = data.Length;
ByteStream.PutInt16(f, (short)byte_n);
f.Write(data, 0, byte_n);
}

public override void FileIn(FileStream f)
{
base.FileIn(f);

// add

UTF8Encoding enc = new UTF8Encoding();

ByteStream.GetByte(f);

byte[] data;
int byte_n = ByteStream.GetInt32(f);
data = new byte[byte_n];
f.Read(data, 0, byte_n);
OnEntry = enc.GetString(data, 0, byte_n);

byte_n = ByteStream.GetInt32(f);
data = new byte[byte_n];
f.Read(data, 0, byte_n);
OnExit = enc.GetString(data, 0, byte_n);

byte_n = ByteStream.GetInt32(f);
data = new byte[byte_n];
f.Read(data, 0, byte_n);
OnChange = enc.GetString(data, 0, byte_n);

FixedLen = (int) ByteStream.GetInt16(f);

// Format and Text are set after Style because each setter reruns Design, and the final Text pass
// needs the loaded style and format.
Style = ByteStream.GetByte(f);
byte_n = ByteStream.GetInt16(f);
data = new byte[byte_n];
f.Read(data, 0, byte_n);
Format = enc.GetString(data, 0, byte_n);
byte_n = ByteStream.GetInt16(f);
data = new byte[byte_n];
f.Read(data, 0, byte_n);
Text = enc.GetString(data, 0, byte_n);
}

public override void DataOut(XmlElement e)
{
base.DataOut(e);

e.SetAttribute("Text", Text);
}

public override void DataIn(XmlElement e)
{
base.DataIn(e);

if(e.HasAttribute("Text"))
Text = e.GetAttribute("Text");
}

public override object PropGet(string n)
{
object result = null;

string temp = n.Trim().ToUpper();
switch(temp)
{
case "TEXT":
result = Text;
break;
case "VALID":
result = Valid;
break;
default:
result = base.PropGet(n);
break;
}

return result;
}

public override bool PropSet(string n, object data)
{
bool ok = false;

string msg = "Property \"" + n.Trim() + "\"";

string temp = n.Trim().ToUpper();
switch(temp)
{
case "TEXT":
// A null value clears the field; a change script that returns true vetoes the new text and
// restores the old one.
if(data == null)
data = string.Empty;
if(data is string)
{
ok = true;

string text_old = Text;
Text = (string) data;
if(Text != text_old)
{
object result = Parent.Parent.DoScript(OnChange, "Change for data " +
                                       Name);
if(result is bool && (bool) result)
{
Text = text_old;
ok = false;
}
else
{
Parent.Parent.Dirty = true;
}
}
}
else
{
throw new Exception(msg + " type mismatch");
}
break;
case "VALID":
if(data == null)
data = false;
if(data is bool)
{
bool yes = (bool) data;
// VALID can only be cleared, and clearing only acts when the field is currently valid, by emptying
// the text through the same change-script veto path as TEXT.
if(yes)
{
throw new Exception(msg + " can only be set to false");
}
else
{
ok = true;

if(Valid != yes)
{
string text_old = Text;
Text = string.Empty;
if(Text != text_old)
{
object result = Parent.Parent.DoScript(OnChange,
                                       "Change for data " +
                                       Name);
if(result is bool && (bool) result)
{
Text = text_old;
ok = false;
}
else
{
Parent.Parent.Dirty = true;
}
}
}
}
}
else
{
throw new Exception(msg + " type mismatch");
}
break;
default:
ok = base.PropSet(n, data);
break;
}

return ok;
}

public override void Import(object data)
{
base.Import(data);

// The source must be another zip field; the cast fails otherwise.
IFormsDataZip other = (IFormsDataZip) data;

OnEntry = string.Copy(other.OnEntry);
OnExit = string.Copy(other.OnExit);
OnChange = string.Copy(other.OnChange);

FixedLen = other.FixedLen;

Style = other.Style;
Format = string.Copy(other.Format);
Text = string.Copy(other.Text);
}

public override void ToCanvas(Canvas c)
{
string text = Text;

if(text.Length > 0)
{
// font_size is the size Design chose so the text fits the area.
c.FontSize = font_size;

if(FixedLen > 0)
{
FixLenCanvas(FixedLen, c, text);
}
else
{
int left = my_area.Left;
int top = my_area.Top;

c.CursorX = left;
c.CursorY = top;

c.PutText(text);
}
}
}

public override void Show(int rx, int ry, Graphics gview, bool mark)
{
if(Parent.Parent.Design)
{
if(mark && FixedLen > 0)
{
FixLenShow(FixedLen, rx, ry, gview);
}
}
}

public override void Paint(int rx, int ry, Graphics gview)
{
string text = Text;

if(text.Length > 0)
{
Color c = Parent.Parent.ColorOfData;
SolidBrush size_brush = new SolidBrush(c);

// font_size is in points at 96 DPI for measuring; scaling by ry / 72 converts it to the device
// resolution, and Area is in twips, hence the division by 1440.
float f_size = ((float)font_size) * ry / 72;

Font my_font = new Font(font_name, f_size, GraphicsUnit.Point);

if(FixedLen > 0)
{
FixLenPaint(FixedLen, rx, ry, gview, my_font, size_brush, text);
}
else
{
int left = Area.Left * rx / 1440;
int top = Area.Top * ry / 1440;

gview.DrawString(text, my_font, size_brush, left, top);
}

my_font.Dispose();
size_brush.Dispose();
}
}

public override bool InputOn(int rx, int ry, Control parent, int cx, int cy)
{
bool skip = false;

// An entry script that returns true skips editing and no TextBox is created.
object result = Parent.Parent.DoScript(OnEntry, "Entry for data " + Name);

// clean
Parent.Parent.Clean();

if(result is bool && (bool) result)
{
skip = true;
}
else
{
InputTag tag = new InputTag();

tag.UndoText = Text;
tag.rx = rx;
tag.ry = ry;

int border = 2;

// The box is grown by 2 pixels on every side and shifted up-left by 2, so the text area lines up
// with the field.
cx -= border;
cy -= border;

int width = Area.Width * rx / 1440 + (border * 2);
int height = Area.Height * ry / 1440 + (border * 2);

TextBox c = new TextBox();
c.Name = "input";
c.Tag = tag;

c.Location = new Point(cx, cy);
c.Size = new Size(width, height);

c.AutoSize = false;

c.Multiline = false;

c.TabStop = false;

c.WordWrap = false;

// The box starts with the edit string and caret from the last Design pass, not with the formatted
// Text.
InputSetup(c, font_name, font_size, my_edit, my_caret);
c.TextChanged += new EventHandler(InputChange);

parent.Controls.Add(c);

// focus

c.BringToFront();
c.Show();
c.Focus();
}

return skip;
}

public override bool InputOff(Control input, bool cancel)
{
bool skip = false;

TextBox c = (TextBox) input;
InputTag tag = (InputTag) c.Tag;

// On cancel nothing is committed and the exit script still runs.
if(!cancel)
{
Text = c.Text;

if(Text != tag.UndoText)
{
object result = Parent.Parent.DoScript(OnChange, "Change for data " +
                                       Name);
// A vetoing change script restores the old text and returns skip, so the control is not dumped and
// the exit script does not run.
if(result is bool && (bool) result)
{
skip = true;
Text = tag.UndoText;
}
else
{
Parent.Parent.Dirty = true;
}

// clean
Parent.Parent.Clean();
}
}

if(!skip)
{
InputDump(c);

Parent.Parent.DoScript(OnExit, "Exit for data " + Name);

// clean
Parent.Parent.Clean();
}

return skip;
}

protected override void Design()
{
string text_in = my_text;
int caret_in = -1;

// Passing caret -1 puts the resulting caret at the end of the cleaned edit string.
Process(text_in, caret_in, Area.Width, Area.Height, font_name, ref font_size,
        ref my_text, ref my_edit, ref my_caret);
}

// helpers

private bool Process(string e_in, int c_in, int xmax, int ymax, string fname,
                     ref int fsize, ref string text, ref string e_out,
                     ref int c_out)
{
string data = string.Empty;

e_out = string.Empty;
c_out = -1;

int len = e_in.Length;
for(int n = 0 ; n < len ; n += 1)
{
bool accepted = false;

char c = e_in[n];

// Control characters and spaces become one space, kept only after a non-space, so leading blanks
// and runs collapse: "  1  2" gives "1 2".
if(c <= ' ')
{
c = ' ';
if(e_out.Length > 0 && e_out[e_out.Length - 1] != c)
accepted = true;
}
else
{
switch(c)
{
case '_':
break;
case '0':
case '1':
case '2':
case '3':
case '4':
case '5':
case '6':
case '7':
case '8':
case '9':
// Only the first 9 digits are kept; more are dropped from both the digit data and the edit string.
if(data.Length < 9)
{
data += c;

accepted = true;
}
break;
default:
// Letters are dropped and '_' is dropped above; other punctuation stays in the edit string but not
// in the digits.
if(!char.IsLetter(c))
accepted = true;
break;
}
}

if(accepted)
{
// The caret lands before the first accepted character at or after the input caret, so removed
// characters shift it left.
if(c_out == -1 && c_in != -1 && c_in <= n)
c_out = e_out.Length;

e_out += c;
}
}

if(c_out == -1)
c_out = e_out.Length;

if(data.Length > 0)
{
if(my_style == 0)
{
// Style 0 picks a 5-digit pattern or, beyond 5 digits, a ZIP+4 pattern: "12345678" pads to
// "12345678_" and gives "12345-678_".
if(data.Length > 5)
text = "zzzzz-xxxx";
else
text = "zzzzz";
}
else
{
text = my_format;
}

if(data.Length > 5)
data = data.PadRight(9, '_');
else
data = data.PadRight(5, '_');

string zip5 = data.Substring(0, 5);

string zip4;
if(data.Length > 5)
zip4 = data.Substring(5, 4);
else
zip4 = "____";

text = text.Replace("zzzzz", zip5);
text = text.Replace("xxxx", zip4);
}
else
{
text = string.Empty;
}

// always measure, never assume maximum!

bool overflow = false;

using (Bitmap my_bitmap = new Bitmap(1, 1))
{
using (Graphics my_graphics = Graphics.FromImage(my_bitmap))
{
// Sizes are tried from font_size_max downward by one point until both the edit string and the
// formatted text fit; at font_size_min the loop stops and reports overflow.
fsize = font_size_max;

do // pointsize
{
overflow = false;

// Points are converted to 96-DPI pixels with a 5% margin; measured pixels are then turned into
// twips (× 1440 / 96) to compare with the area.
float f_size = ((float)fsize) * 96 / 72;

f_size *= 1.05f;

using (Font my_font = new Font(fname, f_size, GraphicsUnit.Point))
{
Size p_size = my_graphics.MeasureString(e_out, my_font, 0,
                                        StringFormat.
                                        GenericTypographic).ToSize();

Size z_size = my_graphics.MeasureString(text, my_font, 0,
                                        StringFormat.
                                        GenericTypographic).ToSize();

int p_width = Math.Max(p_size.Width, z_size.Width) * 1440 / 96;

int p_height = Math.Max(p_size.Height, z_size.Height) * 1440 / 96;

if(p_width > xmax || p_height > ymax)
overflow = true;
}

if(overflow)
{
if(fsize == font_size_min)
break;
else
fsize -= 1;
}
}
while(overflow);
}
}

return overflow;
}

// setup

private void InputSetup(TextBox i, string fname, int fsize, string edit,
                        int caret)
{
InputTag tag = (InputTag) i.Tag;

// font
if(tag.LastFSize != fsize)
{
tag.LastFSize = fsize;

float f_size = ((float)fsize) * tag.ry / 72;

i.Font = new Font(fname, f_size, GraphicsUnit.Point);
}

// text
tag.LastEdit = edit;
// LastEdit is set before i.Text so the TextChanged event raised by that assignment sees no
// difference and does not rerun Process.
tag.LastCaret = caret;

i.Text = edit;

// focus
i.Select(caret, 0);
}

// event

private void InputChange(object sender, EventArgs e)
{
TextBox my_control = (TextBox) sender;
InputTag tag = (InputTag) my_control.Tag;

// Each keystroke is reprocessed; if the result no longer fits even at the smallest font, the
// previous edit, caret and size are restored, which rejects the keystroke.
if(tag.LastEdit != my_control.Text)
{
string e_in = my_control.Text;
int c_in = my_control.SelectionStart;

string fname = font_name;
int fsize = font_size_max;

string text = string.Empty;
string e_out = string.Empty;
int c_out = 0;

bool overflow = Process(e_in, c_in, Area.Width, Area.Height,
                        fname, ref fsize,
                        ref text, ref e_out, ref c_out);

if(overflow)
InputSetup(my_control, fname, tag.LastFSize, tag.LastEdit, tag.LastCaret);
else
InputSetup(my_control, fname, fsize, e_out, c_out);
}
}

// data

protected class InputTag
{
public InputTag()
{
UndoText = string.Empty;

LastFSize = 0;

LastEdit = string.Empty;

LastCaret = 0;

rx = 0;
ry = 0;
}

public string UndoText;

/// <summary>
/// LastFSize, LastEdit and LastCaret describe the last accepted edit state, used to roll back an
/// overflowing keystroke.
/// </summary>
public int LastFSize;

public string LastEdit;

public int LastCaret;

/// <summary>
/// Device resolution used to scale the font in the edit box.
/// </summary>
public int rx, ry; // for show again
}
}
}
