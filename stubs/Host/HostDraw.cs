// Stands in for the record-keeping host program (the RaldeVo host), which is not in the tree: the
// surface a module draws its tile on. Not part of the product.

using System;
using System.Collections;
using System.Drawing;
using RaldeVo;

namespace StretchHost
{
	/// <summary>
	/// The host's ModuleDraw: the module fills it (MakeTheDraw), the host paints the display list
	/// (the protected DrawEngine) and answers clicks on its links.
	/// </summary>
	public class HostDraw : ModuleDraw
	{
		public HostDraw(float the_scale, Size the_size)
			: base("Arial", "Arial", "Arial", Color.Navy, Color.Black, Color.Blue, Color.FromArgb(176, 196, 222), Color.FromArgb(120, 150, 210),
				the_scale, the_size)
		{
		}

		/// <summary>The tile in pixels (scaled).</summary>
		public Size Pixels
		{
			get { return the_draw.TheSize; }
		}

		public DrawEngine Engine
		{
			get { return the_draw; }
		}

		public ArrayList Links
		{
			get { return list_link; }
		}

		public void Paint(Graphics the_graph)
		{
			the_graph.FillRectangle(Brushes.White, new Rectangle(Point.Empty, Pixels));
			the_draw.Draw(the_graph);
		}

		/// <summary>
		/// The link under a point of the painted tile (links are kept unscaled), or null.
		/// </summary>
		public MyLink LinkAt(Point the_point)
		{
			Point p = new Point((int)(the_point.X / TheScale), (int)(the_point.Y / TheScale));
			foreach (MyLink the_link in list_link)
			{
				if (the_link.Area.Contains(p))
					return the_link;
			}
			return null;
		}
	}
}
