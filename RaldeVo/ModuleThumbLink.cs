/*
 * An underlined text item drawn through ModuleDraw.PutLink, which both draws it and registers a
 * clickable area carrying Hint and Command. Command and Hint are plain fields, written as
 * attributes only when non-empty.
 */
using System;
using System.Xml;
using System.Drawing;
namespace RaldeVo
{
	#region class ThumbLink : ThumbString
	public class ThumbLink  : ThumbString
	{
		public ThumbLink()
		{
			this.Command = String.Empty;
			this.Hint = String.Empty;
			this.Text = String.Empty;
			this.Height = 16;
			this.Style = FontStyle.Underline;
		}
		public ThumbLink(string Command, string Hint, string Text)
		{
			this.Command = Command;
			this.Hint = Hint;
			this.Text = Text;
			this.Height = 16;
			this.Style = FontStyle.Underline;
		}
		public ThumbLink(string Command, string Hint, string Text, int Height)
		{
			this.Command = Command;
			this.Hint = Hint;
			this.Text = Text;
			this.Height = Height;
			this.Style = FontStyle.Underline;
		}
		/// <summary>
		/// Passed to PutLink and stored in the MyLink record for the drawn area.
		/// </summary>
		public string Command;
		public string Hint;
		public static string Name
		{
			get
			{
				string t = "Link";
				return t;
			}
		}
		public override void Draw(ModuleDraw MyDraw, Rectangle Area, ThumbXAlign XAlign, ThumbYAlign YAlign)
		{
			if (Text.Length > 0 && Height > 0)
			{
				Point draw_pos = GetPosition(Size, Area, XAlign, YAlign);
				// Style is not passed on; PutLink applies Underline itself, so the measured area
				// and the drawn text agree.
				MyDraw.PutLink(Text, draw_pos, DrawTextXAlign.Left, DrawTextYAlign.Top, Height, Hint, Command);
			}
		}
		public override System.Xml.XmlElement ElementOut(System.Xml.XmlDocument d)
		{
			XmlElement e = d.CreateElement(Name);
			// Command and Hint must be non-null here, because their Length is read.
			if (Command.Length > 0) e.SetAttribute("Command", Command);
			if (Hint.Length > 0) e.SetAttribute("Hint", Hint);
			if (Text.Length > 0) e.SetAttribute("Text", Text);
			if (Height > 0) e.SetAttribute("Height", ToString(Height));
			return e;
		}
		public override void ElementIn(System.Xml.XmlElement e)
		{
			this.Command = String.Empty;
			this.Hint = String.Empty;
			this.Text = String.Empty;
			// Missing attributes become empty strings, and a missing Height gives 18 rather than
			// the constructors' 16.
			this.Height = 18;
			if (e.HasAttribute("Command")) this.Command = e.GetAttribute("Command");
			if (e.HasAttribute("Hint")) this.Hint = e.GetAttribute("Hint");
			if (e.HasAttribute("Text")) this.Text= e.GetAttribute("Text");
			if (e.HasAttribute("Height")) this.Height = ToInt32(e.GetAttribute("Height"));
		}
	}
	#endregion
}
