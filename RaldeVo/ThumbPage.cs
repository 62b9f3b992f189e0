/*
 * Places items at explicit locations on a canvas of a given size and keeps them in insertion order
 * as ThumbWord entries. Draw aligns the whole page within its area, then draws each word in turn
 * into the area its ThumbWord derives from that page position. XML storage writes the page size
 * and each word's element, and reading rebuilds the list from the child elements.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Collections;
using Library;

namespace RaldeVo
{
	public class ThumbPage : ThumbItem
	{
		private ArrayList the_list;
		private Size the_size;
		public ThumbPage()
		{
			the_list = new ArrayList();
			Clear(Size.Empty);
		}
		public ThumbPage(Size size)
		{
			the_list = new ArrayList();
			Clear(size);
		}
		public static String Name
		{
			get {
				return "Page";
			}
		}
		public override Size Size
		{
			get {
				return the_size;
			}
		}
		/// <summary>
		/// Removes every word as well as setting the size; Size reports only this stored value, not
		/// the extent of the placed items.
		/// </summary>
		public void Clear(Size size)
		{
			the_list.Clear();
			the_size = size;
		}
		public void Put(ThumbItem Item, Point Location)
		{
			Put(Item, Location, ThumbXAlign.Left, ThumbYAlign.Top);
		}
		public void Put(ThumbItem Item, Point Location,
			ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			ThumbWord word = new ThumbWord(Item, Location, XAlign, YAlign);
			the_list.Add(word);
		}
		public void Put(ThumbItem Item, int XLocation, int YLocation)
		{
			Put(Item, XLocation, YLocation, ThumbXAlign.Left, ThumbYAlign.Top);
		}
		public void Put(ThumbItem Item, int XLocation, int YLocation,
			ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			Put(Item, new Point(XLocation, YLocation), XAlign, YAlign);
		}
		public override void Draw(ModuleDraw MyDraw, Rectangle Area,
			ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			// Position
			Size size = this.Size;
			Point position = GetPosition(size, Area, XAlign, YAlign);
			// Words
			for (int n = the_list.Count, i = 0; i < n; i ++) {
				ThumbWord word = (ThumbWord)the_list[i];
				word.Item.Draw(MyDraw, word.GetArea(position), ThumbXAlign.Left, ThumbYAlign.Top);
			}
		}
		public override XmlElement ElementOut(XmlDocument d)
		{
			// Element
			XmlElement e = d.CreateElement(Name);
			// Size
			e.SetAttribute("Size", ToString(Size));
			// Words
			for (int n = the_list.Count, i = 0; i < n; i ++) {
				ThumbWord word = (ThumbWord)the_list[i];
				XmlElement word_x = word.ElementOut(d);
				e.AppendChild(word_x);
			}
			return e;
		}
		public override void ElementIn(XmlElement e)
		{
			// Init
			Clear(Size.Empty);
			// Size
			if (e.HasAttribute("Size")) {
				Size size = ToSize(e.GetAttribute("Size"));
				// The second Clear runs only when a Size attribute exists and comes before any
				// word is read, so no items are lost.
				Clear(size);
			}
			// Words
			for (int n = e.ChildNodes.Count, i = 0; i < n; i ++) {
				XmlNode n_x = e.ChildNodes[i];
				if (n_x.NodeType == XmlNodeType.Element) {
					XmlElement c_x = (XmlElement)n_x;
					ThumbItem item = ThumbItem.FromElement(c_x);
					if (item != null) {
						// A child without a Location is placed at (0,0), and elements that don't
						// parse to an item are skipped.
						Point position = Point.Empty;
						if (c_x.HasAttribute("Location")) {
							position = ToPoint(c_x.GetAttribute("Location"));
						}
						ThumbXAlign x_align = GetXAlign(c_x);
						ThumbYAlign y_align = GetYAlign(c_x);
						Put(item, position, x_align, y_align);
					}
				}
			}
		}
	}
}
