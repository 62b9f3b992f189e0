/*
 * A bold text item drawn through ModuleDraw.PutHead, so it takes the heading font and color. It
 * reads and writes Text and Height attributes; its style is fixed, not stored.
 */
using System;
using System.Xml;
using System.Drawing;
namespace RaldeVo
{
	#region class ThumbHeading : ThumbString
	public class ThumbHeading  : ThumbString
	{
		public ThumbHeading()
		{
			this.Text = String.Empty;
			this.Height = 18;
			this.Style = FontStyle.Bold;
		}
		public ThumbHeading(string Text)
		{
			this.Text = Text;
			this.Height = 18;
			this.Style = FontStyle.Bold;
		}
		public ThumbHeading(string Text, int Height)
		{
			this.Text = Text;
			this.Height = Height;
			this.Style = FontStyle.Bold;
		}
		public static string Name
		{
			get
			{
				string t = "Heading";
				return t;
			}
		}
		public override void Draw(ModuleDraw MyDraw, Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			if (Text.Length > 0 && Height > 0)
			{
				// GetPosition already aligns the box inside Area, so the text is drawn from its
				// top-left corner.
				Point draw_pos = GetPosition(Size, Area, XAlign, YAlign);
				MyDraw.PutHead(Text, draw_pos, DrawTextXAlign.Left, DrawTextYAlign.Top, Height, Style);
			}
		}
		public override System.Xml.XmlElement ElementOut(System.Xml.XmlDocument d)
		{
			XmlElement e = d.CreateElement(Name);
			if (Text.Length > 0) e.SetAttribute("Text", Text);
			if (Height > 0) e.SetAttribute("Height", ToString(Height));
			return e;
		}
		public override void ElementIn(System.Xml.XmlElement e)
		{
			// Resets to defaults first, so a reused object keeps nothing from earlier content. A
			// non-numeric Height becomes 0, and Draw then skips the item.
			this.Text = String.Empty;
			this.Height = 18;
			if (e.HasAttribute("Text")) this.Text = e.GetAttribute("Text");
			if (e.HasAttribute("Height")) this.Height = ToInt32(e.GetAttribute("Height"));
		}
	}
	#endregion
}
