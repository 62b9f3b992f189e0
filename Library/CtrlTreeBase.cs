using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace Library {
/**
 * CtrlTreeBase
 *   This is the base class for all non-visible tree components
 */
public abstract class CtrlTreeBase {
    #region Instance Variables
    protected int       size_indent;    // Size of indent
    protected int       size_door;      // Size of door
    protected int       size_check;     // Size of check box
    protected int       size_tab;       // Width of tab
    protected ArrayList the_nodes;      // The child nodes
    protected CtrlTreeBase the_parent;  // Parent
    protected Rectangle my_area;        // Area of normal images
    protected Rectangle my_area_all;    // Area including children
    protected float     node_scale;     // Node image scale factor
    #endregion Instance Variables


    #region Constructors
    public CtrlTreeBase () {
	// The constructor cannot call the root's Indent clamp here, so it starts at IndentMin to stay
	// inside the range the root enforces.
	size_indent = CtrlTreeRoot.IndentMin; // Use minimum because BeginInit/EndInit are not called yet
	size_door = 8;
	size_check = 10;
	size_tab = 0;
	the_nodes = new ArrayList();
	the_parent = null;
	my_area = Rectangle.Empty;
	my_area_all = Rectangle.Empty;
	node_scale = 1.0f;
    }
    #endregion Constructors


    #region Public Methods

    /*-------------------------------------------------------------------
     * Public: properties
     *-----------------------------------------------------------------*/
    public int SizeOfIndent {
	get {
	    return size_indent;
	}
    }
    protected virtual void SetIndent (int i) {
	// called by CtrlTreeRoot
	size_indent = i;
	int n = the_nodes.Count;
	// The cast assumes every child is a CtrlTreeNode; HookOn only ever inserts CtrlTreeNode
	// values, so the cast holds.
	for (int j=0; j<n; j++) { ((CtrlTreeNode)the_nodes[j]).SetIndent (i); }
    }
    public int SizeOfDoor {
	get {
	    return size_door;
	}
    }
    public int SizeOfCheck {
	get {
	    return size_check;
	}
    }
    public int SizeOfTab {
	get {
	    return size_tab;
	}
    }
    protected virtual void SetTab (int i) {
	// called by CtrlTreeRoot
	size_tab = i;
	int n = the_nodes.Count;
	for (int j=0; j<n; j++) { ((CtrlTreeNode)the_nodes[j]).SetTab (i); }
    }
    public CtrlTreeBase Parent {
	get {
	    return the_parent;
	}
    }
    /// <summary>
    /// Walks up the parent chain until the root override returns its owner; a detached node or
    /// subtree yields null.
    /// </summary>
    public virtual CtrlTree Owner {
	get {
	    CtrlTree result = null;
	    if (the_parent != null) {
		result = the_parent.Owner;
	    }
	    return result;
	}
    }
    /// <summary>
    /// A node with no parent counts as both first and last; with a parent it assumes the parent
    /// list is non-empty, which holds because this node is in it.
    /// </summary>
    public bool IsFirst {
	get {
	    bool result = true;
	    if (the_parent != null) {
		result = Object.ReferenceEquals (this, the_parent.the_nodes[0]);
	    }
	    return result;
	}
    }
    public bool IsLast {
	get {
	    bool result = true;
	    if (the_parent != null) {
		result = Object.ReferenceEquals (this, the_parent.the_nodes[the_parent.the_nodes.Count - 1]);
	    }
	    return result;
	}
    }
    public Rectangle Area {
	// Area including parent rows.
	// Set by painting code.
	// Offsets are relative to the client area rectangle of Parent (CtrlTree)
	get {
	    return my_area;
	}
    }
    public Rectangle AreaAll {
	// Area including parent rows AND the child rows.
	// Set by painting code.
	// Offsets are relative to the client area rectangle of Parent (CtrlTree)
	get {
	    return my_area_all;
	}
    }
    public float NodeScale {
	get {
	    return node_scale;
	}
    }
    protected virtual void SetScale (float s) {
	// called by CtrlTreeRoot
	node_scale = s;
	int n = the_nodes.Count;
	for (int j=0; j<n; j++) { ((CtrlTreeNode)the_nodes[j]).SetScale (s); }
    }

    /*-------------------------------------------------------------------
     * Public: node list
     *-----------------------------------------------------------------*/
    public int NodeCount {
	// returns count of nodes
	get {
	    return the_nodes.Count;
	}
    }
    /// <summary>
    /// Removes from the end so each HookOff index stays valid while the list shrinks, then rebuilds
    /// once.
    /// </summary>
    public void NodeClear () {
	// removes all nodes
	int n = the_nodes.Count;
	for (int j=n; j>0; j--) { HookOff (j-1); }
	Rebuild();
    }
    public void NodeAdd(CtrlTreeNode n) {
	// adds a node to the end of the list
	int j = the_nodes.Count;
	// HookOn first detaches the node from any old parent, so a node is never in two lists at once.
	HookOn (j, n);
	Rebuild();
    }
    public void NodeInsertAt (int index, CtrlTreeNode n) {
	// inserts a node at the specified position from the list
	if (index < 0 || index > the_nodes.Count) { throw new Exception("CtrlTreeBase.NodeInsertAt - invalid index"); }
	HookOn (index, n);
	Rebuild();
    }
    public void NodeRemove(CtrlTreeNode n) {
	// removes a node from the list
	int j = the_nodes.IndexOf (n);
	// Reads n.MyText for the message, so a null n fails here instead of giving this message.
	if (j == -1) { throw new Exception ("CtrlTreeBase.NodeRemove - Node \"" + n.MyText + "\" not found"); }
	HookOff (j);
	Rebuild();
    }
    public void NodeRemoveAt (int index) {
	// removes a node from the specified position from the list
	if (index < 0 || index > the_nodes.Count - 1) { throw new Exception ("CtrlTreeBase.NodeRemoveAt - invalid index"); }
	HookOff (index);
	Rebuild();
    }
    public int NodeIndex(CtrlTreeNode n) {
	// finds a node in the list, returning the position or -1 if not found
	return the_nodes.IndexOf (n);
    }
    public int NodeIndex(string text) {
	// finds a node in the list, returning the position or -1 if not found
	return NodeIndex (text, 0);
    }
    /// <summary>
    /// Case-insensitive match after trimming both sides, so " Abc" finds "abc". A start beyond
    /// Count returns -1; a null text throws from Trim.
    /// </summary>
    public int NodeIndex(string text, int start) {
	// finds a node in the list, returning the position or -1 if not found
	int result = -1;
	int n = the_nodes.Count;
	for (int j=start; j<n; j++) {
	    if (string.Compare (text.Trim(), ((CtrlTreeNode)the_nodes[j]).MyText.Trim(), true) == 0) {
		result = j;
		break;
	    }
	}
	return result;
    }
    public CtrlTreeNode this [int index] {
	// returns node in list
	get {
	    if (index < 0 || index > the_nodes.Count - 1) { throw new Exception ("CtrlTreeBase[] - invalid index"); }
	    return (CtrlTreeNode)the_nodes[index];
	}
	// places node in list
	set {
	    if (index < 0 || index > the_nodes.Count - 1) { throw new Exception ("CtrlTreeBase[] - invalid index"); }
	    HookOff (index);
	    HookOn (index, value);
	    Rebuild();
	}
    }
    /// <summary>
    /// Deep search by reference; the receiver itself counts, so a node contains itself.
    /// </summary>
    public bool Contains(CtrlTreeNode n) {
	// returns true if the specified node is in the tree
	bool result = Object.ReferenceEquals (this, n);
	if (!result) {
	    int m = the_nodes.Count;
	    for (int j=0; j<m; j++) {
		result = ((CtrlTreeNode)the_nodes[j]).Contains(n);
		if (result) { break; }
	    }
	}
	return result;
    }
    #endregion Public Methods


    #region Protected Methods

    /*-------------------------------------------------------------------
     * Protected: node parent routines
     *-----------------------------------------------------------------*/
    protected void HookOn (int index, CtrlTreeNode n) {
	// Insert a node into the child list
	//  adopts node, resets parent, indent, tab, and scale
	//  used by NodeAdd and NodeInsertAt after range check
	// !!! there is no check for a null argument
	if (Object.ReferenceEquals (n.the_parent, this) && the_nodes.IndexOf (n) < index) { index--; }
	if (n.the_parent != null) { n.the_parent.NodeRemove (n); }
	the_nodes.Insert (index, n);
	n.the_parent = this;
	// The adopted subtree takes this level's indent, tab and scale, which may differ from its old
	// tree.
	n.SetIndent (size_indent);
	n.SetTab (size_tab);
	n.SetScale (node_scale);
    }
    protected void HookOff (int index) {
	// Remove a node from the child list
	//  orphans the node, removing the parent reference
	//  used by NodeClear, NodeRemove, and NodeRemoveAt after range check
	((CtrlTreeNode)the_nodes[index]).the_parent = null;
	// The parent link is cleared before removal; no rebuild happens here, callers rebuild
	// afterwards.
	the_nodes.RemoveAt (index);
    }

    /*-------------------------------------------------------------------
     * Protected: node rendering routines
     *-----------------------------------------------------------------*/
    protected virtual Size NodeArea (Point my_pos, bool hide) {
	// returns size of area needed
	Size result = Size.Empty;
	Point n_pos = my_pos;
	foreach (CtrlTreeNode n in the_nodes) {
	    Size n_size = n.NodeArea (n_pos, hide);
	    result.Width = Math.Max (result.Width, n_size.Width);
	    result.Height += n_size.Height;
	    n_pos.Offset (0, n_size.Height);
	}
	return result;
    }
    protected virtual void NodePaint (Graphics g, Rectangle my_view, int draw_style, bool show_lines, Pen p_lines, Color color_base, ArrayList the_fonts, object[] m, CtrlTreeNode n_tracked, CtrlTreeNode n_selected) {
	foreach (CtrlTreeNode n in the_nodes) {
	    // Children are laid out top to bottom, so the first one starting below the view ends the
	    // loop; later siblings cannot be visible.
	    if (n.my_area.Top >= my_view.Bottom) { break; }
	    n.NodePaint (g, my_view, draw_style, show_lines, p_lines, color_base, the_fonts, m, n_tracked, n_selected);
	}
    }
    #endregion Protected Methods


    #region Private Methods
    /// <summary>
    /// Rebuild, Redraw, NewDoor and NewCheck bubble up to the root, whose overrides call the
    /// owner's delegates. A detached subtree drops them silently.
    /// </summary>
    protected virtual void Rebuild() {
	if (the_parent != null) { the_parent.Rebuild(); }
    }
    protected virtual void Redraw() {
	if (the_parent != null) { the_parent.Redraw(); }
    }
    protected virtual void NewDoor(CtrlTreeNode n) {
	if (the_parent != null) { the_parent.NewDoor (n); }
    }
    protected virtual void NewCheck(CtrlTreeNode n) {
	if (the_parent != null) { the_parent.NewCheck (n); }
    }
    #endregion Private Methods
}

}
