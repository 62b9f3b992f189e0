/*
 * Lays child items out one after another along a vertical or horizontal axis, with Spacing between
 * neighbours. Size and Draw walk the cells in the same order: along the axis, sizes add up, and
 * across it the largest item sets the extent. Each item is drawn in a slot stretched to that full
 * cross extent and aligned inside it by its own alignment. XML storage writes orientation, spacing
 * and cells, and reading rebuilds the list from the child elements.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Collections;
using Library;

namespace RaldeVo
{
	public class ThumbStack : ThumbItem
	{
		private ArrayList the_list;
		public ThumbOrient Orient;
		public int Spacing;
		public ThumbStack()
		{
			the_list = new ArrayList();
			Orient = ThumbOrient.Vertical;
			Spacing = 2;
		}
		public ThumbStack(ThumbOrient Orient)
		{
			the_list = new ArrayList();
			this.Orient = Orient;
			Spacing = 2;
		}
		public static String Name
		{
			get {
				return "Stack";
			}
		}
		/// <summary>
		/// With width×height cells of 30×10 and 40×20, vertical orientation and Spacing 2, the size
		/// is 40×32; an empty stack gives Size.Empty.
		/// </summary>
		public override Size Size
		{
			get {
				Size size = Size.Empty;
				for (int n = the_list.Count, i = 0; i < n; i ++) {
					ThumbCell cell = (ThumbCell)the_list[i];
					Size cell_size = cell.Item.Size;
					int space = (i == 0) ? 0 : Spacing;
					switch (Orient) {
						case ThumbOrient.Vertical:
							size.Width = Math.Max(size.Width, cell_size.Width);
							size.Height += space + cell_size.Height;
							break;
						case ThumbOrient.Horizontal:
							size.Width += space + cell_size.Width;
							size.Height = Math.Max(size.Height, cell_size.Height);
							break;
					}
				}
				return size;
			}
		}
		public int Count
		{
			get {
				return the_list.Count;
			}
		}
		public void Clear()
		{
			the_list.Clear();
		}
		public void Add(ThumbItem Item)
		{
			Add(Item, ThumbXAlign.Left, ThumbYAlign.Top);
		}
		public void Add(ThumbItem Item, ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			ThumbCell cell = new ThumbCell(Item, XAlign, YAlign);
			the_list.Add(cell);
		}
		public override void Draw(ModuleDraw MyDraw, Rectangle Area,
			ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			// Position
			Size size = this.Size;
			Point position = GetPosition(size, Area, XAlign, YAlign);
			// Cells
			for (int n = the_list.Count, i = 0; i < n; i ++) {
				ThumbCell cell = (ThumbCell)the_list[i];
				Size cell_size = cell.Item.Size;
				// Stretching the cross axis to the stack's own extent lets narrower items align
				// within the full width or height, while the main axis keeps the item's own size,
				// matching Size.
				switch (Orient) {
					case ThumbOrient.Vertical:
						cell_size.Width = size.Width;
						break;
					case ThumbOrient.Horizontal:
						cell_size.Height = size.Height;
						break;
				}
				cell.Item.Draw(MyDraw, new Rectangle(position, cell_size), cell.XAlign, cell.YAlign);
				switch (Orient) {
					case ThumbOrient.Vertical:
						// The step uses the same sizes and spacing as Size, so the items fill
						// exactly the extent that Size reported.
						position.Y += (cell_size.Height + Spacing);
						break;
					case ThumbOrient.Horizontal:
						position.X += (cell_size.Width + Spacing);
						break;
				}
			}
		}
		public override XmlElement ElementOut(XmlDocument d)
		{
			// Element
			XmlElement e = d.CreateElement(Name);
			// Count
			e.SetAttribute("Count", ToString(Count));
			// Orient
			e.SetAttribute("Orient", ToString((int)Orient));
			// Spacing
			e.SetAttribute("Spacing", ToString(Spacing));
			// Cells
			for (int n = the_list.Count, i = 0; i < n; i ++) {
				ThumbCell cell = (ThumbCell)the_list[i];
				XmlElement cell_x = cell.ElementOut(d);
				e.AppendChild(cell_x);
			}
			return e;
		}
		public override void ElementIn(XmlElement e)
		{
			// Init
			Clear();
			Orient = ThumbOrient.Vertical;
			Spacing = 2;
			// Orient
			if (e.HasAttribute("Orient")) {
				int orient = ToInt32(e.GetAttribute("Orient"));
				// Any other number keeps the vertical default.
				switch (orient) {
					case (int)ThumbOrient.Vertical:
					case (int)ThumbOrient.Horizontal:
						Orient = (ThumbOrient)orient;
						break;
				}
			}
			// Spacing
			if (e.HasAttribute("Spacing")) {
				Spacing = ToInt32(e.GetAttribute("Spacing"));
			}
			// Read Cells
			for (int n = e.ChildNodes.Count, i = 0; i < n; i ++) {
				XmlNode n_x = e.ChildNodes[i];
				if (n_x.NodeType == XmlNodeType.Element) {
					XmlElement c_x = (XmlElement)n_x;
					// Elements that don't yield an item are skipped, so the restored stack can
					// hold fewer cells than the element has children.
					ThumbItem item = ThumbItem.FromElement(c_x);
					if (item != null) {
						ThumbXAlign x_align = GetXAlign(c_x);
						ThumbYAlign y_align = GetYAlign(c_x);
						Add(item, x_align, y_align);
					}
				}
			}
		}
	}
}
