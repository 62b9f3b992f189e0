using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// Event for Cell click event
	/// </summary>
	public delegate void EventLedgerCellClick(int x, int y, Rectangle cell_rectangle, Point mouse_offset, MouseButtons mouse_button);
}
