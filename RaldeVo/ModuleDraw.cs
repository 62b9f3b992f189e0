/*
 * Collects drawing commands at a fixed scale. Each Put method converts layout coordinates to
 * device pixels through the_scale and appends one draw object to a DrawEngine. PutLink also
 * records a clickable MyLink area. Fonts and colors are set once in the constructor, so each
 * element kind (heading, text, link, mat, line) takes its own font and color. Reset must be called
 * before laying out a new page, because it reinitializes the engine and empties the link list.
 * GetArea, GetSize and FixWidth measure in unscaled pixel units, so the link areas they produce
 * stay in layout coordinates.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Xml.Schema;
using System.Windows.Forms;
using System.Security.Cryptography;
using Library;
namespace RaldeVo
{
	#region class ModuleDraw
	public class ModuleDraw
	{
		public ModuleDraw(string font_head, string font_text, string font_link, Color color_head, Color color_text, Color color_link,
		Color color_mat, Color color_line, float the_scale, Size the_size)
		{
			this.font_head = font_head;
			this.font_text = font_text;
			this.font_link = font_link;
			this.color_head = color_head;
			this.color_text = color_text;
			this.color_link = color_link;
			this.color_mat = color_mat;
			this.color_line = color_line;
			this.the_scale = the_scale;
			this.the_size = the_size;
			// The engine is sized in scaled pixels while the_size keeps the unscaled layout size;
			// with scale 1.5, a 400x300 layout gives the engine 600x450.
			this.the_draw = new DrawEngine(ScaleSize(the_size));
			this.list_link = new ArrayList();
		}
		// attributes
		public string FontHead
		{
			get
			{
				string t = this.font_head;
				return t;
			}
		}
		public string FontText
		{
			get
			{
				string t = this.font_text;
				return t;
			}
		}
		public string FontLink
		{
			get
			{
				string t = this.font_link;
				return t;
			}
		}
		public Color ColorHead
		{
			get
			{
				Color t = this.color_head;
				return t;
			}
		}
		public Color ColorText
		{
			get
			{
				Color t = this.color_text;
				return t;
			}
		}
		public Color ColorLink
		{
			get
			{
				Color t = this.color_link;
				return t;
			}
		}
		public Color ColorMat
		{
			get
			{
				Color t = this.color_mat;
				return t;
			}
		}
		public Color ColorLine
		{
			get
			{
				Color t = this.color_line;
				return t;
			}
		}
		public float TheScale
		{
			get
			{
				float t = this.the_scale;
				return t;
			}
		}
		public Size TheSize
		{
			get
			{
				Size t = this.the_size;
				return t;
			}
		}
		// public
		public void Reset(Size the_size)
		{
			// Only the size changes; fonts, colors and scale keep their constructor values.
			this.the_size = the_size;
			this.the_draw.Reset(ScaleSize(the_size));
			// Links from the previous layout are dropped so hit tests match only what is drawn
			// next.
			this.list_link.Clear();
		}
		public void PutImage(Bitmap the_image, bool do_shadow, bool do_border, Rectangle draw_area)
		{
			this.the_draw.Add(new DrawImage(the_image, do_shadow, do_border, ScaleRectangle(draw_area)));
		}
		public void PutHead(string the_string, Point draw_pos, DrawTextXAlign x_align, DrawTextYAlign y_align, int font_size, FontStyle font_style)
		{
			// Headings are the only text drawn with do_clear_type set; body text and links pass
			// false.
			bool do_clear_type = true;
			this.the_draw.Add(new DrawText(the_string, this.color_head, do_clear_type, ScalePoint(draw_pos), x_align, y_align,
				this.font_head, this.the_scale * font_size, font_style));
		}
		public void PutText(string the_string, Point draw_pos, DrawTextXAlign x_align, DrawTextYAlign y_align, int font_size, FontStyle font_style)
		{
			PutText(the_string, draw_pos, x_align, y_align, font_size, font_style, false);
		}
		public void PutText(string the_string, Point draw_pos, DrawTextXAlign x_align, DrawTextYAlign y_align, int font_size, FontStyle font_style, bool disable)
		{
			Color the_color = this.color_text;
			// Disabled text keeps the text color's RGB but gets alpha 128, about half opacity.
			if (disable) the_color = Color.FromArgb(128, this.color_text);
			bool do_clear_type = false;
			this.the_draw.Add(new DrawText(the_string, the_color, do_clear_type, ScalePoint(draw_pos), x_align, y_align,
			this.font_text, this.the_scale * font_size, font_style));
		}
		public void PutLink(string the_string, Point draw_pos, DrawTextXAlign x_align, DrawTextYAlign y_align, int font_size, string the_hint, string the_command)
		{
			bool do_clear_type = false;
			FontStyle the_style = FontStyle.Underline;
			this.the_draw.Add(new DrawText(the_string, this.color_link, do_clear_type, ScalePoint(draw_pos), x_align, y_align,
				this.font_link, this.the_scale * font_size, the_style));
			// The hit area is measured from the unscaled position and font size, so it stays in
			// layout coordinates while the drawn text is scaled. Underline is used for both, so
			// the measured and drawn widths agree.
			LinkAdd(GetArea(the_string, this.font_link, font_size, the_style, draw_pos, x_align, y_align), the_hint, the_command);
		}
		public void PutMat(DrawMatShape the_shape, Rectangle draw_area)
		{
			PutMat(the_shape, draw_area, 1.0F);
		}
		public void PutMat(DrawMatShape the_shape, Rectangle draw_area, float gamma)
		{
			GraphicsPath the_path = new GraphicsPath();
			int the_size;
			switch (the_shape)
			{
				case DrawMatShape.Rectangle:
					the_path = AutoShape.Rectangle(draw_area);
					break;
				case DrawMatShape.Ellipse:
					the_path = AutoShape.Ellipse(draw_area);
					break;
				case DrawMatShape.Rounded:
					// Corner size is 7.5% of the shorter side, truncated, then clamped to 1..5:
					// 40x100 gives 3, 200x100 gives 7 capped to 5, and 10x10 gives 0 raised to 1.
					the_size = Math.Min(5, Math.Max(1, (int) (Math.Min(draw_area.Width, draw_area.Height) * 0.075F)));
					the_path = AutoShape.RectangleRounded(draw_area, the_size);
					break;
			}
			// Any other shape value leaves the empty path created above, which is passed on as is.
			PutMat(the_path, gamma);
		}
		public void PutMat(GraphicsPath the_path)
		{
			PutMat(the_path, 1.0F);
		}
		public void PutMat(GraphicsPath the_path, float gamma)
		{
			// Gamma multiplies each RGB channel and the alpha becomes 255. Each channel is capped
			// at 255; R=200 with gamma 1.2 gives 240, with 1.5 it gives 300, which is capped to
			// 255.
			Color the_color = Color.FromArgb(Math.Min(255, (int) (this.color_mat.R * gamma)), Math.Min(255, (int) (this.color_mat.G * gamma)), Math.Min(255, (int) (this.color_mat.B * gamma)));
			bool do_paint_area = true;
			bool do_paint_edge = true;
			// Transform changes the caller's path in place, so a path passed to this overload more
			// than once is scaled each time.
			Matrix the_matrix = new Matrix();
			the_matrix.Scale(this.the_scale, this.the_scale);
			the_path.Transform(the_matrix);
			this.the_draw.Add(new DrawMat(the_path, the_color, do_paint_area, do_paint_edge, false));
		}
		public void PutLine(Point draw_a, Point draw_b, int line_size)
		{
			PutLine(draw_a, draw_b, line_size, LineCap.Flat, LineCap.Flat);
		}
		public void PutLine(Point draw_a, Point draw_b, int line_size, LineCap cap_a, LineCap cap_b)
		{
			PutLine(draw_a, draw_b, line_size, cap_a, cap_b, 1.0F);
		}
		public void PutLine(Point draw_a, Point draw_b, int line_size, LineCap cap_a, LineCap cap_b, float gamma)
		{
			// Uses the same channel scaling and 255 cap as PutMat, so the line is fully opaque
			// whatever alpha color_line has.
			Color the_color = Color.FromArgb(Math.Min(255, (int) (this.color_line.R * gamma)), Math.Min(255, (int) (this.color_line.G * gamma)), Math.Min(255, (int) (this.color_line.B * gamma)));
			bool do_edge_a = true;
			this.the_draw.Add(new DrawLine(the_color, do_edge_a, ScalePoint(draw_a), ScalePoint(draw_b), this.the_scale * line_size, cap_a, cap_b));
		}
		public void PutBorder(Point draw_a, Point draw_b)
		{
			PutBorder(draw_a, draw_b, false);
		}
		public void PutBorder(Point draw_a, Point draw_b, bool disable)
		{
			Color the_color = this.color_text;
			if (disable) the_color = Color.FromArgb(128, this.color_text);
			bool do_edge_a = false;
			int line_size = 0;
			// Borders use the text color, not color_line, and a width of 0 whatever the scale.
			this.the_draw.Add(new DrawLine(the_color, do_edge_a, ScalePoint(draw_a), ScalePoint(draw_b), this.the_scale * line_size));
		}
		public void LinkAdd(Rectangle link_area, string the_hint, string the_command)
		{
			// Areas are kept in the order they are added.
			this.list_link.Add(new MyLink(link_area, the_hint, the_command));
		}
		public Rectangle GetArea(string the_string, string font_name, int font_size, FontStyle font_style, Point draw_pos, DrawTextXAlign x_align, DrawTextYAlign y_align)
		{
			// Example: a 60x20 string at (100,50) with Center/Center yields x 70 and y 40; integer
			// division drops the half pixel of odd sizes.
			Size the_size = GetSize(the_string, font_name, font_size, font_style);
			int new_x = draw_pos.X;
			int new_y = draw_pos.Y;
			Rectangle the_area;
			switch (x_align)
			{
				case DrawTextXAlign.Center:
					new_x -= the_size.Width / 2;
					break;
				case DrawTextXAlign.Right:
					new_x -= the_size.Width;
					break;
				case DrawTextXAlign.Left:
					break;
			}
			switch (y_align)
			{
				case DrawTextYAlign.Center:
					new_y -= the_size.Height / 2;
					break;
				case DrawTextYAlign.Bottom:
					new_y -= the_size.Height;
					break;
				case DrawTextYAlign.Top:
					break;
			}
			the_area = new Rectangle(new_x, new_y, the_size.Width, the_size.Height);
			return the_area;
		}
		public Size GetSize(string the_string, string font_name, int font_size, FontStyle font_style)
		{
			Bitmap the_image = new Bitmap(1, 1);
			Graphics the_graph = Graphics.FromImage(the_image);
			// Pixel units make font_size a pixel height, matching the pixel rectangles GetArea
			// builds.
			Font the_font = new Font(font_name, font_size, font_style, GraphicsUnit.Pixel);
			// Width 0 means no wrapping, and GenericTypographic leaves out the default format's
			// extra padding; SizeF.ToSize truncates the fractions.
			Size the_size = the_graph.MeasureString(the_string, the_font, 0, StringFormat.GenericTypographic).ToSize();
			the_font.Dispose();
			the_graph.Dispose();
			the_image.Dispose();
			return the_size;
		}
		public string FixWidth(string the_string, string font_name, int font_size, FontStyle font_style, int the_width)
		{
			string result = the_string;
			// Drops one character per pass and appends "..." until the text fits: "abc" becomes
			// "ab...", then "a...", then "...". An empty input returns unchanged. "..." is
			// returned even when it still does not fit.
			while (the_string.Length > 0)
			{
				if (GetSize(result, font_name, font_size, font_style).Width <= the_width) break;
				the_string = the_string.Substring(0, the_string.Length - 1);
				result = the_string + "...";
			}
			return result;
		}
		// internal
		private Size ScaleSize(Size t)
		{
			// The cast truncates toward zero: at scale 1.5, 7 becomes 10.
			return new Size((int) (this.the_scale * t.Width), (int) (this.the_scale * t.Height));
		}
		private Point ScalePoint(Point t)
		{
			return new Point((int) (this.the_scale * t.X), (int) (this.the_scale * t.Y));
		}
		private Rectangle ScaleRectangle(Rectangle t)
		{
			return new Rectangle((int) (this.the_scale * t.X), (int) (this.the_scale * t.Y), (int) (this.the_scale * t.Width), (int) (this.the_scale * t.Height));
		}
		// fields
		private string font_head;
		private string font_text;
		private string font_link;
		private Color color_head;
		private Color color_text;
		private Color color_link;
		private Color color_mat;
		private Color color_line;
		private float the_scale;
		private Size the_size;
		/// <summary>
		/// Receives every draw object added by the Put methods; it is protected, so subclasses can
		/// read it.
		/// </summary>
		protected DrawEngine the_draw;
		/// <summary>
		/// Holds the MyLink values added by PutLink and LinkAdd; Reset empties it.
		/// </summary>
		protected ArrayList list_link;
	}
	#endregion
}
