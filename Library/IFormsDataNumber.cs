/*
 * Implements a numeric form field: a decimal value kept inside a Min..Max range, a valid flag that
 * means "has a value", a display style and a count of fraction digits. The Style, Precision, Min,
 * Max, Valid and Value setters each call Design, which runs Process to build the edit text and the
 * formatted display text and to pick the largest font size that fits the field's Area. The field
 * is saved to a binary stream by FileOut and FileIn, or to XML by DataOut and DataIn, and scripts
 * reach it through PropGet and PropSet. Editing runs through InputOn, then InputChange on each
 * keystroke, then InputOff. Any change of value runs the OnChange script, and a true result vetoes
 * and rolls it back; an accepted change updates linked text fields through ResolveText and sets
 * Parent.Parent.Dirty.
 */
using System;
using System.IO; 
using System.Text; 
using System.Xml;
using System.Globalization; 
using System.Windows.Forms; 
using System.Drawing; 
using System.Drawing.Drawing2D; 
using System.Drawing.Imaging; 
using System.Drawing.Text; 
namespace Library
{
   public class IFormsDataNumber : IFormsData
   {
      /// <summary>
      /// Script bodies that Scripts wraps into named Sub blocks and that InputOn, InputOff,
      /// RangeChange and PropSet run through Parent.Parent.DoScript.
      /// </summary>
      public string OnEntry; 
      public string OnExit; 
      public string OnChange; 
      /// <summary>
      /// When above zero, drawing goes through the FixLen helpers with this count; zero or less
      /// draws free text within the area.
      /// </summary>
      public int FixedLen; 
      /// <summary>
      /// Only the value 1 has an effect: it right-aligns the text on canvas, on screen and in the
      /// edit box. Any other value left-aligns.
      /// </summary>
      public int Justify; 
      /// <summary>
      /// Kept within 0..3 by the Style setter: 1 prefixes "$", 2 appends "%", 3 removes the ","
      /// group separators and 0 leaves the number as formatted.
      /// </summary>
      private int my_style; 
      /// <summary>
      /// Fraction digits that Process keeps while editing and that the "N" format shows; at zero or
      /// below, Process drops the decimal point and everything after it.
      /// </summary>
      private int my_precision; 
      /// <summary>
      /// The Min and Max setters keep my_min &lt;= my_max by dragging the other bound along.
      /// </summary>
      private decimal my_min; 
      private decimal my_max; 
      /// <summary>
      /// False means the field has no value; the Valid setter then also zeroes my_value.
      /// </summary>
      private bool my_valid; 
      /// <summary>
      /// Clamped when it is set, but the range can narrow afterwards, so the Value getter clamps it
      /// again on every read.
      /// </summary>
      private decimal my_value; 

      /// <summary>
      /// Per-edit state stored in TextBox.Tag. The Undo fields snapshot the value before the edit
      /// so InputOff can roll back; the Last fields hold the last accepted text, caret and font
      /// size so InputChange can undo a rejected keystroke; rx and ry are the scale used to size
      /// the font.
      /// </summary>
      protected class InputTag
      { 
         public bool UndoValid; 
         public decimal UndoValue; 
         public int LastFSize; 
         public string LastEdit; 
         public int LastCaret; 
         public int rx; 
         public int ry; 

         public InputTag()
         { 
            UndoValid = false; 
            UndoValue = 0; 
            LastFSize = 0; 
            LastEdit = string.Empty; 
            LastCaret = 0; 
            rx = 0; 
            ry = 0; 
         }
      }

      /// <summary>
      /// my_draw is the formatted display text (empty when invalid), my_edit the filtered raw text
      /// loaded into the edit box, my_caret its caret position, and font_size the size Process
      /// chose.
      /// </summary>
      private string my_draw; 
      private string my_edit; 
      private int my_caret; 
      private int font_size; 

      public IFormsDataNumber() : base()  
      {
         OnEntry = string.Empty; 
         OnExit = string.Empty; 
         OnChange = string.Empty; 
         FixedLen = 0; 
         Justify = 0; 
         my_style = 0; 
         my_precision = 0; 
         my_min = 0; 
         my_max = 0; 
         my_valid = false; 
         my_value = 0; 
         my_draw = string.Empty; 
         my_edit = string.Empty; 
         my_caret = 0; 
         font_size = 0; 
      }

//*************************************************************** property

      public override string Scripts  
      { 
         get
         {
            // Appends a Sub block for each handler that is not blank after the base scripts;
            // whitespace-only text adds nothing. For Name "Qty" and OnExit "x" the block added is
            // "\r\n\r\nSub Qty_Exit   {}\r\nx\r\nEndSub\r\n".
            string results; 
            string s1 = base.Scripts; 
            string s3; 

            if(OnEntry.Trim().Length != 0)
            { 
               s3 = "\r\n\r\nSub " + Name + "_Entry  {}\r\n" + OnEntry + "\r\nEndSub\r\n";
            }
            else
            { 
               s3 = string.Empty; 
            }

            string s4; 

            if(OnExit.Trim().Length != 0)
            { 
               s4 = "\r\n\r\nSub " + Name + "_Exit   {}\r\n" + OnExit + "\r\nEndSub\r\n";
            }
            else
            { 
               s4 = string.Empty; 
            }

            string s5; 

            if(OnChange.Trim().Length != 0)
            { 
               s5 = "\r\n\r\nSub " + Name + "_Change {}\r\n" + OnChange + "\r\nEndSub\r\n";
            }
            else
            { 
               s5 = string.Empty; 
            }

            results = s1 + s3 + s4 + s5;
            return results;
         }
      }

      public override string Status 
      { 
         get
         {
            string rs = string.Empty; 

            // A prompt is returned only when the field is visible, enabled, required and has no
            // value; otherwise the result is empty.
            if(Visible && Enable && Require && !Valid) 
            { 
               rs = "Enter the " + Title; 
            }

            return rs;
         }
      }

      public int Style 
      { 
         get
         { 
            return my_style; 
         }

         set
         {
            // An out-of-range style throws before anything is stored, so both the field and its
            // layout stay unchanged.
            switch(value)
            { 
               case 0: 
               case 1: 
               case 2: 
               case 3: 
                  my_style = value; 
                  break; 

               default: 
                  string em = "Invalid \"Style\" for " + Type + 
                     "\"" + Name + "\""; 
                  throw new Exception(em); 
            }

            Design(); 
         }
      }

      public int Precision 
      { 
         get
         { 
            return my_precision; 
         }

         set
         {
            // Any int is stored; Design then reformats with the new digit count.
            my_precision = value; 
            Design(); 
         }
      }

      public decimal Min 
      { 
         get
         { 
            return my_min; 
         }

         set
         {
            my_min = value; 

            // Raising Min above Max drags Max up with it: with Max 5, setting Min 10 leaves both
            // at 10.
            if(my_max < value) 
            { 
               my_max = value; 
            }

            Design(); 
         }
      }

      public decimal Max 
      { 
         get
         { 
            return my_max; 
         }

         set
         {
            // Lowering Max below Min drags Min down with it, the mirror of the Min setter.
            if(my_min > value) 
            { 
               my_min = value; 
            }

            my_max = value; 
            Design(); 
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

            // Setting Valid true does not restore an earlier value: after an earlier false the
            // stored value is 0, and with Min 5 the Value getter then reads 5.
            if(!my_valid) 
            { 
               my_value = 0; 
            }

            Design(); 
         }
      }

      public decimal Value 
      { 
         get
         { 
            decimal result = my_value; 

            // With my_value 50 and Max later lowered to 20, this returns 20 while my_value still
            // holds 50.
            if(result < my_min) 
            { 
               result = my_min; 
            }

            if(result > my_max) 
            { 
               result = my_max; 
            }

            return result; 
         }

         set
         {
            // Clamps and marks the field valid; with range 0..100, setting 150 stores 100.
            decimal n = value; 

            if(n < my_min) 
            { 
               n = my_min; 
            }

            if(n > my_max) 
            { 
               n = my_max; 
            }

            my_value = n; 
            my_valid = true; 
            Design(); 
         }
      }

      public override string Type 
      { 
         get
         { 
            return "Number"; 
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
      /// Returns the formatted display text, which is empty while the field has no value.
      /// </summary>
      public override string ToString() 
      {
         return my_draw; 
      }

      public override void FileOut(  System.IO.FileStream f) 
      {
         // The field's record follows the base record. It holds a version byte (1), three UTF-8
         // scripts each with an Int32 length, FixedLen as Int16, Justify, Style and Precision as
         // single bytes, then Min and Max. It ends with 255 and the value, or 0 when there is no
         // value. FileIn reads this same order.
         base.FileOut(f); 

         UTF8Encoding utf8 = new UTF8Encoding(); 
         ByteStream.PutByte(f, 1); 

         byte[] ba = utf8.GetBytes(OnEntry); 
         int n = ba.Length; 
         ByteStream.PutInt32(f, n);
         f.Write(ba, 0, n); 

         ba = utf8.GetBytes(OnExit); 
         n = ba.Length; 
         ByteStream.PutInt32(f, n);
         f.Write(ba, 0, n); 

         ba = utf8.GetBytes(OnChange); 
         n = ba.Length; 
         ByteStream.PutInt32(f, n);
         f.Write(ba, 0, n); 

         ByteStream.PutInt16(f, (short)FixedLen); 
         ByteStream.PutByte(f, (byte)Justify); 
         ByteStream.PutByte(f, (byte)Style); 
         ByteStream.PutByte(f, (byte)Precision); 
         ByteStream.PutDecimal(f, Min); 
         ByteStream.PutDecimal(f, Max); 

         if(Valid) 
         { 
            ByteStream.PutByte(f, 255); 
            ByteStream.PutDecimal(f, Value); 
         }
         else 
         { 
            ByteStream.PutByte(f, 0); 
         }
      }

      public override void FileIn(System.IO.FileStream f) 
      {
         base.FileIn(f); 

         UTF8Encoding utf8 = new UTF8Encoding(); 
         // Version 0 records lack FixedLen and Justify, which then keep their current values.
         int ver = ByteStream.GetByte(f); 
         // ReadLength checks each length before the buffer is allocated.
         int n = ReadLength(f); 
         byte[] ba = new byte[n]; 
         f.Read(ba, 0, n); 
         OnEntry = utf8.GetString(ba, 0, n); 
         n = ReadLength(f); 
         ba = new byte[n]; 
         f.Read(ba, 0, n); 
         OnExit = utf8.GetString(ba, 0, n); 
         n = ReadLength(f); 
         ba = new byte[n]; 
         f.Read(ba, 0, n); 
         OnChange = utf8.GetString(ba, 0, n); 

         if(ver > 0) 
         {
            FixedLen = (int)ByteStream.GetInt16(f); 
            Justify = (int)ByteStream.GetByte(f); 
         }

         // These go through the setters, so a style byte above 3 throws from the Style setter.
         Style = (int)ByteStream.GetByte(f); 
         Precision = (int)ByteStream.GetByte(f); 
         // Min is read before Max. For a stored pair with min <= max, the Max setter then restores
         // both bounds exactly.
         Min = ByteStream.GetDecimal(f); 
         Max = ByteStream.GetDecimal(f); 

         // Any nonzero flag byte counts as valid, and the stored value is then clamped by the
         // Value setter.
         if(ByteStream.GetByte(f) == 0) 
         { 
            Valid = false; 
         }
         else 
         { 
            Valid = true; 
            Value = ByteStream.GetDecimal(f); 
         }
      }

      public override void DataOut(XmlElement e) 
      {
         base.DataOut(e); 

         // The bounds and the flag are written with the current culture's ToString, and Value only
         // when the field is valid, matching what DataIn reads.
         e.SetAttribute("Min", Min.ToString()); 
         e.SetAttribute("Max", Max.ToString()); 
         e.SetAttribute("Valid", Valid.ToString()); 

         if(Valid) 
         {
            e.SetAttribute("Value", Value.ToString()); 
         }
      }

      public override void DataIn(XmlElement e) 
      {
         base.DataIn(e); 

         if(e.HasAttribute("Min")) 
         {
            Min = ToDecimal(e.GetAttribute("Min")); 
         }

         if(e.HasAttribute("Max")) 
         {
            Max = ToDecimal(e.GetAttribute("Max")); 
         }

         // An absent attribute leaves the current flag; Value is read only if the field is valid
         // after that.
         if(e.HasAttribute("Valid")) 
         {
            Valid = ToBoolean(e.GetAttribute("Valid")); 
         }

         if(Valid) 
         { 
            if(e.HasAttribute("Value")) 
            {
               Value = ToDecimal(e.GetAttribute("Value")); 
            }
         }
      }

      public override object PropGet(string n) 
      {
         object rv = null; 

         // The name is trimmed and matched without regard to case; Min, Max and Value come back
         // boxed as decimal, Valid as bool, and other names go to the base class.
         switch(n.Trim().ToUpper())
         { 
            case "MIN": 
               rv = Min; 
               break; 

            case "MAX": 
               rv = Max; 
               break; 

            case "VALID": 
               rv = Valid; 
               break; 

            case "VALUE": 
               rv = Value; 
               break; 

            default:
               rv = base.PropGet(n); 
               break; 
         }

         return rv; 
      }

      // A new Min or Max can move the value; the getter already clamps to the new range, so the
      // value is compared with its value under the old range. OnChange then runs and can veto it:
      // false is returned and the caller restores the bounds.
      private bool RangeChange(decimal oldvalue) 
      {
         if(Value != oldvalue) 
         { 
            object o1 = Parent.Parent.DoScript(OnChange, 
               "Change for data " + Name); 

            // A true result from OnChange is a veto; the caller must then restore the old bounds.
            if(o1 is bool && (bool)o1) 
            {
               return false; 
            }

            if(Valid) 
            {
               // Stores the clamped reading back into my_value so the stored value fits the new
               // range, and runs Design again for the new text.
               Value = Value; 
            }

            ResolveText(); 
            Parent.Parent.Dirty = true; 
         }

         return true; 
      }

      public override bool PropSet(string n, object data) 
      {
         // Returns true when the change is applied or nothing changed, and false when OnChange
         // vetoes it. A null argument means 0, or false for VALID. Only short, int, long, float,
         // double and decimal are accepted for the numeric names, and any other type throws.
         bool rc = false; 

         string pname = "Property \"" + n.Trim() + "\""; 

         switch(n.Trim().ToUpper())
         { 
            case "MIN": 
               if(data == null) 
               {
                  data = 0; 
               }

               if(data is short || data is int || data is long || 
                  data is float || data is double || data is decimal) 
               {
                  rc = true; 
                  decimal oldmin = Min; 
                  decimal oldmax = Max; 
                  decimal oldvalue = Value; 
                  Min = Convert.ToDecimal(data); 

                  // When the range changes and the clamp moves the value, OnChange runs and can
                  // veto it. On a veto, both bounds are restored. Max is restored only if Min had
                  // dragged it along.
                  if(Min != oldmin) 
                  { 
                     // An invalid field has no value for the new range to move, so OnChange runs
                     // only when the field is valid. Example: with range 0..100 and value 50,
                     // setting MIN to 60 moves the value to 60 and runs OnChange; on a veto, Min
                     // goes back to 0.
                     if(Valid) 
                     { 
                        rc = RangeChange(oldvalue); 

                        if(!rc) 
                        { 
                           Min = oldmin; 

                           if(Max != oldmax) 
                           { 
                              Max = oldmax; 
                           }
                        }
                     }
                  }
               }
               else 
               { 
                  throw new Exception(pname + " type mismatch"); 
               }

               break; 

            case "MAX": 
               if(data == null) 
               {
                  data = 0; 
               }

               if(data is short || data is int || data is long || 
                  data is float || data is double || data is decimal) 
               {
                  rc = true; 
                  decimal oldmin = Min; 
                  decimal oldmax = Max; 
                  decimal oldvalue = Value; 
                  Max = Convert.ToDecimal(data); 

                  // Mirror of the MIN case: on a veto Max is restored, and Min only if the new Max
                  // had dragged it down.
                  if(Max != oldmax) 
                  { 
                     if(Valid) 
                     { 
                        rc = RangeChange(oldvalue); 

                        if(!rc) 
                        { 
                           if(Min != oldmin)
                           {
                              Min = oldmin; 
                           }

                           Max = oldmax; 
                        }
                     }
                  }
               }
               else 
               { 
                  throw new Exception(pname + " type mismatch"); 
               }

               break; 

            case "VALID": 
               if(data == null) 
               {
                  data = false; 
               }

               if(data is bool) 
               {
                  rc = true; 
                  bool oldvalid = Valid; 
                  // The old value is kept only while the field was valid; a change is either a
                  // flip of the flag or, with the field valid before and after, a different value.
                  decimal oldvalue = 0; 

                  if(Valid) 
                  {
                     oldvalue = Value; 
                  }

                  Valid = (bool)data; 

                  bool yes = false; 

                  if(Valid != oldvalid) 
                  {
                     yes = true; 
                  }
                  else 
                  { 
                     if(Valid) 
                     {
                        if(Value != oldvalue) 
                        {
                           yes = true; 
                        }
                     }
                  }

                  if(yes) 
                  { 
                     object o1 = Parent.Parent.DoScript(OnChange, 
                        "Change for data " + Name); 

                     if(o1 is bool && (bool)o1) 
                     { 
                        // Restoring the flag first matters: restoring it to false also zeroes the
                        // stored value, and Value is set again only when the old state was valid.
                        Valid = oldvalid; 

                        if(Valid) 
                        {
                           Value = oldvalue; 
                        }

                        rc = false; 
                     }
                     else 
                     { 
                        ResolveText(); 
                        Parent.Parent.Dirty = true; 
                     }
                  }
               }
               else 
               { 
                  throw new Exception(pname + " type mismatch"); 
               }

               break; 

            case "VALUE": 
               if(data == null) 
               {
                  data = 0; 
               }

               if(data is short || data is int || data is long || 
                  data is float || data is double || data is decimal) 
               {
                  rc = true; 
                  bool oldvalid = Valid; 
                  decimal oldvalue = 0; 

                  if(Valid) 
                  {
                     oldvalue = Value; 
                  }

                  // A double beyond decimal's range makes Convert.ToDecimal throw. The Value
                  // setter always marks the field valid, so setting VALUE on an invalid field
                  // always counts as a change.
                  Value = Convert.ToDecimal(data); 
                  bool yes = false; 

                  if(Valid != oldvalid) 
                  {
                     yes = true; 
                  }
                  else 
                  { 
                     if(Valid) 
                     {
                        if(Value != oldvalue) 
                        {
                           yes = true; 
                        }
                     }
                  }

                  if(yes) 
                  { 
                     object o1 = Parent.Parent.DoScript(OnChange, 
                        "Change for data " + Name); 

                     if(o1 is bool && (bool)o1) 
                     { 
                        Valid = oldvalid; 

                        if(Valid) 
                        {
                           Value = oldvalue; 
                        }

                        rc = false; 
                     }
                     else 
                     { 
                        ResolveText(); 
                        Parent.Parent.Dirty = true; 
                     }
                  }
               }
               else 
               { 
                  throw new Exception(pname + " type mismatch"); 
               }

               break; 

            default: 
               rc = base.PropSet(n, data); 
               break; 
         }

         return rc; 
      }

      public override void Import(object data) 
      {
         base.Import(data); 

         // The cast throws if data is not a number field. Min is copied before Max and Valid
         // before Value, so the setters rebuild the same range and value.
         IFormsDataNumber dat = (IFormsDataNumber)data; 
         OnEntry = string.Copy(dat.OnEntry); 
         OnExit = string.Copy(dat.OnExit); 
         OnChange = string.Copy(dat.OnChange); 
         FixedLen = dat.FixedLen; 
         Justify = dat.Justify; 
         Style = dat.Style; 
         Precision = dat.Precision; 
         Min = dat.Min; 
         Max = dat.Max; 
         Valid = dat.Valid; 

         if(Valid) 
         {
            Value = dat.Value; 
         }
      }

      public override void ToCanvas(Canvas c) 
      {
         // Nothing is drawn while the field has no value.
         if(my_draw.Length > 0) 
         { 
            c.FontSize = font_size; 

            if(FixedLen > 0) 
            { 
               FixLenCanvas(FixedLen, c, my_draw, Justify); 
            }
            else 
            {
               int ax = my_area.Left; 
               int ay = my_area.Top; 

               if(Justify == 1) 
               {
                  // Right alignment shifts the start by the area width less the measured text
                  // width.
                  ax += my_area.Width - c.Measure(my_draw).Width; 
               }

               c.CursorX = ax; 
               c.CursorY = ay; 
               c.PutText(my_draw); 
            }
         }
      }

      public override void Show(int rx, int ry, Graphics gview, bool mark) 
      {
         // Draws the fixed-length marker only in design mode, when the field is marked and
         // FixedLen is above zero.
         if(Parent.Parent.Design) 
         { 
            if(mark) 
            { 
               if(FixedLen > 0) 
               { 
                  FixLenShow(FixedLen, rx, ry, gview); 
               }
            }
         }
      }

      public override void Paint(int rx, int ry, Graphics gview) 
      {
         if(my_draw.Length > 0) 
         { 
            Color tc = Parent.Parent.ColorOfData; 
            SolidBrush sb = new SolidBrush(tc); 
            // Font size scales by ry/72 and the area by rx or ry over 1440. At ry 96 a size 12
            // font is 16 pixels; at rx 96 an Area.Left of 2880 maps to x 192.
            float n = (font_size * ry) / 72F; 
            Font f = new Font(font_name, n, GraphicsUnit.Pixel); 

            if(FixedLen > 0) 
            { 
               FixLenPaint(FixedLen, rx, ry, gview, f, sb, my_draw, Justify); 
            }
            else 
            {
               int ax = (Area.Left * rx) / 1440; 
               int ay = (Area.Top * ry) / 1440; 

               if(Justify == 1) 
               {
                  int aw = (Area.Width * rx) / 1440; 
                  int ah = (Area.Height * ry) / 1440; 

                  Size sz = gview.MeasureString(my_draw, f, 0, 
                     StringFormat.GenericTypographic).ToSize(); 

                  gview.DrawString(my_draw, f, sb, ax + aw - sz.Width, ay); 
               }
               else 
               {
                  gview.DrawString(my_draw, f, sb, ax, ay); 
               }
            }

            // The font and brush are created for each paint and disposed before returning.
            f.Dispose(); 
            sb.Dispose(); 
         }
      }

      public override bool InputOn(int rx, int ry, Control parent, 
         int cx, int cy) 
      {
         bool rc = false; 

         // OnEntry runs first; a true result refuses the edit and InputOn returns true with no
         // edit box. Clean runs in both cases.
         object o = Parent.Parent.DoScript(OnEntry, 
            "Entry for data " + Name); 

         Parent.Parent.Clean(); 

         if(o is bool && (bool)o) 
         { 
            rc = true; 
         }
         else 
         {
            InputTag tag = new InputTag(); 
            // The snapshot is kept in the tag so InputOff can compare against it and roll back.
            tag.UndoValid = Valid; 

            if(Valid) 
            {
               tag.UndoValue = Value; 
            }

            tag.rx = rx; 
            tag.ry = ry; 

            int bev = 2; 
            cx -= bev; 
            cy -= bev; 
            // The box is grown by the bevel on every side: Area.Width 1440 at rx 96 gives 96 + 4 =
            // 100 pixels wide.
            int cw = (Area.Width * rx) / 1440 + bev * 2; 
            int ch = (Area.Height * ry) / 1440 + bev * 2; 
            TextBox tb = new TextBox(); 
            tb.Name = "input"; 
            tb.Tag = tag; 
            tb.Location = new Point(cx, cy); 
            tb.Size = new Size(cw, ch); 
            tb.AutoSize = false; 

            if(Justify == 1) 
            { 
               tb.TextAlign = HorizontalAlignment.Right; 
            }

            tb.Multiline = false; 
            tb.TabStop = false; 
            tb.WordWrap = false; 
            InputSetup(tb, font_name, font_size, my_edit, my_caret); 
            // The handler is attached after InputSetup has loaded the initial text, so that load
            // does not run through InputChange.
            tb.TextChanged += new EventHandler(InputChange); 
            parent.Controls.Add(tb); 
            tb.BringToFront(); 
            tb.Show(); 
            tb.Focus(); 
         }

         return rc; 
      }

      public override bool InputOff(Control input, bool cancel) 
      {
         // Returns true when the entry is rejected or vetoed; the box then stays in place and
         // OnExit does not run. With cancel set, parsing and the change check are skipped and only
         // the dump and OnExit run.
         bool abort = false; 
         TextBox tb = (TextBox)input; 
         InputTag tag = (InputTag)tb.Tag; 

         if(!cancel) 
         { 
            string itext = tb.Text; 
            bool someval = false; 
            int wlen = itext.Length; 

            // Text with no digit at all, such as "", "-" or ".", is not parsed and later clears
            // the value.
            for(int i = 0; i < wlen; i++) 
            { 
               char c = itext[i]; 

               switch(c)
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
                     someval = true; 
                     break; 
               }
            }

            if(someval) 
            { 
               // The digit scan does not guarantee the text parses. Text such as "1-2" throws
               // here and is reported through the message box.
               try 
               { 
                  // The invariant culture matches the "." that Process keeps as the decimal point.
                  decimal n = Convert.ToDecimal(itext, CultureInfo.InvariantCulture); 

                  if(n < Min || n > Max) 
                  { 
                     // The error message formats the bounds as the display would: with range
                     // 0..1000, precision 2 and style 1 it reads "Enter a value from $0.00 through
                     // $1,000.00".
                     NumberFormatInfo nfi = new NumberFormatInfo(); 
                     nfi.NumberDecimalDigits = my_precision; 
                     string v1 = Min.ToString("N", nfi); 
                     string v2 = Max.ToString("N", nfi); 

                     switch(my_style)
                     { 
                        case 0: 
                           break; 

                        case 1: 
                           v1 = "$" + v1; 
                           v2 = "$" + v2; 
                           break; 

                        case 2: 
                           v1 = v1 + "%"; 
                           v2 = v2 + "%"; 
                           break; 

                        case 3: 
                           v1 = v1.Replace(",", string.Empty); 
                           v2 = v2.Replace(",", string.Empty); 
                           break; 
                     }

                     string emsg = "Enter a value from " + v1 + " through " +  
                        v2;

                     throw new Exception(emsg); 
                  }
               } 
               catch(Exception e) 
               { 
                  MessageBox.Show(e.Message, "Error", 
                     MessageBoxButtons.OK, MessageBoxIcon.Warning); 
                  abort = true; 
               }
            }

            if(!abort) 
            { 
               if(someval) 
               { 
                  // This parse already succeeded in the try block and the value lies in range, so
                  // the setter's clamp leaves it unchanged.
                  Value = Convert.ToDecimal(itext, CultureInfo.InvariantCulture); 
               }
               else 
               { 
                  Valid = false; 
               }

               bool yes = false; 

               // Compared with the snapshot taken by InputOn, not with the state before this
               // keystroke.
               if(Valid != tag.UndoValid) 
               {
                  yes = true; 
               }
               else 
               { 
                  if(Valid) 
                  {
                     if(Value != tag.UndoValue) 
                     {
                        yes = true; 
                     }
                  }
               }

               if(yes) 
               { 
                  object o1 = Parent.Parent.DoScript(OnChange, 
                     "Change for data " + Name); 

                  if(o1 is bool && (bool)o1) 
                  { 
                     // A veto sets abort, so the box stays open with the rejected text while the
                     // stored value rolls back.
                     abort = true; 
                     Valid = tag.UndoValid; 

                     if(Valid) 
                     {
                        Value = tag.UndoValue; 
                     }
                  }
                  else 
                  { 
                     ResolveText(); 
                     Parent.Parent.Dirty = true; 
                  }

                  Parent.Parent.Clean(); 
               }
            }
         }

         if(!abort) 
         { 
            // InputDump and OnExit run only when the entry was accepted or cancelled.
            InputDump(tb); 

            Parent.Parent.DoScript(OnExit, 
               "Exit for data " + Name); 

            Parent.Parent.Clean(); 
         }

         return abort; 
      }
//************************************************************* protected

      protected override void Design() 
      {
         if(my_valid) 
         { 
            // Formats the clamped Value with the invariant culture, because Process keeps only
            // '-', '.' and digits.
            string v = Value.ToString(CultureInfo.InvariantCulture); 
            // -1 means no caret to track; Process then places the caret at the end.
            int caret = -1; 

            Process(v, caret, Area.Width, Area.Height, font_name,
               ref font_size, ref my_draw, ref my_edit, ref my_caret); 
         }
         else 
         { 
            // Without a value, both texts are cleared and the font returns to its largest size.
            my_draw = string.Empty; 
            my_edit = string.Empty; 
            my_caret = 0; 
            font_size = font_size_max; 
         }
      }

      private bool Process(string e_in, int c_in, int xmax, int ymax, 
         string fname, ref int fsize, ref string draw, ref string e_out, 
         ref int c_out) 
      {
         // Filters e_in into e_out. It keeps a '-' only as the first kept character and a '.' only
         // if none is kept yet and Precision is above zero, and keeps digits but no more after the
         // point than Precision allows. It then formats the draw text and picks a font size. It
         // returns true when the texts do not fit even at font_size_min.
         bool modified = false; 

         e_out = string.Empty; 
         c_out = -1; 

         int wlen = e_in.Length; 

         for(int i = 0; i < wlen; i++) 
         { 
            bool yes = false; 
            char c = e_in[i]; 

            if(c == '-') 
            { 
               if(e_out.Length == 0) 
               {
                  yes = true; 
               }
            } 
            else if(c == '.') 
            {
               int di = e_out.IndexOf('.'); 

               if(di != -1 || my_precision <= 0) 
               {
                  // This break leaves the whole loop, so the rest of the input is dropped: "1.2.3"
                  // with precision 2 gives "1.2", and "12.5" with precision 0 gives "12".
                  break; 
               }

               yes = true; 
            }
            else 
            { 
               switch(c)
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
                     int di = e_out.IndexOf('.'); 

                     if(di == -1) 
                     { 
                        yes = true; 
                     }
                     else 
                     { 
                        int ai = e_out.Length - di - 1; 

                        if(ai >= my_precision) 
                        {
                           // This break only leaves the switch, so an excess fraction digit is
                           // skipped and scanning goes on: "12.345" with precision 2 gives
                           // "12.34".
                           break; 
                        }

                        yes = true; 
                     }

                     if(yes) 
                     {
                        // Only a kept digit marks the text as holding a number; a lone "-" or "."
                        // leaves the draw text empty.
                        modified = true; 
                     }

                     break; 
               }
            }

            if(yes) 
            { 
               // The caret lands before the first kept character at or after the old caret
               // position. For "1a2" with the caret before '2', it lands at 1; if no such
               // character exists, it goes to the end.
               if((c_out == -1) && (c_in != -1) && (c_in <= i))
               {
                  c_out = e_out.Length; 
               }

               e_out += c; 
            }
         }

         if(c_out == -1)
         {
            c_out = e_out.Length; 
         }

         if(modified) 
         { 
            decimal v = 0; 

            try 
            {
               // If parsing fails, the value stays 0.
               v = Convert.ToDecimal(e_out, CultureInfo.InvariantCulture); 
            } 
            catch
            {
            }

            NumberFormatInfo nfi = new NumberFormatInfo(); 
            nfi.NumberDecimalDigits = my_precision; 
            // "N" with this NumberFormatInfo groups by threes with "," and uses "." for the
            // decimal point: 1234.5 at precision 2 gives "1,234.50", then "$1,234.50" for style 1,
            // "1,234.50%" for style 2 and "1234.50" for style 3.
            draw = v.ToString("N", nfi);

            switch(my_style)
            { 
               case 0: 
                  break; 

               case 1: 
                  draw = "$" + draw; 
                  break; 

               case 2: 
                  draw = draw + "%"; 
                  break; 

               case 3: 
                  draw = draw.Replace(",", string.Empty); 
                  break; 
            }
         }
         else 
         { 
            draw = string.Empty; 
         }

         bool need; 
         Bitmap bitmap = new Bitmap(1, 1); 
         Graphics g = Graphics.FromImage(bitmap); 
         // The search always starts at the largest size, so the text regrows when it gets shorter.
         fsize = font_size_max; 

         do 
         { 
            need = false; 

            float n = (fsize * 96) / 72F; 
// Size 12 becomes 16 pixels at 96 per inch, then 16.8 after the 5% increase, so a text fits only
// with that much room to spare.
n *= 1.05F; 
            Font font = new Font(fname, n, GraphicsUnit.Pixel); 
            Size sze = g.MeasureString(e_out, font, 0, 
               StringFormat.GenericTypographic).ToSize(); 
            Size szd = g.MeasureString(draw, font, 0, 
               StringFormat.GenericTypographic).ToSize(); 
            // Both the edit text and the draw text must fit. Measured pixels are scaled back by
            // 1440/96, so a 100-pixel width counts as 1500 against xmax.
            int ax = (Math.Max(sze.Width, szd.Width) * 1440) / 96; 
            int ay = (Math.Max(sze.Height, szd.Height) * 1440) / 96; 

            if(ax > xmax || ay > ymax) 
            {
               need = true; 
            }

            font.Dispose(); 

            if(need) 
            { 
               // The loop stops at font_size_min even if the text still does not fit; need stays
               // true to report that to the caller.
               if(fsize == font_size_min) 
               {
                  break; 
               }

               fsize--; 
            }
         } 
         while(need); 

         g.Dispose(); 
         bitmap.Dispose(); 
         return need; 
      }

      private void InputSetup(TextBox i, string fname, int fsize, 
         string edit, int caret) 
      {
         InputTag tag = (InputTag)i.Tag; 

         // The font is rebuilt only when the size changes; LastFSize starts at 0, so the first
         // call always sets it.
         if(tag.LastFSize != fsize) 
         { 
            tag.LastFSize = fsize; 
            float n = (fsize * tag.ry) / 72F; 
            i.Font = new Font(fname, n, GraphicsUnit.Pixel); 
         }

         // LastEdit is set before Text so that the TextChanged fired by the assignment finds no
         // difference and InputChange returns at once.
         tag.LastEdit = edit; 
         tag.LastCaret = caret; 
         i.Text = edit; 
         i.Select(caret, 0); 
      }

      protected void ResolveText() 
      {
         // Each sibling text field whose FromNum names this field, matched without regard to case,
         // gets this value converted by NumberToText. Styles 0 and 3 use Real, style 1 Dollar and
         // style 2 Percent. When this field has no value, the linked field is made invalid.
         int n = Parent.List.Count; 

         for(int i = 0; i < n; i++) 
         { 
            IFormsData dat = (IFormsData)Parent.List[i]; 

            if(dat is IFormsDataText) 
            { 
               IFormsDataText txt = (IFormsDataText)dat; 

               if(txt.FromNum.Length > 0) 
               { 
                  bool yep = string.Compare(Name, txt.FromNum, true) == 0; 

                  if(yep) 
                  { 
                     if(Valid) 
                     { 
                        NumberToText n2t = new NumberToText(); 
                        string s = string.Empty; 

                        switch(Style)
                        {
                           case 0: 
                           default: 
                              s = n2t.Real(Value, Precision); 
                              break; 

                           case 1: 
                              s = n2t.Dollar(Value, Precision); 
                              break; 

                           case 2: 
                              s = n2t.Percent(Value, Precision); 
                              break; 
                        }

                        txt.PropSet("TEXT", s); 
                     }
                     else 
                     { 
                        txt.PropSet("VALID", false); 
                     }
                  }
               }
            }
         }
      }
//*************************************************************** private

      private static int ReadLength(System.IO.FileStream f) 
      {
         // Rejects a negative length or one past the end of the file: with 4 bytes left, a length
         // of 10 throws.
         int n = ByteStream.GetInt32(f); 

         if(n < 0 || n > f.Length - f.Position) 
         { 
            throw new Exception("Invalid data length in file"); 
         }

         return n; 
      }

      private void InputChange(object sender, EventArgs e) 
      {
         TextBox tb = (TextBox)sender; 
         InputTag tag = (InputTag)tb.Tag; 

         // Runs again after its own write-back, but LastEdit then matches the text and nothing
         // happens.
         if(tag.LastEdit != tb.Text) 
         { 
            string i = tb.Text; 
            int c = tb.SelectionStart; 
            string fname = font_name; 
            int fsize = font_size_max; 
            string draw = string.Empty; 
            string e_out = string.Empty; 
            int c_out = 0; 

            // Each change is filtered again from the largest font size, with the caret from
            // SelectionStart. If the result cannot fit even at the smallest size, the last
            // accepted text, caret and font are put back. Otherwise the filtered text is written
            // back: typing "a" into "12" leaves "12" with the caret at the end.
            if(Process(i, c, Area.Width, Area.Height, fname, ref fsize, 
               ref draw, ref e_out, ref c_out)) 
            { 
               InputSetup(tb, fname, tag.LastFSize, tag.LastEdit, 
                  tag.LastCaret); 
            }
            else 
            { 
               InputSetup(tb, fname, fsize, e_out, c_out); 
            }
         }
      }
   }
}
