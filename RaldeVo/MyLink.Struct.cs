/*
 * Immutable record of one clickable area with its hint and command, as stored by
 * ModuleDraw.LinkAdd.
 */
using System.Drawing;
namespace RaldeVo
{
	#region struct MyLink
	/// <summary>
	/// A default instance has an empty area and null strings.
	/// </summary>
	public struct MyLink
	{
		public MyLink(Rectangle area, string hint, string command)
		{
			this._area = area;
			this._hint = hint;
			this._command = command;
		}
		private Rectangle _area;
		private string _hint;
		private string _command;
		public Rectangle Area
		{
			get
			{
				Rectangle t = this._area;
				return t;
			}
		}
		public string Hint
		{
			get
			{
				string t = this._hint;
				return t;
			}
		}
		public string Command
		{
			get
			{
				string t = this._command;
				return t;
			}
		}
	}
	#endregion
}
