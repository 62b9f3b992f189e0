using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace Library {
/**
 * CtrlTreeRoot
 *   This class contains methods used to control the painting of a CtrlTree.
 *   The CtrlTree class's members will link to this class's method members,
 *   but the two are probably best thought to be the same physical object.
 */
public class CtrlTreeRoot : CtrlTreeBase {
    #region Static
    /// <summary>
    /// Static and writable: changing them affects every root and only takes effect on the next
    /// Indent call.
    /// </summary>
    public static int IndentMin = 16;
    public static int IndentMax = 32;
    #endregion Static

    #region Instance Variables
    private CtrlTree             the_owner;
    private CtrlTreeRootAction   do_rebuild;
    private CtrlTreeRootAction   do_redraw;
    private CtrlTreeRootNotify   new_door;
    private CtrlTreeRootNotify   new_check;
    #endregion Instance Variables


    #region Constructors
    /// <summary>
    /// Any delegate may be null; the matching notification is then skipped.
    /// </summary>
    public CtrlTreeRoot (CtrlTree the_owner, CtrlTreeRootAction do_rebuild, CtrlTreeRootAction do_redraw, CtrlTreeRootNotify new_door, CtrlTreeRootNotify new_check) {
	this.the_owner = the_owner;
	this.do_rebuild = do_rebuild;
	this.do_redraw = do_redraw;
	this.new_door = new_door;
	this.new_check = new_check;
    }
    #endregion Constructors


    #region Private Methods

    /*-------------------------------------------------------------------
     * Private: main
     *-----------------------------------------------------------------*/
    public override CtrlTree Owner {
	// redefinition because root has no parent
	get {
	    return the_owner;
	}
    }
    public void Indent (int i) {
	// sets the indent size
	SetIndent (Math.Max (IndentMin, Math.Min (IndentMax, i)));
    }
    public void Tab (int i) {
	// sets the tab width
	SetTab (i);
    }
    public void Scale (float s) {
	// sets the image scale factor
	SetScale (s);
    }
    public void Layout () {
	// lays out every node, top-level nodes start at the top left of the tree area
	// the root has no row of its own, its AreaAll is the extent of the whole tree
	Size s = NodeArea (Point.Empty, false);
	my_area = Rectangle.Empty;
	my_area_all = new Rectangle (Point.Empty, s);
    }
    /// <summary>
    /// Builds a fresh bitmap of the view size; the caller owns and must dispose it. m gets one
    /// entry per bitmap row naming the node painted there, for hit testing.
    /// </summary>
    public Bitmap Paint (Point v_pos, Size v_size, int draw_style, bool show_lines, Color color_back, Color color_line, Object[]m, CtrlTreeNode n_tracked, CtrlTreeNode n_selected) {
	// returns image of trees
	Bitmap result = new Bitmap (v_size.Width, v_size.Height);
	Graphics g = Graphics.FromImage (result);
	g.SmoothingMode     = SmoothingMode.AntiAlias;
	g.InterpolationMode = InterpolationMode.HighQualityBilinear;
	g.TextRenderingHint = TextRenderingHint.AntiAlias;
	Pen p_lines = new Pen (color_line);
	// Shared font cache for this paint pass only; nodes add fonts to it and they are all disposed
	// once painting ends.
	ArrayList the_fonts = new ArrayList();
	// base.NodePaint is used because the root draws nothing itself, only its children.
	base.NodePaint (g, new Rectangle (v_pos, v_size), draw_style, show_lines, p_lines, color_back, the_fonts, m, n_tracked, n_selected);
	foreach (Font f in the_fonts) { f.Dispose(); }
	the_fonts.Clear();
	p_lines.Dispose();
	g.Dispose();
	return result;
    }

    /*-------------------------------------------------------------------
     * Private: node actions
     *-----------------------------------------------------------------*/
    protected override void SetIndent (int i) {
	// One rebuild after the whole subtree is updated, not one per node.
	base.SetIndent (i);
	Rebuild();
    }
    protected override void SetTab (int i) {
	base.SetTab (i);
	Rebuild();
    }
    protected override void SetScale (float s) {
	base.SetScale (s);
	Rebuild();
    }

    /*-------------------------------------------------------------------
     * Private: events
     *-----------------------------------------------------------------*/
    protected override void Rebuild() {
	if (do_rebuild != null) { do_rebuild(); }
    }
    protected override void Redraw() {
	if (do_redraw != null) { do_redraw(); }
    }
    protected override void NewDoor (CtrlTreeNode n) {
	if (new_door != null) { new_door (n); }
    }
    protected override void NewCheck (CtrlTreeNode n) {
	if (new_check != null) { new_check (n); }
    }
    #endregion Private Methods
}
}
