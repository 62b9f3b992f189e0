/*
 * Describes a straight line between two points, with a width, an end cap at each point and a gamma
 * value. It can draw itself aligned inside an area and round-trip through an XML element. Draw
 * converts both caps to GDI+ caps and hands everything to ModuleDraw.PutLine. ElementOut writes
 * attributes that ElementIn reads back.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using Library;

namespace RaldeVo
{
	public class ThumbLine : ThumbVector
	{
		public ThumbLineCap CapA;
		public ThumbLineCap CapB;
		/// <summary>
		/// Gamma goes unchanged to PutLine; every constructor and ElementIn default it to 1.0.
		/// </summary>
		public float Gamma;
		public ThumbLine()
		{
			CapA = ThumbLineCap.Flat;
			CapB = ThumbLineCap.Flat;
			Gamma = 1.0f;
		}
		public ThumbLine(Point PointA, Point PointB, int LineSize)
		{
			this.PointA = PointA;
			this.PointB = PointB;
			this.LineSize = LineSize;
			CapA = ThumbLineCap.Flat;
			CapB = ThumbLineCap.Flat;
			Gamma = 1.0f;
		}
		public ThumbLine(Point PointA, Point PointB, int LineSize,
			ThumbLineCap CapA, ThumbLineCap CapB)
		{
			this.PointA = PointA;
			this.PointB = PointB;
			this.LineSize = LineSize;
			this.CapA = CapA;
			this.CapB = CapB;
			Gamma = 1.0f;
		}
		public ThumbLine(Point PointA, Point PointB, int LineSize,
			ThumbLineCap CapA, ThumbLineCap CapB, float Gamma)
		{
			this.PointA = PointA;
			this.PointB = PointB;
			this.LineSize = LineSize;
			this.CapA = CapA;
			this.CapB = CapB;
			this.Gamma = Gamma;
		}
		/// <summary>
		/// Also serves as the XML element tag that ElementOut creates.
		/// </summary>
		public static String Name
		{
			get {
				return "Line";
			}
		}
		public override void Draw(ModuleDraw MyDraw, Rectangle Area,
			ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			// Position
			Size size = this.Size;
			// This aligned position is added to both points before drawing, so the points are
			// relative to the line's own box; e.g. position (10,5) moves PointA (2,3) to (12,8).
			Point position = GetPosition(size, Area, XAlign, YAlign);
			// Cap
			LineCap cap_a = ToLineCap(CapA);
			LineCap cap_b = ToLineCap(CapB);
			// Put The Line
			MyDraw.PutLine(PointA + new Size(position), PointB + new Size(position), LineSize, cap_a, cap_b, Gamma);
		}
		public override XmlElement ElementOut(XmlDocument d)
		{
			// Element
			XmlElement e = d.CreateElement(Name);
			// PointA
			e.SetAttribute("PointA", ToString(PointA));
			// PointB
			e.SetAttribute("PointB", ToString(PointB));
			// LineSize
			if (LineSize > 0) {
				// A size of zero or less is omitted, and ElementIn then loads it as 0, so a
				// negative size comes back as 0.
				e.SetAttribute("LineSize", ToString(LineSize));
			}
			// LineCap
			e.SetAttribute("CapA", ToString((int)CapA));
			e.SetAttribute("CapB", ToString((int)CapB));
			// Gamma
			e.SetAttribute("Gamma", ToString(Gamma));
			return e;
		}
		public override void ElementIn(XmlElement e)
		{
			// Init
			PointA = Point.Empty;
			PointB = Point.Empty;
			LineSize = 0;
			CapA = ThumbLineCap.Flat;
			CapB = ThumbLineCap.Flat;
			Gamma = 1.0f;
			// PointA
			if (e.HasAttribute("PointA")) {
				PointA = ToPoint(e.GetAttribute("PointA"));
			}
			// PointB
			if (e.HasAttribute("PointB")) {
				PointB = ToPoint(e.GetAttribute("PointB"));
			}
			// LineSize
			if (e.HasAttribute("LineSize")) {
				LineSize = ToInt32(e.GetAttribute("LineSize"));
			}
			// LineCap
			CapA = GetLineCap(e, "A");
			CapB = GetLineCap(e, "B");
			// Gamma
			if (e.HasAttribute("Gamma")) {
				Gamma = ToSingle(e.GetAttribute("Gamma"));
			}
		}
		/// <summary>
		/// Reads "Cap" plus the suffix; if the attribute is missing or its number is not one of the
		/// four listed cap values, the result is Flat.
		/// </summary>
		private ThumbLineCap GetLineCap(XmlElement e, String suffix)
		{
			ThumbLineCap cap = ThumbLineCap.Flat;
			if (e.HasAttribute("Cap" + suffix)) {
				int new_cap = ToInt32(e.GetAttribute("Cap" + suffix));
				switch (new_cap) {
					case (int)ThumbLineCap.Flat:
					case (int)ThumbLineCap.Dot:
					case (int)ThumbLineCap.Round:
					case (int)ThumbLineCap.Arrow:
						cap = (ThumbLineCap)new_cap;
						break;
				}
			}
			return cap;
		}
		/// <summary>
		/// Dot becomes a diamond anchor and Arrow an arrow anchor; any other value falls back to
		/// Flat.
		/// </summary>
		private LineCap ToLineCap(ThumbLineCap the_cap)
		{
			LineCap cap = LineCap.Flat;
			switch (the_cap) {
				case ThumbLineCap.Flat:
					cap = LineCap.Flat;
					break;
				case ThumbLineCap.Round:
					cap = LineCap.Round;
					break;
				case ThumbLineCap.Dot:
					cap = LineCap.DiamondAnchor;
					break;
				case ThumbLineCap.Arrow:
					cap = LineCap.ArrowAnchor;
					break;
			}
			return cap;
		}
	}
}
