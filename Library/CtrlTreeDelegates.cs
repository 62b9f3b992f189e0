/*
 * Delegate types for the root's callbacks into CtrlTree (a plain action and a notice carrying a
 * node) and for CtrlTree's public events; TreeNodeClick gets the node rectangle in client
 * coordinates.
 */
using Library;
using System.Drawing;
using System.Windows.Forms;
namespace Library
{
public delegate void CtrlTreeRootAction();
public delegate void CtrlTreeRootNotify(CtrlTreeNode n);

public delegate void EventTreeNodeTrack(CtrlTreeNode n);
public delegate void EventTreeNodeSelect(CtrlTreeNode n);
public delegate void EventTreeNodeClick(CtrlTreeNode n, Rectangle node_rectangle, Point mouse_offset, MouseButtons mouse_button);
public delegate void EventTreeNodeDoor(CtrlTreeNode n);
public delegate void EventTreeNodeCheck(CtrlTreeNode n);
public delegate void EventTreeScrolled();

} // end namespace
