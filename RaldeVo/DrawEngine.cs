using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace RaldeVo
{
	#region class DrawEngine
	/// <summary>
	/// The display list of one tile: ModuleDraw adds its items in order, the host draws them back
	/// in the same order onto a surface of the tile's size.
	/// </summary>
	public class DrawEngine
	{
		public DrawEngine(Size the_size)
		{
			this.the_size = the_size;
			this.list_item = new ArrayList();
		}
		public Size TheSize
		{
			get
			{
				Size t = this.the_size;
				return t;
			}
		}
		/// <summary>
		/// Returns the live list, not a copy; items added through it are drawn too.
		/// </summary>
		public ArrayList Items
		{
			get
			{
				return this.list_item;
			}
		}
		/// <summary>
		/// Empties the list so the engine can be reused for a tile of another size.
		/// </summary>
		public void Reset(Size the_size)
		{
			this.the_size = the_size;
			this.list_item.Clear();
		}
		public void Add(object the_item)
		{
			this.list_item.Add(the_item);
		}
		public void Draw(Graphics the_graph)
		{
			// Add accepts any object, but each item is cast here, so anything that is not a
			// DrawItem throws when drawing.
			foreach (DrawItem the_item in this.list_item)
			{
				the_item.Draw(the_graph);
			}
		}
		private Size the_size;
		private ArrayList list_item;
	}
	#endregion

	#region class DrawItem
	public abstract class DrawItem
	{
		public abstract void Draw(Graphics the_graph);
	}
	#endregion

	#region class DrawText
	/// <summary>
	/// Text anchored at draw_pos by its alignment, the font size in pixels.
	/// </summary>
	public class DrawText : DrawItem
	{
		public DrawText(string the_string, Color the_color, bool do_clear_type, Point draw_pos, DrawTextXAlign x_align, DrawTextYAlign y_align,
			string font_name, float font_size, FontStyle font_style)
		{
			this.TheString = the_string;
			this.TheColor = the_color;
			this.DoClearType = do_clear_type;
			this.DrawPos = draw_pos;
			this.XAlign = x_align;
			this.YAlign = y_align;
			this.FontName = font_name;
			this.FontSize = font_size;
			this.FontStyle = font_style;
		}
		public override void Draw(Graphics the_graph)
		{
			// The typographic format adds no padding, so the text sits exactly on DrawPos.
			StringFormat the_format = new StringFormat(StringFormat.GenericTypographic);
			// The alignment enums are cast by number, so their values must stay those of
			// StringAlignment: Near 0, Center 1, Far 2.
			the_format.Alignment = (StringAlignment) (int) this.XAlign;
			the_format.LineAlignment = (StringAlignment) (int) this.YAlign;
			// Set on the shared Graphics and not restored; later items keep it unless they set
			// their own.
			the_graph.TextRenderingHint = this.DoClearType ? TextRenderingHint.ClearTypeGridFit : TextRenderingHint.AntiAliasGridFit;
			// A Font of size 0 or less throws, so sizes below one pixel are drawn at one.
			using (Font the_font = new Font(this.FontName, Math.Max(1.0F, this.FontSize), this.FontStyle, GraphicsUnit.Pixel))
			using (SolidBrush the_brush = new SolidBrush(this.TheColor))
			{
				the_graph.DrawString(this.TheString, the_font, the_brush, this.DrawPos, the_format);
			}
		}
		public string TheString;
		public Color TheColor;
		public bool DoClearType;
		public Point DrawPos;
		public DrawTextXAlign XAlign;
		public DrawTextYAlign YAlign;
		public string FontName;
		public float FontSize;
		public FontStyle FontStyle;
	}
	#endregion

	#region class DrawImage
	public class DrawImage : DrawItem
	{
		public DrawImage(Bitmap the_image, bool do_shadow, bool do_border, Rectangle draw_area)
		{
			this.TheImage = the_image;
			this.DoShadow = do_shadow;
			this.DoBorder = do_border;
			this.DrawArea = draw_area;
		}
		public override void Draw(Graphics the_graph)
		{
			if (this.DoShadow)
			{
				// Alpha 64 of 255, about a quarter black, offset 3 pixels right and down. It is
				// drawn before the image, so the image covers all of it but an edge.
				using (SolidBrush the_brush = new SolidBrush(Color.FromArgb(64, Color.Black)))
				{
					the_graph.FillRectangle(the_brush, new Rectangle(this.DrawArea.X + 3, this.DrawArea.Y + 3, this.DrawArea.Width, this.DrawArea.Height));
				}
			}
			if (this.TheImage != null)
			{
				the_graph.DrawImage(this.TheImage, this.DrawArea);
			}
			if (this.DoBorder)
			{
				// One less than the size keeps the outline inside DrawArea: a 100 x 50 area at 0,0
				// gets its border on pixels 0 to 99 and 0 to 49.
				the_graph.DrawRectangle(Pens.Gray, this.DrawArea.X, this.DrawArea.Y, this.DrawArea.Width - 1, this.DrawArea.Height - 1);
			}
		}
		public Bitmap TheImage;
		public bool DoShadow;
		public bool DoBorder;
		public Rectangle DrawArea;
	}
	#endregion

	#region class DrawLine
	public class DrawLine : DrawItem
	{
		public DrawLine(Color the_color, bool do_edge, Point draw_a, Point draw_b, float line_size)
			: this(the_color, do_edge, draw_a, draw_b, line_size, LineCap.Flat, LineCap.Flat)
		{
		}
		public DrawLine(Color the_color, bool do_edge, Point draw_a, Point draw_b, float line_size, LineCap cap_a, LineCap cap_b)
		{
			this.TheColor = the_color;
			this.DoEdge = do_edge;
			this.DrawA = draw_a;
			this.DrawB = draw_b;
			this.LineSize = line_size;
			this.CapA = cap_a;
			this.CapB = cap_b;
		}
		public override void Draw(Graphics the_graph)
		{
			// Set on the shared Graphics and kept after this item.
			the_graph.SmoothingMode = this.DoEdge ? SmoothingMode.AntiAlias : SmoothingMode.None;
			using (Pen the_pen = new Pen(this.TheColor, this.LineSize))
			{
				// The anchor caps are drawn as shapes of their own (an arrowhead, a dot twice the
				// line's width), as not every GDI+ draws LineCap.ArrowAnchor/RoundAnchor.
				the_pen.StartCap = Anchor(this.CapA) ? LineCap.Flat : this.CapA;
				the_pen.EndCap = Anchor(this.CapB) ? LineCap.Flat : this.CapB;
				// The arrowhead is twice the pen width in both width and height, and filled.
				if (this.CapA == LineCap.ArrowAnchor) the_pen.CustomStartCap = new AdjustableArrowCap(2.0F, 2.0F, true);
				if (this.CapB == LineCap.ArrowAnchor) the_pen.CustomEndCap = new AdjustableArrowCap(2.0F, 2.0F, true);
				the_graph.DrawLine(the_pen, this.DrawA, this.DrawB);
			}
			using (SolidBrush the_brush = new SolidBrush(this.TheColor))
			{
				// The dot is twice the line's width and centred on the end point: a 3 pixel line
				// gets a 6 pixel dot.
				float d = 2.0F * this.LineSize;
				if (this.CapA == LineCap.RoundAnchor) the_graph.FillEllipse(the_brush, this.DrawA.X - d / 2, this.DrawA.Y - d / 2, d, d);
				if (this.CapB == LineCap.RoundAnchor) the_graph.FillEllipse(the_brush, this.DrawB.X - d / 2, this.DrawB.Y - d / 2, d, d);
			}
		}
		private static bool Anchor(LineCap the_cap)
		{
			return the_cap == LineCap.ArrowAnchor || the_cap == LineCap.RoundAnchor;
		}
		public Color TheColor;
		public bool DoEdge;
		public Point DrawA;
		public Point DrawB;
		public float LineSize;
		public LineCap CapA;
		public LineCap CapB;
	}
	#endregion

	#region class DrawMat
	/// <summary>
	/// A filled shape: the area in the colour, the edge a darker shade of it.
	/// </summary>
	public class DrawMat : DrawItem
	{
		public DrawMat(GraphicsPath the_path, Color the_color, bool do_paint_area, bool do_paint_edge, bool do_shadow)
		{
			this.ThePath = the_path;
			this.TheColor = the_color;
			this.DoPaintArea = do_paint_area;
			this.DoPaintEdge = do_paint_edge;
			this.DoShadow = do_shadow;
		}
		public override void Draw(Graphics the_graph)
		{
			the_graph.SmoothingMode = SmoothingMode.AntiAlias;
			if (this.DoPaintArea)
			{
				ShapeRender.Fill(the_graph, this.ThePath, this.TheColor);
			}
			if (this.DoPaintEdge)
			{
				using (Pen the_pen = new Pen(ShapeRender.Shade(this.TheColor, 0.7F)))
				{
					the_graph.DrawPath(the_pen, this.ThePath);
				}
			}
		}
		public GraphicsPath ThePath;
		public Color TheColor;
		public bool DoPaintArea;
		public bool DoPaintEdge;
		public bool DoShadow;
	}
	#endregion
}
