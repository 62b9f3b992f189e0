/*
 * Holds a drop-down list: string entries, a selected index where -1 means none, and entry, exit
 * and change scripts. Assigning List splits text at carriage returns and then refits font_size so
 * that every entry fits Area. Selection changes from PropSet, the on-screen ComboBox and SelChange
 * follow one pattern: change the index, run OnChange through Parent.Parent.DoScript, restore the
 * old index if it returns boolean true, and otherwise mark Parent.Parent.Dirty. InputOn keeps the
 * pre-edit index in an InputTag on the ComboBox so that SelChange and InputOff can roll back.
 * FileOut and FileIn share one field order, and a version byte decides whether FixedLen is
 * present.
 */
namespace Library
{
	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Drawing;
	using System.Drawing.Text;
	using System.Drawing.Drawing2D;
	using System.Collections;
	using System.Windows.Forms;

	public class IFormsDataList : IFormsData
	{
		public string OnEntry;
		public string OnExit;
		public string OnChange;

		/// <summary>
		/// When FixedLen is above zero, printing, painting and design marks use the FixLen helpers
		/// with this count instead of plain text.
		/// </summary>
		public int FixedLen;

		private ArrayList my_list;
		/// <summary>
		/// my_index is -1 or a valid position in my_list. The SelIndex setter keeps out-of-range
		/// values out, and the SelText setter stores -1 when no entry matches.
		/// </summary>
		private int my_index;

		/// <summary>
		/// Size in points: Paint divides by 72. SetFontSize fits it between font_size_min and
		/// font_size_max.
		/// </summary>
		private int font_size;

		public IFormsDataList ()
		{
			OnEntry = string.Empty;
			OnExit = string.Empty;
			OnChange = string.Empty;
			FixedLen = 0;

			my_list = new ArrayList ();
			my_index = -1;

			font_size = 0;
		}

		public override string Scripts
		{
			get
			{
				string r = base.Scripts;

				string a;
				if (OnEntry.Trim().Length > 0)
				{
					a = "\r\n\r\nSub " + Name + "_Entry  {}\r\n" + OnEntry + "\r\nEndSub\r\n";
				}
				else
				{
					a = string.Empty;
				}

				string b;
				if (OnExit.Trim().Length > 0)
				{
					b = "\r\n\r\nSub " + Name + "_Exit   {}\r\n" + OnExit + "\r\nEndSub\r\n";
				}
				else
				{
					b = string.Empty;
				}

				string c;
				if (OnChange.Trim().Length > 0)
				{
					c = "\r\n\r\nSub " + Name + "_Change {}\r\n" + OnChange + "\r\nEndSub\r\n";
				}
				else
				{
					c = string.Empty;
				}

				return r + a + b + c;
			}
		}

		public override string Status
		{
			get
			{
				string r = string.Empty;

				// A required, visible, enabled list with no selection asks for a choice, using
				// Title.
				if (Visible && Enable && Require && (! Valid))
				{
					r = "Select the " + Title;
				}

				return r;
			}
		}


        // a split feature of string member of list data
        //
        public string List
        {
            get
            {
                // Each entry is followed by CR LF, so ["a","b"] gives "a\r\nb\r\n", which the
                // setter splits back into the same two entries.
                string r = string.Empty;
                int n = my_list.Count;
                for (int i = 0; i < n; i++)
                {
                    r = r + (string)my_list[i] + "\r\n";
                }

                return r;
            }

            set
            {
                // The selected text is saved before the list is cleared, because the old index may
                // not fit the new entries.
                string s = SelText;
                my_list.Clear();

                string o = string.Empty;
                int n = value.Length;
                // The loop runs to n inclusive so that a last piece without a CR is still added.
                // Each CR ends an entry even when the entry is empty, and LF and other characters
                // below space are dropped. So "a\r\n\r\nb" gives "a", "" and "b", while a trailing
                // CR LF adds no empty entry.
                for (int i = 0; i <= n; i++)
                {
                    bool input = false;

                    // last char
                    if (i == (n))
                    {
                        if (o.Length > 0)
                        {
                            input = true;
                        }
                    }

                    else
                    {
                        char a = value[i];
                        if (a == '\r')
                        {
                            input = true;
                        }
                        else if (a >= ' ')
                        {
                            o += a;
                        }
                    }

                    if (input)
                    {
                        my_list.Add(o.Trim());
                        o = string.Empty;
                    }
                }

                // Changing the entries refits the font size to the longest entry. The chosen
                // entry is looked up again in the new list.
                if (my_index != -1)
                {
                    // If the saved text is missing from the new entries, the selection becomes -1.
                    SelText = s;
                }
                Design();
            }
        }

		public string SelText
		{
			get
			{
				string r = string.Empty;
				if (my_index != -1)
				{
					r = (string)my_list[my_index];
				}
				return r;
			}

			set
			{
				// The value is trimmed, the first entry that matches ignoring case wins, and text
				// with no match clears the selection.
				string a = value.Trim();

				int r = -1;
				int n = my_list.Count;
				for (int i = 0; i < n; i++)
				{
					string x = (string)my_list[i];
					if (string.Compare(a, x, true) == 0)
					{
						r = i;
						break;
					}
				}
				my_index = r;
			}
		}

		public int SelIndex
		{
			get
			{
				return my_index;
			}

			set
			{
				int me = value;

				int i0 = 0;
				int i1 = (my_list.Count - 1);
				// Any negative or too-large index becomes -1; with 3 entries, 5 gives -1.
				if ((me < i0) || (me > i1))
				{
					me = -1;
				}

				my_index = me;
			}
		}

		public bool Valid
		{
			get
			{
				bool b = false;
				if (my_index != -1)
				{
					b = true;
				}
				return b;
			}
		}

		public override string Type
		{
			get
			{
				return "List";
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
			return SelText;
		}


		// file ==================================================

		public override void FileOut(FileStream f)
		{
			base.FileOut(f);
			UTF8Encoding code = new UTF8Encoding();

			// Version byte; FileIn reads FixedLen only when this byte is above zero.
			ByteStream.PutByte(f, (byte)1);


            byte[] ba = code.GetBytes(OnEntry);
            int len = ba.Length;
            ByteStream.PutInt32(f, len);
            f.Write(ba, 0, len);

            ba = code.GetBytes(OnExit);
            len = ba.Length;
            ByteStream.PutInt32(f, len);
            f.Write(ba, 0, len);

            ba = code.GetBytes(OnChange);
            len = ba.Length;
            ByteStream.PutInt32(f, len);
            f.Write(ba, 0, len);


            // FixedLen, the list's byte length and SelIndex are stored as Int16, so values outside
            // the short range wrap.
            ByteStream.PutInt16(f, (short)FixedLen);
            ba = code.GetBytes(List);
            len = ba.Length;
            ByteStream.PutInt16(f, (short)len);
            f.Write(ba, 0, len);
            ByteStream.PutInt16(f, (short)SelIndex);
        }


		public override void FileIn(FileStream f)
		{
			base.FileIn(f);

			UTF8Encoding code = new UTF8Encoding();
            byte[] ba;
            int len;

			int ver = ByteStream.GetByte(f);

			len = ByteStream.GetInt32(f);
			ba = new byte[len];
			f.Read(ba, 0, len);
			OnEntry = code.GetString(ba, 0, len);

			len = ByteStream.GetInt32(f);
			ba = new byte[len];
			f.Read(ba, 0, len);
			OnExit = code.GetString(ba, 0, len);

			len = ByteStream.GetInt32(f);
			ba = new byte[len];
			f.Read(ba, 0, len);
			OnChange = code.GetString(ba, 0, len);

            if (ver > 0)
            {
                FixedLen = ByteStream.GetInt16(f);
            }

			len = ByteStream.GetInt16(f);
			ba = new byte[len];
			f.Read(ba, 0, len);
			// Assigning List splits the text and refits the font. SelIndex is set afterwards so
			// that it is range-checked against the loaded entries.
			List = code.GetString(ba, 0, len);

			SelIndex = ByteStream.GetInt16(f);
		}


        public override void DataOut(XmlElement e)
        {
            base.DataOut(e);

			e.SetAttribute("SelText", SelText);
			e.SetAttribute("SelIndex", SelIndex.ToString());
        }


        public override void DataIn(XmlElement e)
        {
            base.DataIn(e);

			// SelIndex takes precedence over SelText, although DataOut writes both.
			if (e.HasAttribute("SelIndex"))
			{
				SelIndex = ToInt32(e.GetAttribute("SelIndex"));
			}
			else if (e.HasAttribute("SelText"))
			{
				SelText = e.GetAttribute("SelText");
			}
        }


        // operate ===============================================

        // verify the data type
        // throw before changing the attribute


		public override object PropGet(string n)
		{
			object r = null;

			switch (n.Trim().ToUpper())
			{
			case "SELTEXT":
				r = SelText;
				break;
			case "SELINDEX":
				r = SelIndex;
				break;
			case "VALID":
				r = Valid;
				break;
			default: // call parent member
				r = base.PropGet(n);
				break;
			}

			return r;
		}


		public override bool PropSet(string n, object data)
		{
			bool r = false;

			string er = "Property \"" + n.Trim() + "\"";

			switch (n.Trim().ToUpper())
			{

			case "SELTEXT":

				// OnChange runs only if the index actually moves. Unmatched text clears the
				// selection, which counts as a change when something was selected.
				if (data == null) { data = string.Empty; }
				if (data is string)
				{
					r = true;
					int b = SelIndex;
					SelText = (string)data;
					if (SelIndex != b)
					{
						object x = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
						if ((x is bool) && ((bool)x))
						{
							SelIndex = b;
							r = false;
						}
						else
						{
							Parent.Parent.Dirty = true;
						}
					}
				}
				else
				{
					throw(new Exception(er + " type mismatch"));
				}
				break;


			case "SELINDEX":

				if (data == null) { data = -1; }
				// Only integer boxes are accepted. Convert.ToInt32 throws for an Int64 outside the
				// int range, and an out-of-range index becomes -1.
				if (data is Int16 || data is Int32 || data is Int64)
				{
					r = true;
					int b = SelIndex;
					SelIndex = System.Convert.ToInt32(data);
					if (SelIndex != b)
					{
						object x = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
						if ((x is bool) && ((bool)x))
						{
							SelIndex = b;
							r = false;
						}
						else
						{
							Parent.Parent.Dirty = true;
						}
					}
				}
				else
				{
					throw(new Exception(er + " type mismatch"));
				}
				break;


			case "VALID":

				if (data == null) { data = false; }
				if (data is bool)
				{
					bool ok = (bool)data;
					// VALID can only clear the selection, so true is refused.
					if (ok)
					{
						throw(new Exception(er + " can only be set to false"));
					}

					r = true;
					int b = SelIndex;
					SelIndex = -1;
					if (SelIndex != b)
					{
						object x = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
						if ((x is bool) && ((bool)x))
						{
							SelIndex = b;
							r = false;
						}
						else
						{
							Parent.Parent.Dirty = true;
						}
					}
				}
				else
				{
					throw(new Exception(er + " type mismatch"));
				}
				break;


			default: // call parent member

				r = base.PropSet(n, data);
				break;
			}

			return r;
		}


        public override void Import(object data)
        {
            base.Import(data);
			// The cast throws if data is not an IFormsDataList. List is copied before SelIndex so
			// that the index is checked against the copied entries.
			IFormsDataList other = (IFormsDataList)data;
			OnEntry = string.Copy(other.OnEntry);
            OnExit = string.Copy(other.OnExit);
            OnChange = string.Copy(other.OnChange);
            FixedLen = other.FixedLen;

			List = other.List;
            SelIndex = other.SelIndex;
        }


        // operate - canvas

        public override void ToCanvas(Canvas c)
        {
            string s = SelText;
            if (s.Length > 0)
            {
				// font_size comes from the last SetFontSize fit; nothing is printed when no entry
				// is selected.
				c.FontSize = font_size;

				if (FixedLen > 0)
				{
                    FixLenCanvas(FixedLen, c, s);
                    return;
                }

                int rx = my_area.Left;
                int ry = my_area.Top;
                c.CursorX = rx;
                c.CursorY = ry;
                c.PutText(s);
            }
        }


        // gdi

        public override void Show(int rx, int ry, Graphics gview, bool mark)
        {
			if (Parent.Parent.Design)
			{
				// Only design mode with mark set draws the fixed-length guides.
				if (mark && (FixedLen > 0))
                {
                    FixLenShow(FixedLen, rx, ry, gview);
                }
			}
        }


        public override void Paint(int rx, int ry, Graphics gview)
        {
			// Draw Entry

			string text = SelText;
			if (text.Length > 0)
			{
				Color cl = Parent.Parent.ColorOfData;
				SolidBrush myb = new SolidBrush(cl);

				// Points to pixels: 12 pt at ry 96 gives 16 px.
				float f1 = ((float)(font_size * ry)) / 72;
				Font mf = new Font(font_name, f1, GraphicsUnit.Pixel);

				if (FixedLen > 0)
                {
                    FixLenPaint(FixedLen, rx, ry, gview, mf, myb, text);
                }
                else
                {
                    int px = (Area.Left * rx) / 1440;
				    int py = (Area.Top * ry) / 1440;
				    gview.DrawString(text, mf, myb, px, py);
                }
				
				mf.Dispose();
				myb.Dispose();
			}
        }


        // operate - window

        public override bool InputOn(int rx, int ry, Control parent, int cx, int cy)
        {
            bool r = false;

			// A boolean true from OnEntry returns true without creating the ComboBox; otherwise
			// the method returns false after showing it.
			object re = Parent.Parent.DoScript(OnEntry, "Entry for data " + Name);
			Parent.Parent.Clean();
			if ((re is bool) && ((bool)re == true))
			{
				r = true;
				return r;
			}


			int sbw = SystemInformation.VerticalScrollBarWidth;	
			cx = cx - 2;
			cy = cy - 2;

			// The box is widened by the scroll-bar width plus 4 px and moved 2 px up and left of
			// cx, cy.
			int sx = ((Area.Width * rx) / 1440) + sbw + 4;
			int sy = ((Area.Height * ry) / 1440) + 4;

			InputTag tag = new InputTag();

			ComboBox cb = new ComboBox();
			cb.Name = "input";
			cb.Tag = tag;
			cb.Location = new Point(cx, cy);
			cb.Size = new Size(sx, sy);
			// DropDownList allows only listed entries, so SelectedIndex always matches a position
			// in my_list or is -1.
			cb.DropDownStyle = ComboBoxStyle.DropDownList;
			cb.TabStop = false;
            tag.UndoIndex = SelIndex;

			float a = ((float)(font_size * ry)) / 72;
			cb.Font = new Font(font_name, a, GraphicsUnit.Pixel);

			int n = my_list.Count;
			for (int i = 0; i < n; i++)
			{
				cb.Items.Add(my_list[i]);
			}
			// This is set before the handler is attached, so the initial index does not fire
			// SelChange.
			cb.SelectedIndex = SelIndex;

			cb.SelectedIndexChanged += new EventHandler(SelChange);

			parent.Controls.Add(cb);
			cb.BringToFront();
			cb.Show();
			cb.Focus();

			return r;
        }


        public override bool InputOff(Control input, bool cancel)
        {
            bool r = false;

			ComboBox cb = (ComboBox)input;
			InputTag tag = (InputTag)cb.Tag;

			// Cancel restores the pre-edit index, runs OnChange without checking its result and
			// marks the form dirty. r stays false, so InputDump and OnExit always run afterwards.
			if (cancel)
			{
				SelIndex = tag.UndoIndex;
				Parent.Parent.DoScript(OnChange, "Change for data " + Name);
				Parent.Parent.Dirty = true;
				Parent.Parent.Clean();
			}

			if (! r)
			{
				InputDump(cb);
				Parent.Parent.DoScript(OnExit, "Exit for data " + Name);
				Parent.Parent.Clean();
			}

			return r;
        }


		// operate - logic

		protected override void Design ()
		{
			SetFontSize();
		}


		/// <summary>
		/// Starts at font_size_max and lowers the size one point at a time until every entry,
		/// measured at 96 dpi and enlarged by 5%, fits Area's width and height. It stops at
		/// font_size_min and returns true if entries still overflow there. An empty list keeps the
		/// maximum.
		/// </summary>
		private bool SetFontSize ()
		{
			bool overflow;
			Bitmap bmp = new Bitmap(1, 1);
			Graphics gr = Graphics.FromImage(bmp);

			font_size = font_size_max;

			do
			{
				overflow = false;
				// Points to pixels at 96 dpi: 12 pt gives 16 px, then 16.8 px after the 5% margin.
				float a = font_size * 96 / 72.0f; // pixel
				a *= 1.05f;
				Font mf = new Font(font_name, a, GraphicsUnit.Pixel);

				int n = my_list.Count;
				{
					for (int i = 0; i < n; i++)
					{
						string calc = (string)my_list[i];
						Size ms = gr.MeasureString(calc, mf, 0, StringFormat.GenericTypographic).ToSize();

						// Pixels back to 1440ths of an inch: 200 px wide gives 200*1440/96 = 3000
						// units.
						int mx = (ms.Width * 1440) / 96;
						int my = (ms.Height * 1440) / 96;
						if (mx <= Area.Width && my <= Area.Height)
						{
							continue;
						}
						else
						{
							overflow = true;
							break;
						}
					}
				}

				mf.Dispose();

				if (overflow)
				{
					if (font_size == font_size_min)
					{
						break;
					}
					else
					{
						font_size--;
					}
				}
			}

			while (overflow);

			gr.Dispose();
			bmp.Dispose();

			return overflow;
		}


        protected class InputTag
        {
            /// <summary>
            /// The index from before the ComboBox edit, shared by InputOn, SelChange and InputOff
            /// through the control's Tag.
            /// </summary>
            public int UndoIndex;

            public InputTag()
            {
                UndoIndex = 0;
            }
        }


		// event

        private void SelChange(object sender, EventArgs e)
        {
			ComboBox cb = (ComboBox) sender;
			InputTag tag = (InputTag) cb.Tag;

			// A veto sets cb.SelectedIndex back, which fires this handler again. SelIndex already
			// matches at that point, so the script does not rerun. A veto returns to the pre-edit
			// index, not to the previous pick.
			if (SelIndex != cb.SelectedIndex)
			{
				SelIndex = cb.SelectedIndex;

				object re = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
				if ((re is bool) && ((bool)re == true))
				{
                    SelIndex = tag.UndoIndex;
                    cb.SelectedIndex = SelIndex;
				}
				else
				{
					Parent.Parent.Dirty = true;
				}
				Parent.Parent.Clean();
			}
		}
	}
}
