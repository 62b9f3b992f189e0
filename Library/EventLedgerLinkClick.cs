using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// Event for Link click event
	/// </summary>
	public delegate void EventLedgerLinkClick(int x, int y, MouseButtons mouse_button);

}
