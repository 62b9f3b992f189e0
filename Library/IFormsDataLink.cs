/*
 * Implements a hyperlink field on a form: it holds display text, a link target, a visited flag and
 * an OnClick script body. These values are saved to and restored from a binary stream
 * (FileOut/FileIn) and XML attributes (DataOut/DataIn). TEXT, LINK and VISIT are read and written
 * by name through PropGet/PropSet, and any other name goes to the base class. In design mode, hit
 * testing and tracking use the base behaviour; otherwise only hot_area responds. Click runs the
 * script and, unless the script returns true, marks the link visited and starts the link with
 * Process.Start.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace Library {
	public class IFormsDataLink : IFormsData {
		public string Link;
		public bool   Visit;
		public string OnClick;

		private int    the_align;
		private string hot_text;
		private Rectangle   hot_area;
		private bool   hover;
		private string fname;
		private int    fsize;

		public IFormsDataLink() : base() {
			OnClick = string.Empty;
			Link = string.Empty;
			Visit = false;
			fname = "Microsoft Sans Serif";
			fsize = 12;
			the_align = 0;
			hot_text  = string.Empty;
			hot_area  = Rectangle.Empty;
			hover = false;
		}

		public int Align {
			get { return the_align; }
			// Both the Align and Text setters call Design() after storing the value, so every
			// assignment, including those in FileIn, DataIn and Import, goes through that hook.
			set { the_align = value; Design(); }
		}
		public string Text {
			get { return hot_text; }
			set { hot_text = value; Design(); }
		}

		public override string Scripts {
			get {
				string      s = base.Scripts;
				string   code;

				// A Click sub is added only when OnClick has non-whitespace content. For a field
				// named L1 it becomes "Sub L1_Click  {}", then the script body, then "EndSub",
				// appended after the base scripts.
				if ( OnClick.Trim().Length != 0 )
					code = "\r\n\r\nSub " + Name + "_Click  {}\r\n" + OnClick + "\r\nEndSub\r\n";
				else
					code = string.Empty;

				return s + code;
			}
		}

		public override string Status {
			get { string s = string.Empty;
				// The prompt appears only while the field is visible, enabled, required and not
				// yet visited; once Click sets Visit, Status returns an empty string.
				if ( Visible && Enable && Require && !Visit )
					s = "Click the " + Title;
				return s; }
		}
		public override string Type {
			get { return "Hyperlink"; }
		}
		public override int Mode {
			get { return 1; }
		}
		public override bool Track {
			get {
				bool           answer = false;
				// Tracking is on only while the owning form is in design mode.
				if ( Parent.Parent.Design ) {
					answer = true;
				}
				return answer;
			}
		}

		public override string ToString() {
			return( Text );
		}

		public override bool HitTest( int x, int y ) {
			bool answer = false;
			if ( Parent.Parent.Design ) {
				answer = base.HitTest( x, y );
			}
			else {
				// Outside design mode only the text's hot_area counts as a hit; while hot_area is
				// empty, nothing is hit.
				answer = hot_area.Contains( x, y );
			}
			return answer;
		}

		public override void FileOut( FileStream f ) {
			base.FileOut(f);
			UTF8Encoding enc = new UTF8Encoding();

			// A single marker byte of 0 precedes the fields; FileIn reads it into cnt, and nothing
			// in this reader depends on its value.
			ByteStream.PutByte( f, 0 );

			// save the scripts
			byte[]  b = enc.GetBytes( OnClick );
			int   len = b.Length;
			ByteStream.PutInt32( f, len );
			f.Write( b, 0, len );

			// Align is written as one byte, so only values from 0 to 255 read back unchanged.
			ByteStream.PutByte( f, (byte)Align );
			b   = enc.GetBytes( Text );
			len = b.Length;
			// Text and Link use 16-bit length prefixes while OnClick uses 32 bits, so their UTF-8
			// byte counts must fit in a short. FileIn reads the fields back in this same order.
			ByteStream.PutInt16( f, (short)len );
			f.Write( b, 0, len );

			b   = enc.GetBytes( Link );
			len = b.Length;
			ByteStream.PutInt16( f, (short)len );
			f.Write( b, 0, len );
		}
		public override void FileIn( FileStream f ) {
			base.FileIn(f);
			UTF8Encoding enc = new UTF8Encoding();
			byte[]     b;
			int      len;

			int      cnt = ByteStream.GetByte( f );

			// get the scripts
			len = ByteStream.GetInt32( f );
			b   = new byte[len];
			f.Read( b, 0, len );
			OnClick = enc.GetString( b, 0, len );

			Align = ByteStream.GetByte( f );
			len = ByteStream.GetInt16( f );
			b   = new byte[len];
			f.Read( b, 0, len );
			Text = enc.GetString( b, 0, len );

			len = ByteStream.GetInt16( f );
			b   = new byte[len];
			f.Read( b, 0, len );
			Link = enc.GetString( b, 0, len );
		}

		public override void DataOut(System.Xml.XmlElement e) {
			base.DataOut( e );
			e.SetAttribute( "Text",  Text );
			e.SetAttribute( "Link",  Link );
			// Visit is written as "True" or "False" and read back with ToBoolean in DataIn; the
			// XML carries only these three attributes.
			e.SetAttribute( "Visit", Visit.ToString() );
		}

		public override void DataIn(System.Xml.XmlElement e) {
			base.DataIn( e );
			// A missing attribute leaves the current value untouched, not reset.
			if ( e.HasAttribute("Text") )
				Text  = e.GetAttribute("Text");
			if ( e.HasAttribute("Link") )
				Link  = e.GetAttribute("Link");
			if ( e.HasAttribute("Visit") )
				Visit = ToBoolean( e.GetAttribute("Visit") );
		}

		public override object PropGet( string n ) {
			object data = null;

			#pragma warning disable 168
			string name;
			// Names are matched after trimming and uppercasing, so " link " selects LINK;
			// unmatched names are passed to the base with the original string.
			switch ( name = n.Trim().ToUpper() ) {
				case "TEXT": data  = Text;  break;
				case "LINK": data  = Link;  break;
				case "VISIT": data = Visit; break;
			    default:        data = base.PropGet( n );
               				    break;
			}
			#pragma warning restore 168

			return data;
		}
		public override bool PropSet( string n, object data ) {
              bool ok  = false;
            string was = "Property \"" + n.Trim() + "\"";

			#pragma warning disable 168
			string name;
			switch ( name = n.Trim().ToUpper() ) {
				case "TEXT":
					// Null becomes an empty string and any non-string throws. The document is
					// marked dirty only when the text really changes, whereas a LINK assignment
					// never sets Dirty.
					if ( data == null ) data = string.Empty;
				    if ( data is string ) {
						  string n_value = (string)data;
						ok = true;
						if ( Text != n_value ) {
							Text = n_value;
							Parent.Parent.Dirty = true;
						}
				    }
				    else
					    throw new Exception( was + " type mismatch" );
				    break;
				case "LINK":
					if ( data == null ) data = string.Empty;
				    if ( data is string ) {
						  string n_value = (string)data;
						ok = true;
						Link = n_value;
				    }
				    else
					    throw new Exception( was + " type mismatch" );
				    break;
				case "VISIT":
					// Null is treated as false, so assigning null clears the visited state.
					if ( data == null ) data = false;
				    if ( data is bool ) {
						  bool n_value = (bool)data;
						if ( Visit != n_value ) {
							Visit = n_value;
							Parent.Parent.Dirty = true;
						}
						ok = true;
				    }
				    else
					    throw new Exception( was + " type mismatch" );
					break;
               default:
               				ok = base.PropSet( n, data );
               				break;
			}
			#pragma warning restore 168

               return ok;
		}

		public override void Import( object data ) {
			base.Import( data );
			// The cast throws if data is not a IFormsDataLink; the base fields are imported first.
			IFormsDataLink inp = (IFormsDataLink)data;

			OnClick = string.Copy(inp.OnClick);
			Align = inp.Align;
			Text  = inp.Text;
			Link  = inp.Link;
			Visit = inp.Visit;
		}

		public override void ToCanvas( Canvas c ) {
			if ( Text.Length > 0) {

				// The canvas font and colour are saved here and restored after PutText, so the
				// settings of later fields are not disturbed. The text always goes out blue and
				// underlined, whatever Visit or Enable hold.
				string      f = c.FontName;
				int         t = c.FontSize;
				bool        b = c.FontBold;
				bool        u = c.FontUnder;
				bool        i = c.FontItalic;
				Color       p = c.ColorOfText;

				c.FontName    = fname;
				c.FontSize    = fsize;
				c.FontBold    = false;
				c.FontUnder   = true;
				c.FontItalic  = false;
				c.ColorOfText = System.Drawing.Color.Blue;

				int x = hot_area.Left;
				int y = hot_area.Top;

				c.CursorX = x;
				c.CursorY = y;
				c.PutText( hot_text );

				c.FontName    = f;
				c.FontSize    = t;
				c.FontBold    = b;
				c.FontUnder   = u;
				c.FontItalic  = i;
				c.ColorOfText = p;
			}
		}

		public override void Paint( int rx, int ry, Graphics gview ){

			if ( Text.Length > 0) {

				// gray text when it's not enabled, purple when it's visited
				Color       clr;
				if (Enable) {
					if (true == Visit)
						clr = Color.Purple;
					else
						clr = Color.Blue;
				} else {
					clr = Color.FromKnownColor(KnownColor.GrayText);

				}
				SolidBrush  bsh = new SolidBrush( clr );
				// The point size is scaled to pixels by ry/72: with fsize 12 and ry 96 the font is
				// 16 px. hot_area is divided by 1440, so a Left of 1440 at rx 96 draws at x = 96.
				float       s = (float)fsize*(float)ry/72.0F;
				FontStyle   u = 0;
				if ( hover )
					u = FontStyle.Underline;
				Font        z = new Font( fname, s, u, GraphicsUnit.Pixel );

				int x = hot_area.Left * rx / 1440;
				int y = hot_area.Top  * ry / 1440;

				gview.DrawString( hot_text, z, bsh, x, y);

				z.Dispose();
				bsh.Dispose();
			}
		}

		public override bool HoverOn() {
			bool cursor = false;
			if (Visible && Enable ) {
				cursor = true;
				// Only the first transition into hover marks the document dirty and calls Clean,
				// so repeated calls while already hovering do nothing but return true.
				if ( !hover ) {
					hover = true;
					Parent.Parent.Dirty = true;
					Parent.Parent.Clean();
				}
			}
			return cursor;
		}

		public override void HoverOff() {
			if ( hover ) {
				hover = false;
				Parent.Parent.Dirty = true;
				Parent.Parent.Clean();
			}
		}

		public override void Click(int rx, int ry, Control parent, int cx, int cy, int ax, int ay) {
			if ( Text.Length > 0 ) {
	  		// A script result of true cancels the click: the link is neither marked visited nor
	  		// started, though Clean still runs.
	  		object r = Parent.Parent.DoScript( OnClick, "Click for data "+Name );

			if ( !(r is bool && (bool)r) ) {
				if ( !Visit ) {
					Visit = true;
					Parent.Parent.Dirty = true;
				}

				if ( Link.Length > 0 )
					Process.Start(Link);
			}

		  		Parent.Parent.Clean();
			}
		}
	}
}
