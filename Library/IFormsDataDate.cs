/*
 * Models a date field on a form: an optional date that can be clamped to a fixed or day-based
 * lower and upper limit, shown with a mask picked by Style. The date reaches the field through the
 * Value and Valid properties, PropSet, file and XML loading, Import, or an on-screen CtrlDate
 * editor opened by InputOn and closed by InputOff. PropSet and InputOff compare the old and new
 * state, run the OnChange script, and undo the change when the script returns true; otherwise they
 * set Parent.Parent.Dirty. Design picks the largest font that fits a sample date into Area, and
 * ToCanvas, Paint and the editor use that size.
 */
namespace Library
{
  using System;
  using System.Windows.Forms;
  using System.Drawing;
  using System.Xml;
  using System.IO;
  using System.Text;
  using System.Globalization;

  public class IFormsDataDate : IFormsData
  {
    /// <summary>
    /// Script bodies; the Scripts getter wraps each non-blank one in a Sub named after the field.
    /// </summary>
    public string OnEntry;
    public string OnExit;
    public string OnChange;
    /// <summary>
    /// When above zero, drawing is routed through the FixLen helpers of the base class; it is
    /// written to file as Int16.
    /// </summary>
    public int    FixedLen;
    /// <summary>
    /// Only stored, copied and serialized by this class.
    /// </summary>
    public string FromSig;

    private int      my_style;
    /// <summary>
    /// Both patterns are read from the current culture once, in the constructor, so later culture
    /// changes do not affect this field.
    /// </summary>
    private string   sys_short;
    private string   sys_long;
    private string   my_format;
    /// <summary>
    /// Limit kind: 0 none, 1 the fixed date in my_min, 2 today. With 2, Value clamps to my_min,
    /// which the MinTest setter set to the day it ran, while InputOff compares with the current
    /// day.
    /// </summary>
    private int      my_min_test;
    private int      my_max_test;
    private DateTime my_min;
    private DateTime my_max;

    /// <summary>
    /// When my_valid is false the field holds no date and my_value is reset to today.
    /// </summary>
    private bool     my_valid;
    private DateTime my_value;

    /// <summary>
    /// Point size chosen by SetFontSize; 0 until Design has run.
    /// </summary>
    private int font_size;

    public IFormsDataDate() : base()
    {
      OnEntry  = String.Empty;
      OnExit   = String.Empty;
      OnChange = String.Empty;
      FixedLen = 0;
      FromSig  = String.Empty;

      my_style   = 0;
      sys_short  = DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
      sys_long   = DateTimeFormatInfo.CurrentInfo.LongDatePattern;
      my_format  = String.Empty;
      my_min_test   = 0;
      my_max_test   = 0;
      my_min   = DateTime.Today;
      my_max   = DateTime.Today;

      my_valid = false;
      my_value = DateTime.Today;

      font_size  = 0;
    }

    /// <summary>
    /// Appends the entry, exit and change Subs to the base scripts, skipping whitespace-only
    /// bodies. For Name "Due" and OnExit "x" it adds "\r\n\r\nSub Due_Exit
    /// {}\r\nx\r\nEndSub\r\n".
    /// </summary>
    public override string Scripts
    {
      get
      {
        string s;

        s = base.Scripts;

        string entry;
        if(OnEntry.Trim().Length != 0)
          entry = "\r\n\r\nSub "+Name+"_Entry  {}\r\n"+OnEntry+"\r\nEndSub\r\n";
        else
          entry = String.Empty;

        string exit;
        if(OnExit.Trim().Length != 0)
          exit = "\r\n\r\nSub "+Name+"_Exit   {}\r\n"+OnExit+"\r\nEndSub\r\n";
        else
          exit = String.Empty;

        string change;
        if(OnChange.Trim().Length != 0)
          change = "\r\n\r\nSub "+Name+"_Change {}\r\n"+OnChange+"\r\nEndSub\r\n";
        else
          change = String.Empty;

        s = s+entry+exit+change;

        return s;
      }
    }

    public override string Status
    {
      get
      {
        string s;

        s = String.Empty;
        // A message appears only for a visible, enabled, required field that holds no date.
        if(Visible && Enable && Require && (!Valid))
          s = "Enter the "+Title;

        return s;
      }
    }

    public int Style
    {
      // 0 .. system short date
      // 1 .. system long date
      // 2 .. my_format
      get
      {
        return my_style;
      }
      // Values outside 0..2 throw before anything changes; a valid value refits the font, because
      // the mask may change the text width.
      set
      {
        switch(value)
        {
          case 0:
          case 1:
          case 2:
            my_style = value;
            break;
          default:
            throw new Exception("Invalid \"Style\" for "+Type+"\""+Name+"\"");
        }
        Design();
      }
    }

    public string Format
    {
      get
      {
        return my_format;
      }
      set
      {
        my_format = value;
        // Only a field that uses the custom format needs its font refitted.
        if(my_style == 2)
          Design();
      }
    }

    public int MinTest
    {
      get
      {
        return my_min_test;
      }
      // Resets my_min to today, so MinTest must be set before Min; FileIn and Import keep that
      // order.
      set
      {
        switch(value)
        {
          case 0:
          case 1:
          case 2:
            my_min_test = value;
            break;
          default:
            throw new Exception("Invalid \"MinTest\" for "+Type+"\""+Name+"\"");
        }
        my_min = DateTime.Today;
      }
    }

    public int MaxTest
    {
      get
      {
        return my_max_test;
      }
      set
      {
        switch(value)
        {
          case 0:
          case 1:
          case 2:
            my_max_test = value;
            break;
          default:
            throw new Exception("Invalid \"MaxTest\" for "+Type+"\""+Name+"\"");
        }
        my_max = DateTime.Today;
      }
    }

    public DateTime Min
    {
      get
      {
        return my_min;
      }
      // Setting a date also switches the limit kind to the fixed date. The stored date is not
      // clamped here; the Value getter clamps it.
      set
      {
        my_min      = value;
        my_min_test = 1;
      }
    }
    public DateTime Max
    {
      get
      {
        return my_max;
      }
      set
      {
        my_max      = value;
        my_max_test = 1;
      }
    }

    public bool Valid
    {
      get
      {
        return my_valid;
      }
      set
      {
        my_valid = value;
        if(!my_valid)
          my_value = DateTime.Today;
      }
    }

    /// <summary>
    /// The getter clamps the stored date to the active limits, so after a limit moves the stored
    /// date can lie outside them while reads still stay inside. For example, a stored date three
    /// days before Min reads as Min. The setter clamps the same way and also marks the field valid.
    /// </summary>
    public DateTime Value
    {
      get
      {
        DateTime dt;

        dt = my_value;
        if((my_min_test > 0) && (dt < my_min))
          dt = my_min;
        if((my_max_test > 0) && (dt > my_max))
          dt = my_max;

        return dt;
      }
      set
      {
        DateTime dt;

        dt = value;
        if((my_min_test > 0) && (dt < my_min))
          dt = my_min;
        if((my_max_test > 0) && (dt > my_max))
          dt = my_max;

        my_value = dt;
        my_valid = true;
      }
    }

    /// <summary>
    /// Empty when Style is 2 and Format is empty; ToCanvas and Paint then draw nothing.
    /// </summary>
    private string my_mask
    {
      get
      {
        string s;

        s = String.Empty;
        switch(my_style)
        {
          case 0:
            s = sys_short;
            break;
          case 1:
            s = sys_long;
            break;
          case 2:
            s = my_format;
            break;
        }
        return s;
      }
    }

    public override string Type
    {
      get
      {
        return "Date";
      }
    }

    public override int Mode
    {
      get
      {
        return 2;
      }
    }

    /// <summary>
    /// Formats the clamped Value even when Valid is false; the stored date is then the day validity
    /// was cleared, or the day the object was built.
    /// </summary>
    public override string ToString()
    {
      return Value.ToString(my_mask);
    }

    /// <summary>
    /// Layout after the base data: version byte 2, three Int32-prefixed UTF-8 scripts, FixedLen as
    /// Int16, Style byte, Int16-prefixed Format, each limit kind byte followed by its date only for
    /// kind 1, a 0xFF or 0x00 validity byte followed by the date when valid, and an Int32-prefixed
    /// FromSig. FileIn reads the same order.
    /// </summary>
    public override void FileOut(FileStream f)
    {
      UTF8Encoding  utf_out;
      byte[]        utf_data;
      int           utf_dim;

      base.FileOut(f);

      utf_out = new UTF8Encoding();
      ByteStream.PutByte(f,(byte)2);

      utf_data = utf_out.GetBytes(OnEntry);
      utf_dim  = utf_data.Length;
      ByteStream.PutInt32(f,utf_dim);
      f.Write(utf_data,0,utf_dim);
      utf_data = utf_out.GetBytes(OnExit);
      utf_dim  = utf_data.Length;
      ByteStream.PutInt32(f,utf_dim);
      f.Write(utf_data,0,utf_dim);
      utf_data = utf_out.GetBytes(OnChange);
      utf_dim  = utf_data.Length;
      ByteStream.PutInt32(f,utf_dim);
      f.Write(utf_data,0,utf_dim);

      ByteStream.PutInt16(f,(short)FixedLen);

      ByteStream.PutByte(f,(byte)Style);
      utf_data = utf_out.GetBytes(Format);
      utf_dim  = utf_data.Length;
      ByteStream.PutInt16(f,(short)utf_dim);
      f.Write(utf_data,0,utf_dim);

      ByteStream.PutByte(f,(byte)MinTest);
      if(MinTest == 1)
        ByteStream.PutDateTime(f,Min);
      ByteStream.PutByte(f,(byte)MaxTest);
      if(MaxTest == 1)
        ByteStream.PutDateTime(f,Max);

      if(Valid)
      {
        ByteStream.PutByte(f,0xFF);
        ByteStream.PutDateTime(f,Value);
      }
      else
        ByteStream.PutByte(f,0x00);

      utf_data = utf_out.GetBytes(FromSig);
      utf_dim  = utf_data.Length;
      ByteStream.PutInt32(f,utf_dim);
      f.Write(utf_data,0,utf_dim);
    }

    /// <summary>
    /// The version byte gates fields: FixedLen and Format are read only when it is above 1, and
    /// FromSig only when it is above 0.
    /// </summary>
    public override void FileIn(FileStream f)
    {
      UTF8Encoding utf_in;
      byte[]       utf_data;
      int          utf_dim;

      base.FileIn(f);

      utf_in     = new UTF8Encoding();
      int mode   = ByteStream.GetByte(f);

      utf_dim  = ByteStream.GetInt32(f);
      utf_data = new byte[utf_dim];
      f.Read(utf_data,0,utf_dim);
      OnEntry = utf_in.GetString(utf_data,0,utf_dim);
      utf_dim  = ByteStream.GetInt32(f);
      utf_data = new byte[utf_dim];
      f.Read(utf_data,0,utf_dim);
      OnExit = utf_in.GetString(utf_data,0,utf_dim);
      utf_dim  = ByteStream.GetInt32(f);
      utf_data = new byte[utf_dim];
      f.Read(utf_data,0,utf_dim);
      OnChange = utf_in.GetString(utf_data,0,utf_dim);

      if(mode > 1)
      {
        FixedLen = ByteStream.GetInt16(f);
      }

      // Style throws on a byte above 2 and refits the font with the current Format; the Format
      // setter then refits again when Style is 2.
      Style    = ByteStream.GetByte(f);
      if(mode > 1)
      {
        utf_dim  = ByteStream.GetInt16(f);
        utf_data = new byte[utf_dim];
        f.Read(utf_data,0,utf_dim);
        Format   = utf_in.GetString(utf_data,0,utf_dim);
      }

      // MinTest resets the limit to today, so the fixed date is read after it.
      MinTest = ByteStream.GetByte(f);
      if(MinTest == 1)
        Min = ByteStream.GetDateTime(f);
      MaxTest = ByteStream.GetByte(f);
      if(MaxTest == 1)
        Max = ByteStream.GetDateTime(f);

      // Any nonzero byte counts as valid.
      if(ByteStream.GetByte(f) == 0)
        Valid = false;
      else
      {
        Valid = true;
        // Value clamps against the limits loaded just above.
        Value = ByteStream.GetDateTime(f);
      }

      if(mode > 0)
      {
        utf_dim  = ByteStream.GetInt32(f);
        utf_data = new byte[utf_dim];
        f.Read(utf_data,0,utf_dim);
        FromSig = utf_in.GetString(utf_data,0,utf_dim);
      }
    }

    /// <summary>
    /// Dates are written with DateTime.ToString in the current culture; only fixed limits and a
    /// valid date are written.
    /// </summary>
    public override void DataOut(XmlElement e)
    {
      base.DataOut(e);

      if(MinTest == 1)
        e.SetAttribute("Min",Min.ToString());
      if(MaxTest == 1)
        e.SetAttribute("Max",Max.ToString());

      e.SetAttribute("Valid",Valid.ToString());
      if(Valid)
        e.SetAttribute("Value",Value.ToString());
    }

    public override void DataIn(XmlElement e)
    {
      base.DataIn(e);
      // Limits are loaded only for fields whose limit kind is already fixed; the XML cannot change
      // the limit kind.
      if((MinTest == 1) && e.HasAttribute("Min"))
          Min = ToDateTime(e.GetAttribute("Min"));
      if((MaxTest == 1) && e.HasAttribute("Max"))
          Max = ToDateTime(e.GetAttribute("Max"));

      if(e.HasAttribute("Valid"))
        Valid = ToBoolean(e.GetAttribute("Valid"));
      // Checked after the optional Valid attribute, so a Value is applied only when the element
      // marks the field valid, or when it has no Valid attribute and the field was already valid.
      if(Valid && e.HasAttribute("Value"))
        Value = ToDateTime(e.GetAttribute("Value"));
    }

    public override object PropGet(string n)
    {
      object d;

      d = null;
      // Names are trimmed and case-insensitive; unknown names go to the base class.
      switch(n.Trim().ToUpper())
      {
        case "MIN":
          d = Min;
          break;
        case "MAX":
          d = Max;
          break;
        case "VALID":
          d = Valid;
          break;
        case "VALUE":
          d = Value;
          break;
        default:
          d = base.PropGet(n);
          break;
      }
      return d;
    }

    // A new Min or Max can move the date; the getter already clamps to the new limit, so the
    // date is compared with its value under the old limit. The change script then runs and can
    // veto it: false is returned and the caller restores the limit.
    private bool LimitChange(DateTime dt)
    {
      object o;

      if(Value != dt)
      {
        o = Parent.Parent.DoScript(OnChange,"Change for data "+Name);
        // A true result from the change script vetoes the new limit.
        if((o is Boolean) && (Boolean)o)
          return false;
        // Writes the clamped date back to storage, so the stored date matches the new limit.
        if(Valid)
          Value = Value;
        Parent.Parent.Dirty = true;
      }
      return true;
    }

    /// <summary>
    /// Returns true when the property is accepted and false when the change script vetoes it. A
    /// null Min or Max means today and a null Valid means false, while a wrongly typed value
    /// throws.
    /// </summary>
    public override bool PropSet(string n,object data)
    {
      bool     b;
      string   e;
      int      bo;
      DateTime dto;
      int      i;
      DateTime dti;
      bool     bi;
      DateTime dti1;
      bool     change;
      object   o;
      bool     v;
      DateTime dt;
      bool     chg;
      object   cho;

      b = false;
      e = "Property \""+n.Trim()+"\"";

      switch(n.Trim().ToUpper())
      {
        case "MIN":
          if(data == null)
            data = DateTime.Today;
          if(data is DateTime)
          {
            b = true;
            bo = MinTest;
            dto = Min;
            // Captured before the limit moves, so LimitChange can see whether the clamped date
            // shifts. For example, a date D with a new Min of D plus five days reads as D plus
            // five, so the script runs.
            dt = Value;
            Min = (DateTime)data;
            // A field without a date has nothing that a new limit could move.
            if(Valid)
            {
              b = LimitChange(dt);
              if(!b)
              {
                // Restoring the old kind resets the limit to today; the old date is put back only
                // for kind 1, since the Min setter would force kind 1.
                MinTest = bo;
                if(MinTest == 1)
                  Min = dto;
              }
            }
          }
          else
            throw new Exception(e+" type mismatch");
          break;

        case "MAX":
          if(data == null)
            data = DateTime.Today;
          if(data is DateTime)
          {
            b = true;
            i = MaxTest;
            dti = Max;
            dt = Value;
            Max = (DateTime)data;
            if(Valid)
            {
              b = LimitChange(dt);
              if(!b)
              {
                MaxTest = i;
                if(MaxTest == 1)
                  Max = dti;
              }
            }
          }
          else
            throw new Exception(e+" type mismatch");
          break;

        case "VALID":
          if(data == null)
            data = false;
          if(data is Boolean)
          {
            b = true;
            bi = Valid;
            // Today stands in for the previous date when the field held none.
            dti1 = DateTime.Today;
            if(Valid)
              dti1 = Value;
            Valid = (Boolean)data;

            change = false;
            // A change is a flip of validity, or, when the field stays valid, a different date.
            if(Valid != bi)
              change = true;
            else if(Valid)
            {
              if(Value != dti1)
                change = true;
            }
            if(change)
            {
              o = Parent.Parent.DoScript(OnChange,"Change for data "+Name);
              if((o is Boolean) && (Boolean)o)
              {
                // On veto the earlier validity and date are restored and false is returned.
                Valid = bi;
                if(Valid)
                  Value = dti1;
                b = false;
              }
              else
                Parent.Parent.Dirty = true;
            }
          }
          else
            throw new Exception(e+" type mismatch");
          break;

        case "VALUE":
          if(data == null)
            b = PropSet("Valid",false);
          else if(data is DateTime)
          {
            b = true;
            v = Valid;
            dt = DateTime.Today;
            if(Valid)
              dt = Value;
            // Clamps to the limits and marks the field valid, so a field without a date becomes
            // valid here.
            Value = (DateTime)data;

            chg = false;
            if(Valid != v)
              chg = true;
            else if(Valid)
            {
              if(Value != dt)
                chg = true;
            }
            if(chg)
            {
              cho = Parent.Parent.DoScript(OnChange,"Change for data "+Name);
              if((cho is Boolean) && (Boolean)cho)
              {
                Valid = v;
                if(Valid)
                  Value = dt;
                b = false;
              }
              else
                Parent.Parent.Dirty = true;
            }
          }
          else
            throw new Exception(e+" type mismatch");
          break;

        default:
          b = base.PropSet(n,data);
          break;
      }
      return b;
    }

    /// <summary>
    /// The data must be an IFormsDataDate, or the cast throws. Style comes before Format, and each
    /// limit kind before its date, for the same reasons as in FileIn.
    /// </summary>
    public override void Import(object data)
    {
      base.Import(data);
      IFormsDataDate datum;
      datum    = (IFormsDataDate)data;
      OnEntry  = String.Copy(datum.OnEntry);
      OnExit   = String.Copy(datum.OnExit);
      OnChange = String.Copy(datum.OnChange);
      FixedLen = datum.FixedLen;
      Style    = datum.Style;
      Format   = String.Copy(datum.Format);
      MinTest   = datum.MinTest;
      if(MinTest == 1)
        Min    = datum.Min;
      MaxTest   = datum.MaxTest;
      if(MaxTest == 1)
        Max    = datum.Max;
      Valid    = datum.Valid;
      if(Valid)
        Value  = datum.Value;
      FromSig  = String.Copy(datum.FromSig);
    }

    /// <summary>
    /// Draws nothing when there is no date or the mask is empty. The font size is set before the
    /// FixedLen branch, so both paths use it.
    /// </summary>
    public override void ToCanvas(Canvas c)
    {
      if(!Valid)
        return;

      string  data_string;
      int     x;
      int     y;

      if(my_mask.Length == 0)
        return;

      data_string = Value.ToString(my_mask);

      c.FontSize = font_size;
      if(FixedLen > 0)
      {
        FixLenCanvas(FixedLen,c,data_string);
        return;
      }

      x = my_area.Left;
      y = my_area.Top;
      c.CursorX = x;
      c.CursorY = y;
      c.PutText(data_string);
    }

    /// <summary>
    /// Draws only in design mode, for a marked field with a fixed length.
    /// </summary>
    public override void Show(int rx,int ry,System.Drawing.Graphics gview,bool mark)
    {
      if(!Parent.Parent.Design)
        return;
      if(!mark)
        return;
      if(FixedLen == 0)
        return;

      FixLenShow(FixedLen,rx,ry,gview);
    }

    public override void Paint(int rx,int ry,System.Drawing.Graphics gview)
    {
      if(!Valid)
        return;

      string        data_string;
      Color         color;
      SolidBrush    brush;
      float         size;
      System.Drawing.Font font;
      int           x;
      int           y;

      if(my_mask.Length == 0)
        return;

      data_string = Value.ToString(my_mask);

      color  = Parent.Parent.ColorOfData;
      brush  = new SolidBrush(color);
      // Converts points to pixels with ry; for example, 10 points at an ry of 96 gives about 13.3
      // pixels.
      size   = font_size * ry / 72.0f;
      font   = new System.Drawing.Font(font_name,size,GraphicsUnit.Pixel);

      if(FixedLen > 0)
      {
        FixLenPaint(FixedLen,rx,ry,gview,font,brush,data_string);
        font.Dispose();
        brush.Dispose();
        return;
      }

      // Area is scaled to pixels by rx/twips and ry/twips.
      x = Area.Left * rx / twips;
      y = Area.Top  * ry / twips;
      gview.DrawString(data_string,font,brush,x,y);

      font.Dispose();
      brush.Dispose();
    }

    /// <summary>
    /// Holds the validity and date from before editing, so InputOff can detect a change and undo it
    /// on veto.
    /// </summary>
    protected class InputTag
    {
      public bool      UndoValid;
      public DateTime  UndoValue;
      public InputTag()
      {
        UndoValid = false;
        UndoValue = DateTime.Today;
      }
    }

    /// <summary>
    /// When the entry script returns true, the method returns true and creates no editor. Otherwise
    /// it places a CtrlDate over the field, shifted two pixels up and left and sized to Area plus a
    /// scrollbar width and a 4-pixel border.
    /// </summary>
    public override bool InputOn(int rx,int ry,Control parent,int cx,int cy)
    {
      bool retval = false;

      object script_result = Parent.Parent.DoScript(OnEntry,"Entry for data "+Name);
      Parent.Parent.Clean();
      if((script_result is Boolean) && (Boolean)script_result)
      {
        retval = true;
      }
      else
      {
        InputTag tag;

        tag = new InputTag();
        tag.UndoValid = Valid;
        if(Valid)
          tag.UndoValue = Value;

        int  bw;
        int  ix, iy;
        int  iw, ih;

        bw  = SystemInformation.VerticalScrollBarWidth;
        cx -= 2;
        cy -= 2;
        ix  = Area.Width  * rx / twips;
        iy  = Area.Height * ry / twips;
        iw  = ix + bw + 4;
        ih  = iy + 4;

        CtrlDate input = new CtrlDate();
        input.Name = "input";
        input.Tag  = tag;
        input.Location = new Point(cx,cy);
        input.Size     = new Size(iw,ih);
        input.TextDate.TabStop = false;
        float size = font_size * ry / 72.0f;
        input.Font = new System.Drawing.Font(font_name,size,GraphicsUnit.Pixel);
        input.CustomFormat = my_mask;
        input.AllowNull    = true;
        // An empty editor stands for a field without a date.
        input.NullValue    = !Valid;
        if(Valid)
          input.Value      = Value;
        parent.Controls.Add(input);
        input.BringToFront();
        input.Show();

        input.TextDate.Focus();
      }

      return retval;
    }

    /// <summary>
    /// Returns true when input is rejected, by a range error or by a change-script veto, and then
    /// skips InputDump and the exit script. With cancel set, the entry is neither checked nor
    /// stored.
    /// </summary>
    public override bool InputOff(Control input,bool cancel)
    {
      bool retval = false;
      CtrlDate ip = (CtrlDate)input;
      InputTag tag = (InputTag)ip.Tag;

      if(!cancel)
      {
        ip.Text = ip.Text;      // so Value is right when you get it

        if(!ip.NullValue)
        {
          DateTime dt = ip.Value;
          try
          {
            // The limits are enforced here with a message, unlike the silent clamp in Value; kind
            // 2 compares with the current day.
            switch(my_min_test)
            {
              case 1:
                if(dt < Min)
                  throw new Exception("Enter a date greater than or equal to "+Min.ToString()+".");
                break;
              case 2:
                if(dt < DateTime.Today)
                  throw new Exception("Enter a date greater than or equal to today.");
                break;
            }
            switch(my_max_test)
            {
              case 1:
                if(dt > Max)
                  throw new Exception("Enter a date less than or equal to "+Max.ToString()+".");
                break;
              case 2:
                if(dt > DateTime.Today)
                  throw new Exception("Enter a date less than or equal to today.");
                break;
            }
          }
          catch(Exception e)
          {
            MessageBox.Show(e.Message,"Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
            retval = true;
          }
        }

        if(!retval)
        {
          // Validity is set first; the Value setter then stores the clamped date and marks the
          // field valid again.
          Valid = !ip.NullValue;
          if(Valid)
            Value = ip.Value;

          bool change = false;
          if(Valid != tag.UndoValid)
            change = true;
          else if(Valid)
          {
            if(Value != tag.UndoValue)
              change = true;
          }
          if(change)
          {
            object script_result = Parent.Parent.DoScript(OnChange,"Change for data "+Name);
            // A veto restores the state captured in the tag and keeps the input open by returning
            // true.
            if((script_result is Boolean) && (Boolean)script_result)
            {
              retval = true;
              Valid = tag.UndoValid;
              if(Valid)
                Value = tag.UndoValue;
            }
            else
              Parent.Parent.Dirty = true;
            Parent.Parent.Clean();
          }
        }
      }

      if(!retval)
      {
        InputDump(ip);
        Parent.Parent.DoScript(OnExit,"Exit for data "+Name);
        Parent.Parent.Clean();
      }

      return retval;
    }

    /// <summary>
    /// The sample date has a two-digit day and month, so numeric masks are measured at full width.
    /// The fit result of SetFontSize is ignored.
    /// </summary>
    protected override void Design()
    {
      DateTime dt = new DateTime(2000,12,20);
      SetFontSize(dt.ToString(my_mask));
    }
    /// <summary>
    /// Starts at font_size_max and lowers the size one point at a time until the text, measured at
    /// 96 DPI with 5% extra and converted by twips/96, fits inside Area. It stops at font_size_min
    /// and returns true when even that size does not fit.
    /// </summary>
    private bool SetFontSize(string t)
    {
      bool fail = true;
      Bitmap bmap = new Bitmap(1,1);
      Graphics gview = Graphics.FromImage(bmap);

      font_size = font_size_max;

      do
      {
        float size = font_size * 96 / 72.0f;
        size *= 1.05f;
        System.Drawing.Font font = new System.Drawing.Font(font_name,size,GraphicsUnit.Pixel);
        Size siz = gview.MeasureString(t,font,0,StringFormat.GenericTypographic).ToSize();
        int w = siz.Width  * twips / 96;
        int h = siz.Height * twips / 96;
        font.Dispose();

        if((w > Area.Width) || (h > Area.Height))
        {
          if(font_size == font_size_min)
            break;
          else
            font_size--;
        }
        else
          fail = false;

      } while(fail);

      gview.Dispose();
      bmap.Dispose();

      return fail;
    }
  }
}
