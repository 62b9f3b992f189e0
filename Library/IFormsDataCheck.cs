/*
 * Holds a form check box whose boolean Check is drawn as a tick or a cross over its area, and
 * which can join a radio-style group. Boxes with Multi set whose Group names match, ignoring case,
 * within the same Parent.List act as one group. Both a user Click and a script write through
 * PropSet("CHECK") change Check and then run the OnChange script through Parent.Parent.DoScript; a
 * result of boolean true undoes the change, and any other result marks Parent.Parent.Dirty.
 * Checking a grouped box first calls Sibling, which unchecks the group's checked box through that
 * box's own PropSet. FileOut and FileIn must keep the same field order.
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
	using System.Windows.Forms;

	public class IFormsDataCheck : IFormsData
	{
		public string OnClick;
		public string OnChange;
		/// <summary>
		/// Style 0 draws a tick and 1 draws a cross; any other value draws nothing in ToCanvas or
		/// Paint.
		/// </summary>
		public int Style;
		public bool Check;

		/// <summary>
		/// my_multi and my_group stay in step through the properties below: clearing Multi empties
		/// the group, and assigning Group turns Multi on.
		/// </summary>
		private bool my_multi;
		private string my_group;

		public IFormsDataCheck ()
		{
			OnClick = string.Empty;
			OnChange = string.Empty;
			Style = 0;
			Check = false;

			my_multi = false;
			my_group = string.Empty;
		}


		public override string Scripts
		{
			get
			{
				// Each non-blank handler adds its own Sub block after the base scripts. For
				// example, Name "A" with OnClick "x" adds "Sub A_Click  {}", then x, then
				// "EndSub"; a script that is only whitespace adds nothing.
				string r = base.Scripts;

				string a;
				if (OnClick.Trim().Length > 0)
				{
					a = "\r\n\r\nSub " + Name + "_Click  {}\r\n" + OnClick + "\r\nEndSub\r\n";
				}
				else
				{
					a = string.Empty;
				}

				string b;
				if (OnChange.Trim().Length > 0)
				{
					b = "\r\n\r\nSub " + Name + "_Change {}\r\n" + OnChange + "\r\nEndSub\r\n";
				}
				else
				{
					b = string.Empty;
				}

				return r + a + b;
			}
		}

        public override string Status
        {
            get
            {
				string r = string.Empty;

				// Only a visible, enabled, required, grouped box can report anything. It scans
				// every grouped check in Parent.List, itself included, and asks for a choice when
				// no box with a matching group is checked. An ungrouped box returns an empty
				// string.
				if (Visible && Enable && Require && Multi)
				{
					bool found = false;

					int n = Parent.List.Count;
					for (int i = 0; i < n; i++)
					{
						IFormsData p = (IFormsData)Parent.List[i];
						if (p is IFormsDataCheck)
						{
							IFormsDataCheck c = (IFormsDataCheck)p;
							if (c.Multi)
							{
							    if ((string.Compare(Group, c.Group, true) == 0) && c.Check)
							    {
								    found = true;
								    break;
							    }
							}
						}
					}

					if (! found)
					{
                        r = "Select the " + Group;
					}
				}

				return r;
            }
        }


		public bool Multi
		{
			get
			{
				return my_multi;
			}

			set
			{
				my_multi = value;
				if (! my_multi)
				{
					my_group = string.Empty;
				}
			}
		}


		public string Group
		{
			get
			{
				return my_group;
			}

			set
			{
				// Any assignment, even an empty string, makes the box grouped.
				my_group = value;
				my_multi = true;
			}
		}


		public override string Type
		{
			get
			{
				return "Check";
			}
		}

		public override int Mode
		{
			get
			{
				return 1;
			}
		}


		public override string ToString()
		{
			// Yields "True" or "False".
			return Check.ToString();
		}


		// file ==================================================

		public override void FileOut(FileStream f)
		{
			// The fields are written in the order FileIn reads them, after the base fields.
			base.FileOut(f);
			UTF8Encoding code = new UTF8Encoding();

			// Format byte; FileIn reads it and ignores it.
			ByteStream.PutByte(f, (byte) 0);

			byte[] ba = code.GetBytes(OnClick);
			int len = ba.Length;
			ByteStream.PutInt32(f, len);
			f.Write(ba, 0, len);

			ba = code.GetBytes(OnChange);
			len = ba.Length;
			ByteStream.PutInt32(f, len);
			f.Write(ba, 0, len);

			// Style is narrowed to one byte, so a value above 255 wraps.
			ByteStream.PutByte(f, (byte) Style);

			// A 255 flag is followed by the group's UTF-8 byte length as Int16 and then the bytes;
			// an ungrouped box writes only 0.
			if (Multi)
            {
                ByteStream.PutByte(f, 255);
				ba = code.GetBytes(Group);
				len = ba.Length;
				ByteStream.PutInt16(f, (short)len);
				f.Write(ba, 0, len);
            }
			else
			{
                ByteStream.PutByte(f, 0);
			}

            if (Check)
            {
                ByteStream.PutByte(f, 255);
            }
            else
            {
                ByteStream.PutByte(f, 0);
            }
        }


		public override void FileIn(FileStream f)
		{
			base.FileIn(f);

			UTF8Encoding code = new UTF8Encoding();

			ByteStream.GetByte(f);

			int len = ByteStream.GetInt32(f);
			byte[] ba = new byte[len];
			f.Read(ba, 0, len);
			OnClick = code.GetString(ba, 0, len);

			len = ByteStream.GetInt32(f);
			ba = new byte[len];
			f.Read(ba, 0, len);
			OnChange = code.GetString(ba, 0, len);

			Style = ByteStream.GetByte(f);

            // Any nonzero byte counts as set, which matches the 255 written by FileOut.
            if (ByteStream.GetByte(f) == 0)
            {
                Multi = false;
            }
            else
            {
                Multi = true;

				len = ByteStream.GetInt16(f);
				ba = new byte[len];
				f.Read(ba, 0, len);
				// Assigning Group sets Multi again, which matches the flag just read.
				Group = code.GetString(ba, 0, len);
            }

            if (ByteStream.GetByte(f) == 0)
            {
                Check = false;
            }
            else
            {
                Check = true;
            }
        }


        public override void DataOut(XmlElement e)
        {
            base.DataOut(e);
            e.SetAttribute("Check", Check.ToString());
        }


		public override void DataIn(XmlElement e)
		{
            base.DataIn(e);

			// Check is left unchanged when the attribute is missing.
			if (e.HasAttribute("Check"))
			{
				Check = ToBoolean(e.GetAttribute("Check"));
			}
		}


        // operate ===============================================

        // verify the data type
        // throw before changing the attribute


		public override object PropGet(string n)
		{
			object r = null;

			// Names are matched after trimming and upper-casing, so "check" and " Check " both
			// resolve here.
			switch (n.Trim().ToUpper())
			{
			case "CHECK":
				r = Check;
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

			case "CHECK":

				// Null is taken as false; a value that is not bool throws before any state
				// changes. Writing the current value returns true without running scripts.
				if (data == null) { data = false; }
				if (data is bool)
				{
					bool data_after = (bool)data;
					r = true;

					if (Check == data_after) { break; }

					if (Multi)
					{
                        // Unchecking a grouped box does not touch its siblings, so the group can
                        // be left with nothing checked, which Status then reports.
                        if (Check == true)
                        {
                            Check = false;
                            // A boolean true from OnChange restores the box and returns false.
                            object re = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
                            if (re is bool && (bool)re == true)
                            {
                                Check = true;
                                r = false;
                            }
                            else
                            {
                                Parent.Parent.Dirty = true;
                            }
                        }
                        else
                        {
                            int index = -1;
                            // index receives the position of the sibling that was unchecked, so a
                            // veto below can re-check it. Re-checking goes through PropSet and
                            // runs that sibling's OnChange again.
                            bool sibling = Sibling(ref index);
                            // True means the checked sibling's own OnChange refused to uncheck it,
                            // so this box stays unchecked and at most one box stays checked.
                            if (sibling)
                            {
                                // do nothing
                                break;
                            }
                            else
                            {
                                Check = true;
                                object re = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
                                if (re is bool && (bool)re == true)
                                {
                                    Check = false;
                                    if (index != -1)
                                    {
                                        IFormsDataCheck q = (IFormsDataCheck)Parent.List[index];
                                        q.PropSet("CHECK", true);

                                    }
                                    r = false;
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
						// data_after differs from Check here, so toggling sets Check to the
						// requested value.
						Check = ! Check;
						object re = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
						if ((re is bool) && ((bool)re == true))
						{
							Check = ! Check;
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
			
			// The cast throws if data is not an IFormsDataCheck. Multi is copied before Group so
			// that an ungrouped source clears any old group name.
			IFormsDataCheck other = (IFormsDataCheck)data;
			OnClick = string.Copy(other.OnClick);
            OnChange = string.Copy(other.OnChange);
            Style = other.Style;
			
			Multi = other.Multi;
			if (Multi)
			{
				Group = string.Copy(other.Group);
			}

            Check = other.Check;
        }


        // operate - canvas

        public override void ToCanvas(Canvas c)
        {
			if (Check)
			{
				int rx = my_area.Left;
				int ry = my_area.Top;
				int sx = my_area.Width;
				int sy = my_area.Height;

				// Area is in 1440ths of an inch, as Paint's scaling shows, so 45 units is a stroke
				// of 45/1440 inch.
				int w = 45; // 0.031 in

				switch (Style)
				{
				case 0:
					// For an area at 0,0 of size 400 by 400, the tick runs from 100,200 to 200,400
					// and from 400,0 to 200,400.
					c.PutLine(rx + sx / 4, ry + sy / 2, rx + sx / 2, ry + sy, w);
					c.PutLine(rx + sx, ry, rx + sx / 2, ry + sy, w);
					break;
				case 1:
					c.PutLine(rx, ry, rx + sx, ry + sy, w);
					c.PutLine(rx + sx, ry, rx, ry + sy, w);
					break;
				}
			}
        }


        // gdi

        public override void Paint(int rx, int ry, Graphics gview)
        {
			if (Check)
			{
				// Converts 1440ths of an inch to pixels with rx and ry in dots per inch. For
				// example, Left 1440 at 96 dpi gives 96 px, and the pen is 45*96/1440 = 3 px wide.
				int px = (Area.Left * rx) / 1440;
				int py = (Area.Top * ry) / 1440;
				int sx = (Area.Width * rx) / 1440;
				int sy = (Area.Height * ry) / 1440;

				Color cl = Parent.Parent.ColorOfData;
				Pen mypen = new Pen(cl, (45.0f * ry) / 1440);
				mypen.StartCap = LineCap.Round;
				mypen.EndCap = LineCap.Round;
				switch (Style)
				{
				    case 0:
					    gview.DrawLine(mypen, px + sx / 4, py + sy / 2, px + sx / 2, py + sy);
					    gview.DrawLine(mypen, px + sx, py, px + sx / 2, py + sy);
					    break;
				    case 1:
					    gview.DrawLine(mypen, px, py, px + sx, py + sy);
					    gview.DrawLine(mypen, px + sx, py, px, py + sy);
					    break;
				}
				mypen.Dispose();
			}
        }


        public override void Click(int rx, int ry, Control parent, int cx, int cy, int ax, int ay)
        {
            // A boolean true from OnClick cancels the whole click. Clean runs after each script.
            object re = Parent.Parent.DoScript(OnClick, "Click for data " + Name);
			Parent.Parent.Clean();
			if ((re is bool) && ((bool)re == true)) { return; }

			if (Multi == false)
			{
				Check = !Check;

				re = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
				if ((re is bool) && ((bool)re == true))
				{
					Check = !Check;
				}
				else
				{
					Parent.Parent.Dirty = true;
				}
				Parent.Parent.Clean();
			}
			else
			{
				// A grouped box changes only when it is unchecked, so clicking a checked grouped
				// box leaves it checked, as a radio button does.
				if (Check == false) // search checked box
				{
					int index = -1;
					bool sibling = Sibling(ref index);
					if (sibling)
					{
						// do nothing
					}
					else
					{
						Check = true;
						re = Parent.Parent.DoScript(OnChange, "Change for data " + Name);
						if ((re is bool) && ((bool)re == true))
						{
							Check = false;
							if (index != -1)
							{
								IFormsDataCheck c = (IFormsDataCheck)Parent.List[index];
								c.PropSet("CHECK", true);
							}
						}
						else
						{
							Parent.Parent.Dirty = true;
						}
					}

					Parent.Parent.Clean();
				}
			}
        }


		// operate - logic

		protected bool Sibling (ref int i)
		{
            // Finds the first grouped, checked check in Parent.List whose group matches, ignoring
            // case, stores its index in i, and asks it to uncheck through PropSet. It returns true
            // only when that sibling refused. If no match exists, i keeps the caller's -1 and the
            // result is false.
            bool r = false;

			int n = Parent.List.Count;
			for (int j = 0; j < n; j++)
			{
				IFormsData p = (IFormsData)Parent.List[j];
				if (p is IFormsDataCheck)
				{
					IFormsDataCheck c = (IFormsDataCheck)p;
					if (c.Multi)
					{
					    if ((string.Compare(Group, c.Group, true) == 0) && c.Check)
					    {
                            i = j;
						    if (c.PropSet("CHECK", false))
						    {
                                break;
						    }
                            r = true;
                            break;
					    }
					}
				}
			}

            return r;
		}
	}
}
