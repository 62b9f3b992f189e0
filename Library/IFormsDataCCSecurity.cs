/*
 * Defines a form field that holds a digits-only code, draws it, lets the user edit it in a TextBox
 * and checks it against a linked card-number field. Every assignment to Text runs Design, which
 * uses Process to strip non-digits into my_text, build my_draw for drawing and pick a font size
 * that fits Area. Editing passes through InputOn (entry script, create the box), InputChange
 * (re-filter each edit) and InputOff (validate, commit, change and exit scripts, remove the box).
 * A change script that returns true vetoes the new text and restores the old one. FileOut and
 * FileIn must keep the same field order.
 */
namespace Library
{
  using System;
  using System.IO;
  using System.Text;
  using System.Timers;
  using System.Diagnostics;
  using System.Xml;
  using System.Drawing;
  using System.Drawing.Printing;
  using System.Drawing.Drawing2D;
  using System.Windows.Forms;

  public class IFormsDataCCSecurity : IFormsData
  {
    /// <summary>
    /// Script bodies that the owning form runs through DoScript when editing starts, ends or the
    /// text changes; blank ones are left out of Scripts.
    /// </summary>
    public string OnEntry;
    public string OnExit;
    public string OnChange;
    /// <summary>
    /// When above zero, drawing goes through the FixLen helpers instead of plain text at the area's
    /// top-left corner; it is stored as a 16-bit value.
    /// </summary>
    public int FixedLen;
    /// <summary>
    /// Name of a sibling IFormsDataCCNumber field, matched without regard to case in Validate; when
    /// empty, any code that parses is valid.
    /// </summary>
    public string LinkToNum;
    /// <summary>
    /// Display string built by Process; ToString, Paint and ToCanvas use it, and they draw nothing
    /// while it is empty.
    /// </summary>
    string my_draw;
    string my_text;
    int font_size;

    public IFormsDataCCSecurity()
    {
      OnEntry = string.Empty;
      OnExit = string.Empty;
      OnChange = string.Empty;
      FixedLen = 0;
      LinkToNum = string.Empty;
      my_draw = string.Empty;
      my_text = string.Empty;
      font_size = 0;
    }

    public override string Scripts
    {
      get
      {
        // For Name "Cvv" and OnEntry "x", the appended text is "\r\n\r\nSub Cvv_Entry
        // {}\r\nx\r\nEndSub\r\n"; the padding after _Exit and _Change lines up the three headers.
        string result;
        result = base.Scripts;

        string entry;
        if (OnEntry.Trim().Length > 0)
          entry = "\r\n\r\nSub " + Name + "_Entry  {}\r\n" + OnEntry + "\r\nEndSub\r\n";
        else
          entry = string.Empty;

        string exiting;
        if (OnExit.Trim().Length > 0)
          exiting = "\r\n\r\nSub " + Name + "_Exit   {}\r\n" + OnExit + "\r\nEndSub\r\n";
        else
          exiting = string.Empty;

        string change;
        if (OnChange.Trim().Length > 0)
          change = "\r\n\r\nSub " + Name + "_Change {}\r\n" + OnChange + "\r\nEndSub\r\n";
        else
          change = string.Empty;

        result = result + entry + exiting + change;
        return result;
      }
    }

    public override string Status
    {
      get
      {
        string result;
        result = string.Empty;

        // Status is non-empty only when the field is visible, enabled, required and currently
        // invalid.
        if (Visible == true)
          if (Enable == true)
            if (Require == true)
              if (Valid == false)
                result = "Enter the " + Title;

        return result;
      }
    }

    public bool Valid
    {
      get
      {
        bool result;
        result = false;
        // Validity is recomputed on every read, so it follows later changes to the linked card
        // field.
        result = Validate(my_text);
        return result;
      }
    }

    public string Text
    {
      get
      {
        return my_text;
      }
      set
      {
        my_text = value;
        // The setter re-filters the value through Design, so reading it back can differ: setting
        // "12a3" stores "123".
        Design();
      }
    }

    public override string Type
    {
      get
      {
        return "CCSecurity";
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
      return my_draw;
    }

    public override void FileOut(FileStream f)
    {
      base.FileOut(f);
      UTF8Encoding en = new UTF8Encoding();

      // file out some things

      ByteStream.PutByte(f, (byte)0);  // version

      byte[] text;
      int len;

      // put the text's
      text = en.GetBytes(OnEntry);
      len = text.Length;
      ByteStream.PutInt32(f, len);
      f.Write(text, 0, len);

      text = en.GetBytes(OnExit);
      len = text.Length;
      ByteStream.PutInt32(f, len);
      f.Write(text, 0, len);

      text = en.GetBytes(OnChange);
      len = text.Length;
      ByteStream.PutInt32(f, len);
      f.Write(text, 0, len);

      // stuff
      ByteStream.PutInt16(f, (short)FixedLen);

      text = en.GetBytes(LinkToNum);
      len = text.Length;
      ByteStream.PutInt16(f, (short)len);
      f.Write(text, 0, len);

      text = en.GetBytes(Text);
      len = text.Length;
      ByteStream.PutInt16(f, (short)len);
      f.Write(text, 0, len);
    }

    public override void FileIn(FileStream f)
    {
      base.FileIn(f);
      UTF8Encoding en = new UTF8Encoding();

      // file in some things

      ByteStream.GetByte(f);  // version

      byte[] text;
      int len;

      // get the text's
      len = ByteStream.GetInt32(f);
      text = new byte[len];
      f.Read(text, 0, len);
      OnEntry = en.GetString(text, 0, len);

      len = ByteStream.GetInt32(f);
      text = new byte[len];
      f.Read(text, 0, len);
      OnExit = en.GetString(text, 0, len);

      len = ByteStream.GetInt32(f);
      text = new byte[len];
      f.Read(text, 0, len);
      OnChange = en.GetString(text, 0, len);

      // stuff
      FixedLen = ByteStream.GetInt16(f);

      len = ByteStream.GetInt16(f);
      text = new byte[len];
      f.Read(text, 0, len);
      LinkToNum = en.GetString(text, 0, len);

      len = ByteStream.GetInt16(f);
      text = new byte[len];
      f.Read(text, 0, len);
      // Loading through the Text setter re-runs Design, so the stored text is filtered again and
      // the font size is recomputed.
      Text = en.GetString(text, 0, len);
    }

    public override void DataOut(XmlElement e)
    {
      base.DataOut(e);
      e.SetAttribute("Text", Text);
    }

    public override void DataIn(XmlElement e)
    {
      base.DataIn(e);

      // When the attribute is absent, the current text is kept.
      if (e.HasAttribute("Text"))
        Text = e.GetAttribute("Text");
    }

    public override object PropGet(string n)
    {
      object result = null;

      // Names are trimmed and upper-cased, so " text " matches TEXT; any other name goes to the
      // base class.
      switch (n.Trim().ToUpper())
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
      bool result = false;
      string result_msg = "Property \"" + n.Trim() + "\"";
      switch (n.Trim().ToUpper())
      {
        case "TEXT":
          // Null becomes an empty string, which clears the field.
          if (data == null) data = string.Empty;
          if (data is string)
          {
            result = true;

            string old_text = Text;
            Text = (string)data;

            // The change script fires only if the filtered text really differs: setting "12-3"
            // when the text is already "123" fires nothing.
            if (Text != old_text)
            {
              // A true result vetoes the change, restoring the old text and returning false. A
              // false result marks the owning form Dirty, and a non-bool result leaves Dirty as it
              // is.
              object script_result = Parent.Parent.DoScript(OnChange, "Change for data " + Name);

              if (script_result is bool)
                if ((bool)script_result == true)
                {
                  Text = old_text;
                  result = false;
                }
                else
                  Parent.Parent.Dirty = true;
            }
          }
          else
            throw new Exception(result_msg + " type mismatch");
          break;

        case "VALID":
          if (data == null) data = false;
          if (data is bool)
          {
            bool valid = (bool)data;
            // Only false is accepted; it clears the text under the same change-script rules as
            // TEXT.
            if (valid)
              throw new Exception(result_msg + " can only be set to false");
            else
            {
              result = true;

              string old_text = Text;
              Text = string.Empty;

              if (Text != old_text)
              {
                object script_result = Parent.Parent.DoScript(OnChange, "Change for data " + Name);

                if (script_result is bool)
                  if ((bool)script_result == true)
                  {
                    Text = old_text;
                    result = false;
                  }
                  else
                    Parent.Parent.Dirty = true;
              }
            }
          }
          else
            throw new Exception(result_msg + " type mismatch");
          break;

        default:
          result = base.PropSet(n, data);
          break;
      }
      return result;
    }

    public override void Import(object data)
    {
      // me is target, data is original
      base.Import(data);
      // The cast throws if the source is not this type.
      IFormsDataCCSecurity ort = (IFormsDataCCSecurity)data;

      OnEntry = string.Copy(ort.OnEntry);
      OnExit = string.Copy(ort.OnExit);
      OnChange = string.Copy(ort.OnChange);
      FixedLen = ort.FixedLen;
      LinkToNum = string.Copy(ort.LinkToNum);
      Text = string.Copy(ort.Text);
    }

    public override void ToCanvas(Canvas c)
    {
      string str = my_draw;

      if (str.Length > 0)
      {
        // Uses the size Process chose during the last Design.
        c.FontSize = font_size;

        if (FixedLen > 0)
          FixLenCanvas(FixedLen, c, str);
        else
        {
          // Canvas output uses my_area's corner directly, while Paint scales Area by resolution.
          int xx = my_area.Left;
          int yy = my_area.Top;
          c.CursorX = xx;
          c.CursorY = yy;
          c.PutText(str);
        }
      }
    }

    public override void Show(int rx, int ry, Graphics gview, bool mark)
    {
      // The marker is drawn only in design mode, for a marked field that has a fixed length.
      if (Parent.Parent.Design == true)
        if (mark == true)
          if (FixedLen > 0)
            FixLenShow(FixedLen, rx, ry, gview);
    }

    public override void Paint(int rx, int ry, Graphics gview)
    {
      string str = my_draw;

      if (str.Length > 0)
      {
        Color color = Parent.Parent.ColorOfData;
        SolidBrush solid = new SolidBrush(color);

        // Converts points to pixels for the view's vertical resolution: 12 points at ry 96 gives
        // 16 pixels.
        float val = (float)font_size * ry / 72f;
        Font myfont = new Font(font_name, val, GraphicsUnit.Pixel);
        if (FixedLen > 0)
          FixLenPaint(FixedLen, rx, ry, gview, myfont, solid, str);
        else
        {
          int Ax, Ay;
          Ax = Area.Left * rx / 1440;
          // Area is in 1/1440 units: Left 2880 at rx 96 gives x 192.
          Ay = Area.Top * ry / 1440;
          gview.DrawString(str, myfont, solid, Ax, Ay);
        }
        myfont.Dispose();
        solid.Dispose();
      }
    }

    public override bool InputOn(int rx, int ry, Control parent, int cx, int cy)
    {
      bool result = false;

      //fire the entry script
      object rtn = Parent.Parent.DoScript(OnEntry, "Entry for data " + Name);
      // The form is cleaned whatever the entry script returned.
      Parent.Parent.Clean();

      if (rtn is bool)
        if ((bool)rtn == true)
          result = true; // scripter nixed the entry
        else
        {
          // create a tag to remember undo text
          InputTag tag = new InputTag();
          tag.UndoText = Text;
          tag.rx = rx;
          tag.ry = ry;

          // stretch the text area slightly
          int more = 2;
          // The box starts 2 pixels up and left and grows by 4 in each direction: Area.Width 1440
          // at rx 96 gives 100 pixels.
          cx = cx - more; cy = cy - more;
          int w = Area.Width * rx / 1440 + (more * 2);
          int h = Area.Height * ry / 1440 + (more * 2);

          // create the input control
          TextBox input = new TextBox();
          input.Name = "input";
          input.Tag = tag;
          input.Location = new System.Drawing.Point(cx, cy);
          input.Size = new System.Drawing.Size(w, h);
          input.AutoSize = false;
          input.Multiline = false;
          input.TabStop = false;
          input.WordWrap = false;
          // The caret is placed after the last character.
          InputSetup(input, font_name, font_size, my_text, my_text.Length);

          // setup a changed event handler
          input.TextChanged += new EventHandler(InputChange);

          // the input draws itself
          parent.Controls.Add(input);
          input.BringToFront();
          input.Show();
          input.Focus();
        }

      return result;
    }

    public override bool InputOff(Control input, bool cancel)
    {
      bool result = false;

      TextBox my_input = (TextBox)input;
      InputTag tag = (InputTag)my_input.Tag;

      if (!cancel)
      {
        string t = my_input.Text;

        // Empty text skips validation and clears the field. Non-empty invalid text shows a message
        // and sets result true, which skips InputDump and the exit script, so the box stays open.
        if (t.Length > 0 && Validate(t) == false)
        {
          MessageBox.Show("Invalid security code", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          result = true;
        }

        if (!result)
        {
          Text = t;

          // Text is already filtered here, so it is compared in its stored form against the text
          // saved when editing began.
          if (Text != tag.UndoText)
          {
            // fire the changed script
            object rtn = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
            if (rtn is bool)
              if ((bool)rtn == true)
              {
                result = true; // scripter nixed the entry

                // undo
                Text = tag.UndoText;
              }
              else
                Parent.Parent.Dirty = true;
            // The form is cleaned after the change script whatever it returned.
            Parent.Parent.Clean();
          }
        }
      }

      // On cancel, Text stays as it was and the box is still removed before the exit script fires.
      if (!result)
      {
        InputDump(my_input);

        // fire the exit script
        Parent.Parent.DoScript(OnExit, "Exit for data " + Name);
        Parent.Parent.Clean();
      }

      return result;
    }

    // internals

    protected override void Design()
    {
      string e_in = my_text;
      // A caret of -1 turns off caret mapping, so Process puts c_out at the end.
      int c_in = -1;
      string e_out = string.Empty;                  // unused
      int c_out = 0;                             // unused
      Process(e_in, c_in, Area.Width, Area.Height, font_name, ref font_size, ref e_out, ref c_out, ref my_draw, ref my_text);
    }

    /// <summary>
    /// Per-editor state kept in TextBox.Tag: the text to restore on a veto, the last font size
    /// applied, the last filtered text and caret, and the resolution used to scale the font.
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
        rx = 0; ry = 0;
      }
    }

    bool Process(
      string e_in,
      int c_in,
      int xmax,
      int ymax,
      string fname,
      ref int fsize,
      ref string e_out,
      ref int c_out,
      ref string draw,
      ref string text)
    {
      e_out = string.Empty;
      c_out = -1;

      // parse numbers into the output
      int len = e_in.Length;
      for (int i = 0; i < len; i++)
      {
        bool take = false;

        char code = e_in[i];
        switch (code)
        {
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
            take = true;
            break;
        }

        if (take == true)
        {
          if ((c_out == -1) && (c_in != -1))
            if (c_in <= i)
              c_out = e_out.Length;

          e_out = e_out + code;
        }
      }

      // better have something
      if (c_out == -1)
        c_out = e_out.Length;

      // make the display
      draw = CreditCardSecurity.Display(e_out);

      // make the final text
      text = e_out;

      // scale so security code will fit in the field area, assume center alignment
      bool wide;
      Bitmap bmp;
      Graphics gfx;
      float fval;
      Font font;
      Size sizein, sizedraw, sizetext;
      int width, height;

      wide = false;
      bmp = new Bitmap(1, 1);
      gfx = Graphics.FromImage(bmp);

      // Starts at font_size_max and steps down by one until the widest and tallest of the three
      // measured strings fit xmax and ymax. It stops at font_size_min and returns true if even
      // that size is too big.
      fsize = font_size_max;
      do
      {
        wide = false;

        // Points to pixels at 96 per inch: 12 gives 16 pixels before the 1.05 factor.
        fval = (float)fsize * 96 / 72;
        fval *= 1.05f; // cause .NET measuring is wrong
        font = new Font(fname, fval, GraphicsUnit.Pixel);

        sizein = gfx.MeasureString(e_out, font, 0, StringFormat.GenericTypographic).ToSize();
        sizedraw = gfx.MeasureString(draw, font, 0, StringFormat.GenericTypographic).ToSize();
        sizetext = gfx.MeasureString(text, font, 0, StringFormat.GenericTypographic).ToSize();

        // Pixels are converted back to 1/1440 units to compare with the area: 48 pixels gives 720.
        width = (Math.Max(sizein.Width, Math.Max(sizedraw.Width, sizetext.Width))) * 1440 / 96;
        height = (Math.Max(sizein.Height, Math.Max(sizedraw.Height, sizetext.Height))) * 1440 / 96;

        if ((width > xmax) || (height > ymax))
          wide = true;

        font.Dispose();

        if (wide == true)
        {
          if (fsize == font_size_min)
            break;
          fsize--;
        }
      } while (wide == true);

      gfx.Dispose();
      bmp.Dispose();
      return wide;
    }

    void InputSetup(
      TextBox input,
      string fname,
      int fsize,
      string edit,
      int caret)
    {
      // recreate the font if a new size is in place
      InputTag tag = (InputTag)input.Tag;
      // The font is rebuilt only when the size changes.
      if (tag.LastFSize != fsize)
      {
        tag.LastFSize = fsize;
        float fval = (float)fsize * tag.ry / 72;
        input.Font = new Font(fname, fval, GraphicsUnit.Pixel);
      }

      // save the text for future
      tag.LastEdit = edit;
      // LastEdit is set before input.Text, so the TextChanged this assignment raises sees matching
      // text and stops.
      tag.LastCaret = caret;
      input.Text = edit;
      input.Select(caret, 0);
    }

    bool Validate(string t)
    {
      bool good = false;

      // Empty text is never valid, so an empty required field reports a Status.
      if (t.Length > 0 && CreditCardSecurity.CanParse(t) == true)
      {
        // With a link, the code is valid only if a sibling card field with that name accepts it
        // for its TypeCode. If no such sibling exists, the code is invalid.
        if (LinkToNum.Length > 0)
        {
          int count = Parent.List.Count;
          for (int i = 0; i < count; i++)
          {
            IFormsData data = (IFormsData)Parent.List[i];
            if (data is IFormsDataCCNumber)
            {
              IFormsDataCCNumber card = (IFormsDataCCNumber)data;

              if (string.Compare(card.Name, LinkToNum, true) == 0)
                if (CreditCardSecurity.IsValid(t, card.TypeCode) == true)
                  good = true;
            }
          }
        }
        else
          good = true;
      }

      return good;
    }

    // events

    private void InputChange(System.Object sender, EventArgs e)
    {
      TextBox input = (TextBox)sender;
      InputTag tag = (InputTag)input.Tag;

      // Skips events raised by InputSetup's own assignment, which would otherwise recurse.
      if (tag.LastEdit != input.Text)
      {
        string e_in = input.Text;
        int c_in = input.SelectionStart;
        string fname = font_name;
        int fsize = font_size_max;
        string e_out = string.Empty;
        int c_out = 0;
        string draw = string.Empty;
        string text = string.Empty;

        // If the digits cannot fit even at the minimum size, the edit is undone by restoring the
        // last text, caret and size. Otherwise the box shows the filtered digits: typing "x" into
        // "12" with the caret at 3 gives "12" with the caret at 2.
        if (Process(e_in, c_in, Area.Width, Area.Height, fname, ref fsize, ref e_out, ref c_out, ref draw, ref text) == true)
          InputSetup(input, fname, tag.LastFSize, tag.LastEdit, tag.LastCaret);
        else
          InputSetup(input, fname, fsize, e_out, c_out);
      }
    }

  }

}
