/*
 * Declares callback types for preview clicks, hovers and scrolls; clicks also pass the pressed
 * mouse button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	public delegate void EventPreviewImageClick(int n,Point i_target,Point c_target,MouseButtons m_button);
	public delegate void EventPreviewImageOver(int n,Point i_target,Point c_target);
	public delegate void EventPreviewScrolled();
}
