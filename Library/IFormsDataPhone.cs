/*
 * Implements a phone-number field on a form: it keeps the number as formatted text, with '_'
 * marking digit positions not yet filled, and re-derives that text through Process whenever Style,
 * Format or Text is set. Each setter calls Design, which runs Process and writes the result back
 * into the formatted text, the cleaned edit string, the caret and the fitted font size. The same
 * fields are saved to a binary stream and to XML, read and written by property name through
 * PropGet/PropSet, and drawn on a canvas or screen. Editing goes InputOn, then InputChange on
 * every keystroke, then InputOff, with the Entry, Change and Exit scripts run at those points.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;

namespace Library
{
	public class IFormsDataPhone : IFormsData
	{
								// DECLARE DATA -------------------------------

		public string OnEntry;
		public string OnExit;
		public string OnChange;
		/// <summary>
		/// When above zero, drawing is routed through FixLenCanvas, FixLenShow and FixLenPaint
		/// instead of plain text; it is saved as a 16-bit value.
		/// </summary>
		public int FixedLen;

		/// <summary>
		/// Per-editor state kept in TextBox.Tag: UndoText is restored when a Change script vetoes,
		/// LastEdit/LastCaret/LastFSize are the last accepted box state for rolling back a
		/// keystroke, and rx, ry are the resolution used to scale the font.
		/// </summary>
		protected class InputTag
		{
			public string UndoText;
			public int LastFSize;
			public string LastEdit;
			public int LastCaret;
			public int rx, ry;

			public InputTag()
			{
				UndoText = string.Empty;
				LastFSize = 0;
				LastEdit  = string.Empty;
				LastCaret = 0;
				rx=0; ry=0;
			}
		}

		private int my_style;
		private string my_format;
		/// <summary>
		/// my_text is the formatted number with '_' placeholders, my_edit the typed characters left
		/// after filtering, my_caret a position in my_edit, font_size the size Process fitted to
		/// Area.
		/// </summary>
		private string my_text;
		private string my_edit;
		private int my_caret;
		private int font_size;

								// INITIALISE ---------------------------------

		public IFormsDataPhone()
		{
			OnEntry  = string.Empty;
			OnExit   = string.Empty;
			OnChange = string.Empty;
			FixedLen = 0;
			my_style = 0;
			my_format= string.Empty;
			my_text = string.Empty;
			my_edit = string.Empty;
			my_caret = 0;
			font_size = 0;
		}
           
								// PROPERTIES ---------------------------------

		public override string Scripts
		{
			get
			{
				string s_base = base.Scripts;

				// Each non-blank handler becomes a Sub Name_Entry/_Exit/_Change ... EndSub block
				// after the base scripts; blank handlers add nothing.
				string s_enter = (OnEntry.Trim().Length == 0) ? string.Empty :
					"\r\n\r\nSub " + Name + "_Entry  {}\r\n" + OnEntry + "\r\nEndSub\r\n";
				string s_exit  = (OnExit.Trim().Length == 0) ? string.Empty :
					"\r\n\r\nSub " + Name + "_Exit   {}\r\n" + OnExit  + "\r\nEndSub\r\n";
				string s_change  = (OnChange.Trim().Length == 0) ? string.Empty :
					"\r\n\r\nSub " + Name + "_Change {}\r\n" + OnChange  + "\r\nEndSub\r\n";

				return s_base + s_enter + s_exit + s_change;
			}
		}

		public override string Status
		{
			get
			{
				string my_status = string.Empty;

				if (Visible && Enable && Require && (!Valid))
					{ my_status = "Enter the " + Title; }
				
				return my_status;
			}
		}

		public int Style
		{
			get { return my_style; }
			set
			{
				// Only 0 (built-in pattern) and 1 (use Format) are accepted; an invalid value
				// throws before my_style changes, so Design is not run.
				switch (value)
				{
					case 0:
					case 1:
						my_style = value;
						break;
					default:
						throw new Exception("Invalid \"Style\" for " + Type + "\"" + Name + "\"");
				}
				Design();
			}
		}

		public string Format
		{
			get { return my_format; }
			set
			{
				my_format = value;
				Design();
			}
		}

		public string Text
		{
			// Placeholders read back as spaces; when such text is set again, Process turns the
			// spaces into separators and drops nothing but the digits are kept, so the number
			// survives the round trip.
			get { return my_text.Replace('_',' '); }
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
				bool my_valid = false;
				// Valid means no placeholder remains; with style 0 that needs exactly 7 or 10
				// digits, since 8 or 9 digits are padded to 10 with '_'.
				if ((my_text.Length > 0)&&(my_text.IndexOf('_') == -1)) my_valid = true;
				return my_valid;
			}
		}

		public override string Type { get { return "Phone"; } }
		public override int Mode { get { return 2; } }
		public override string ToString() { return Text; }

								// FILEIN/OUT ---------------------------------

		public override void FileOut(System.IO.FileStream f)
		{
			byte[] data;
			int size;

			base.FileOut(f);
			UTF8Encoding UTF8 = new UTF8Encoding();

			// Field order here must match FileIn exactly; scripts carry 32-bit length prefixes,
			// Format and Text 16-bit ones.
			ByteStream.PutByte(f,0); // version

			data = UTF8.GetBytes(OnEntry);
			size = data.Length;
			ByteStream.PutInt32(f, size);
			f.Write(data,0,size);

			data = UTF8.GetBytes(OnExit);
			size = data.Length;
			ByteStream.PutInt32(f, size);
			f.Write(data,0,size);

			data = UTF8.GetBytes(OnChange);
			size = data.Length;
			ByteStream.PutInt32(f, size);
			f.Write(data,0,size);

			ByteStream.PutInt16(f,(short)FixedLen);

			ByteStream.PutByte(f,(byte)Style);

			data = UTF8.GetBytes(Format);
			size = data.Length;
			ByteStream.PutInt16(f, (short)size);
			f.Write(data,0,size);

			data = UTF8.GetBytes(Text);
			size = data.Length;
			ByteStream.PutInt16(f, (short)size);
			f.Write(data,0,size);
		}

		public override void FileIn(System.IO.FileStream f)
		{
			byte[] data;
			int size;
			base.FileIn(f);
			UTF8Encoding UTF8 = new UTF8Encoding();

			ByteStream.GetByte(f); // version

			size = ByteStream.GetInt32(f); data = new byte[size];
			f.Read(data,0,size); OnEntry = UTF8.GetString(data,0,size);

			size = ByteStream.GetInt32(f); data = new byte[size];
			f.Read(data,0,size); OnExit = UTF8.GetString(data,0,size);

			size = ByteStream.GetInt32(f); data = new byte[size];
			f.Read(data,0,size); OnChange = UTF8.GetString(data,0,size);

			FixedLen = ByteStream.GetInt16(f);

			// Style is read before Format and Text so that the Design run by their setters formats
			// with the loaded style.
			Style = (int)ByteStream.GetByte(f);

			size = ByteStream.GetInt16(f); data = new byte[size];
			f.Read(data,0,size); Format = UTF8.GetString(data,0,size);

			size = ByteStream.GetInt16(f); data = new byte[size];
			f.Read(data,0,size); Text = UTF8.GetString(data,0,size);
		}
		
		public override void DataOut(XmlElement e)
		{
			base.DataOut(e);
			e.SetAttribute("Text",Text);
		}

		public override void DataIn(XmlElement e)
		{
			base.DataIn(e);
			if (e.HasAttribute("Text")) { Text = e.GetAttribute("Text"); }
		}
        
								// OPERATIONS ---------------------------------

		public override object PropGet(string n)
		{
			object data = null;

			// Names are matched trimmed and case-insensitively; unknown names fall through to the
			// base class.
			switch (n.Trim().ToUpper())
			{
				case "TEXT":	data = Text;  break;
				case "VALID":	data = Valid; break;

				default: data = base.PropGet(n); break;
			}

			return data;
		}

		public override bool PropSet(string n, Object data)
		{
			bool result = false;
			string qn = "Property \"" + n.Trim() + "\"";

			switch (n.Trim().ToUpper())
			{
				case "TEXT" :
					// Null clears the number.
					if (data == null) data = string.Empty;
					if (data is string)
					{
						result=true;
						string old_text = Text;
						Text = (string)data;
					
						// Compared on the formatted value, so input that formats to the same
						// number runs no script.
						if (Text != old_text)
						{
							// A Change script returning true vetoes the edit: the old text is
							// restored and false returned; otherwise the form is marked dirty.
							object o = Parent.Parent.DoScript(OnChange,"Change for data " + this.Name);
							if ((o is bool)&&((bool)o))
									{ Text = old_text; result = false; }
							else	{ Parent.Parent.Dirty = true; }
						}
					}
					else { throw new Exception(qn + " type mismatch"); }
					break;

				case "VALID" :
					if (data == null) data = false;
					if (data is bool)
					{
						bool valid = (bool)data;
						// Valid can only be cleared, which empties the text; if it is already
						// invalid nothing changes and no script runs.
						if (valid) { throw new Exception(qn + " can only be set to false"); }
						else
						{
							result = true;
							if (Valid != valid)
							{
								string old_text = Text;
								Text = string.Empty;
							
								if (Text != old_text)
								{
									object o = Parent.Parent.DoScript(OnChange,"Change for data " + this.Name);
									if ((o is bool)&&((bool)o))
											{ Text = old_text; result = false; }
									else	{ Parent.Parent.Dirty = true; }
								}
							}
						}
					}
					else { throw new Exception(qn + " type mismatch"); }
					break;

				default: result = base.PropSet(n,data); break;
			}

			return result;
		}

		public override void Import(object data)
		{
			base.Import(data);
			// Throws if data is not a phone field; Style is copied before Format and Text for the
			// same reason as in FileIn.
			IFormsDataPhone T = (IFormsDataPhone)data;

			this.OnEntry  = string.Copy(T.OnEntry);
			this.OnExit   = string.Copy(T.OnExit);
			this.OnChange = string.Copy(T.OnChange);
			this.FixedLen = T.FixedLen;
			this.Style    = T.Style;
			this.Format   = string.Copy(T.Format);
			this.Text     = string.Copy(T.Text);
		}
        
								// (API) OPERATIONS ---------------------------
	
		public override void ToCanvas(Canvas c)
		{
			string my_output = Text;

			if (my_output.Length > 0)
			{
				// Uses the size fitted by the last Process run.
				c.FontSize = this.font_size;
				
				if (FixedLen > 0)
				{
					FixLenCanvas(FixedLen,c,my_output);
				}
				else
				{
					int canvas_x = my_area.Left;
					int canvas_y = my_area.Top;
					c.CursorX = canvas_x;
					c.CursorY = canvas_y;
					c.PutText(my_output);					
				}
			}
		}

		public override void Show(int rx, int ry, System.Drawing.Graphics gview, bool mark)
		{
			// Nothing is drawn except in design mode, when marked and FixedLen is above zero.
			if (Parent.Parent.Design)
			{
				if (mark && (FixedLen > 0))
				{
					FixLenShow(FixedLen,rx,ry,gview);
				}
			}
		}

		public override void Paint(int rx, int ry, System.Drawing.Graphics gview)
		{
			string my_output = Text;

			if (my_output.Length > 0)
			{
				System.Drawing.Color c = Parent.Parent.ColorOfData;
				System.Drawing.SolidBrush b = new System.Drawing.SolidBrush(c);
				// Converts points to pixels at ry dots per inch; Area is in 1/1440-inch units, so
				// Area.Left 1440 at rx 96 gives x 96.
				float my_fsize = this.font_size*ry/72F;
				System.Drawing.Font fx = new System.Drawing.Font(font_name,my_fsize,System.Drawing.GraphicsUnit.Pixel);

				if (FixedLen > 0)
				{
					FixLenPaint(FixedLen,rx,ry,gview,fx,b,my_output);
				}
				else
				{
					int view_x = Area.Left*rx/1440;
					int view_y = Area.Top*ry/1440;
					gview.DrawString(my_output,fx,b,view_x,view_y);
				}

				fx.Dispose();
				b.Dispose();
			}
		}

		public override bool InputOn(int rx, int ry, Control parent, int cx, int cy)
		{
			bool error = false;

			// An Entry script returning true refuses editing and no box is created; Clean runs
			// either way.
			object o = Parent.Parent.DoScript(OnEntry,"Entry for data " + this.Name);
			Parent.Parent.Clean();
			if ((o is bool)&&((bool)o)) { error = true; }
			else
			{	
				TextBox input = new TextBox();
				InputTag T = new InputTag();
				T.UndoText = Text;
				T.rx = rx; T.ry = ry;

				// The box is grown 2 pixels on each side and shifted up-left to line up with the
				// painted text; Area.Width 2880 at rx 96 gives 192+4 = 196.
				int gap = 2;
				cx -= gap; cy -= gap;
				int wx = Area.Width*rx/1440+(gap)*2;
				int wy = Area.Height*ry/1440+(gap)*2;

				input.Name = "input";
				// Tag must be set before InputSetup, which reads it.
				input.Tag = T;
				input.Location = new System.Drawing.Point(cx,cy);
				input.Size = new System.Drawing.Size(wx,wy);
				input.AutoSize = false;
				input.Multiline = false;
				input.TabStop = false;
				input.WordWrap = false;

				this.InputSetup(input,font_name,font_size,my_edit,my_caret);

				input.TextChanged += new System.EventHandler(this.InputChange);
							
				parent.Controls.Add(input);
				input.BringToFront();
				input.Show();
				input.Focus();
			}
			return error;
		}

		public override bool InputOff(Control input, bool cancel)
		{
			bool error = false;
			TextBox t = (TextBox)input;
			InputTag T = (InputTag)t.Tag;

			if (!cancel)
			{
				// The setter reprocesses the box content into formatted text.
				Text = t.Text;
			
				if (Text != T.UndoText)
				{
					object o = Parent.Parent.DoScript(OnChange,"Change for data " + this.Name);
					// On a veto the text is restored and error returned, so the box is not dumped
					// and the Exit script does not run; a cancel skips the commit but still dumps
					// and runs Exit.
					if ((o is bool)&&((bool)o))
							{ error = true; Text = T.UndoText; }
					else	{ Parent.Parent.Dirty = true; }
					Parent.Parent.Clean();
				}
			}

			if (!error)
			{
				InputDump(t);
				Parent.Parent.DoScript(OnExit,"Exit for data " + this.Name);
				Parent.Parent.Clean();
			}
			return error;
		}
        
								// (API) UTILITIES ----------------------------
									// called after setting style, format, or text
		protected override void Design()
		{
			string new_text = my_text;
			// A caret of -1 turns off caret mapping, so the returned caret is the end of the edit
			// string.
			int new_caret = -1;

			this.Process     
			(
				new_text,
				new_caret,
				this.Area.Width,
				this.Area.Height,
				font_name,
				out font_size,
				out my_text,
				out my_edit,
				out my_caret
			);
		}

		private bool Process
		(
			string e_in,
			int c_in,
			int xmax,
			int ymax,
			string fname,
			
			out int fsize,
			out string text,
			out string e_out,
			out int c_out
		)
		{
			string chars = string.Empty;

									// A -- PREPERATION
			e_out = string.Empty;
			c_out = -1;

									// B -- SPACING
			int length = e_in.Length;

			// Whitespace and control characters collapse to one space with none leading; '_' and
			// letters are dropped; at most 10 digits are kept; other punctuation is kept. "  555
			// 12x3-4" gives edit "555 123-4" and digits "5551234".
			for (int i=0; i<length; i++)
			{
				bool keep = false;
				char x = e_in[i];

				if (x <= ' ')
					{
						x = ' ';
						if ((e_out.Length > 0)&&(e_out[e_out.Length-1] != x)) { keep = true; }
					}
				else
					{
						switch (x)
						{
							case '_' :
								break;

							case '0' :
							case '1' :
							case '2' :
							case '3' :
							case '4' :
							case '5' :
							case '6' :
							case '7' :
							case '8' :
							case '9' :
								if (chars.Length < 10)
									{
										chars = chars + x;
										keep = true;
									}
								break;

							default:
								if (!char.IsLetter(x)) { keep = true; }
								break;
						}
					}
				
				if (keep)
				{
					// The caret moves to the first kept character at or after the original caret
					// index, or to the end if none follows.
					if
					(
						(c_out == -1) &&
						(c_in != -1) &&
						(c_in <= i)
					)	c_out = e_out.Length;
					
					e_out = e_out + x;
				}
			}

			if (c_out == -1) { c_out = e_out.Length; }

									// C -- ASSEMBLY
			if (chars.Length > 0)
			{
				// More than 7 digits selects the area-code pattern; style 1 uses Format, whose
				// tokens aaa, ppp and ssss are replaced below.
				if (my_style == 0)
				{
					if (chars.Length > 7) { text = "(aaa) ppp-ssss"; }
					else { text = "ppp-ssss"; }
				}
				else { text = my_format; }

				if (chars.Length > 7)
				{
					// 8 digits "12345678" pad to "12345678__" and give "(123) 456-78__" under
					// style 0.
					chars = chars.PadRight(10,'_');
					string p1 = chars.Substring(0,3);
					string p2 = chars.Substring(3,3);
					string p3 = chars.Substring(6,4);

					text = text.Replace("aaa",p1);
					text = text.Replace("ppp",p2);
					text = text.Replace("ssss",p3);
				}
				else
				{
					chars = chars.PadRight(7,'_');
					// With 7 or fewer digits the area part is all placeholders.
					string p1 = "___";
					string p2 = chars.Substring(0,3);
					string p3 = chars.Substring(3,4);

					text = text.Replace("aaa",p1);
					text = text.Replace("ppp",p2);
					text = text.Replace("ssss",p3);
				}
			}
			else { text = string.Empty; }

									// D -- FONT SETUP
			bool error = false;
			Bitmap bm = new Bitmap(1,1);
			Graphics g = Graphics.FromImage(bm);

			// Starts at the maximum size and shrinks one point at a time until both the edit
			// string and the formatted text, measured at 96 dpi with a 5% margin, fit Area; at the
			// minimum size it stops with error true.
			fsize = this.font_size_max;

			do
			{
				error = false;
		
				float my_fsize = fsize*96F/72F;
				my_fsize *= 1.05F;
				Font fx = new Font(fname,my_fsize,System.Drawing.GraphicsUnit.Pixel);

				Size size_t = g.MeasureString
				(
					e_out,
					fx,
					0,
					StringFormat.GenericTypographic
				).ToSize();
				
				Size size_m = g.MeasureString
				(
					text,
					fx,
					0,
					StringFormat.GenericTypographic
				).ToSize();

				// Pixels to 1/1440 inch: 120 pixels measure 1800, so an Area.Width of 1700 forces
				// a smaller size.
				int width = (Math.Max(size_t.Width,size_m.Width))*1440/96;
				int height = (Math.Max(size_t.Height,size_m.Height))*1440/96;

				if ((width > xmax)||(height > ymax)) { error = true; }
				
				fx.Dispose();

				if (error)
				{
					if (fsize == this.font_size_min) break; else fsize--;
				}
			}
			while (error);
											// E -- CLEAN
			g.Dispose();
			bm.Dispose();
			
			return error;
		}

		private void InputSetup
		(
			TextBox i,					// INPUT BOX
			string fname,				// TARGET FONT FACE NAME
			int fsize,					// TARGET FONT SIZE
			string edit,				// USER EDITED TEXT
			int caret					// USER CARET POSITION
		)
		{
			InputTag T = (InputTag)i.Tag;

			// The font is rebuilt only when the size changes.
			if (T.LastFSize != fsize)
			{
				T.LastFSize = fsize;
				
				float my_fsize = fsize*T.ry/72F;
				i.Font = new Font(fname,my_fsize,System.Drawing.GraphicsUnit.Pixel);
			}

			// LastEdit is set before i.Text, so the TextChanged raised by that assignment finds no
			// difference and InputChange does not run again.
			T.LastEdit = edit;
			T.LastCaret = caret;
			
			i.Text = edit;
			i.Select(caret,0);
		}

		private void InputChange(object sender, EventArgs e)
		{
			TextBox t = (TextBox)sender;
			InputTag T = (InputTag)t.Tag;

			if (T.LastEdit != t.Text)
			{
				string old_text = t.Text;
				int old_caret = t.SelectionStart;

				string fname = font_name;
				int fsize = this.font_size_max;
				// These locals shadow the fields, so typing changes only the box; the field is
				// updated in InputOff.
				string my_text;
				string my_edit;
				int my_caret;

				bool error = this.Process     
				(
					old_text,
					old_caret,
					this.Area.Width,
					this.Area.Height,
					fname,
					out fsize,
					out my_text,
					out my_edit,
					out my_caret
				);

				// When the text cannot fit even at the minimum size, the box reverts to the last
				// accepted text, caret and size, undoing the keystroke.
				if (error) { this.InputSetup(t,fname,T.LastFSize,T.LastEdit,T.LastCaret); }
				else { this.InputSetup(t,fname,fsize,my_edit,my_caret); }
			}
		}
	}
}
