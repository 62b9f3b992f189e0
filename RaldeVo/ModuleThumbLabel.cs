/*
 * A bold text item drawn with ModuleDraw.PutText, so it uses the body font and color. Only Text
 * and Height are stored in XML.
 */
using System;
using System.Xml;
using System.Drawing;
namespace RaldeVo
{
	#region class ThumbLabel : ThumbString
	public class ThumbLabel  : ThumbString
	{
		public ThumbLabel()
		{
			this.Text = String.Empty;
			this.Height = 16;
			this.Style = FontStyle.Bold;
		}
		public ThumbLabel(string Text)
		{
			this.Text = Text;
			this.Height = 16;
			this.Style = FontStyle.Bold;
		}
		public ThumbLabel(string Text, int Height)
		{
			this.Text = Text;
			this.Height = Height;
			this.Style = FontStyle.Bold;
		}
		public static string Name
		{
			get
			{
				string t = "Label";
				return t;
			}
		}
		public override void Draw(ModuleDraw MyDraw, Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			if (Text.Length > 0 && Height > 0)
			{
				// Uses the same top-left placement after GetPosition as the other text items.
				Point draw_pos = GetPosition(Size, Area, XAlign, YAlign);
				MyDraw.PutText(Text, draw_pos, DrawTextXAlign.Left, DrawTextYAlign.Top, Height, Style);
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
			this.Text = String.Empty;
			// When the Height attribute is absent, reading gives 18, not the constructors' 16.
			// ElementOut writes Height whenever it is above 0.
			this.Height = 18;
			if (e.HasAttribute("Text")) this.Text = e.GetAttribute("Text");
			if (e.HasAttribute("Height")) this.Height = ToInt32(e.GetAttribute("Height"));
		}
	}
	#endregion
}
