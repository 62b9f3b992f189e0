/*
 * Holds a credit-card number for a form field, derives a type code, type name, display string and
 * expanded text from it, and picks a font size that makes them fit the field's area. Every
 * assignment to Number runs Design, which calls Process to recompute all derived values and shrink
 * the font from font_size_max downward. Editing starts in InputOn, which lays a TextBox over the
 * field, then InputChange runs on each keystroke, and InputOff validates the entry against a
 * linked card-type field and runs the change and exit scripts. An accepted change calls
 * ResolveLink to push the type code into the linked field and marks the owner reached through
 * Parent.Parent dirty. FileOut/FileIn and DataOut/DataIn save and restore the field in binary and
 * XML form.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
    /// <summary>
    /// Number is the only value set from outside; Valid, TypeCode, TypeName, the drawn string and
    /// font_size are read-only results of the last Design pass.
    /// </summary>
    public class IFormsDataCCNumber : IFormsData
    {
        /// <summary>
        /// Script bodies run through DoScript on the owner; a blank or whitespace-only body adds no
        /// Sub to Scripts.
        /// </summary>
        public string OnEntry;
        public string OnExit;
        /// <summary>
        /// If the change script returns Boolean true, the new number is rejected and the previous
        /// one restored.
        /// </summary>
        public string OnChange;
        /// <summary>
        /// When greater than zero, drawing goes through the FixLen helpers instead of placing the
        /// text at the area's top-left; FileOut stores it as a 16-bit value.
        /// </summary>
        public int FixedLen;
        /// <summary>
        /// Name of an IFormsDataCCType in the same parent list, matched without regard to case;
        /// empty means no link and no type restriction.
        /// </summary>
        public string LinkToType;

        private string type_code;
        private string type_name;
        private string my_draw;
        /// <summary>
        /// Backs Number, but Design overwrites it with CreditCardNumber.Expand of the assigned
        /// value, so reading Number may not give back exactly what was set.
        /// </summary>
        private string my_text;
        /// <summary>
        /// Output of Process, not a setting: the largest size between font_size_min and
        /// font_size_max at which all strings fit the area.
        /// </summary>
        private int font_size;

        public IFormsDataCCNumber() : base()
        {
            OnEntry       = String.Empty;
            OnExit        = String.Empty;
            OnChange      = String.Empty;
            FixedLen      = 0;
            LinkToType    = String.Empty;
            type_code     = String.Empty;
            type_name     = String.Empty;
            my_draw       = String.Empty;
            my_text       = String.Empty;
            font_size     = 0;
            return;
        }

        // virtual propertys for iFormsData
        //
        public override String Scripts
        {
            get
            {
                // Each non-blank handler is wrapped as its own Sub and appended untrimmed; for
                // Name "Card" and OnChange "x" the added text is "\r\n\r\nSub Card_Change
                // {}\r\nx\r\nEndSub\r\n".
                String scr = base.Scripts;
                String eve_entry = 
                    (OnEntry.Trim().Length == 0)
                    ? String.Empty
                    : "\r\n\r\n"
                    + "Sub " + Name + "_Entry  {}\r\n"
                    + OnEntry
                    + "\r\nEndSub\r\n";
                String eve_exit =
                    (OnExit.Trim().Length == 0)
                    ? String.Empty
                    : "\r\n\r\n"
                    + "Sub " + Name + "_Exit   {}\r\n"
                    + OnExit
                    + "\r\nEndSub\r\n";
                String eve_change =
                    (OnChange.Trim().Length == 0)
                    ? String.Empty
                    : "\r\n\r\n"
                    + "Sub " + Name + "_Change {}\r\n"
                    + OnChange
                    + "\r\nEndSub\r\n";
                scr += (eve_entry + eve_exit + eve_change);
                return scr;
            }
        }
        public override String Status
        {
            get
            {
                String st = String.Empty;
                // Prompts only for a visible, enabled, required field whose number has no
                // recognised type; every other case gives an empty string.
                if ((Visible) && (Enable) && (Require) && (!Valid)) st = "Enter the " + Title;
                return st;
            }
        }

        // properties for CreditCardNumber
        //
        public String Number
        {
            get
            {
                return my_text;
            }
            set
            {
                my_text = value;
                // Design must follow the assignment so the type code, display string, stored text
                // and font size always match the current number.
                Design();
                return;
            }
        }
        public Boolean Valid
        {
            get
            {
                Boolean valid;
                // Valid means only that AutoType returned a non-empty type code for the current
                // text.
                valid = (TypeCode.Length > 0);
                return valid;
            }
        }
        public String TypeCode
        {
            get
            {
                return type_code;
            }
        }
        public String TypeName
        {
            get
            {
                return type_name;
            }
        }
        public override String Type
        {
            get
            {
                return "CCNumber";
            }
        }
        public override int Mode
        {
            get
            {
                return 2;
            }
        }
        public override String ToString()
        {
            // Returns the display string from the last Design pass, not the raw or expanded
            // number.
            return my_draw;
        }

        // file methods for iFormsDataCCNumber
        //
        public override void FileOut(System.IO.FileStream f)
        {
            Byte[] data;
            int size;
            System.Text.UTF8Encoding uni8;
            // Layout after the base data: a version byte 0, three Int32-length-prefixed UTF-8
            // scripts, FixedLen as Int16, then LinkToType and Number each with an Int16 length
            // prefix; FileIn reads back in exactly this order.
            base.FileOut(f);
            uni8 = new System.Text.UTF8Encoding();
            ByteStream.PutByte(f, 0); // version
            data = uni8.GetBytes(this.OnEntry);
            size = data.Length;
            ByteStream.PutInt32(f, size);
            f.Write(data, 0, size);
            data = uni8.GetBytes(this.OnExit);
            size = data.Length;
            ByteStream.PutInt32(f, size);
            f.Write(data, 0, size);
            data = uni8.GetBytes(this.OnChange);
            size = data.Length;
            ByteStream.PutInt32(f, size);
            f.Write(data, 0, size);
            ByteStream.PutInt16(f, (short)this.FixedLen);
            data = uni8.GetBytes(this.LinkToType);
            size = data.Length;
            ByteStream.PutInt16(f, (short)size);
            f.Write(data, 0, size);
            // Number here is the expanded text from Design, so reading it back and assigning it
            // runs Design again.
            data = uni8.GetBytes(this.Number);
            size = data.Length;
            ByteStream.PutInt16(f, (short)size);
            f.Write(data, 0, size);
            return;
        }
        public override void FileIn(System.IO.FileStream f)
        {
            byte b;
            Byte[] data;
            int size;
            System.Text.UTF8Encoding uni8;
            base.FileIn(f);
            uni8 = new System.Text.UTF8Encoding();
            // The version byte is read to stay aligned with FileOut's layout; its value is not
            // checked.
            b = ByteStream.GetByte(f); // version
            size = ByteStream.GetInt32(f);
            data = new Byte[size];
            f.Read(data, 0, size);
            this.OnEntry = uni8.GetString(data, 0, size);
            size = ByteStream.GetInt32(f);
            data = new Byte[size];
            f.Read(data, 0, size);
            this.OnExit = uni8.GetString(data, 0, size);
            size = ByteStream.GetInt32(f);
            data = new Byte[size];
            f.Read(data, 0, size);
            this.OnChange = uni8.GetString(data, 0, size);
            this.FixedLen = (int)ByteStream.GetInt16(f);
            size = (int)ByteStream.GetInt16(f);
            data = new Byte[size];
            f.Read(data, 0, size);
            this.LinkToType = uni8.GetString(data, 0, size);
            size = (int)ByteStream.GetInt16(f);
            data = new Byte[size];
            f.Read(data, 0, size);
            // Assigning through the property, not my_text, makes Design recompute type code,
            // display string and font size for the loaded number; no scripts or ResolveLink run
            // while loading.
            this.Number = uni8.GetString(data, 0, size);
            return;
        }
        public override void DataOut(XmlElement e)
        {
            base.DataOut(e);
            // Only Number is written beyond the base data; scripts, FixedLen and LinkToType are
            // not part of the XML form.
            e.SetAttribute("Number", Number);
            return;
        }
        public override void DataIn(XmlElement e)
        {
            base.DataIn(e);
            // A missing attribute leaves the current number as it is; a present one runs Design
            // but no change script.
            if (e.HasAttribute("Number")) Number = e.GetAttribute("Number");
            return;
        }

        // standard methods for iFormsDataCCNumber
        //
        public override object PropGet(String n)
        {
            object d = null;
            // Names are trimmed and upper-cased before matching, so " number" and "Number" both
            // select NUMBER; unmatched names go to the base class.
            switch (n.Trim().ToUpper())
            {
                case "NUMBER": d = Number;
                    break;
                case "VALID": d = Valid;
                    break;
                default: d = base.PropGet(n);
                    break;
            }
            return d;
        }
        public override Boolean PropSet(String n, object data)
        {
            Boolean ok;
            String tag;
            String old_number;
            object special;
            Boolean bval;
            String old_text;
            object special2;
            ok = false;
            tag = "Property \"" + n.Trim() + "\"";
            switch (n.Trim().ToUpper())
            {
                case "NUMBER":
                    // Null counts as an empty string, which clears the number.
                    if (data == null) data = String.Empty;
                    if (data is String)
                    {
                        ok = true;
                        old_number = Number;
                        Number = (String)data;
                        // Both sides hold text that went through Design, so an assignment that
                        // expands to the same text counts as no change and runs no script.
                        if (Number != old_number)
                        {
                            // The change script runs with the new number already in place, so it
                            // can read it before deciding to reject it.
                            special = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
                            if ((special is Boolean) && ((Boolean)special))
                            {
                                // Restoring through the setter runs Design again, so the derived
                                // values return to the old number's.
                                Number = old_number;
                                ok = false;
                            }
                            else
                            {
                                // Only an accepted change updates the linked type field and marks
                                // the owner dirty.
                                ResolveLink();
                                Parent.Parent.Dirty = true;
                            }
                        }
                    }
                    else throw (new Exception(tag + " type mismatch"));
                    break;
                case "VALID":
                    // Null counts as false; true is rejected because a number cannot be made valid
                    // by assignment, only cleared.
                    if (data == null) data = false;
                    if (data is Boolean)
                    {
                        bval = (Boolean)data;
                        if (bval) throw (new Exception(tag + " can only be set to false"));
                        else
                        {
                            ok = true;
                            // Valid differs from false only when the field currently holds a
                            // recognised number, so setting VALID false on an invalid field
                            // changes nothing and returns true.
                            if (Valid != bval)
                            {
                                old_text = this.Number;
                                this.Number = String.Empty;
                                // The script and link update run only if clearing actually changed
                                // the stored text.
                                if (this.Number != old_text)
                                {
                                    special2 = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
                                    if ((special2 != null) && (special2 is Boolean) && ((Boolean)special2))
                                    {
                                        this.Number = old_text;
                                        ok = false;
                                    }
                                    else
                                    {
                                        ResolveLink();
                                        Parent.Parent.Dirty = true;
                                    }
                                }
                            }
                        }
                    }
                    else throw (new Exception(tag + " type mismatch"));
                    break;
                default: ok = base.PropSet(n, data);
                    break;
            }
            return ok;
        }
        public override void Import(object data)
        {
            IFormsDataCCNumber other;
            base.Import(data);
            // base.Import runs first; the cast throws InvalidCastException if data is not an
            // IFormsDataCCNumber.
            other = (IFormsDataCCNumber)data;
            OnEntry    = String.Copy(other.OnEntry);
            OnExit     = String.Copy(other.OnExit);
            OnChange   = String.Copy(other.OnChange);
            FixedLen   = other.FixedLen;
            LinkToType = String.Copy(other.LinkToType);
            // Number goes through its setter, so Design recomputes derived values for this
            // instance instead of copying the other field's.
            Number     = String.Copy(other.Number);
            return;
        }
        public override void ToCanvas(Canvas c)
        {
            String nmbr;
            int xx;
            int yy;
            // Draws the display string using font_size from the last Design; an empty display
            // string draws nothing.
            nmbr = this.my_draw;
            if (nmbr.Length > 0)
            {
                c.FontSize = font_size;
                if (this.FixedLen > 0)
                {
                    FixLenCanvas(this.FixedLen, c, nmbr);
                }
                else
                {
                    xx = this.my_area.Left; // NOTE: not scaled
                    yy = this.my_area.Top;
                    c.CursorX = xx;
                    c.CursorY = yy;
                    c.PutText(nmbr);
                }
            }
            return;
        }
        public override void Show(int rx, int ry, System.Drawing.Graphics gview, Boolean mark)
        {
            // Only in design mode, for a marked field with FixedLen above zero, does anything get
            // drawn; in every other case Show draws nothing.
            if (Parent.Parent.Design)
            {
                if (mark)
                {
                    if (this.FixedLen > 0) FixLenShow(this.FixedLen, rx, ry, gview);
                }
            }
            return;
        }
        public override void Paint(int rx, int ry, System.Drawing.Graphics gview)
        {
            String nmbr;
            Color color;
            SolidBrush brush;
            float size;
            Font font;
            int xx;
            int yy;
            nmbr = my_draw;
            if (nmbr.Length > 0)
            {
                color = Parent.Parent.ColorOfData;
                brush = new SolidBrush(color);
                // Converts points to device pixels: font_size 12 at ry 96 gives 12 * 96 / 72 = 16
                // pixels.
                size = (float)(font_size * ry) / 72.0F;
                font = new Font(font_name, size, GraphicsUnit.Pixel);
                if (this.FixedLen > 0)
                {
                    FixLenPaint(this.FixedLen, rx, ry, gview, font, brush, nmbr);
                }
                else
                {
                    // Area coordinates are divided by 1440 and scaled by rx, ry: a Left of 2880 at
                    // rx 96 gives x = 192.
                    xx = this.Area.Left * rx / 1440;
                    yy = this.Area.Top * ry / 1440;
                    gview.DrawString(nmbr, font, brush, xx, yy);
                }
                // Font and brush are created per Paint call and released here.
                font.Dispose();
                brush.Dispose();
            }
            return;
        }
        public override Boolean InputOn(int rx, int ry, Control parent, int cx, int cy)
        {
            Boolean cancel;
            object special1;
            Boolean inset;
            const int inset0 = 2;
            const int inset1 = inset0 + inset0; // 4
            const int inset2 = inset1 + 2; // 6
            InputTag tag;
            TextBox input;
            Point point;
            Size size;
            cancel = false;
            // The entry script runs before any TextBox is created; a Boolean true from it cancels
            // editing and InputOn returns true.
            special1 = Parent.Parent.DoScript(OnEntry, "Entry for data " + Name);
            Parent.Parent.Clean();
            if ((special1 != null) && (special1 is Boolean) && ((Boolean)special1))
            {
                cancel = true;
            }
            else
            {
                // With inset set, the box moves 2 pixels up and left and grows by 4, overlapping
                // the area by 2 pixels on each side; a width of 2880 at rx 96 gives 192 + 4 = 196
                // pixels.
                inset = true;
                tag = new InputTag();
                // Keeps the number at entry so InputOff can detect a change and restore it if the
                // change script rejects it.
                tag.UndoNumber = this.Number;
                tag.rx = rx;
                tag.ry = ry;
                if (inset)
                {
                    cx -= inset0;
                    cy -= inset0;
                }
                input = new TextBox();
                input.Name = "input";
                input.Tag = tag;
                point = new Point(cx, cy);
                if (inset)
                {
                    size = new Size((Area.Width * rx / 1440) + inset1, (Area.Height * ry / 1440) + inset1);
                }
                else
                {
                    size = new Size((Area.Width * rx / 1440) + inset2, (Area.Height * ry / 1440) + inset2);
                }
                input.Location = point;
                input.Size = size;
                input.AutoSize = false;
                input.Multiline = false;
                input.TabStop = false;
                input.WordWrap = false;
                // Text is filled and the caret put at its end before TextChanged is hooked, so
                // this first fill does not run InputChange.
                InputSetup(input, this.font_name, this.font_size, this.my_text, my_text.Length);
                input.TextChanged += new EventHandler(InputChange);
                parent.Controls.Add(input);
                input.BringToFront();
                input.Show();
                input.Focus();
            }
            return cancel;
        }
        /// <summary>
        /// Returns true when the edit is abandoned, either by the caller's cancel flag, a
        /// validation error or the change script.
        /// </summary>
        public override Boolean InputOff(Control input, Boolean cancel)
        {
            TextBox tb;
            InputTag tag;
            String entry;
            String digits;
            Boolean hasdigits;
            int i;
            char c;
            String stype;
            int num;
            int t;
            IFormsData item;
            IFormsDataCCType ccItem;
            String atype;
            object special;
            tb = (TextBox)input;
            tag = (InputTag)tb.Tag;
            if ((!cancel))
            {
                entry = input.Text;
                digits = "0123456789";
                hasdigits = false;
                // An entry without a single digit skips validation and clears the number below.
                for (i = 0; i < entry.Length; ++i)
                {
                    c = entry[i];
                    if (digits.IndexOf(c) != -1)
                    {
                        hasdigits = true;
                        break;
                    }
                }
                if (hasdigits)
                {
                    try
                    {
                        // An entry with no recognised type fails as "Invalid number"; a recognised
                        // type is checked against every same-named IFormsDataCCType in the parent
                        // list, and if none matches the name, any recognised type is accepted.
                        stype = CreditCardNumber.AutoType(entry);
                        if (stype.Length > 0)
                        {
                            // Validate
                            if (this.LinkToType.Length > 0)
                            {
                                num = Parent.List.Count;
                                for (t = 0; t < num; ++t)
                                {
                                    item = (IFormsData)Parent.List[t];
                                    if (item is IFormsDataCCType)
                                    {
                                        ccItem = (IFormsDataCCType)item;
                                        if (String.Compare(ccItem.Name, this.LinkToType, true) == 0)
                                        {
                                            if (!ccItem.CanType(stype))
                                            {
                                                atype = CreditCardNumber.GetTypeName(stype);
                                                throw (new Exception(atype + " is not accepted."));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else throw (new Exception("Invalid number"));
                    }
                    catch (Exception e)
                    {
                        // A failed check shows a warning and sets cancel, which skips storing,
                        // InputDump and the exit script, so InputOff returns true.
                        MessageBox.Show(e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        cancel = true;
                    }
                }
                if (!cancel)
                {
                    // The raw entry is stored and the setter runs Design to derive the expanded
                    // text and type.
                    if (hasdigits) this.Number = entry;
                    else this.Number = String.Empty;
                    // Compared with the number at entry, so retyping the same value runs no change
                    // script.
                    if (this.Number != tag.UndoNumber)
                    {
                        special = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
                        if ((special != null) && (special is Boolean) && ((Boolean)special))
                        {
                            // A rejection from the change script restores the entry value and also
                            // skips InputDump and the exit script.
                            cancel = true;
                            this.Number = tag.UndoNumber;
                        }
                        else
                        {
                            this.ResolveLink();
                            Parent.Parent.Dirty = true;
                        }
                        this.Parent.Parent.Clean();
                    }
                }
            }
            if (!cancel)
            {
                // Only a completed edit reaches here; the exit script's result is not used.
                this.InputDump(tb);
                Parent.Parent.DoScript(OnExit, "Exit for data " + Name);
                Parent.Parent.Clean();
            }
            return cancel;
        }

        // private methods for iFormsDataCCNumber
        //
        protected override void Design()
        {
            // c_in of -1 means no caret to map; the filtered text and caret that Process returns
            // are discarded here.
            String e_in;
            int c_in;
            String e_out;
            int c_out;
            e_in     = my_text;
            c_in     = -1;
            e_out    = String.Empty;
            c_out    = 0;
            // Process writes straight into type_code, type_name, my_draw, my_text and font_size;
            // its overflow result is ignored, leaving font_size at font_size_min when nothing
            // fits.
            Process(e_in, c_in, this.Area.Width, this.Area.Height, this.font_name,
                 ref this.font_size, ref e_out, ref c_out, ref type_code, ref type_name, ref my_draw, ref my_text);
            return;
        }
        /// <summary>
        /// Builds e_out by keeping digits and turning any character at or below space into one
        /// space, dropping leading spaces and runs of them; "4111-1111  22" becomes "41111111 22".
        /// c_out is where the caret lands in e_out: the position of the first kept character at
        /// index c_in or later, else e_out's end. It then derives type, display and expanded text
        /// from the unfiltered e_in, and returns true if even font_size_min overflows.
        /// </summary>
        private Boolean Process(String e_in, int c_in, int xmax, int ymax, String fname, ref int fsize, ref String e_out, ref int c_out,
            ref String t_code, ref String t_name, ref String draw, ref String text)
        {
            bool overflow;
            int e_in_n;
            int j;
            bool pass;
            char c;
            Bitmap bb;
            Graphics gv;
            float fs;
            Font font;
            Size s1;
            Size s2;
            Size s3;
            int width;
            int height;
            e_out    = String.Empty;
            c_out    = -1;
            e_in_n = e_in.Length;
            for (j = 0; j < e_in_n; ++j)
            {
                pass = false;
                c = e_in[j];
                if (c <= ' ')
                {
                    c = ' ';
                    if ((e_out.Length > 0) && (e_out[e_out.Length - 1] != c)) pass = true;
                }
                else switch (c)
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
                    case '9': pass = true;
                        break;
                    default: break;
                }
                if (pass)
                {
                    // With c_in 5 in "4111-1111", the '1' at index 5 is the first kept character
                    // at or after 5, and e_out then has 4 characters, so c_out is 4.
                    if ((c_out == -1) && (c_in != -1) && (c_in <= j)) c_out = e_out.Length;
                    e_out += c;
                }
            }
            if (c_out == -1) c_out = e_out.Length;

            // The derived strings come from the raw input, not from the filtered e_out.
            t_code = CreditCardNumber.AutoType(e_in);
            t_name = CreditCardNumber.GetTypeName(t_code);
            draw   = CreditCardNumber.Display(e_in, t_code);
            text   = CreditCardNumber.Expand(e_in, t_code);

            overflow = false;
            // A 1 x 1 bitmap exists only to get a Graphics for measuring text.
            bb = new Bitmap(1, 1);
            gv = Graphics.FromImage(bb);
            fsize = font_size_max;
            do
            {
                overflow = false;
                // Sizes are in points converted to pixels at 96 per inch, plus a 5% margin: size
                // 12 gives 16 * 1.05 = 16.8 pixels.
                fs = (float)(fsize * 96) / 72.0F; // pixels per inch
                fs *= 1.05F;
                font = new Font(fname, fs, GraphicsUnit.Pixel);
                // A width of 0 measures on one line without wrapping, and ToSize truncates the
                // fractional size.
                s1 = gv.MeasureString(e_out, font, 0, StringFormat.GenericTypographic).ToSize();
                s2 = gv.MeasureString(draw, font, 0, StringFormat.GenericTypographic).ToSize();
                s3 = gv.MeasureString(text, font, 0, StringFormat.GenericTypographic).ToSize();
                // Pixels at 96 per inch become 1/1440 units by multiplying by 15; a 200-pixel
                // string measures 3000 and overflows a 2880-wide area, so the next smaller size is
                // tried.
                width = Math.Max(s1.Width, Math.Max(s2.Width, s3.Width)) * 1440 / 96;
                height = Math.Max(s1.Height, Math.Max(s2.Height, s3.Height)) * 1440 / 96;
                if ((width > xmax) || (height > ymax)) overflow = true;
                font.Dispose();
                if (overflow)
                {
                    // Stops at font_size_min even when the text still overflows, and leaves
                    // overflow true for the caller.
                    if (fsize == font_size_min) break;
                    else --fsize;
                }
            }
            while (overflow);
            gv.Dispose(); bb.Dispose();
            return (overflow);
        }
        /// <summary>
        /// Rides on the TextBox.Tag: UndoNumber is the value at entry, the Last fields are the last
        /// accepted text, caret and font size that InputChange restores, and rx, ry scale the font.
        /// </summary>
        protected class InputTag
        {
            public String UndoNumber;
            public int LastFSize;
            public String LastEdit;
            public int LastCaret;
            public int rx;
            public int ry;
            public InputTag()
            {
                UndoNumber = String.Empty;
                LastFSize = 0;
                LastEdit = String.Empty;
                LastCaret = 0;
                rx = 0;
                ry = 0;
                return;
            }
        }
        /// <summary>
        /// Sets LastEdit before assigning Text, so the TextChanged raised by that assignment finds
        /// LastEdit equal to Text and InputChange returns at once instead of recursing.
        /// </summary>
        private void InputSetup(TextBox i, String fname, int fsize, String edit, int caret)
        {
            InputTag tag;
            float ss;
            tag = (InputTag)i.Tag;
            // A fresh tag has LastFSize 0, so the first call always builds the font; later calls
            // rebuild it only when the size changes.
            if (tag.LastFSize != fsize)
            {
                tag.LastFSize = fsize;
                ss = (float)(fsize * tag.ry) / 72.0F;
                i.Font = new Font(fname, ss, GraphicsUnit.Pixel);
            }
            tag.LastEdit = edit;
            tag.LastCaret = caret;
            i.Text = edit;
            i.Select(caret, 0);
            return;
        }
        protected void ResolveLink()
        {
            int num;
            int n;
            IFormsData item;
            IFormsDataCCType ccItem;
            // An unlinked field or one without a recognised type leaves the linked field
            // unchanged.
            if ((this.LinkToType.Length > 0) && (this.Valid))
            {
                num = Parent.List.Count;
                for (n = 0; n < num; ++n)
                {
                    item = (IFormsData)Parent.List[n];
                    if (item is IFormsDataCCType)
                    {
                        ccItem = (IFormsDataCCType)item;
                        if (String.Compare(this.LinkToType, ccItem.Name, true) == 0)
                        {
                            // Only a linked field whose type code differs, ignoring case, is
                            // updated; if it refuses the new TYPECODE it is set to not valid.
                            if (String.Compare(this.TypeCode, ccItem.TypeCode, true) != 0)
                            {
                                if (!ccItem.PropSet("TYPECODE", this.TypeCode))
                                {
                                    ccItem.PropSet("VALID", false);
                                }
                            }
                        }
                    }
                }
            }
            return;
        }
        /// <summary>
        /// Runs on each keystroke: filters the text through Process with the caret, then writes the
        /// filtered text and mapped caret back. Typing "a" at the end of "4111" gives edit "4111a",
        /// caret 5; no kept character lies at or after 5, so the text becomes "4111" with the caret
        /// at 4. Number is not changed here; InputOff stores the result.
        /// </summary>
        private void InputChange(object sender, EventArgs e)
        {
            TextBox ctl;
            InputTag tag;
            String edit;
            int caret;
            String fname;
            int fsize;
            String disp_edit;
            int disp_caret;
            String disp_draw;
            String disp_text;
            String disp_type_code;
            String disp_type_name;
            ctl = (TextBox)sender;
            tag = (InputTag)ctl.Tag;
            if (tag.LastEdit != ctl.Text)
            {
                edit  = ctl.Text;
                caret = ctl.SelectionStart;
                fname = this.font_name;
                fsize = font_size_max;
                disp_edit      = String.Empty;
                disp_caret     = 0;
                disp_type_code = String.Empty;
                disp_type_name = String.Empty;
                disp_draw      = String.Empty;
                disp_text      = String.Empty;
                if (Process(edit, caret, this.Area.Width, this.Area.Height, fname, ref fsize, ref disp_edit, ref disp_caret,
                    ref disp_type_code, ref disp_type_name, ref disp_draw, ref disp_text))
                {
                    // When even the smallest font overflows, the keystroke is undone by restoring
                    // the last accepted text, caret and font size.
                    InputSetup(ctl, fname, tag.LastFSize, tag.LastEdit, tag.LastCaret);
                }
                else
                {
                    // Otherwise the box takes the filtered text, the mapped caret and the font
                    // size that fits.
                    InputSetup(ctl, fname, fsize, disp_edit, disp_caret);
                }
            }
            return;
        }
    }
}
