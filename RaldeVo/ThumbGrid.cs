/*
 * Arranges child items in a growable table of columns and rows. Set stores an item at a cell,
 * first enlarging the arrays through GridSize, then lets GridMetric remeasure that cell's row and
 * column. FixedWidth and FixedHeight override a column or row instead. Size and Draw both read
 * each metric's Display value and put Spacing only between neighbours, so they agree on the
 * layout. ElementOut and ElementIn carry spacing, fixed sizes and cells to and from XML.
 */
using System;
using System.Xml;
using System.Drawing;
using Library;

namespace RaldeVo
{
	public class ThumbGrid : ThumbItem
	{
		protected class CellMetric
		{
			public int Measured;
			public int Fixed;
			public CellMetric()
			{
				Measured = 0;
				Fixed = 0;
			}
			/// <summary>
			/// Fixed wins whenever it is nonzero, and zero means unset: a column fixed at 40 with
			/// Measured 60 displays as 40, so a wider item still gets only 40.
			/// </summary>
			public int Display
			{
				get {
					if (Fixed != 0) {
						return Fixed;
					}
					return Measured;
				}
			}
		}
		private Size grid_size;
		private Object[] grid_width;
		private Object[] grid_height;
		private Object[,] grid_cell;
		public int Spacing;
		public ThumbGrid()
		{
			Clear();
			Spacing = 2;
		}
		public static String Name
		{
			get {
				return "Grid";
			}
		}
		/// <summary>
		/// Columns of 10 and 20 with Spacing 2 give a width of 10 + 2 + 20 = 32, since no spacing
		/// comes before the first one; an empty grid gives Size.Empty.
		/// </summary>
		public override Size Size
		{
			get {
				Size size = Size.Empty;
				for (int x = 0; x < grid_size.Width; x ++) {
					int space = (x == 0) ? 0 : Spacing;
					int col_width = ((CellMetric)grid_width[x]).Display;
					size.Width += space + col_width;
				}
				for (int y = 0; y < grid_size.Height; y ++) {
					int space = (y == 0) ? 0 : Spacing;
					int row_height = ((CellMetric)grid_height[y]).Display;
					size.Height += space + row_height;
				}
				return size;
			}
		}
		public void Clear()
		{
			grid_size = Size.Empty;
			grid_width = new Object[0];
			grid_height = new Object[0];
			grid_cell = new Object[0, 0];
		}
		public void Set(ThumbItem Item, Point Position)
		{
			Set(Item, Position, ThumbXAlign.Left, ThumbYAlign.Top);
		}
		public void Set(ThumbItem Item, Point Position,
			ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			Set(Item, Position.X, Position.Y, XAlign, YAlign);
		}
		public void Set(ThumbItem Item, int XPosition, int YPosition)
		{
			Set(Item, XPosition, YPosition, ThumbXAlign.Left, ThumbYAlign.Top);
		}
		/// <summary>
		/// GridSize must run before the store, or an out-of-range position would throw. Replacing
		/// an occupied cell also works, because GridMetric rescans the whole row and column.
		/// </summary>
		public void Set(ThumbItem Item, int XPosition, int YPosition,
			ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			// Create The Cell
			ThumbCell cell = new ThumbCell(Item, XAlign, YAlign);
			// Grid Size
			GridSize(XPosition, YPosition);
			// Set The Cell
			grid_cell[XPosition, YPosition] = cell;
			// Calc The Cell Metric
			GridMetric(XPosition, YPosition);
		}
		/// <summary>
		/// Passing -1 as the row leaves the height as it is, since GridSize grows an axis only to
		/// position plus one; FixedWidth(4, 50) on a 2×3 grid makes it 5×3.
		/// </summary>
		public void FixedWidth(int XPosition, int Width)
		{
			GridSize(XPosition, -1);
			((CellMetric)grid_width[XPosition]).Fixed = Width;
		}
		public void FixedHeight(int YPosition, int Height)
		{
			GridSize(-1, YPosition);
			((CellMetric)grid_height[YPosition]).Fixed = Height;
		}
		public override void Draw(ModuleDraw MyDraw, Rectangle Area,
			ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			// Position
			Size size = this.Size;
			Point position = GetPosition(size, Area, XAlign, YAlign);
			// Cells
			Point cell_position = Point.Empty;
			// Each step adds the displayed size plus Spacing, so an empty cell still takes its
			// slot, and each item is aligned inside its cell rectangle by its own alignment.
			cell_position.Y = position.Y;
			for (int y = 0; y < grid_size.Height; y ++) {
				cell_position.X = position.X;
				int row_height = ((CellMetric)grid_height[y]).Display;
				for (int x = 0; x < grid_size.Width; x ++) {
					int col_width = ((CellMetric)grid_width[x]).Display;
					ThumbCell cell = (ThumbCell)grid_cell[x, y];
					if (cell != null) {
						cell.Item.Draw(MyDraw,
							new Rectangle(cell_position.X, cell_position.Y,
								col_width, row_height),
							cell.XAlign, cell.YAlign);
					}
					cell_position.X += (col_width + Spacing);
				}
				cell_position.Y += (row_height + Spacing);
			}
		}
		public override XmlElement ElementOut(XmlDocument d)
		{
			// Element
			XmlElement e = d.CreateElement(Name);
			// Spacing
			e.SetAttribute("Spacing", ToString(Spacing));
			// Span
			e.SetAttribute("Span", ToString(grid_size));
			// Width
			if (grid_size.Width > 0) {
				// Only Fixed values are written, with zeros for unset entries, e.g. "0,40,0"; the
				// Measured values are rebuilt by Set as the cells are read back.
				String list = String.Empty;
				for (int i = 0; i < grid_size.Width; i ++) {
					list += ((i == 0) ? String.Empty : ",") +
						ToString(((CellMetric)grid_width[i]).Fixed);
				}
				e.SetAttribute("Width", list);
			}
			// Height
			if (grid_size.Height > 0) {
				String list = String.Empty;
				for (int i = 0; i < grid_size.Height; i ++) {
					list += ((i == 0) ? String.Empty : ",") +
						ToString(((CellMetric)grid_height[i]).Fixed);
				}
				e.SetAttribute("Height", list);
			}
			// Cells
			Point position = Point.Empty;
			// Each non-null cell records its column and row in a Position attribute so that
			// ElementIn can place it again.
			for (position.Y = 0; position.Y < grid_size.Height; position.Y ++) {
				for (position.X = 0; position.X < grid_size.Width; position.X ++) {
					ThumbCell cell = (ThumbCell)grid_cell[position.X, position.Y];
					if (cell != null) {
						XmlElement cell_x = cell.ElementOut(d);
						cell_x.SetAttribute("Position", ToString(position));
						e.AppendChild(cell_x);
					}
				}
			}
			return e;
		}
		public override void ElementIn(XmlElement e)
		{
			// Init
			Clear();
			Spacing = 2;
			// Spacing
			if (e.HasAttribute("Spacing")) {
				Spacing = ToInt32(e.GetAttribute("Spacing"));
			}
			// Width
			if (e.HasAttribute("Width")) {
				String l = e.GetAttribute("Width");
				if (l.Length > 0) {
					String[] list = l.Split(new char[] {','});
					for (int i = 0; i < list.Length; i ++) {
						int width = ToInt32(list[i]);
						// Zero entries are skipped, so at this point the grid grows only as far as
						// the last fixed column or row; the cells read below extend it further.
						if (width != 0) {
							FixedWidth(i, width);
						}
					}
				}
			}
			// Height
			if (e.HasAttribute("Height")) {
				String l = e.GetAttribute("Height");
				if (l.Length > 0) {
					String[] list = l.Split(new char[] {','});
					for (int i = 0; i < list.Length; i ++) {
						int height = ToInt32(list[i]);
						if (height != 0) {
							FixedHeight(i, height);
						}
					}
				}
			}
			// Read Cells
			for (int n = e.ChildNodes.Count, i = 0; i < n; i ++) {
				XmlNode n_x = e.ChildNodes[i];
				if (n_x.NodeType == XmlNodeType.Element) {
					XmlElement c_x = (XmlElement)n_x;
					ThumbItem item = ThumbItem.FromElement(c_x);
					if (item != null) {
						ThumbXAlign x_align = GetXAlign(c_x);
						ThumbYAlign y_align = GetYAlign(c_x);
						Point position = Point.Empty;
						// A cell without Position lands at column 0, row 0, and a later element
						// with the same position replaces the earlier one.
						if (c_x.HasAttribute("Position")) {
							position = ToPoint(c_x.GetAttribute("Position"));
						}
						Set(item, position, x_align, y_align);
					}
				}
			}
		}
		/// <summary>
		/// Grows the arrays so that the given column and row exist, copying old metrics and cells;
		/// new metrics start at zero and new cells are null. A -1 always passes its half of the
		/// test and keeps that axis, so GridSize never shrinks the grid.
		/// </summary>
		private void GridSize(int x_pos, int y_pos)
		{
			if (x_pos < grid_size.Width && y_pos < grid_size.Height) {
				// No Need For Resizing
				return;
			}
			int x; int y;
			// New Grid Size
			Size size = Size.Empty;
			size.Width = Math.Max(grid_size.Width, x_pos + 1);
			size.Height = Math.Max(grid_size.Height, y_pos + 1);
			// New Width Array
			Object[] width = new Object[size.Width];
			for (x = 0; x < size.Width; x ++) {
				if (x < grid_size.Width) {
					width[x] = grid_width[x];
				} else {
					width[x] = new CellMetric();
				}
			}
			// New Height Array
			Object[] height = new Object[size.Height];
			for (y = 0; y < size.Height; y ++) {
				if (y < grid_size.Height) {
					height[y] = grid_height[y];
				} else {
					height[y] = new CellMetric();
				}
			}
			// New Cell Array
			Object[,] cell = new Object[size.Width, size.Height];
			for (y = 0; y < size.Height; y ++) {
				if (y < grid_size.Height) {
					for (x = 0; x < size.Width; x ++) {
						if (x < grid_size.Width) {
							cell[x, y] = grid_cell[x, y];
						}
					}
				}
			}
			// Swap The Grids
			grid_size = size;
			grid_width = width;
			grid_height = height;
			grid_cell = cell;
		}
		/// <summary>
		/// Stores the tallest item in the row and the widest item in the column as Measured; e.g.
		/// items 30 and 45 wide in column 1 set that column's width to 45.
		/// </summary>
		private void GridMetric(int x_pos, int y_pos)
		{
			int w = 0;
			int h = 0;
			// Max Cell Height Along Row
			for (int x = 0; x < grid_size.Width; x ++) {
				ThumbCell cell = (ThumbCell)grid_cell[x, y_pos];
				if (cell != null) {
					h = Math.Max(h, cell.Item.Size.Height);
				}
			}
			// Max Cell Width Along Column
			for (int y = 0; y < grid_size.Height; y ++) {
				ThumbCell cell = (ThumbCell)grid_cell[x_pos, y];
				if (cell != null) {
					w = Math.Max(w, cell.Item.Size.Width);
				}
			}
			// Set The Width/Height
			((CellMetric)grid_width[x_pos]).Measured = w;
			((CellMetric)grid_height[y_pos]).Measured = h;
		}
	}
}
