/*
 * Holds a form's text field: its value, three script handlers and layout options, plus a fitted
 * layout of that value. Each change to Text or Multi runs Design, which calls Process. Process
 * steps the font down from font_size_max toward font_size_min until the text fits Area, and stores
 * the size, the display lines, the joined edit string and a caret. Paint and ToCanvas draw the
 * stored lines. InputOn opens a TextBox whose TextChanged handler reruns Process on each edit and
 * reverts edits that cannot fit, and InputOff commits the value and runs the change and exit
 * scripts.
 */
namespace Library {

public class IFormsDataText : IFormsData
{
public string OnEntry;
public string OnExit;
public string OnChange;
public int FixedLen;
public string FromNum;

private bool my_multi;
private string my_text;
/// <summary>
/// Display lines from the last Process run; with FixedLen set, only the first entry is drawn.
/// </summary>
private System.Collections.ArrayList my_draw;
/// <summary>
/// The display lines joined with "\r\n", soft wraps included; the editor is loaded from this, and
/// nothing is drawn while it is empty.
/// </summary>
private string my_edit;
private int my_caret;

/// <summary>
/// Point size that Process settled on, shared by painting, canvas output and the editor font.
/// </summary>
private int font_size;

/// <summary>
/// Per-editor state kept in TextBox.Tag: the text to restore on veto, the last accepted edit and
/// caret, the font size in use and the view resolution.
/// </summary>
protected class InputTag
{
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

public IFormsDataText()
{
OnEntry = string.Empty;
OnExit = string.Empty;
OnChange = string.Empty;
FixedLen = 0;
FromNum = string.Empty;

my_multi = false;
my_text = string.Empty;
my_draw = new System.Collections.ArrayList();
my_edit = string.Empty;
my_caret = 0;

font_size = 0;
}


// base class override

public override string Scripts {
  // Appends a Sub block for each handler whose body is not blank, named after the field, so empty
  // handlers add nothing to the script.
  get { string r = base.Scripts;
        string q;
        if (OnEntry.Trim().Length != 0)
           q = "\r\n\r\nSub " + Name + "_Entry  {}\r\n" + OnEntry + "\r\nEndSub\r\n";
        else
           q = string.Empty;
        string v;
        if (OnExit.Trim().Length != 0)
           v = "\r\n\r\nSub " + Name + "_Exit   {}\r\n" + OnExit + "\r\nEndSub\r\n";
        else
           v = string.Empty;
        string t;
        if (OnChange.Trim().Length != 0)
           t = "\r\n\r\nSub " + Name + "_Change {}\r\n" + OnChange + "\r\nEndSub\r\n";
        else
           t = string.Empty;
        return r + q + v + t;
      }
}


public override string Status {
  get { string r = string.Empty;
        // The prompt appears only for a visible, enabled, required field whose text is still
        // empty.
        if (Visible && Enable && Require && !Valid)
           r = "Enter the " + Title;
        return r;
      }
}


// new methods

public bool Multi {
  get { return my_multi; }
  // FixedLen is cleared before Design so the reflow already treats the field as multi-line.
  set { my_multi = value; if (my_multi) FixedLen = 0; Design(); }
}

public string Text {
  get { return my_text; }
  // Design passes my_text by reference, so the stored value is the normalized form; e.g. "a  b" is
  // kept as "a b", and text that overflows even at the minimum size is cut short.
  set { my_text = value; Design(); }
}

public bool Valid {
  get { bool f = false;
        if (my_text.Length > 0) f = true;
        return f;
      }
}


// base class override

public override string Type { get { return "Text"; } }

public override int Mode { get { return 2; } }


public override string ToString()
{
return Text;
}

public override void FileOut(System.IO.FileStream f)
{
base.FileOut(f);

System.Text.UTF8Encoding u = new System.Text.UTF8Encoding();
// Format version byte; FileIn reads FixedLen only when it is at least 1 and FromNum only when it
// is at least 2.
Library.ByteStream.PutByte(f, 2);
byte[] a = u.GetBytes(OnEntry);
int n = a.Length;
Library.ByteStream.PutInt32(f, n);
f.Write(a, 0, n);
a = u.GetBytes(OnExit);
n = a.Length;
Library.ByteStream.PutInt32(f, n);
f.Write(a, 0, n);
a = u.GetBytes(OnChange);
n = a.Length;
Library.ByteStream.PutInt32(f, n);
f.Write(a, 0, n);
// Handler strings carry 32-bit lengths, while FixedLen, Text and FromNum use 16-bit fields.
Library.ByteStream.PutInt16(f, (short)FixedLen);
if (Multi)
   Library.ByteStream.PutByte(f, 0xFF);
else
   Library.ByteStream.PutByte(f, 0x00);
a = u.GetBytes(Text);
n = a.Length;
Library.ByteStream.PutInt16(f, (short)n);
f.Write(a, 0, n);
a = u.GetBytes(FromNum);
n = a.Length;
Library.ByteStream.PutInt16(f, (short)n);
f.Write(a, 0, n);
}

public override void FileIn(System.IO.FileStream f)
{
base.FileIn(f);

System.Text.UTF8Encoding u = new System.Text.UTF8Encoding();
int v = Library.ByteStream.GetByte(f);
int n = Library.ByteStream.GetInt32(f);
byte[] a = new byte[n];
f.Read(a, 0, n);
OnEntry = u.GetString(a, 0, n);
n = Library.ByteStream.GetInt32(f);
a = new byte[n];
f.Read(a, 0, n);
OnExit = u.GetString(a, 0, n);
n = Library.ByteStream.GetInt32(f);
a = new byte[n];
f.Read(a, 0, n);
OnChange = u.GetString(a, 0, n);
// Older files without FixedLen leave the constructor's value of 0 in place.
if (v > 0) FixedLen = Library.ByteStream.GetInt16(f);
// Multi is set before Text so the reflow in the Text setter uses the loaded mode; setting it true
// also zeroes FixedLen.
if (Library.ByteStream.GetByte(f) == 0x00) Multi = false; else Multi = true;
n = Library.ByteStream.GetInt16(f);
a = new byte[n];
f.Read(a, 0, n);
Text = u.GetString(a, 0, n);
if (v > 1)
  { n = Library.ByteStream.GetInt16(f);
    a = new byte[n];
    f.Read(a, 0, n);
    FromNum = u.GetString(a, 0, n);
  }
}

public override void DataOut(System.Xml.XmlElement e)
{
base.DataOut(e);
e.SetAttribute("Text", Text);
}

public override void DataIn(System.Xml.XmlElement e)
{
base.DataIn(e);
if (e.HasAttribute("Text")) Text = e.GetAttribute("Text");
}


public override object PropGet(string n)
{
object r = null;

// Property names match after trimming, in any letter case.
switch (n.Trim().ToUpper())
{
case "TEXT":
     r = Text;
     break;
case "VALID":
     r = Valid;
     break;
default:
     r = base.PropGet(n);
     break;
}

return r;
}

public override bool PropSet(string n, object data)
{
bool d = false;

string s = "Property \"" + n.Trim() + "\"";

switch (n.Trim().ToUpper())
{
case "TEXT":
     // A null value is taken as clearing the text.
     if (data == null) data = string.Empty;
     if (data is string)
       { d = true;
         string oldtext = Text;
         Text = (string)data;
         // Compared after the setter has normalized the text, so assigning a value that normalizes
         // to the current text runs no script and does not mark the form dirty.
         if (Text != oldtext)
           { object r;
             r = Parent.Parent.DoScript(OnChange,
                   "Change for data " + Name);
             // A script that returns true vetoes the change: the old text is restored and false is
             // returned.
             if ((r is bool) && ((bool)r))
               { Text = oldtext;
                 d = false;
               }
             else
               Parent.Parent.Dirty = true;
           }
       }
     else
       throw new System.Exception(s + " type mismatch");
     break;

case "VALID":
     // Only false is accepted, meaning clear the text; clearing already-empty text is a no-op that
     // still returns true.
     if (data == null) data = false;
     if (data is bool)
       { bool v = (bool)data;
         if (v)
            throw new System.Exception(s + " can only be set to false");
         d = true;
         if (Valid != v)
           { string oldtext = Text;
             Text = string.Empty;
             if (Text != oldtext)
               { object r;
                 r = Parent.Parent.DoScript(OnChange,
                       "Change for data " + Name);
                 if ((r is bool) && ((bool)r))
                   { Text = oldtext;
                     d = false;
                   }
                 else
                   Parent.Parent.Dirty = true;
               }
           }
       }
     else
       throw new System.Exception(s + " type mismatch");
     break;

default:
     d = base.PropSet(n, data);
     break;
}

return d;
}

public override void Import(object data)
{
base.Import(data);
// The cast throws InvalidCastException if data is not an IFormsDataText; Multi is copied before
// Text so the reflow uses the source's mode.
IFormsDataText d = (IFormsDataText)data;
OnEntry = string.Copy(d.OnEntry);
OnExit = string.Copy(d.OnExit);
OnChange = string.Copy(d.OnChange);
FixedLen = d.FixedLen;
Multi = d.Multi;
Text = string.Copy(d.Text);
FromNum = string.Copy(d.FromNum);
}


public override void ToCanvas(Library.Canvas c)
{
if (my_edit.Length > 0)
   { c.FontSize = font_size;
     if (FixedLen > 0)
        FixLenCanvas(FixedLen, c, (string)my_draw[0]);
     else
       { int x = my_area.Left;
         int y = my_area.Top;
         int m = my_draw.Count;
         for (int k = 0; k < m; k++)
            { c.CursorX = x;
              c.CursorY = y;
              c.PutText((string)my_draw[k]);
              y += font_size * 20;
            }
       }
   }
}

public override void Show(int rx, int ry, System.Drawing.Graphics gview, bool mark)
{
// Nothing is drawn outside design mode; there, only marked fixed-length fields get their
// FixLenShow outline.
if (Parent.Parent.Design)
   { if (mark && (FixedLen > 0))
        FixLenShow(FixedLen, rx, ry, gview);
   }
}

public override void Paint(int rx, int ry, System.Drawing.Graphics gview)
{
if (my_edit.Length > 0)
   { System.Drawing.Color cc = Parent.Parent.ColorOfData;
     System.Drawing.SolidBrush br = new System.Drawing.SolidBrush(cc);
     // Area is in twips (1440 per inch) and font_size in points (72 per inch); rx and ry are
     // pixels per inch, so a 10 pt font at 96 dpi is 13.3 px.
     float fsize = font_size * ry / 72f;
     System.Drawing.Font font = new System.Drawing.Font(font_name, fsize, System.Drawing.GraphicsUnit.Pixel);
     if (FixedLen > 0)
        FixLenPaint(FixedLen, rx, ry, gview, font, br, (string)my_draw[0]);
     else
        { int x = Area.Left * rx / 1440;
          int y = Area.Top * ry / 1440;
          int m = my_draw.Count;
          for (int k = 0; k < m; k++)
             { gview.DrawString((string)my_draw[k], font, br, x, y);
               y += (int)(fsize * 1.2f);
             }
        }
     font.Dispose();
     br.Dispose();
   }
}


public override bool InputOn(int rx, int ry, System.Windows.Forms.Control parent, int cx, int cy)
{
bool abort = false;

// A true result from the entry script cancels editing, and no TextBox is created.
object r = Parent.Parent.DoScript(OnEntry, "Entry for data " + Name);
Parent.Parent.Clean();

if ((r is bool) && ((bool)r))
   abort = true;

else
  { InputTag tag = new InputTag();
    tag.UndoText = Text;
    tag.rx = rx;
    tag.ry = ry;

    // The box is moved up and left by its border and grown by twice the border so its text sits
    // over the painted text; the border is larger in multi-line mode.
    int border = 2;
    if (my_multi)
       border = 4;
    cx -= border;
    cy -= border;
    int w = Area.Width * rx / 1440 + (border*2);
    int h = Area.Height * ry / 1440 + (border*2);

    System.Windows.Forms.TextBox input = new System.Windows.Forms.TextBox();
    input.Name = "input";
    input.Tag = tag;
    input.Location = new System.Drawing.Point(cx, cy);
    input.Size = new System.Drawing.Size(w, h);
    input.AutoSize = false;
    if (FixedLen > 0)
       input.MaxLength = FixedLen;
    if (my_multi)
      { input.Multiline = true;
        input.AcceptsReturn = true;
      }
    input.TabStop = false;
    input.WordWrap = false;
    // Loads the wrapped edit string and caret from the last Design, not the raw Text.
    InputSetup(input, font_name, font_size, my_edit, my_caret);
    // Hooked after InputSetup, so loading the initial text does not trigger a reflow.
    input.TextChanged += new System.EventHandler(InputChange);
    parent.Controls.Add(input);
    input.BringToFront();
    input.Show();
    input.Focus();
  }

return abort;
}

public override bool InputOff(System.Windows.Forms.Control input, bool cancel)
{
bool abort = false;

System.Windows.Forms.TextBox i = (System.Windows.Forms.TextBox)input;
InputTag tag = (InputTag)i.Tag;

if (!cancel)
  { Text = i.Text;
    if (Text != tag.UndoText)
      { object r = Parent.Parent.DoScript(OnChange,
                     "Change for data " + Name);
        // On a veto the old text is restored and abort is returned, so InputDump and the exit
        // script are skipped.
        if ((r is bool) && ((bool)r))
          { abort = true;
            Text = tag.UndoText;
          }
        else
          Parent.Parent.Dirty = true;
        Parent.Parent.Clean();
      }
  }

// A cancel skips the commit and the change script but still dumps the editor and runs the exit
// script.
if (!abort)
  { InputDump(i);
    Parent.Parent.DoScript(OnExit,
      "Exit for data " + Name);
    Parent.Parent.Clean();
  }

return abort;
}


protected override void Design()
{
string edit = my_text;

int clen = edit.Length;
// The caret is passed as the text length, which p never reaches, so my_caret ends at the end of
// the last line.
Process(edit, clen, Area.Width, Area.Height, my_multi,
  font_name, ref font_size, ref my_text, my_draw, ref my_edit, ref my_caret);
}

/// <summary>
/// Returns true when the text does not fit even at font_size_min, and in that case text and draw
/// hold only the part that fit. Each pass copies accepted characters into text and builds lines in
/// draw. Whitespace and control characters become one space, and a space is dropped at a line start
/// or after another space. In multi mode '\r' starts a line, and the '\n' after it is dropped as a
/// leading space. Widths are measured in pixels at 96 dpi and converted to twips to compare with
/// xmax and ymax.
/// </summary>
private bool Process(string e_in, int c_in, int xmax, int ymax, bool multi,
                     string fname, ref int fsize, ref string text,
                     System.Collections.ArrayList draw, ref string e_out, ref int c_out)
{
bool overflow = false;
int c_out_pos = 0;
int c_out_line = 0;

System.Drawing.Bitmap bmap = new System.Drawing.Bitmap(1, 1);
System.Drawing.Graphics gimg = System.Drawing.Graphics.FromImage(bmap);

bool space;
string result;
string away;
int xlen;
System.Drawing.Size size;

float fsize_px;
int lstep;
int ly;
System.Drawing.Font font;
string line;
int llen;
char ch;

// Each pass restarts at the largest size and lowers it one point per overflow.
fsize = font_size_max;
do {
  overflow = false;
  text = string.Empty;
  draw.Clear();
  c_out_pos = -1;
  c_out_line = -1;

  fsize_px = fsize * 96 / 72f;
  fsize_px = fsize_px * 1.05f;  // allow for RESCO 17 pitch conversion
  // Line step is 1.2 times the pixel size, converted to twips.
  lstep = (int)(fsize_px * 1.2f);
  lstep = lstep * 1440 / 96;
  ly = 0;
  font = new System.Drawing.Font(fname, fsize_px, System.Drawing.GraphicsUnit.Pixel);

  line = string.Empty;
  llen = e_in.Length;
  for (int p = 0; p < llen; p++)
     { if (p == c_in)
          { c_out_pos = line.Length;
            c_out_line = draw.Count;
          }
       ch = e_in[p];
       if ((ch == '\r') && (multi != false))
          { ly += lstep;
            // The check is whether one more line would pass ymax, not whether the current one
            // does.
            if (ly + lstep > ymax)
               { overflow = true;
                 break;
               }
            else
               { text = text + "\r\n";
                 draw.Add(line);
                 line = string.Empty;
               }
          }
       else
          { space = false;
            if (ch <= ' ')
               { ch = ' ';
                 if ((line.Length > 0) && (line[line.Length-1] != ch))
                    space = true;
               }
            else
               space = true;
            if (space)
               { text = text + ch;
                 result = line + ch;
                 size = gimg.MeasureString(result, font,
                          0, System.Drawing.StringFormat.GenericTypographic).ToSize();
                 xlen = (size.Width * 1440)/96;
                 if (ly + lstep > ymax)
                  { overflow = true;
                    break;
                  }
                 else if (xlen > xmax)
                  { if (multi)
                       { ly += lstep;
                         if (ly + lstep > ymax)
                          { overflow = true;
                            break;
                          }
                         else
                          { away = string.Empty;
                            int spos;  // find the most recent space
                            // Wraps after the last space in the measured string; e.g. result "ab
                            // cd" wraps after spos = 3, giving "ab " and "cd". A caret at column 4
                            // there moves to column 1 of the next line, just before 'd'.
                            for (spos = result.Length; spos > 0; spos--)
                                { if (result[spos-1] == ' ') break; }
                            // With no space to break at, the line ends before the current
                            // character, which starts the new line.
                            if (spos == 0)  // no spaces, so force break
                               { away = line;
                                 line = new string(ch, 1);
                               }
                            else
                               { away = result.Substring(0, spos);
                                 line = result.Substring(spos);
                                 if ((c_out_line == draw.Count) && (c_out_pos >= spos))
                                   { c_out_pos -= spos;
                                     c_out_line++;
                                   }
                               }
                            draw.Add(away);
                          }
                         continue;
                       }
                    else
                       { overflow = true;
                         break;
                       }
                  }
                 else
                    line = result;
               }
          }
     }

  // A caret never reached, as at the end of the text or after an overflow break, goes to the end
  // of the last line.
  if ((c_out_line == -1) && (c_out_pos == -1))
     { c_out_pos = line.Length;
       c_out_line = draw.Count;
     }
  draw.Add(line);

  font.Dispose();

  if (overflow)
     { if (fsize == font_size_min) break;
       fsize--;
     }
} while (overflow);

gimg.Dispose();
bmap.Dispose();

e_out = string.Empty;
c_out = -1;
for (int k = 0; k < draw.Count; k++)
   { if (k > 0) e_out = e_out + "\r\n";
     if (k == c_out_line) c_out = e_out.Length + c_out_pos;
     e_out = e_out + (string)draw[k];
   }

return overflow;
}

private void InputSetup(System.Windows.Forms.TextBox i, string fname, int fsize, string edit, int caret)
{
InputTag tag = (InputTag)i.Tag;

// The font is rebuilt only when the fitted size changes.
if (tag.LastFSize != fsize)
   { tag.LastFSize = fsize;
     float fsize_px = fsize * tag.ry / 72f;
     i.Font = new System.Drawing.Font(fname, fsize_px, System.Drawing.GraphicsUnit.Pixel);
   }
// LastEdit is set before i.Text, so the TextChanged event raised by that assignment finds them
// equal and does not reflow again.
tag.LastEdit = edit;
tag.LastCaret = caret;
i.Text = edit;
i.Select(caret, 0);
}

private void InputChange(object sender, System.EventArgs e)
{
System.Windows.Forms.TextBox i = (System.Windows.Forms.TextBox)sender;
InputTag tag = (InputTag)i.Tag;
// Skips events raised by InputSetup itself.
if (tag.LastEdit != i.Text)
   { string edit = i.Text;
     int c_in = i.SelectionStart;

     string fname = font_name;
     int fsize = font_size_max;
     string trial = string.Empty;
     System.Collections.ArrayList draw = new System.Collections.ArrayList();
     string e_out = string.Empty;
     int c_out = 0;

     bool overflow = Process(edit, c_in, Area.Width, Area.Height, my_multi,
                             fname, ref fsize, ref trial, draw, ref e_out, ref c_out);
     // If the edit cannot fit even at the minimum size, the last accepted text, caret and size are
     // restored, which rejects the keystroke. Otherwise the box shows the rewrapped text with the
     // caret moved to match.
     if (overflow)
        InputSetup(i, fname, tag.LastFSize, tag.LastEdit, tag.LastCaret);
     else
        InputSetup(i, fname, fsize, e_out, c_out);
   }
}

}

}
