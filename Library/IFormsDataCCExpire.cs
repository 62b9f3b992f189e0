/*
 * Holds a credit card expiry date as a form data item that can be empty or valid, with entry, exit
 * and change scripts. Values set through the Value property are clamped to the range of the
 * CtrlCCExpire editor. Edits from script property calls and from the on-screen editor take the
 * same path: record the old state, apply the new one, run OnChange, and roll back if the script
 * returns true. The item round-trips through a binary stream and XML attributes, and is drawn to
 * screen, canvas or an inline editor using a font size fitted to its area.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using System.Xml;
using System.Text;

// IFormsDataCCExpire

namespace Library
{
	public class IFormsDataCCExpire : IFormsData
	{
		/// <summary>
		/// Script bodies for the entry, exit and change events; blank or whitespace-only text
		/// produces no Sub in Scripts.
		/// </summary>
		public string	 OnEntry;
		public string	 OnExit;
		public string	 OnChange;
		/// <summary>
		/// When greater than zero, drawing goes through the FixLen helpers instead of plain text at
		/// the area's top-left.
		/// </summary>
		public int	 FixedLen;

		/// <summary>
		/// False means the item is empty; my_value then holds a placeholder, not user data.
		/// </summary>
		private bool		my_valid;
		private DateTime	my_value;

		/// <summary>
		/// Set by SetFontSize during Design; the constructor starts it at zero.
		/// </summary>
		private int font_size;

		public IFormsDataCCExpire()
		{
			OnEntry	  = string.Empty;
			OnExit	  = string.Empty;
			OnChange  = string.Empty;
			FixedLen  = 0;
			my_valid  = false;
			my_value  = CreditCardDate.Normalize(DateTime.Today);
			font_size = 0;
		}
		public override string Scripts
		{
			get
			{
				string r;
				{
					// Appends one Sub block per non-blank handler to the base scripts, named after
					// the item, e.g. Name "Exp" with OnExit "x" adds a block headed "Sub Exp_Exit
					// {}" containing x.
					string a = base.Scripts;
					string b;
					if (OnEntry.Trim().Length != 0)
					{
						string[] m = { "\r\n\r\nSub ", Name, "_Entry  {}\r\n",
							OnEntry, "\r\nEndSub\r\n" };
						b = string.Concat(m);
					}
					else
					{
						b = string.Empty;
					}
					string c;
					if (OnExit.Trim().Length != 0)
					{
						string[] m = { "\r\n\r\nSub ", Name, "_Exit   {}\r\n",
							OnExit, "\r\nEndSub\r\n" };
						c = string.Concat(m);
					}
					else
					{
						c = string.Empty;
					}
					string d;
					if (OnChange.Trim().Length != 0)
					{
						string[] m = { "\r\n\r\nSub ", Name, "_Change {}\r\n",
							OnChange, "\r\nEndSub\r\n" };
						d = string.Concat(m);
					}
					else
					{
						d = string.Empty;
					}
					r = a + b + c + d;
				}
				return r;
			}
		}
		public override string Status
		{
			get
			{
				string r;
				{
					string a = string.Empty;
					// Reports a prompt only for a required item that is shown, enabled and still
					// empty; otherwise the status is empty.
					if (Visible && Enable && Require && !Valid)
					{
						a = "Enter the " + Title;
					}
					r = a;
				}
				return r;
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
				// Clearing validity resets the stored date to today, so a stale value is not kept
				// behind an empty item.
				if (!my_valid)
				{
					my_value = CreditCardDate.Normalize(DateTime.Today);
				}
			}
		}
		public DateTime Value
		{
			get
			{
				// The stored date is clamped again on read, so it never falls outside January of
				// MinYear through December of MaxYear.
				DateTime minimum = CreditCardDate.Normalize(CtrlCCExpire.MinYear, 1);
				DateTime maximum = CreditCardDate.Normalize(CtrlCCExpire.MaxYear, 12);
				DateTime r = CreditCardDate.Normalize(my_value);
				if (r < minimum)
				{
					r = minimum;
				}
				if (r > maximum)
				{
					r = maximum;
				}
				return r;
			}
			set
			{
				DateTime minimum = CreditCardDate.Normalize(CtrlCCExpire.MinYear, 1);
				DateTime maximum = CreditCardDate.Normalize(CtrlCCExpire.MaxYear, 12);
				DateTime v = CreditCardDate.Normalize(value);
				if (v < minimum)
				{
					v = minimum;
				}
				if (v > maximum)
				{
					v = maximum;
				}
				my_value = v;
				// Assigning any date also marks the item valid; callers that want an empty item
				// must set Valid to false afterwards.
				my_valid = true;
			}
		}
		public override string Type
		{
			get
			{
				return "CCExpire";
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
			string r = CreditCardDate.ToString(Value);
			return r;
		}
		/// <summary>
		/// Writes the base record, a version byte, three length-prefixed UTF-8 scripts, FixedLen as
		/// Int16, then a flag byte followed by the date only when valid. FileIn reads the same
		/// order, so both must change together.
		/// </summary>
		public override void FileOut(FileStream f)
		{
			base.FileOut(f);
			UTF8Encoding u = new UTF8Encoding();
			byte[] a;
			int n;
			ByteStream.PutByte(f, 0); // version
			a = u.GetBytes(OnEntry);
			n = a.Length;
			ByteStream.PutInt32(f, n);
			f.Write(a, 0, n);
			a = u.GetBytes(OnExit);
			n = a.Length;
			ByteStream.PutInt32(f, n);
			f.Write(a, 0, n);
			a = u.GetBytes(OnChange);
			n = a.Length;
			ByteStream.PutInt32(f, n);
			f.Write(a, 0, n);
			ByteStream.PutInt16(f, (short)(FixedLen));
			if (Valid)
			{
				ByteStream.PutByte(f, 255);
				ByteStream.PutDateTime(f, Value);
			}
			else
			{
				ByteStream.PutByte(f, 0);
			}
		}
		public override void FileIn(FileStream f)
		{
			base.FileIn(f);
			UTF8Encoding u = new UTF8Encoding();
			byte[] a;
			int n;
			ByteStream.GetByte(f); // version
			n = ByteStream.GetInt32(f);
			a = new byte[n];
			f.Read(a, 0, n);
			OnEntry = u.GetString(a, 0, n);
			n = ByteStream.GetInt32(f);
			a = new byte[n];
			f.Read(a, 0, n);
			OnExit = u.GetString(a, 0, n);
			n = ByteStream.GetInt32(f);
			a = new byte[n];
			f.Read(a, 0, n);
			OnChange = u.GetString(a, 0, n);
			FixedLen = ByteStream.GetInt16(f);
			// A zero flag means no date follows; any other value means a DateTime follows.
			if (ByteStream.GetByte(f) == 0)
			{
				Valid = false;
			}
			else
			{
				Valid = true;
				Value = ByteStream.GetDateTime(f);
			}
		}
		public override void DataOut(XmlElement e)
		{
			base.DataOut(e);
			e.SetAttribute("Valid", Valid.ToString());
			// Value is written only for a valid item, and DataIn reads it only when Valid is true.
			if (Valid)
			{
				e.SetAttribute("Value", Value.ToString());
			}
		}
		public override void DataIn(XmlElement e)
		{
			base.DataIn(e);
			// Without a Valid attribute the current validity is kept.
			if (e.HasAttribute("Valid"))
			{
				Valid = ToBoolean(e.GetAttribute("Valid"));
			}
			if (Valid && e.HasAttribute("Value"))
			{
				Value = ToDateTime(e.GetAttribute("Value"));
			}
		}
		public override object PropGet(string n)
		{
			object r;
			{
				object b = null;
				// Property names are matched after trimming and upper-casing; unknown names fall
				// through to the base class.
				switch (n.Trim().ToUpper())
				{
					case "VALID":
						b = Valid;
						break;
					case "VALUE":
						b = Value;
						break;
					default:
						b = base.PropGet(n);
						break;
				}
				r = b;
			}
			return r;
		}
		public override bool PropSet(string n, object data)
		{
			bool r;
			{
				bool b = false;
				string p = "Property \"" + n.Trim() + "\"";
				switch (n.Trim().ToUpper())
				{
					case "VALID":
						// Null is treated as false, so setting Valid to null empties the item.
						if (data == null)
						{
							data = false;
						}
						if (data is bool)
						{
							b = true;
							{
								// The prior state is saved so a change script that returns true
								// can undo the assignment; an invalid prior value is compared as
								// today's date.
								bool undoValid = Valid;
								DateTime undoValue =
									CreditCardDate.Normalize(DateTime.Today);
								if (Valid)
								{
									undoValue = Value;
								}
								Valid = (bool)(data);
								bool m = false;
								// OnChange runs only on a real change: validity flipped, or still
								// valid with a different date.
								if (Valid != undoValid)
								{
									m = true;
								}
								else if (Valid && ((Value != undoValue)))
								{
									m = true;
								}
								if (m)
								{
									object o = Parent.Parent.DoScript(OnChange,
										"Change for data " + Name);
									// A true result from the change script vetoes the edit: the
									// old state is restored and false is returned.
									if (o is bool && (bool)(o))
									{
										Valid = undoValid;
										if (Valid)
										{
											Value = undoValue;
										}
										b = false;
									}
									else
									{
										Parent.Parent.Dirty = true;
									}
								}
							}
						}
						else
						{
							throw new Exception(p + " type mismatch");
						}
						break;
					case "VALUE":
						if (data == null)
						{
							// A null date empties the item through the Valid branch, which runs
							// the same change and veto logic.
							b = PropSet("Valid", false);
						}
						else if (data is DateTime)
						{
							b = true;
							{
								bool undoValid = Valid;
								DateTime undoValue =
									CreditCardDate.Normalize(DateTime.Today);
								if (Valid)
								{
									undoValue = Value;
								}
								Value = CreditCardDate.Normalize((DateTime)(data));
								bool m = false;
								if (Valid != undoValid)
								{
									m = true;
								}
								else if (Valid && ((Value != undoValue)))
								{
									m = true;
								}
								if (m)
								{
									object o = Parent.Parent.DoScript(OnChange,
										"Change for data " + Name);
									if (o is bool && (bool)(o))
									{
										Valid = undoValid;
										if (Valid)
										{
											Value = undoValue;
										}
										b = false;
									}
									else
									{
										Parent.Parent.Dirty = true;
									}
								}
							}
						}
						else
						{
							throw new Exception(p + " type mismatch");
						}
						break;
					default:
						b = base.PropSet(n, data);
						break;
				}
				r = b;
			}
			return r;
		}
		/// <summary>
		/// The cast throws if data is not the same item type; the date is copied only when the
		/// source is valid.
		/// </summary>
		public override void Import(object data)
		{
			base.Import(data);
			IFormsDataCCExpire x = (IFormsDataCCExpire)(data);
			OnEntry = string.Copy(x.OnEntry);
			OnExit = string.Copy(x.OnExit);
			OnChange = string.Copy(x.OnChange);
			FixedLen = x.FixedLen;
			Valid = x.Valid;
			if (Valid)
			{
				Value = x.Value;
			}
		}
		public override void ToCanvas(Canvas c)
		{
			// An empty item prints nothing.
			if (Valid)
			{
				string t = CreditCardDate.ToString(Value);
				c.FontSize = font_size;
				if (FixedLen > 0)
				{
					FixLenCanvas(FixedLen, c, t);
				}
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
			if (Parent.Parent.Design)
			{
				if (mark)
				{
					// Only in design mode, and only for a marked fixed-length item, is anything
					// drawn here.
					if (FixedLen > 0)
					{
						FixLenShow(FixedLen, rx, ry, gview);
					}
				}
			}
		}
		public override void Paint(int rx, int ry, Graphics gview)
		{
			if (Valid)
			{
				string t = CreditCardDate.ToString(Value);
				Color fore = Parent.Parent.ColorOfData;
				SolidBrush fb = new SolidBrush(fore);
				// Font size is scaled by ry/72, e.g. font_size 12 at ry 96 gives 16 pixels.
				float size = (font_size * ry) / 72.0f;
				Font font = new Font(font_name, size, GraphicsUnit.Pixel);
				if (FixedLen > 0)
				{
					FixLenPaint(FixedLen, rx, ry, gview, font, fb, t);
				}
				else
				{
					// Area coordinates are divided by 1440 after scaling by rx or ry, e.g.
					// Area.Left 2880 at rx 96 gives x = 192.
					int x = (Area.Left * rx) / 1440;
					int y = (Area.Top * ry) / 1440;
					gview.DrawString(t, font, fb, x, y);
				}
				font.Dispose();
				fb.Dispose();
			}
		}
		/// <summary>
		/// Returns true when the entry script vetoes editing; then no editor is created.
		/// </summary>
		public override bool InputOn(int rx, int ry, Control parent, int cx, int cy)
		{
			bool skip = false;
			object r = Parent.Parent.DoScript(OnEntry, "Entry for data " + Name);
			Parent.Parent.Clean();
			if (r is bool && (bool)(r))
			{
				skip = true;
			}
			else
			{
				InputTag it = new InputTag();
				// The pre-edit state rides on the editor's Tag so InputOff can detect a change and
				// roll it back.
				it.UndoValid = Valid;
				if (Valid)
				{
					it.UndoValue = Value;
				}
				int scroll = SystemInformation.VerticalScrollBarWidth;
				// The editor is shifted 2 pixels up-left and made 4 pixels larger, plus a
				// scrollbar width, so it covers the drawn text.
				cx -= 2;
				cy -= 2;
				int w = (Area.Width * rx) / 1440;
				int h = (Area.Height * ry) / 1440;
				int iLen = w + scroll + 4;
				int iHei = h + 4;
				CtrlCCExpire input = new CtrlCCExpire();
				input.Name = "input";
				input.Tag = it;
				input.Location = new Point(cx, cy);
				input.Size = new Size(iLen, iHei);
				input.TextExp.TabStop = false;
				float size = (font_size * ry) / 72.0f;
				input.Font = new Font(font_name, size, GraphicsUnit.Pixel);
				input.AllowNull = true;
				input.NullValue = !Valid;
				if (Valid)
				{
					input.Value = Value;
				}
				parent.Controls.Add(input);
				input.BringToFront();
				input.Show();
				input.TextExp.Focus();
			}
			return skip;
		}
		/// <summary>
		/// Expects the CtrlCCExpire created by InputOn; a cancel skips reading the editor and goes
		/// straight to cleanup and the exit script.
		/// </summary>
		public override bool InputOff(Control input, bool cancel)
		{
			bool skip = false;
			CtrlCCExpire c = (CtrlCCExpire)(input);
			InputTag it = (InputTag)(c.Tag);
			if (!cancel)
			{
				{
					c.Text = c.Text;
					// The editor's null state decides validity; a non-null value is then clamped
					// by the Value setter.
					Valid = !c.NullValue;
					if (Valid)
					{
						Value = c.Value;
					}
					bool m = false;
					if (Valid != it.UndoValid)
					{
						m = true;
					}
					else if (Valid && ((Value != it.UndoValue)))
					{
						m = true;
					}
					if (m)
					{
						object r = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
						// A vetoing change script restores the old state and returns true, so the
						// editor is not dumped and OnExit does not run.
						if (r is bool && (bool)(r))
						{
							skip = true;
							Valid = it.UndoValid;
							if (Valid)
							{
								Value = it.UndoValue;
							}
						}
						else
						{
							Parent.Parent.Dirty = true;
						}
						Parent.Parent.Clean();
					}
				}
			}
			// The editor is removed and OnExit runs only when the edit was accepted or cancelled.
			if (!skip)
			{
				InputDump(c);
				Parent.Parent.DoScript(OnExit, "Exit for data " + Name);
				Parent.Parent.Clean();
			}
			return skip;
		}
		protected override void Design()
		{
			// A fixed sample date is formatted to measure the display string's width for sizing.
			DateTime w = CreditCardDate.Normalize(2000, 2);
			SetFontSize(CreditCardDate.ToString(w));
		}
		/// <summary>
		/// Steps the size down from font_size_max until the text, measured at 96 pixels per inch
		/// and padded 5%, fits Area. Returns true if even font_size_min does not fit.
		/// </summary>
		private bool SetFontSize(string t)
		{
			bool wait = true;
			Bitmap bmp = new Bitmap(1, 1);
			Graphics graph = Graphics.FromImage(bmp);
			font_size = font_size_max;
			do
			{
				float size = (font_size * 96) / 72f;
				size *= 1.05f;
				Font font = new Font(font_name, size, GraphicsUnit.Pixel);
				Size siz = graph.MeasureString(t, font, 0, StringFormat
					.GenericTypographic).ToSize();
				// Converts measured pixels to area units, e.g. 100 pixels wide becomes 1500.
				int w = (siz.Width * 1440) / 96;
				int h = (siz.Height * 1440) / 96;
				font.Dispose();
				if (w > Area.Width || h > Area.Height)
				{
					if (font_size == font_size_min)
					{
						break;
					}
					font_size--;
				}
				else
				{
					wait = false;
				}
			} while (wait);
			graph.Dispose();
			bmp.Dispose();
			return wait;
		}
		/// <summary>
		/// Snapshot of validity and date taken when an inline edit starts.
		/// </summary>
		protected class InputTag
		{
			public bool UndoValid;
			public DateTime UndoValue;
			public InputTag()
			{
				UndoValid = false;
				UndoValue = CreditCardDate.Normalize(DateTime.Today);
			}
		}
	}
}
