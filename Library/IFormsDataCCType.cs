/*
 * A form field that holds one credit-card type, chosen from a list of type codes that
 * CreditCardNumber knows. The List setter parses newline-separated codes into DataListItem entries
 * (name as text, code as data). TypeCode picks an index into that list, and TypeName and Valid are
 * read from that index. Editing uses a drop-down ComboBox built in InputOn, changed through
 * SelChange and closed by InputOff. The OnEntry and OnChange scripts can veto an action by
 * returning true. After a change, ResolveLink clears linked card-number fields whose type no
 * longer matches.
 */
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
    // class IFormsDataCCType -----------------------------------------------
    public class IFormsDataCCType : IFormsData
    {
        /// <summary>
        /// Script bodies. Scripts wraps each non-blank one in a Sub named after the field; they run
        /// on entry, exit and selection change.
        /// </summary>
        public string OnEntry, OnExit, OnChange;

        /// <summary>
        /// When above zero, painting and design marks go through the FixLen helpers. It is stored
        /// as an Int16 on file.
        /// </summary>
        public int FixedLen;

        /// <summary>
        /// DataListItem entries: text is the type name shown to the user, data is the type code.
        /// </summary>
        private ArrayList my_list;
        /// <summary>
        /// Index into my_list of the selected entry; -1 means nothing is selected.
        /// </summary>
        private int my_index;
        /// <summary>
        /// Point size picked by SetFontSize so the longest name fits Area. It stays 0 until Design
        /// runs.
        /// </summary>
        private int font_size;

        // constructors -----------------------------------------------------
        public IFormsDataCCType()
        {
            OnEntry = string.Empty;
            OnExit = string.Empty;
            OnChange = string.Empty;
            FixedLen = 0;
            my_list = new ArrayList();
            my_index = -1;
            font_size = 0;
        }

        // properties -------------------------------------------------------
        public override string Scripts
        {
            get
            {
                // Appends up to three Sub blocks to the base scripts; blank script bodies add
                // nothing.
                string b = base.Scripts;
                string s1, s2, s3;

                // OnEntry --------------------------------------------------
                if (OnEntry.Trim().Length > 0)
                {
                    // For Name "Card" and OnEntry "x", this gives "\r\n\r\nSub Card_Entry
                    // {}\r\nx\r\nEndSub\r\n". The spaces after _Entry and _Exit pad the suffixes
                    // to the width of _Change.
                    s1 = "\r\n\r\nSub " + Name + "_Entry  {}\r\n" +
                         OnEntry + "\r\nEndSub\r\n";
                }
                else s1 = string.Empty;

                // OnExit ---------------------------------------------------
                if (OnExit.Trim().Length > 0)
                {
                    s2 = "\r\n\r\nSub " + Name + "_Exit   {}\r\n" +
                         OnExit + "\r\nEndSub\r\n";
                }
                else s2 = string.Empty;

                // OnChange -------------------------------------------------
                if (OnChange.Trim().Length > 0)
                {
                    s3 = "\r\n\r\nSub " + Name + "_Change {}\r\n" +
                         OnChange + "\r\nEndSub\r\n";
                }
                else s3 = string.Empty;

                b = b + s1 + s2 + s3;
                return b;
            }
        }

        public override string Status
        {
            get
            {
                string s = string.Empty;
                // A prompt appears only for a visible, enabled, required field with no selection;
                // otherwise the status is empty.
                if (Visible && Enable && Require && (!Valid))
                    s = "Select the " + Title;
                return s;
            }
        }

        public string List
        {
            get
            {
                string t = string.Empty;
                for (int k = my_list.Count, i = 0; i < k; i++)
                {
                    DataListItem d = (DataListItem)my_list[i];
                    // Each code ends with CRLF, so this text can be fed back through the setter
                    // unchanged.
                    t = t + (string)d.data + "\r\n";
                }
                return t;
            }
            set
            {
                // Saves the current code so it can be selected again after the list is rebuilt at
                // the end. If the new list lacks that code, my_index becomes -1.
                string o = TypeCode;
                my_list.Clear();
                string[] a = CreditCardNumber.GetTypeCodes();
                string s = string.Empty;
                // The loop runs to i == k inclusive so a last line with no trailing CR is still
                // flushed. For "AB\r\nCD", "AB" ends at the \r, the \n is dropped as a control
                // character, and "CD" is flushed at i == k.
                for (int k = value.Length, i = 0; i <= k; i++)
                {
                    bool b = false;
                    if (i == k)
                    {
                        if (s.Length > 0)
                            b = true;
                    }
                    else
                    {
                        char c = value[i];
                        if (c == '\r')
                            b = true;
                        else
                        if (c >= ' ')
                        {
                            s = s + c;
                        }
                    }
                    if (b)
                    {
                        // Only lines matching a known code, ignoring case, are kept, and the known
                        // code's own spelling is stored. Unknown lines are skipped, and a repeated
                        // line adds a second entry.
                        for (int h = 0; h < a.Length; h++)
                        {
                            string t = a[h];
                            if (string.Compare(t, s, true) == 0)
                            {
                                string n = CreditCardNumber.GetTypeName(t);
                                my_list.Add(new DataListItem(n, t));
                                break;
                            }
                        }
                        s = string.Empty;
                    }
                }
                // An empty or fully unrecognised list falls back to every known type code.
                if (my_list.Count == 0)
                {
                    for (int i = 0; i < a.Length; i++)
                    {
                        string t = a[i];
                        string n = CreditCardNumber.GetTypeName(t);
                        my_list.Add(new DataListItem(n, t));
                    }
                }
                TypeCode = o;
                // Recomputes font_size because the set of names to fit has changed.
                Design();
            }
        }

        public string TypeCode
        {
            get
            {
                string k = string.Empty;
                if (my_index != -1)
                    k = (string)((DataListItem)my_list[my_index]).data;
                return k;
            }
            set
            {
                // The value is trimmed and compared ignoring case against each entry; the first
                // match wins. No match sets -1, which clears the selection.
                string k = value.Trim();
                int j = -1;
                for (int l = my_list.Count, i = 0; i < l; i++)
                {
                    string m = (string)((DataListItem)my_list[i]).data;
                    if (string.Compare(k, m, true) == 0)
                    {
                        j = i;
                        break;
                    }
                }
                my_index = j;
            }
        }

        public string TypeName
        {
            get
            {
                string s = string.Empty;
                if (my_index != -1)
                {
                    s = ((DataListItem)my_list[my_index]).text;
                }
                return s;
            }
        }

        public bool Valid
        {
            get
            {
                bool b = false;
                // Valid means only that some entry is selected.
                if (TypeCode.Length > 0)
                    b = true;
                return b;
            }
        }

        public override string Type { get { return "CCType"; } }

        public override int Mode { get { return 2; } }

        // miscellaneousmethods ---------------------------------------------
        public override string ToString()
        {
            string s;
            s = TypeName;
            return s;
        }

        public override void FileOut(FileStream f)
        {
            // Layout after the base data: one zero byte, three scripts each with an Int32 byte
            // count and UTF-8 bytes, FixedLen as Int16, then List and TypeCode each with an Int16
            // byte count. FileIn must read these in the same order.
            base.FileOut(f);

            UTF8Encoding ue = new UTF8Encoding();
            byte[] b;
            int k;

            ByteStream.PutByte(f, 0);
            b = ue.GetBytes(OnEntry);
            k = b.Length;
            ByteStream.PutInt32(f, k);
            f.Write(b, 0, k);

            b = ue.GetBytes(OnExit);
            k = b.Length;
            ByteStream.PutInt32(f, k);
            f.Write(b, 0, k);

            b = ue.GetBytes(OnChange);
            k = b.Length;
            ByteStream.PutInt32(f, k);
            f.Write(b, 0, k);

            ByteStream.PutInt16(f, (short)FixedLen);

            b = ue.GetBytes(List);
            k = b.Length;
            // The length is cast to short, so the list text must stay within Int16 range to read
            // back correctly.
            ByteStream.PutInt16(f, (short)k);
            f.Write(b, 0, k);

            b = ue.GetBytes(TypeCode);
            k = b.Length;
            ByteStream.PutInt16(f, (short)k);
            f.Write(b, 0, k);
        }

        public override void FileIn(FileStream f)
        {
            base.FileIn(f);
            
            UTF8Encoding ue = new UTF8Encoding();
            byte[] b;
            int k;

            // Reads and discards the marker byte written by FileOut.
            ByteStream.GetByte(f);

            k = ByteStream.GetInt32(f);
            b = new byte[k];
            f.Read(b, 0, k);
            OnEntry = ue.GetString(b, 0, k);

            k = ByteStream.GetInt32(f);
            b = new byte[k];
            f.Read(b, 0, k);
            OnExit = ue.GetString(b, 0, k);

            k = ByteStream.GetInt32(f);
            b = new byte[k];
            f.Read(b, 0, k);
            OnChange = ue.GetString(b, 0, k);

            FixedLen = ByteStream.GetInt16(f);

            k = ByteStream.GetInt16(f);
            b = new byte[k];
            f.Read(b, 0, k);
            // List must be set before TypeCode, because setting TypeCode only selects an entry
            // that already exists in my_list.
            List = ue.GetString(b, 0, k);

            k = ByteStream.GetInt16(f);
            b = new byte[k];
            f.Read(b, 0, k);
            TypeCode = ue.GetString(b, 0, k);
        }

        public override void DataOut(XmlElement e)
        {
            base.DataOut(e);

            e.SetAttribute("TypeCode", TypeCode);
        }

        public override void DataIn(XmlElement e)
        {
            base.DataIn(e);

            // A missing attribute leaves the current selection as it is.
            if (e.HasAttribute("TypeCode"))
                TypeCode = e.GetAttribute("TypeCode");
        }

        public override object PropGet(string n)
        {
            object v = null;
            // Property names are trimmed and matched without case; any other name goes to the base
            // class.
            switch (n.Trim().ToUpper())
            {
                case "TYPECODE": v = TypeCode; break;
                case "TYPENAME": v = TypeName; break;
                case "VALID": v = Valid; break;
                default: v = base.PropGet(n); break;
            }
            return v;
        }

        public override bool PropSet(string n, object data)
        {
            bool b = false;
            string i = "Property \"" + n.Trim() + "\"";
            switch (n.Trim().ToUpper())
            {
                case "TYPECODE":
                    // Null clears the selection. OnChange runs only if the code actually changed.
                    // A true result from the script restores the old code and returns false;
                    // otherwise linked number fields are checked and the form is marked dirty.
                    if (data == null)
                        data = string.Empty;
                    if (data is string)
                    {
                        b = true;
                        string t = TypeCode;
                        TypeCode = (string)data;
                        if (TypeCode != t)
                        {
                            object q = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
                            if ((q is bool) && (bool)q)
                            {
                                TypeCode = t;
                                b = false;
                            }
                            else
                            {
                                ResolveLink();
                                Parent.Parent.Dirty = true;
                            }
                        }
                    }
                    else
                        throw new System.Exception(i + " type mismatch");
                    break;
                case "TYPENAME":
                    throw new System.Exception(i + " is read-only");
                case "VALID":
                    // VALID can only be cleared: true throws, and false empties TypeCode with the
                    // same OnChange veto as TYPECODE.
                    if (data == null)
                        data = false;
                    if (data is bool)
                    {
                        bool v = (bool)data;
                        if (v)
                            throw new System.Exception(i + " can only be set to false");

                        b = true;
                        string s = TypeCode;
                        TypeCode = string.Empty;
                        if (TypeCode != s)
                        {
                            object r = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
                            if ((r is bool) && (bool)r)
                            {
                                TypeCode = s;
                                b = false;
                            }
                            else
                            {
                                ResolveLink();
                                Parent.Parent.Dirty = true;
                            }
                        }
                    }
                    else
                        throw new System.Exception(i + " type mismatch");
                    break;
                default:
                    b = base.PropSet(n, data);
                    break;
            }
            return b;
        }

        public override void Import(object data)
        {
            base.Import(data);

            // The source must be the same field type, or the cast throws. List is copied before
            // TypeCode so the code can be found in the rebuilt list.
            IFormsDataCCType d = (IFormsDataCCType)data;

            OnEntry = string.Copy(d.OnEntry);
            OnExit = string.Copy(d.OnExit);
            OnChange = string.Copy(d.OnChange);
            FixedLen = d.FixedLen;
            List = d.List;
            TypeCode = d.TypeCode;
        }

        // painting methods for singleline text -----------------------------
        public override void ToCanvas(Canvas c)
        {
            // Draws nothing when no entry is selected. Text size comes from font_size, set by
            // Design.
            string t = TypeName;
            if (t.Length > 0)
            {
                c.FontSize = font_size;
                if (FixedLen > 0)
                    FixLenCanvas(FixedLen, c, t);
                else
                {
                    int cx = my_area.Left;
                    int cy = my_area.Top;
                    c.CursorX = cx;
                    c.CursorY = cy;
                    c.PutText(t);
                }
            }
        }

        public override void Show(int rx, int ry, Graphics gview, bool mark)
        {
            IFormsForm p = Parent.Parent;
            // Draws nothing outside design mode; in design mode it draws only the fixed-length
            // marks, and only for a marked field.
            if (p.Design)
            {
                if (mark)
                {
                    if (FixedLen > 0)
                        FixLenShow(FixedLen, rx, ry, gview);
                }
            }
        }

        public override void Paint(int rx, int ry, Graphics gview)
        {
            string s = TypeName;
            if (s.Length > 0)
            {
                Color c = Parent.Parent.ColorOfData;
                SolidBrush w = new SolidBrush(c);
                // Converts points to pixels: 10 pt at ry 96 gives 10*96/72 = 13.33 px.
                float fs1 = (font_size * ry) / 72.0f;
                Font f1 = new Font(font_name, fs1, GraphicsUnit.Pixel);
                if (FixedLen > 0)
                    FixLenPaint(FixedLen, rx, ry, gview, f1, w, s);
                else
                {
                    // Area uses 1440 units per inch, so Left 1440 at rx 96 lands at pixel 96.
                    int cx = (Area.Left * rx) / 1440;
                    int cy = (Area.Top * ry) / 1440;
                    gview.DrawString(s, f1, w, cx, cy);
                }
                f1.Dispose();
                w.Dispose();
            }
        }

        public override bool InputOn(int rx, int ry, Control parent, int cx, int cy)
        {
            bool b = false;
            IFormsForm p = Parent.Parent;
            // OnEntry runs first; if it returns true, no editor is created and the method returns
            // true.
            object r = p.DoScript(OnEntry, "Entry for data " + Name);
            p.Clean();
            if ((r is bool) && (bool)r)
                b = true;
            else
            {
                // The combo box is widened by the scroll bar width to leave room for the drop-down
                // button. The 2 px offset and 4 px growth add a border around Area.
                int f = SystemInformation.VerticalScrollBarWidth;
                cx = cx - 2;
                cy = cy - 2;
                int cw = (Area.Width * rx) / 1440 + f + 4;
                int ch = (Area.Height * ry) / 1440 + 4;
                InputTag v = new InputTag();
                // Keeps the selection from entry time so cancel and a script veto can return to
                // it.
                v.UndoIndex = my_index;
                ComboBox a = new ComboBox();
                a.Name = "input";
                a.Tag = v;
                a.Location = new Point(cx, cy);
                a.Size = new Size(cw, ch);
                a.DropDownStyle = ComboBoxStyle.DropDownList;
                a.TabStop = false;
                float fs1 = (font_size * ry) / 72.0f;
                a.Font = new Font(font_name, fs1, GraphicsUnit.Pixel);
                for (int l = my_list.Count, i = 0; i < l; i++)
                {
                    a.Items.Add(my_list[i]);
                }
                // Set before the handler is attached, so the first selection does not run
                // SelChange.
                a.SelectedIndex = my_index;
                a.SelectedIndexChanged += new System.EventHandler(SelChange);
                parent.Controls.Add(a);
                a.BringToFront();
                a.Show();
                a.Focus();
            }
            return b;
        }

        public override bool InputOff(Control input, bool cancel)
        {
            bool b = false;
            ComboBox a = (ComboBox)input;
            InputTag v = (InputTag)a.Tag;
            // On commit, linked number fields are checked. On cancel, the entry-time selection is
            // restored and OnChange runs again for the restored value.
            if (!cancel)
                ResolveLink();
            else
            {
                my_index = v.UndoIndex;
                Parent.Parent.DoScript(OnChange, "Change for data " + Name);
                Parent.Parent.Dirty = true;
                Parent.Parent.Clean();
            }
            if (!b)
            {
                // The editor is removed, then OnExit runs.
                InputDump(a);
                Parent.Parent.DoScript(OnExit, "Exit for data " + Name);
                Parent.Parent.Clean();
            }
            return b;
        }

        /// <summary>
        /// Reports whether type_code appears in this field's list, ignoring case.
        /// </summary>
        public bool CanType(string type_code)
        {
            bool b = false;
            for (int l = my_list.Count, i = 0; i < l; i++)
            {
                string k = (string)((DataListItem)my_list[i]).data;
                if (string.Compare(k, type_code, true) == 0)
                {
                    b = true;
                    break;
                }
            }
            return b;
        }

        // privateroutines --------------------------------------------------
        protected override void Design()
        {
            SetFontSize();
        }

        /// <summary>
        /// Starts at font_size_max and steps down by one point until every name, measured at 96 dpi
        /// with 5% added, fits Area in both width and height. It stops at font_size_min. Returns
        /// true if names still do not fit at the minimum.
        /// </summary>
        private bool SetFontSize()
        {
            bool v = false;
            Bitmap b = new Bitmap(1, 1);
            Graphics g = Graphics.FromImage(b);
            font_size = font_size_max;
            do
            {
                v = false;
                float fs1 = (font_size * 96) / 72.0f;
                // Adds a 5% margin: 12 pt becomes 16 px, then 16.8 px.
                fs1 = fs1 * 1.05f;
                Font f = new Font(font_name, fs1, GraphicsUnit.Pixel);
                for (int l = my_list.Count, i = 0; i < l; i++)
                {
                    string t = ((DataListItem)my_list[i]).text;
                    Size s = g.MeasureString(t, f,
                        0, StringFormat.GenericTypographic).ToSize();
                    // Turns pixels back into Area units: 96 px becomes 1440.
                    int cw = (s.Width * 1440) / 96;
                    int ch = (s.Height * 1440) / 96;
                    if ((cw <= Area.Width) && (ch <= Area.Height))
                        continue;
                    v = true;
                    break;
                }
                f.Dispose();
                if (v)
                {
                    if (font_size == font_size_min)
                        break;
                    font_size--;
                }
            } while (v);
            g.Dispose();
            b.Dispose();
            return v;
        }

        protected void ResolveLink()
        {
            // Runs only when a type is selected. Each sibling IFormsDataCCNumber whose LinkToType
            // names this field (ignoring case) is checked. If that sibling is valid with a
            // different type code, it is cleared through its own VALID property.
            if (Valid)
            {
                for (int l = Parent.List.Count, i = 0; i < l; i++)
                {
                    IFormsData d = (IFormsData)Parent.List[i];
                    if (d is IFormsDataCCNumber)
                    {
                        IFormsDataCCNumber p = (IFormsDataCCNumber)d;
                        if ((p.LinkToType.Length > 0) &&
                            (string.Compare(Name, p.LinkToType, true) == 0))
                        {
                            if (p.Valid && (string.Compare(TypeCode, p.TypeCode, true) != 0))
                                p.PropSet("VALID", false);
                        }
                    }
                }
            }
        }

        private void SelChange(object sender, System.EventArgs e)
        {
            ComboBox a = (ComboBox)sender;
            InputTag v = (InputTag)a.Tag;
            // Setting SelectedIndex again during a veto re-enters this handler, but the equal
            // indexes make that call do nothing.
            if (my_index != a.SelectedIndex)
            {
                my_index = a.SelectedIndex;
                object r = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
                // A true result from OnChange reverts to the entry-time index, not to the previous
                // pick. Any other result marks the form dirty.
                if ((r is bool) && (bool)r)
                {
                    my_index = v.UndoIndex;
                    a.SelectedIndex = my_index;
                }
                else
                    Parent.Parent.Dirty = true;
                Parent.Parent.Clean();
            }
        }

        // classInputTag --------------------------------------------------
        protected class InputTag
        {
            /// <summary>
            /// Selection index saved when the editor opens.
            /// </summary>
            public int UndoIndex;

            public InputTag()
            {
                UndoIndex = 0;
            }
        }
    };
};
//
// end of file
/////////////////////////////////////////////////////////////////////////////
