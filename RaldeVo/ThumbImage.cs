/*
 * Wraps a bitmap as a drawable item whose size is an optional Display size, or else the bitmap's
 * own size. The Bitmap property owns the image: replacing it disposes the previous one, and the
 * finalizer clears it the same way. Draw hands a copy of the bitmap to the drawing module. XML
 * storage carries the picture as base64 text, passing through a temporary file in each direction.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using Library;

namespace RaldeVo
{
	public class ThumbImage : ThumbItem
	{
		private Bitmap the_bitmap;
		public Size Display;
		public ThumbImage()
		{
			Bitmap = null;
			Display = Size.Empty;
		}
		public ThumbImage(Bitmap Bitmap)
		{
			this.Bitmap = Bitmap;
			Display = Size.Empty;
		}
		public ThumbImage(Bitmap Bitmap, Size Display)
		{
			this.Bitmap = Bitmap;
			this.Display = Display;
		}
		~ThumbImage()
		{
			Bitmap = null;
		}
		public static String Name
		{
			get {
				return "Image";
			}
		}
		/// <summary>
		/// An empty Display falls back to the bitmap size, and with no bitmap the item measures
		/// Size.Empty.
		/// </summary>
		public override Size Size
		{
			get {
				Size size = Size.Empty;
				if (!Display.IsEmpty) {
					size = Display;
				} else if (Bitmap != null) {
					size = Bitmap.Size;
				}
				return size;
			}
		}
		public Bitmap Bitmap
		{
			get {
				return the_bitmap;
			}
			set {
				// Old Bitmap
				if (the_bitmap != null) {
					the_bitmap.Dispose();
				}
				// New Bitmap
				the_bitmap = value;
			}
		}
		public override void Draw(ModuleDraw MyDraw, Rectangle Area,
			ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			// Image
			if (Bitmap != null) {
				// Position
				Size size = this.Size;
				// The item is placed by its own Size, so a set Display size defines the target
				// rectangle; the drawing module then receives a copy of the bitmap rather than the
				// stored one.
				Point position = GetPosition(size, Area, XAlign, YAlign);
				// Clone The Image
				Bitmap image = new Bitmap(Bitmap);
				// Put The Image
				MyDraw.PutImage(image, true, true, new Rectangle(position, this.Size));
			}
		}
		public override XmlElement ElementOut(XmlDocument d)
		{
			// Element
			XmlElement e = d.CreateElement(Name);
			// Image
			if (Bitmap != null) {
				// Write The Image As A Text Node
				XmlText text = d.CreateTextNode(BitmapToBase64(Bitmap));
				e.AppendChild(text);
			}
			// Display
			if (!Display.IsEmpty) {
				e.SetAttribute("Display", ToString(Display));
			}
			return e;
		}
		public override void ElementIn(XmlElement e)
		{
			// Init
			Bitmap = null;
			Display = Size.Empty;
			// Image
			foreach (XmlNode n in e.ChildNodes) {
				// Only the first text node is decoded, and a decode or load failure is swallowed,
				// leaving Bitmap null.
				if (n.NodeType == XmlNodeType.Text) {
					try {
						Bitmap = BitmapFromBase64(n.Value);
					} catch {
					}
					break;
				}
			}
			// Display
			if (e.HasAttribute("Display")) {
				Display = ToSize(e.GetAttribute("Display"));
			}
		}
		/// <summary>
		/// Encodes as JPEG through a temporary file, so a round trip through XML is lossy and
		/// reloaded pixels can differ; a null bitmap gives an empty string.
		/// </summary>
		private String BitmapToBase64(Bitmap b)
		{
			String t = String.Empty;
			if (b != null) {
				// Temp File
				String temp = Path.GetTempFileName();
				// Save The Bitmap
				Library.Picture.SafeSave(b, temp, ImageFormat.Jpeg);
				// Get The File Bytes
				FileStream fs = new FileStream(temp, FileMode.Open, FileAccess.Read);
				int length = (int)fs.Length;
				Byte[] bytes = new Byte[length];
				fs.Read(bytes, 0, length);
				fs.Close();
				// Delete The Temp File
				File.Delete(temp);
				t = System.Convert.ToBase64String(bytes);
			}
			return t;
		}
		private Bitmap BitmapFromBase64(String t)
		{
			Bitmap b = null;
			// An empty string yields null without touching the file system; otherwise the bytes
			// are written to a temporary file so that Library.Picture.SafeLoad can read them from
			// a path.
			if (t.Length > 0) {
				// Temp File
				String temp = Path.GetTempFileName();
				// Create The File
				FileStream fs = new FileStream(temp, FileMode.Create, FileAccess.Write);
				// Write The Bytes To The File
				Byte[] bytes = System.Convert.FromBase64String(t);
				int length = bytes.Length;
				fs.Write(bytes, 0, length);
				fs.Close();
				// Load The Bitmap
				b = Library.Picture.SafeLoad(temp);
				// Delete The Temp File
				File.Delete(temp);
			}
			return b;
		}
	}
}
