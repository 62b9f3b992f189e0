/*
 * Defines a small layout model of thumb items that measure themselves, draw through ModuleDraw and
 * round-trip to XML. DocumentOut and DocumentIn wrap one item in a whole XML document. FromElement
 * picks the concrete class from the element name and lets it read its own attributes through
 * ElementIn. Text items cache their measured size and recompute it whenever text, height or style
 * changes; Draw uses that size with GetPosition to place the item inside a rectangle. The
 * protected To... helpers turn values into attribute strings and back, falling back to zero, false
 * or empty values when parsing fails.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Globalization;
namespace RaldeVo
{
	// Thumb
	#region class ThumbItem
	public abstract class ThumbItem
	{
		// attributes
		public abstract Size Size { get; }
		// methods
		public abstract void Draw(ModuleDraw MyDraw, Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign);
		public abstract XmlElement ElementOut(XmlDocument d);
		public abstract void ElementIn(XmlElement e);
		// static helper
		public static string DocumentOut(ThumbItem Item)
		{
			XmlDocument d = new XmlDocument();
			XmlElement e = Item.ElementOut(d);
			d.AppendChild(e);
			return d.OuterXml; 
		}
		public static ThumbItem DocumentIn(string xml)
		{
			ThumbItem Item = null;
			XmlDocument d = new XmlDocument();
			// With no resolver, external entities and DTDs referenced by the input are not
			// fetched.
			d.XmlResolver = null;
			// Malformed XML is swallowed; the document then has no root element and null is
			// returned.
			try { d.LoadXml(xml); }
			catch { }
			XmlElement e = d.DocumentElement;
			if (e != null) Item = FromElement(e);
			return Item;
		}
		public static ThumbItem FromElement(XmlElement e)
		{
			ThumbItem Item = null;
			// Names compare without regard to case, so "heading" and "HEADING" both match. Every
			// test runs, and an element matching none returns null without calling ElementIn.
			if (String.Compare(e.Name, ThumbHeading.Name, true) == 0) Item = new ThumbHeading();
			if (String.Compare(e.Name, ThumbLabel.Name, true) == 0) Item = new ThumbLabel();
			if (String.Compare(e.Name, ThumbText.Name, true) == 0) Item = new ThumbText();
			if (String.Compare(e.Name, ThumbLink.Name, true) == 0) Item = new ThumbLink();
			if (String.Compare(e.Name, ThumbMat.Name, true) == 0) Item = new ThumbMat();
			if (String.Compare(e.Name, ThumbLine.Name, true) == 0) Item = new ThumbLine();
			if (String.Compare(e.Name, ThumbImage.Name, true) == 0) Item = new ThumbImage();
			if (String.Compare(e.Name, ThumbStack.Name, true) == 0) Item = new ThumbStack();
			if (String.Compare(e.Name, ThumbGrid.Name, true) == 0) Item = new ThumbGrid();
			if (String.Compare(e.Name, ThumbPage.Name, true) == 0) Item = new ThumbPage();
			if (Item != null) Item.ElementIn(e);
			return Item;
		}
		public static Size TextMeasure(string text, int f_size, FontStyle f_style)
		{
			Size t = Size.Empty;
			if (f_size > 0)
			{
				if (text.Length > 0)
				{
					// Measurement always uses this face, whatever font ModuleDraw later draws
					// with, so these sizes only estimate the drawn text.
					string f_name = @"Microsoft Sans Serif";
					Bitmap the_image = new Bitmap(1, 1);
					Graphics the_graph = Graphics.FromImage(the_image);
					Font the_font = new Font(f_name, f_size, f_style, GraphicsUnit.Pixel);
					t = the_graph.MeasureString(text, the_font, 0, StringFormat.GenericTypographic).ToSize();
					the_font.Dispose();
					the_graph.Dispose();
					the_image.Dispose();
				}
				// Height is always 1.2 times the pixel size, truncated: 16 gives 19 and 18 gives
				// 21. An empty string still gets this height with width 0, while a size of 0 or
				// less returns Size.Empty.
				t.Height = (int) (f_size * 1.2);
			}
			return t;
		}
		public static string TextFix(string text, int f_size, FontStyle f_style, int width)
		{
			string result = text;
			// Trims like ModuleDraw.FixWidth but measures with TextMeasure; "..." is the shortest
			// possible result.
			while (text.Length > 0)
			{
				if (TextMeasure(result, f_size, f_style).Width <= width) break;
				text = text.Substring(0, text.Length - 1);
				result = text + "...";
			}
			return result;
		}
		// protected
		protected Point GetPosition(Size size, Rectangle area, ThumbXAlign x_align, ThumbYAlign y_align)
		{
			// Aligns a box of the given size inside area: for width 100 and size 60, Center adds
			// 20 and Right adds 40. A box larger than the area gets a negative offset.
			Point t = area.Location;
			switch (x_align)
			{
				case ThumbXAlign.Center:
					t.X += (area.Width - size.Width) / 2;
					break;
				case ThumbXAlign.Right:
					t.X += area.Width - size.Width;
					break;
				case ThumbXAlign.Left:
					break;
			}
			switch (y_align)
			{
				case ThumbYAlign.Center:
					t.Y += (area.Height - size.Height) / 2;
					break;
				case ThumbYAlign.Bottom:
					t.Y += area.Height - size.Height;
					break;
				case ThumbYAlign.Top:
					break;
			}
			return t;
		}
		// helpers
		protected ThumbXAlign GetXAlign(XmlElement e)
		{
			ThumbXAlign t = ThumbXAlign.Left;
			if (e.HasAttribute("XAlign"))
			{
				// Only a number equal to one of the three members is taken; unparsable text
				// becomes 0 and is checked the same way, and any non-member leaves Left.
				int d = ToInt32(e.GetAttribute("XAlign"));
				switch (d)
				{
					case (int) ThumbXAlign.Left:
					case (int) ThumbXAlign.Center:
					case (int) ThumbXAlign.Right:
						t = (ThumbXAlign) d;
						break;
				}
			}
			return t;
		}
		protected ThumbYAlign GetYAlign(XmlElement e)
		{
			ThumbYAlign t = ThumbYAlign.Top;
			if (e.HasAttribute("YAlign"))
			{
				// Follows the same rule as GetXAlign, with Top as the fallback.
				int d = ToInt32(e.GetAttribute("YAlign"));
				switch (d)
				{
					case (int) ThumbYAlign.Top:
					case (int) ThumbYAlign.Center:
					case (int) ThumbYAlign.Bottom:
						t = (ThumbYAlign) d;
						break;
				}
			}
			return t;
		}
		protected string ToString(int d)
		{
			string t = d.ToString();
			return t;
		}
		protected string ToString(float d)
		{
			string t = ToString(Convert.ToDecimal(d));
			return t;
		}
		protected string ToString(decimal d)
		{
			string t = d.ToString(CultureInfo.InvariantCulture);
			// Forces a decimal point so the value reads as a real number: 2 becomes "2.0" and 2.5
			// stays "2.5". Invariant culture keeps the dot separator.
			if(t.IndexOf('.') == -1) t = t + ".0";
			return t;
		}
		protected string ToString(bool d)
		{
			string t = d.ToString();
			return t;
		}
		protected string ToString(Size d)
		{
			string t = d.Width.ToString() + "," + d.Height.ToString();
			return t;
		}
		protected string ToString(Point d)
		{
			string t = d.X.ToString() + "," + d.Y.ToString();
			return t;
		}
		protected int ToInt32(string t)
		{
			int r = 0;
			try
			{
				// Any parse failure, including non-numeric text, leaves 0.
				r = Convert.ToInt32(t);
			}
			catch
			{
			}
			return r;
		}
		protected float ToSingle(string t)
		{
			float r = 0.0F;
			try
			{
				// Invariant culture makes "1.5" parse the same under every locale, matching
				// ToString(float).
				r = Convert.ToSingle(t, CultureInfo.InvariantCulture);
			}
			catch
			{
			}
			return r;
		}
		protected decimal ToDecimal(string t)
		{
			decimal r = 0M;
			try
			{
				r = Convert.ToDecimal(t, CultureInfo.InvariantCulture);
			}
			catch
			{
			}
			return r;
		}
		protected bool ToBoolean(string t)
		{
			bool r = false;
			try
			{
				r = Convert.ToBoolean(t);
			}
			catch
			{
			}
			return r;
		}
		protected Size ToSize(string t)
		{
			Size r = Size.Empty;
			try
			{
				// Needs exactly two comma-separated parts, otherwise Size.Empty. Because the
				// fields are set one by one, "5,x" yields width 5 and height 0.
				string[] d = t.Split(',');
				if (d.Length == 2)
				{
					r.Width = Convert.ToInt32(d[0]);
					r.Height = Convert.ToInt32(d[1]);
				}
			}
			catch
			{
			}
			return r;
		}
		protected Point ToPoint(string t)
		{
			Point r = Point.Empty;
			try
			{
				// Follows the same parsing rule as ToSize.
				string[] d = t.Split(',');
				if (d.Length == 2)
				{
					r.X = Convert.ToInt32(d[0]);
					r.Y = Convert.ToInt32(d[1]);
				}
			}
			catch
			{
			}
			return r;
		}
		#region class ThumbCell
		/// <summary>
		/// Pairs an item with its alignment; ElementOut writes the item's own element and adds the
		/// alignment as integer attributes.
		/// </summary>
		protected class ThumbCell
		{
			public ThumbItem Item;
			public ThumbXAlign XAlign;
			public ThumbYAlign YAlign;
			public ThumbCell()
			{
				this.Item = null;
				this.XAlign = ThumbXAlign.Left;
				this.YAlign = ThumbYAlign.Top;
			}
			public ThumbCell(ThumbItem Item, ThumbXAlign XAlign, ThumbYAlign YAlign)
			{
				this.Item = Item;
				this.XAlign = XAlign;
				this.YAlign = YAlign;
			}
			public virtual XmlElement ElementOut(XmlDocument d)
			{
				// Item must be set, since its ElementOut is called directly.
				XmlElement result = Item.ElementOut(d);
				result.SetAttribute("XAlign", ToString((int) XAlign));
				result.SetAttribute("YAlign", ToString((int) YAlign));
				return result;
			}
			/// <summary>
			/// ThumbItem's ToString overloads are instance methods, so this nested class keeps its
			/// own copy.
			/// </summary>
			protected string ToString(int d)
			{
				string t = d.ToString();
				return t;
			}
		}
		#endregion
		#region class ThumbWord
		/// <summary>
		/// Adds a fixed Location to a cell. Alignment here picks which point of the item sits on
		/// that location, unlike GetPosition, which aligns within an area.
		/// </summary>
		protected class ThumbWord : ThumbCell
		{
			public Point Location;
			public ThumbWord()
			{
				this.Item = null;
				this.Location = Point.Empty;
				this.XAlign = ThumbXAlign.Left;
				this.YAlign = ThumbYAlign.Top;
			}
			public ThumbWord(ThumbItem Item, Point Location, ThumbXAlign XAlign, ThumbYAlign YAlign)
			{
				this.Item = Item;
				this.Location = Location;
				this.XAlign = XAlign;
				this.YAlign = YAlign;
			}
			public override XmlElement ElementOut(XmlDocument d)
			{
				XmlElement result = base.ElementOut(d);
				result.SetAttribute("Location", ToString(Location));
				return result;
			}
			/// <summary>
			/// Example: p (10,10), Location (50,20) and a 40x20 item with Center/Bottom give a
			/// 40x20 rectangle at (40,10).
			/// </summary>
			public Rectangle GetArea(Point p)
			{
				p.X += this.Location.X;
				p.Y += this.Location.Y;
				Size this_size = this.Item.Size;
				switch (XAlign)
				{
					case ThumbXAlign.Center:
						p.X -= this_size.Width / 2;
						break;
					case ThumbXAlign.Right:
						p.X -= this_size.Width;
						break;
					case ThumbXAlign.Left:
						break;
				}
				switch (YAlign)
				{
					case ThumbYAlign.Center:
						p.Y -= this_size.Height / 2;
						break;
					case ThumbYAlign.Bottom:
						p.Y -= this_size.Height;
						break;
					case ThumbYAlign.Top:
						break;
				}
				return new Rectangle(p, this_size);
			}
			protected string ToString(Point d)
			{
				string t = d.X.ToString() + "," + d.Y.ToString();
				return t;
			}
		}
		#endregion
	}
	#endregion
	#region class ThumbVector : ThumbItem
	/// <summary>
	/// Base for two-point items whose coordinates are relative to where the item is drawn.
	/// </summary>
	public abstract class ThumbVector : ThumbItem
	{
		public Point PointA;
		public Point PointB;
		public int LineSize;
		public ThumbVector()
		{
			this.PointA = Point.Empty;
			this.PointB = Point.Empty;
			this.LineSize = 0;
		}
		public override Size Size
		{
			get
			{
				// Size is the bounding box of PointA, PointB and the origin: A(5,10) and B(-3,4)
				// give width 8 and height 10. LineSize is not included.
				int min_x = Math.Min(0, Math.Min(this.PointA.X, this.PointB.X));
				int max_x = Math.Max(0, Math.Max(this.PointA.X, this.PointB.X));
				int min_y = Math.Min(0, Math.Min(this.PointA.Y, this.PointB.Y));
				int max_y = Math.Max(0, Math.Max(this.PointA.Y, this.PointB.Y));
				return new Size(max_x - min_x, max_y - min_y);
			}
		}
	}
	#endregion
	#region class ThumbString : ThumbItem
	/// <summary>
	/// Base for single-line text items; the_size always holds the latest TextMeasure of the text,
	/// height and style.
	/// </summary>
	public abstract class ThumbString : ThumbItem
	{
		protected string the_text;
		protected int the_height;
		protected FontStyle the_style;
		protected Size the_size;
		public ThumbString()
		{
			this.the_text = String.Empty;
			this.the_height = 0;
			this.the_style = FontStyle.Regular;
			this.the_size = Size.Empty;
		}
		public override Size Size
		{
			get
			{
				Size t = this.the_size;
				return t;
			}
		}
		public string Text
		{
			get
			{
				string t = this.the_text;
				return t;
			}
			set
			{
				this.the_text = value;
				// Each setter remeasures, so a constructor that sets three properties measures
				// three times, and only the last result is kept.
				this.the_size = TextMeasure(this.the_text, this.the_height, this.the_style);
			}
		}
		public int Height
		{
			get
			{
				int t = this.the_height;
				return t;
			}
			set
			{
				this.the_height = value;
				this.the_size = TextMeasure(this.the_text, this.the_height, this.the_style);
			}
		}
		protected FontStyle Style
		{
			get
			{
				FontStyle t = this.the_style;
				return t;
			}
			set
			{
				this.the_style = value;
				this.the_size = TextMeasure(this.the_text, this.the_height, this.the_style);
			}
		}
		public void TextFix(int width)
		{
			// Shortens Text in place, and the setter remeasures it.
			Text = TextFix(Text, Height, Style, width);
		}
	}
	#endregion
}
