/*
 * Pairs a display description with a Crash, both stored exactly as passed to the constructor.
 */
using System.Windows.Forms;

namespace Library
{
	public class CrashListItem
	{
		public string description;
		public Crash the_crash;

		public CrashListItem(string description, Crash the_crash)
		{
			this.description = description;
			this.the_crash = the_crash;
		}
	}
}
