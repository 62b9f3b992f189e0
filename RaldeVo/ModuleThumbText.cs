/*
 * A regular-weight text item drawn with ModuleDraw.PutText; its Disable flag makes PutText draw it
 * at half opacity. Style stays at ThumbString's Regular default.
 */
using System;
using System.Xml;
using System.Drawing;
namespace RaldeVo
{
	#region class ThumbText : ThumbString
	public class ThumbText  : ThumbString
	{
		public ThumbText()
		{
			this.Text = String.Empty;
			this.Height = 16;
			this.Disable = false;
		}
		public ThumbText(string Text)
		{
			this.Text = Text;
			this.Height = 16;
			this.Disable = false;
		}
		public ThumbText(string Text, int Height)
		{
			this.Text = Text;
			this.Height = Height;
			this.Disable = false;
		}
		/// <summary>
		/// Written only when true, as bool's "True"; Convert.ToBoolean reads it back regardless of
		/// case.
		/// </summary>
		public bool Disable;
		public static string Name
		{
			get
			{
				string t = "Text";
				return t;
			}
		}
		public override void Draw(ModuleDraw MyDraw, Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			if (Text.Length > 0 && Height > 0)
			{
				Point draw_pos = GetPosition(Size, Area, XAlign, YAlign);
				MyDraw.PutText(Text, draw_pos, DrawTextXAlign.Left, DrawTextYAlign.Top, Height, Style, Disable);
			}
		}
		public override System.Xml.XmlElement ElementOut(System.Xml.XmlDocument d)
		{
			XmlElement e = d.CreateElement(Name);
			if (Text.Length > 0) e.SetAttribute("Text", Text);
			if (Height > 0) e.SetAttribute("Height", ToString(Height));
			if (Disable) e.SetAttribute("Disable", ToString(Disable));
			return e;
		}
		public override void ElementIn(System.Xml.XmlElement e)
		{
			this.Text = String.Empty;
			// An absent Height gives 18, not the constructors' 16, and an absent Disable means
			// enabled.
			this.Height = 18;
			this.Disable = false;
			if (e.HasAttribute("Text")) this.Text = e.GetAttribute("Text");
			if (e.HasAttribute("Height")) this.Height = ToInt32(e.GetAttribute("Height"));
			if (e.HasAttribute("Disable")) this.Disable = ToBoolean(e.GetAttribute("Disable"));
		}
	}
	#endregion
}
