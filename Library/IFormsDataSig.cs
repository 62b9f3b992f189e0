/*
 * Implements a signature field that tracks whether it is signed, an optional signature bitmap,
 * OnClick and OnChange scripts, and the Complete and Certify flags. The Signed and Signature
 * setters keep the flag and the bitmap in step and dispose bitmaps they replace or clear. State is
 * saved in binary form with a count byte that controls how many trailing flags FileIn reads, and
 * in XML as a Signed attribute plus a base64 TIFF text node. Click either opens a FormCertify
 * dialog, confirms deletion of the signature, or asks Parent.Parent.SignatureGet for a new image.
 * Each change runs OnChange and is rolled back if the script returns true; otherwise ResolveDate
 * updates linked date fields.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

namespace Library {
	public class IFormsDataSig : IFormsData {
		public float   Base;
		public string  OnClick;
		public string OnChange;
		public bool    Complete;
		public bool    Certify;

		private bool             my_signed;
		private Bitmap   my_bitmap;

		public IFormsDataSig()
			: base() {
			// Base is the fraction of the field's height at which the signature line sits; with an
			// area 100 px high, the line is drawn 65 px down. It is also passed to SignatureGet.
			Base  = 0.65F;
			OnClick = string.Empty;
			OnChange = string.Empty;
			// Because Complete defaults to true, Status gives no prompt until Complete is cleared.
			Complete = true;
			Certify  = false;

			my_signed = false;
			my_bitmap = null;
		}

		public override string Scripts {
			get {
				string a = base.Scripts;
				string b;
				string c;

				if ( OnClick.Trim().Length != 0 )
					c = "\r\n\r\nSub " + Name + "_Click  {}\r\n" + OnClick + "\r\nEndSub\r\n";
				else
					c = string.Empty;

				if ( OnChange.Trim().Length != 0 )
					b = "\r\n\r\nSub " + Name + "_Change {}\r\n" + OnChange + "\r\nEndSub\r\n";
				else
					b = string.Empty;

				return a + c + b;
			}
		}

		public override string Status {
			get { string s = string.Empty;
				// A prompt appears only when the field is visible, enabled and required, Complete
				// is false, and no signature exists.
				if ( Visible && Enable && Require && !Complete && !Signed )
					s = "Sign the " + Title;
				return s; }
		}

		public bool Signed {
			get { return my_signed; }
			set {
				my_signed = value;
				// Clearing Signed disposes and drops the bitmap. Setting it true leaves any bitmap
				// alone, so a field can be signed with no image; Paint then shows "Signature On
				// File".
				if ( !my_signed ) {
					if ( my_bitmap != null )
						my_bitmap.Dispose();
					my_bitmap = null;
				}
			}
		}
		public Bitmap Signature {
			get { return my_bitmap; }
			// The previous bitmap is disposed before being replaced, so callers that may need to
			// restore it take a copy first. Assigning null does not clear Signed.
			set { if ( my_bitmap != null ) my_bitmap.Dispose();
				  my_bitmap = value;
				  if ( my_bitmap != null )
					  my_signed = true;
			}
		}
		public override string Type {
			get { return "Signature"; }
		}
		public override int Mode {
			get { return 1; }
		}

		public override string ToString() {
			return( Signed.ToString() );
		}

		public override void FileOut( FileStream f ) {
			base.FileOut(f);
			UTF8Encoding enc = new UTF8Encoding();

			// The count byte 2 tells FileIn to read both trailing flags: a count above 0 reads
			// Complete and a count above 1 reads Certify. Streams with a smaller count stop
			// earlier and keep the constructor defaults.
			ByteStream.PutByte( f, 2 );

			// save the scripts
			byte[]  b = enc.GetBytes( OnClick );
			int   len = b.Length;
			ByteStream.PutInt32( f, len );
			f.Write( b, 0, len );

			b   = enc.GetBytes( OnChange );
			len = b.Length;
			ByteStream.PutInt32( f, len );
			f.Write( b, 0, len );

			// save the signature
			if ( Signed ) {
				// Signed is written as 255 followed by the TIFF byte count, or by 0 if there is no
				// image; an unsigned field writes a single 0 with no length.
				ByteStream.PutByte( f, 255 );

				if ( Signature != null ) {
					// save it to a temp file and transfer
					string     t = Path.GetTempFileName();
					// The bitmap is encoded by saving it as TIFF to a temporary file and reading
					// the bytes back; the file is deleted afterwards.
					Picture.SafeSave( Signature, t, System.Drawing.Imaging.ImageFormat.Tiff );
					FileStream s = new FileStream( t, FileMode.Open, FileAccess.Read );
					len = (int)s.Length;
					b   = new byte[len];
					  s.Read(b, 0, len);
					s.Close();
					File.Delete(t);

					ByteStream.PutInt32( f, len );
					f.Write( b, 0, len );
				}
				else
					ByteStream.PutInt32( f, 0 );
			}
			else
				ByteStream.PutByte( f, 0 );

			// Flags are written as 255 or 0, and the reader treats any non-zero byte as true.
			if ( Complete )
				ByteStream.PutByte( f, 255 );
			else
				ByteStream.PutByte( f, 0 );
			if ( Certify )
				ByteStream.PutByte( f, 255 );
			else
				ByteStream.PutByte( f, 0 );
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

			len = ByteStream.GetInt32( f );
			b   = new byte[len];
			f.Read( b, 0, len );
			OnChange = enc.GetString( b, 0, len );

			// load the signature
			if ( ByteStream.GetByte( f ) != 0 ) {
				// Signed is set before the image is read, so a length of 0 restores a signed field
				// with no bitmap.
				Signed = true;

				len = ByteStream.GetInt32( f );
				if ( len != 0 ) {
					b = new byte[len];
					f.Read( b, 0, len );

					// save it to a temp file and transfer
					string     t = Path.GetTempFileName();
					FileStream s = new FileStream( t, FileMode.Create, FileAccess.Write );
					s.Write(b, 0, len);
					s.Close();

					Signature = Picture.SafeLoad( t );
					File.Delete(t);
				}
			}
			else {
				Signed = false;
			}
			// load up the "completed" that was added later
			if ( cnt > 0 ) {
			if ( ByteStream.GetByte( f ) != 0 ) {
			Complete = true;
			} else {
			Complete = false;
			}
			}
			if ( cnt > 1 ) {
			if ( ByteStream.GetByte( f ) != 0 ) {
			Certify = true;
			} else {
			Certify = false;
			}
			}
		}

		public override void DataOut(System.Xml.XmlElement e) {
			base.DataOut( e );
			// When the field is signed with an image, the TIFF bytes follow as a base64 text
			// child; a signed field without an image writes only the attribute.
			e.SetAttribute( "Signed", Signed.ToString() );

			if ( Signed && Signature != null ) {
				// save it to a temp file and transfer
				string     t = Path.GetTempFileName();
				Picture.SafeSave( Signature, t, System.Drawing.Imaging.ImageFormat.Tiff );
				FileStream s = new FileStream( t, FileMode.Open, FileAccess.Read );
				int      len = (int)s.Length;
				byte[]     b = new byte[len];
				  s.Read(b, 0, len);
				s.Close();
				File.Delete(t);

				System.Xml.XmlText x = e.OwnerDocument.CreateTextNode( Convert.ToBase64String(b) );
				e.AppendChild(x);
			}
		}

		public override void DataIn(System.Xml.XmlElement e) {
			base.DataIn( e );

			if ( e.HasAttribute("Signed") )
				Signed	= ToBoolean( e.GetAttribute("Signed") );

			// Only the first text child is decoded; the loop breaks after loading it.
			if ( Signed ) {
				System.Xml.XmlNodeList c = e.ChildNodes;
				int                    i, j;
				for ( i=0, j=c.Count; i<j; i++ )
					if ( c[i].NodeType == System.Xml.XmlNodeType.Text ) {
						byte[]   b = Convert.FromBase64String( c[i].Value );
						int    len = b.Length;

						// save it to a temp file and transfer
						string     t = Path.GetTempFileName();
						FileStream s = new FileStream( t, FileMode.Create, FileAccess.Write );
						s.Write(b, 0, len);
						s.Close();

						Signature = Picture.SafeLoad( t );
						File.Delete(t);
						break;
					}
			}
		}

		public override object PropGet( string n ) {
			object data = null;

			#pragma warning disable 168
			string name;
			switch ( name = n.Trim().ToUpper() ) {
				// SIGNED is the only property handled here; Complete and Certify are not reachable
				// by name.
				case "SIGNED":	data = Signed;	break;
				default:
               				data = base.PropGet( n );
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
				case "SIGNED":
					if ( data == null ) data = false;
				    if ( data is bool ) {
						  bool n_value = (bool)data;
						// Scripts may only clear a signature: true throws, and null counts as
						// false, so the only change possible is from signed to unsigned.
						if ( n_value ) throw new Exception( was + " can only be set to false" );

						ok = true;
						if ( Signed != n_value ) {
						bool p_value = Signed;
						Bitmap p_btmp = null;
						// A copy is taken because setting Signed to false disposes the current
						// bitmap. If OnChange returns true, the old flag and the copy are
						// restored, ok becomes false, and break skips ResolveDate and Dirty.
						if ( Signature != null ) p_btmp = new Bitmap( Signature );

						Signed = n_value;
                               				object n_result = Parent.Parent.DoScript( OnChange, "Change for data "+Name );
						if ( n_result is bool && (bool)n_result ) {
							Signed = p_value;
							Signature = p_btmp;
							ok = false;
							break;
						}

						if ( p_btmp != null )
							p_btmp.Dispose();

						ResolveDate();
                        Parent.Parent.Dirty = true;
						}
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
			IFormsDataSig inp = (IFormsDataSig)data;

			OnClick  = string.Copy( inp.OnClick );
			OnChange = string.Copy( inp.OnChange );
			Signed   = inp.Signed;
			if ( inp.Signed && inp.Signature != null )
			Signature = new Bitmap( inp.Signature );
			Complete = inp.Complete;
			Certify  = inp.Certify;
		}

		public override void ToCanvas( Canvas c ) {
			if ( Signed && my_bitmap != null ) {
				Bitmap      copy = new Bitmap( my_bitmap );
				copy.MakeTransparent( Color.White );
				c.PutImage( Area.X, Area.Y, Area.Width, Area.Height, copy, false );
			}
		}

		public override void Show( int rx, int ry, Graphics gview, bool mark ){
			// In design mode only the signature baseline is drawn. At run time an enabled,
			// unsigned field shows "Click To Sign", and only when mark is true.
			if ( Parent.Parent.Design ) {
				int       x = Area.Left   * rx / 1440;
				int       y = Area.Top    * ry / 1440;
				int       w = Area.Width  * rx / 1440;
				int       h = Area.Height * ry / 1440;
				int   trail = (int)((float)h*Base);
				gview.DrawLine( Pens.DimGray, x, y+trail, x+w, y+trail);
			}
			else if (!Signed && Enable ) {
				if ( mark ) {
					string t = "Click To Sign";
					Text( rx, ry, gview, t, Brushes.DimGray );
				}
			}
		}
		public override void Paint( int rx, int ry, Graphics gview ) {
			if ( Signed ) {
				if ( my_bitmap != null ) {
					// A copy is made so that MakeTransparent does not alter the stored bitmap; the
					// area is converted with the same value * rx / 1440 scaling used by the link
					// field, and the copy is disposed after drawing.
					Bitmap copy = new Bitmap( my_bitmap );
					copy.MakeTransparent( Color.White );

					int x  = Area.Left   * rx / 1440;
					int y  = Area.Top    * ry / 1440;
					int w  = Area.Width  * rx / 1440;
					int h  = Area.Height * ry / 1440;

					gview.DrawImage( copy, x, y, w, h );
					copy.Dispose();
				}
				else {
					string t = "Signature On File";
					Text( rx, ry, gview, t, Brushes.Black );
				}
			}
		}

		public override void Click(int rx, int ry, Control parent, int cx, int cy, int ax, int ay) {
			// OnClick runs before anything else, and a true result cancels the whole click.
			object result 	  = Parent.Parent.DoScript( OnClick, "Click for data "+Name );
			       Parent.Parent.Clean();

			if ( result is bool && (bool)result )
				return;

			if ( Certify ) {
				// The dialog states are 0 unsigned, 1 signed without an image, and 2 signed with
				// an image. Choosing the current state changes nothing.
				int a = 0;
				if ( Signed ) {
					a = 1;
					if ( Signature != null )
						a = 2;
				}
				FormCertify fv = new FormCertify();
					fv.TheState = a;
				// The loop body runs at most once, because of the break at its end, except when
				// state 2 gets no image from SignatureGet; continue then reopens the dialog.
				// Cancelling the dialog ends the loop.
				while ( fv.ShowDialog(Form.ActiveForm) == DialogResult.OK ) {
					if ( fv.TheState != a ) {
						bool        newsigned = false;
						Bitmap      newsign   = null;

						switch ( fv.TheState ) {
							case 0: {
								break;
							}
							case 1:	{
								newsigned = true;
								break;
							}
							case 2:	{
								newsigned = true;
							    newsign   = Parent.Parent.SignatureGet( (float)Area.Width/(float)Area.Height, Base );
									if ( newsign == null)
										continue;
								break;
							}
						}

						bool         oldsigned = Signed;
						// The old bitmap is copied before assigning Signature, because the setter
						// disposes it; the copy is used to restore the old state if OnChange
						// rejects the change.
						Bitmap       oldsign   = null;
						if ( Signature != null ) {
							oldsign = new Bitmap( Signature );
						}

						Signed    = newsigned;
						Signature = newsign;
						result = Parent.Parent.DoScript( OnChange, "Change for data "+Name );
						if ( result is bool && (bool)result ) {
							Signed = oldsigned;
							Signature = oldsign;
						}
						else {
							if ( oldsign != null )
								oldsign.Dispose();
							ResolveDate();
							Parent.Parent.Dirty = true;
						}
						Parent.Parent.Clean();
					}
					break;
				}

				return;
			}

			if ( Signed	) {
				// Without Certify, clicking a signed field asks for confirmation and then clears
				// the signature, restoring it if OnChange returns true.
				if ( MessageBox.Show(
                		"Delete the signature?",
                		"Confirm",
                		MessageBoxButtons.YesNo,
                		MessageBoxIcon.Question ) == DialogResult.Yes  ) {
					Bitmap oldsign = null;
					if ( Signature != null ) {
						oldsign = new Bitmap( Signature );
					}

					Signed = false;
					result = Parent.Parent.DoScript( OnChange, "Change for data "+Name );
					if ( result is bool && (bool)result ) {
						Signed = true;
						Signature = oldsign;
					}
					else {
						if ( oldsign != null )
							oldsign.Dispose();
						ResolveDate();
						Parent.Parent.Dirty = true;
					}
					Parent.Parent.Clean();
				}
			}
			else {
				// The field's aspect ratio and Base are passed so the captured image fits the
				// area. A null result leaves everything unchanged, and a rejection by OnChange
				// disposes the new image through the Signed setter.
				Bitmap s = Parent.Parent.SignatureGet( (float)Area.Width/(float)Area.Height, Base );
				if ( s != null ) {
					Signed = true;
					Signature = s;
					result = Parent.Parent.DoScript( OnChange, "Change for data "+Name );
					if ( result is bool && (bool)result ) {
						Signed = false;
					}
					else {
						ResolveDate();
						Parent.Parent.Dirty = true;
					}
					Parent.Parent.Clean();
				}
			}
		}

		public override void Free() {
			if ( my_bitmap != null ) {
				my_bitmap.Dispose();
				my_bitmap = null;
			}
		}

		/// <summary>
		/// Entering design clears any signature, which also disposes its bitmap.
		/// </summary>
		protected override void Design() {
			Signed = false;
		}

		/// <summary>
		/// The text is centred horizontally with its bottom on the baseline and is skipped entirely
		/// when it is not narrower than the area. A 10 pt font at ry 96 is 13.33 px.
		/// </summary>
		protected void Text( int rx, int ry, Graphics gview, string t, Brush brush ) {
			int       x = Area.Left   * rx / 1440;
			int       y = Area.Top    * ry / 1440;
			int       w = Area.Width  * rx / 1440;
			int       h = Area.Height * ry / 1440;
			int   trail = (int)((float)h*Base);

			string    f = "Microsoft Sans Serif";
			int       i = 10;
			float     s = (float)i*(float)ry/72.0F;
			Font      z = new Font( f, s, GraphicsUnit.Pixel );

			Size      m = gview.MeasureString( t, z, 0, StringFormat.GenericTypographic).ToSize();
			if ( m.Width < w ) {
				x += (w-m.Width)/2;
				y += trail-m.Height;
				gview.DrawString( t, z, brush, x, y);
			}

			z.Dispose();
		}

		/// <summary>
		/// Scans sibling fields for date fields whose non-empty FromSig matches this field's Name,
		/// ignoring case. Signing sets their VALUE to today, and unsigning sets VALID to false.
		/// </summary>
		protected void ResolveDate() {
			int               i, j;
			for ( i=0, j=Parent.List.Count; i<j; i++ ) {
				IFormsData        d = (IFormsData)Parent.List[i];
				if ( d is IFormsDataDate ) {
					IFormsDataDate dd = (IFormsDataDate)d;
					if ( dd.FromSig.Length>0 && string.Compare(Name,dd.FromSig,true)== 0 ) {
						if ( Signed )
							dd.PropSet( "VALUE", DateTime.Today );
						else
							dd.PropSet( "VALID", false );
					}
				}
			}
		}
	}
}
