/*
 * Represents a shape of set size (rectangle, ellipse or rounded rectangle) drawn at the aligned
 * position inside its area, with a Gamma value passed through to the drawing module. Draw maps the
 * item's shape enumeration onto the drawing module's own. XML storage writes the shape as an
 * integer, which reading accepts only when it is a known value.
 */
using System;
using System.Xml;
using System.Drawing;
using Library;

namespace RaldeVo
{
	public class ThumbMat : ThumbItem
	{
		/// <summary>
		/// Set only by the constructors and ElementIn; nothing else changes it.
		/// </summary>
		private Size the_size;
		public ThumbShape Shape;
		public float Gamma;
		public ThumbMat()
		{
			the_size = Size.Empty;
			Shape = ThumbShape.Rectangle;
			Gamma = 1.0f;
		}
		public ThumbMat(Size size, ThumbShape Shape)
		{
			the_size = size;
			this.Shape = Shape;
			Gamma = 1.0f;
		}
		public ThumbMat(Size size, ThumbShape Shape, float Gamma)
		{
			the_size = size;
			this.Shape = Shape;
			this.Gamma = Gamma;
		}
		public static String Name
		{
			get {
				return "Mat";
			}
		}
		public override Size Size
		{
			get {
				return the_size;
			}
		}
		public override void Draw(ModuleDraw MyDraw, Rectangle Area,
			ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			// Position
			Size size = this.Size;
			Point position = GetPosition(size, Area, XAlign, YAlign);
			// Shape
			DrawMatShape mat_shape = DrawMatShape.Rectangle;
			switch (this.Shape) {
				case ThumbShape.Rectangle:
					mat_shape = DrawMatShape.Rectangle;
					break;
				case ThumbShape.Ellipse:
					mat_shape = DrawMatShape.Ellipse;
					break;
				case ThumbShape.Rounded:
					mat_shape = DrawMatShape.Rounded;
					break;
			}
			// Put The Mat
			MyDraw.PutMat(mat_shape, new Rectangle(position, this.Size), Gamma);
		}
		public override XmlElement ElementOut(XmlDocument d)
		{
			// Element
			XmlElement e = d.CreateElement(Name);
			// Size
			e.SetAttribute("Size", ToString(this.Size));
			// Shape
			e.SetAttribute("Shape", ToString((int)this.Shape));
			// Gamma
			e.SetAttribute("Gamma", ToString(Gamma));
			return e;
		}
		public override void ElementIn(XmlElement e)
		{
			// Init
			the_size = Size.Empty;
			Shape = ThumbShape.Rectangle;
			Gamma = 1.0f;
			// Size
			if (e.HasAttribute("Size")) {
				// Without a Size attribute the mat keeps Size.Empty and has no extent.
				the_size = ToSize(e.GetAttribute("Size"));
			}
			// Shape
			if (e.HasAttribute("Shape")) {
				// Any number outside the three known shapes leaves Shape at Rectangle.
				int shape = ToInt32(e.GetAttribute("Shape"));
				switch (shape) {
					case (int)ThumbShape.Rectangle:
					case (int)ThumbShape.Ellipse:
					case (int)ThumbShape.Rounded:
						this.Shape = (ThumbShape)shape;
						break;
				}
			}
			// Gamma
			if (e.HasAttribute("Gamma")) {
				Gamma = ToSingle(e.GetAttribute("Gamma"));
			}
		}
	}
}
