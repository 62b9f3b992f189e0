/*
 * Holds a clickable rectangle together with its hint text and command string; the parameterless
 * constructor sets an empty rectangle and empty strings.
 */
using System;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace	RaldeVo
{
	public class MyLink 
	{
		//	CLASS DATA.

		public Rectangle	Area;
		public string		Hint;
		
		public string		Command;
	
		//	CLASS CREATE/DELETE.

		public MyLink()
		{
			Area	= Rectangle.Empty;
			
			Hint	= String.Empty;

			Command	= String.Empty;
		}

		//	CLASS CREATE/DELETE.

		public MyLink(Rectangle Area, string Hint, string Command)
		{
			this.Area	= Area;
			
			this.Hint	= Hint;
			this.Command= Command;
		}
	}
}
