/*
 * Holds one tree row's state (visibility, expansion, check box, image, text, font and colors) and
 * paints that row. Setters change a field only when the value differs, then call Rebuild when
 * layout may change or Redraw when only pixels change; both walk up the parent chain until the
 * root fires its callbacks. Expansion and check changes also report through NewDoor and NewCheck.
 * Actions such as Select, Track, View and Click forward to the owning CtrlTree and do nothing on a
 * detached node. NodePaint draws the row, records it in the mouse-hit array, then hands off to the
 * base class to paint the children.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace Library {
/**
 * CtrlTreeNode
 *   This is a generic container for every node in the tree
 */
public partial class CtrlTreeNode : CtrlTreeBase {
    #region Instance Variables
    private bool	is_visible;		// Is this row visible?
    private bool	is_enabled;		// Is this row enabled
    private bool	is_expanded;		// Is this node expanded?
    private bool	check_box;		// Is this node using a check box?
    private bool	is_checked;		// Is this node checked?
    private Bitmap	my_image;		// Image
    private string	my_text;		// Text
    private string	my_tip;			// Tip text
    private Size	size_image;		// Size of image
    private Size	size_text;		// Size of text
    private string	font_name;		// Name of font
    private int		font_size;		// Size of font
    private bool	font_bold;		// Font bold?
    private bool	font_italic;		// Font italic?
    private bool	font_under;		// Font underlined?
    private bool	font_strike;		// Font strikeout?
    private Color	color_back;		// Color of background
    private Color	color_text;		// Color of text
    /// <summary>
    /// Reset clears it and the copy constructor does not copy it, so a copied node starts with a
    /// null Tag.
    /// </summary>
    public  Object	Tag;			// User data
    #endregion Instance Variables


    #region Constructors
    public CtrlTreeNode() {
	Reset();
    }
    public CtrlTreeNode (string text) {
	Reset();
	MyText = text;
    }
    public CtrlTreeNode (string text, object tag) {
	Reset();
	MyText = text;
	Tag = tag;
    }
    /// <summary>
    /// Copies display settings only, not children, parent or Tag. Because the new node has no
    /// parent yet, the Rebuild, Redraw and notify calls made by these setters stop at this node.
    /// </summary>
    public CtrlTreeNode (CtrlTreeNode n) {
	Reset();
	IsVisible = n.IsVisible;
	IsEnabled = n.IsEnabled;
	IsExpanded = n.IsExpanded;
	CheckBox = n.CheckBox;
	IsChecked = n.IsChecked;
	Bitmap img = n.MyImage;
	// The bitmap is duplicated so that each node disposes only its own image.
	if (img != null) { MyImage = new Bitmap (img); }
	MyText = n.MyText;
	// Must come after MyText, because the MyText setter overwrites the tip with the text.
	MyTip = n.MyTip;
	FontName = n.FontName;
	FontSize = n.FontSize;
	FontBold = n.FontBold;
	FontItalic = n.FontItalic;
	FontUnder = n.FontUnder;
	FontStrike = n.FontStrike;
	ColorOfBack = n.ColorOfBack;
	ColorOfText = n.ColorOfText;
    }
    /// <summary>
    /// The node owns its image, so the finalizer releases it.
    /// </summary>
    ~CtrlTreeNode() {
	if (my_image != null) { my_image.Dispose(); }
    }
    #endregion Constructors


    #region Public Methods
    public bool IsVisible {
	get {
	    return is_visible;
	}
	set {
	    if (is_visible != value) {
		is_visible = value;
		Rebuild();
	    }
	}
    }
    public bool IsEnabled {
	get {
	    return is_enabled;
	}
	set {
	    if (is_enabled != value) {
		is_enabled = value;
		Rebuild();
	    }
	}
    }
    public bool IsExpanded {
	get {
	    return is_expanded;
	}
	set {
	    if (is_expanded != value) {
		is_expanded = value;
		// A leaf has no child rows to show or hide, so only a node with children needs a new
		// layout. NewDoor is still reported either way.
		if (the_nodes.Count > 0) { Rebuild(); }
		NewDoor(this);
	    }
	}
    }
    public bool IsExposed {
	get {
	    // my_area is filled in by layout code, so this is true only once this node has a non-empty
	    // row area.
	    return (my_area.IsEmpty == false);
	}
    }
    public bool IsTracked {
	get {
	    bool result = false;
	    CtrlTree o = Owner;
	    // Compared by reference, and false when the node is not attached to an owning tree.
	    if (o != null) { result = Object.ReferenceEquals (this, o.NodeTracked); }
	    return result;
	}
    }
    public bool IsSelected {
	get {
	    bool result = false;
	    CtrlTree o = Owner;
	    if (o != null) { result = Object.ReferenceEquals (this, o.NodeSelected); }
	    return result;
	}
    }
    public bool CheckBox {
	get {
	    return check_box;
	}
	set {
	    if (check_box != value) {
		check_box = value;
		// The row makes room for the box, so the tree is laid out again.
		Rebuild();
	    }
	}
    }
    public bool IsChecked {
	get {
	    return is_checked;
	}
	set {
	    if (is_checked != value) {
		is_checked = value;
		// Repaints only if the box is actually shown, but NewCheck fires on every change so the
		// owner always hears of it.
		if (check_box) { Redraw(); }
		NewCheck(this);
	    }
	}
    }
    public Bitmap MyImage {
	get {
	    return my_image;
	}
	set {
	    // Assigning the same bitmap again is skipped; otherwise that bitmap would be disposed
	    // below while still in use. Any replaced bitmap is disposed, so the node owns whatever it
	    // is given.
	    if (!Object.ReferenceEquals (my_image, value)) {
		int c_width = 0;
		int c_height = 0;
		int n_width = 0;
		int n_height = 0;
		if (my_image != null) {
		    // size_image still holds the old measured size here, before Measure runs.
		    c_width = size_image.Width;
		    c_height = size_image.Height;
		    my_image.Dispose();
		}
		my_image = value;
		Measure();
		if (my_image != null) {
		    n_width = size_image.Width;
		    n_height = size_image.Height;
		}
		// Only a size change needs a new layout. Swapping one 16x16 image for another repaints;
		// going from null (0x0) to 16x16 rebuilds.
		if (n_width == c_width && n_height == c_height) {
		    Redraw();
		} else {
		    Rebuild();
		}
	    }
	}
    }
    public string MyText {
	get {
	    return my_text;
	}
	set {
	    if (my_text != value) {
		my_text = value;
		Measure();
		Rebuild();
	    }
	    // Runs even when the text is unchanged, so assigning MyText always resets the tip to the
	    // text; set MyTip afterwards to keep a custom tip.
	    MyTip = value;
	}
    }
    public string MyTip {
	get {
	    return my_tip;
	}
	set {
	    my_tip = value;
	}
    }
    public Size SizeOfImage {
	get {
	    return size_image;
	}
    }
    public Size SizeOfText {
	get {
	    return size_text;
	}
    }
    public string FontName {
	get {
	    return font_name;
	}
	set {
	    if (font_name != value) {
		font_name = value;
		Measure();
		Rebuild();
	    }
	}
    }
    public int FontSize {
	get {
	    return font_size;
	}
	set {
	    int fs = value;
	    // The value is clamped to 10..40 before comparing: 8 becomes 10 and 50 becomes 40. Setting
	    // 8 when the size is already 10 therefore does nothing.
	    if (fs < 10) { fs = 10; }
	    if (fs > 40) { fs = 40; }
	    if (font_size != fs) {
		font_size = fs;
		Measure();
		Rebuild();
	    }
	}
    }
    public bool FontBold {
	get {
	    return font_bold;
	}
	set {
	    if (font_bold != value) {
		font_bold = value;
		Measure();
		Rebuild();
	    }
	}
    }
    public bool FontItalic {
	get {
	    return font_italic;
	}
	set {
	    if (font_italic != value) {
		font_italic = value;
		Measure();
		Rebuild();
	    }
	}
    }
    public bool FontUnder {
	get {
	    return font_under;
	}
	set {
	    if (font_under != value) {
		font_under = value;
		Measure();
		Rebuild();
	    }
	}
    }
    public bool FontStrike {
	get {
	    return font_strike;
	}
	set {
	    if (font_strike != value) {
		font_strike = value;
		Measure();
		Rebuild();
	    }
	}
    }
    public Color ColorOfBack {
	get {
	    return color_back;
	}
	set {
	    if (color_back != value) {
		color_back = value;
		// Colors do not change any size, so a repaint is enough.
		Redraw();
	    }
	}
    }
    public Color ColorOfText {
	get {
	    return color_text;
	}
	set {
	    if (color_text != value) {
		color_text = value;
		Redraw();
	    }
	}
    }

    #endregion Public Methods


    #region Protected Methods
    protected override void SetScale (float s) {
	// called by CtrlTreeRoot only !!!
	base.SetScale (s);
	// The base call has already pushed the scale to every child, and each child re-measures; this
	// node then re-measures itself.
	Measure();
    }
    #endregion Protected Methods


    #region Public Action Methods
    /*-------------------------------------------------------------------
     * Public: actions
     *-----------------------------------------------------------------*/
    public void Expose() {
	// expands ancestors until visible in tree
	if (!IsExposed) {
	    // The node becomes visible, then its parent is expanded and exposed in turn. The recursion
	    // ends at a parent that is not a CtrlTreeNode, which is the root.
	    IsVisible = true;
	    if (Parent is CtrlTreeNode) {
		CtrlTreeNode n = (CtrlTreeNode)Parent;
		n.IsExpanded = true; // ancenstor definitely is visible, it needs to be open
		n.Expose();
	    }
	}
    }
    public void Track() {
	// sets this node ad tracking node
	CtrlTree o = Owner;
	// Track, Select, View, ViewAll, ViewY and Click all go through Owner and silently do nothing
	// when the node is not in a tree.
	if (o != null) { o.NodeTracked = this; }
    }
    public void Select() {
	// sets this node as selected node
	CtrlTree o = Owner;
	if (o != null) { o.NodeSelected = this; }
    }
    public void View() {
	// brings image into tree view
	CtrlTree o = Owner;
	if (o != null) { o.BringIntoView (this); }
    }
    public void ViewAll() {
	// brings image and all children into tree view
	CtrlTree o = Owner;
	if (o != null) { o.BringIntoViewAll (this); }
    }
    public void ViewY() {
	// brings image into vertical view
	CtrlTree o = Owner;
	if (o != null) { o.BringIntoViewY (this); }
    }
    public void Click (int x, int y, MouseButtons b) {
	// casues a node to be clicked like it was in the image
	CtrlTree o = Owner;
	if (o != null) { o.ClickNode (this, x, y, b); }
    }
    public void Defaults () {
	string sn = "Microsoft Sans Serif";
	int fs = 12;
	bool fb = false;
	bool fi = false;
	bool fu = false;
	bool fk = false;
	Color cb = Color.FromKnownColor(KnownColor.Window);
	Color ct = Color.FromKnownColor(KnownColor.WindowText);
    	// Writes the fields directly, so the node is measured and rebuilt once rather than once
    	// per property.
    	if (font_name != sn || font_size != fs || font_bold != fb || font_italic != fi || font_under != fu || font_strike != fk || color_back != cb || color_text != ct) {
	    font_name = sn;
	    font_size = fs;
	    font_bold = fb;
	    font_italic = fi;
	    font_under = fu;
	    font_strike = fk;
	    color_back = cb;
	    color_text = ct;
	    Measure();
	    Rebuild();
	}
    }
    #endregion Public Action Methods


    #region Private Methods
    /// <summary>
    /// Writes the fields without Rebuild or Measure; the constructors call it first, before the
    /// node has a parent.
    /// </summary>
    private void Reset() {
	// sets every field to its initial value
	is_visible = true;
	is_enabled = true;
	is_expanded = true;
	check_box = false;
	is_checked = false;
	my_image = null;
	my_text = string.Empty;
	my_tip = string.Empty;
	size_image = Size.Empty;
	size_text = Size.Empty;
	font_name = "Microsoft Sans Serif";
	font_size = 12;
	font_bold = false;
	font_italic = false;
	font_under = false;
	font_strike = false;
	color_back = Color.FromKnownColor(KnownColor.Window);
	color_text = Color.FromKnownColor(KnownColor.WindowText);
	Tag = null;
    }
    #endregion Private Methods


    #region Main Drawing Method
    /*-------------------------------------------------------------------
     * Protected: painting
     *-----------------------------------------------------------------*/
    protected override void NodePaint (Graphics g, Rectangle my_view, int draw_style, bool show_lines, Pen p_lines, Color color_base, ArrayList the_fonts, object[] m, CtrlTreeNode n_tracked, CtrlTreeNode n_selected) {
	// A row above the view is not drawn, but the base call at the end still runs so its children,
	// which lie lower, can be painted.
	if (my_area.Bottom > my_view.Top) {
	    // enabled/disabled effect variables
	    float alpha = 1.0f;
	    // A disabled row draws its check box, image and text at half opacity.
	    if (!is_enabled) { alpha = 0.5f; }
	    // this node is being tracked - hot item
	    bool is_track = Object.ReferenceEquals (this, n_tracked);
	    // this node is selected
	    bool is_select = Object.ReferenceEquals (this, n_selected);
	    // my_area is actual rectangle area, my_view is clipped to valid panel area
	    int n_left = my_area.Left - my_view.Left;
	    // Converts tree coordinates to bitmap coordinates. A row whose top is 120, in a view whose
	    // top is 100, is drawn at y 20.
	    int n_top = my_area.Top - my_view.Top;
	    int n_width = my_area.Size.Width;
	    int n_height = my_area.Size.Height;
	    // relative X offset plus indent
	    if (show_lines) {
		// Horizontal connector from the door centre to the indent edge. With door 8 and indent 16
		// it runs from n_left+6 to n_left+14.
		int l_x = n_left + 2 + size_door/2;
		int l_y = n_top + n_height/2 + 1;
		int r_x = n_left + size_indent - 2;
		int r_y = l_y;
		g.DrawLine (p_lines, l_x, l_y, r_x, r_y);
		if (the_parent != null) {
		    // draw lines to logical parent
		    if (!IsFirst || !(the_parent is CtrlTreeRoot)) {
			r_x = l_x;
			r_y = n_top;
			g.DrawLine (p_lines, l_x, l_y, r_x, r_y);
		    }
		    // The downward stub continues the branch only when a later sibling follows.
		    if (!IsLast) {
			r_x = l_x;
			r_y = n_top + n_height;
			g.DrawLine (p_lines, l_x, l_y, r_x, r_y);
		    }
		    // draw lines for aunts
		    CtrlTreeBase aunt = the_parent;
		    // Steps left one indent per ancestor below the root. It draws a full-height line
		    // wherever that ancestor has a later sibling, so its branch passes through this row.
		    while (aunt.Parent != null) {
			l_x -= size_indent;
			if (!aunt.IsLast) {
			    g.DrawLine (p_lines, l_x, n_top, l_x, n_top+n_height);
			}
			aunt = aunt.Parent;
		    }
		}
	    }
	    // draw the door
	    if (the_nodes.Count > 0) {
		int d_x = n_left + 2;
		// Centres the door on the row, using the same +1 bias as the connector line.
		int d_y = n_top + n_height/2 + 1 - size_door/2;
		switch (draw_style) {
		case 1:
		    // modern style - triangles
		    Point[] p = new Point[3];
		    if (!is_expanded) {
			// a triangle pointing right
			int t_width = size_door/2 + 1;
			int t_height = size_door;
			int t_x = d_x + (size_door-t_width)/2;
			int t_y = d_y + (size_door-t_height)/2;
			p[0].X = t_x;
			p[0].Y = t_y + t_height;
			p[1].X = t_x;
			p[1].Y = t_y;
			p[2].X = t_x + t_width;
			p[2].Y = t_y + t_height/2;
			DrawPoly (g, p, 1.0f);
		    } else {
			// a triangle pointing down
			int t_width = (int)Math.Round(Math.Sqrt(size_door*size_door/2),0) + 1;
			int t_height = t_width;
			int t_x = d_x + (size_door-t_width)/2;
			int t_y = d_y + (size_door-t_height)/2;
			p[0].X = t_x;
			p[0].Y = t_y + t_height;
			p[1].X = t_x + t_width;
			p[1].Y = t_y;
			p[2].X = t_x + t_width;
			p[2].Y = t_y + t_height;
			FillPoly (g, p, 1.0f);
		    }
		    break;
		default:
		    // classic style - use lines for a plus/minus door
		    DrawBox (g, new Rectangle (d_x, d_y, size_door, size_door), 1.0f);
		    g.DrawLine (Pens.Black, d_x+2, d_y+size_door/2, d_x+size_door-2, d_y+size_door/2);
		    if (!is_expanded) {
			g.DrawLine (Pens.Black, d_x+size_door/2, d_y+2, d_x+size_door/2, d_y+size_door-2);
		    }
		    break;
		}
	    }
	    // draw the check
	    if (check_box) {
		// The check box sits just right of the indent, centred vertically.
		int c_x = n_left + size_indent + 1;
		int c_y = n_top + n_height/2 + 1 - size_check/2;
		DrawBox (g, new Rectangle (c_x, c_y, size_check, size_check), alpha);
		if (is_checked) {
		    Pen pis = new Pen (Color.FromArgb ((int)(255.0f*alpha), 0, 0, 0));
		    // The tick's two segments are drawn three times, each one pixel lower, to thicken the
		    // stroke.
		    for (int i=0; i<3; i++) {
			g.DrawLine (pis, c_x+2, c_y+4+i, c_x+4, c_y+6+i);
			g.DrawLine (pis, c_x+4, c_y+6+i, c_x+8, c_y+2+i);
		    }
		    pis.Dispose();
		}
	    }
	    // draw the image
	    if (my_image != null) {
		// Text is right-aligned in the row, and the image ends one pixel left of the text.
		int i_x = n_left + n_width - size_text.Width - 1 - size_image.Width;
		int i_y = n_top + n_height/2 + 1 - size_image.Height/2;
		ColorMatrix cm = new ColorMatrix();
		cm.Matrix00 = 1.0f;
		cm.Matrix11 = 1.0f;
		cm.Matrix22 = 1.0f;
		// Identity matrix except that the alpha channel is scaled, which fades the image for
		// disabled rows.
		cm.Matrix33 = alpha;
		cm.Matrix44 = 1.0f;
		ImageAttributes ia = new ImageAttributes();
		ia.SetColorMatrix (cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
		g.DrawImage (my_image, new Rectangle (i_x, i_y, size_image.Width, size_image.Height), 0, 0, my_image.Width, my_image.Height, GraphicsUnit.Pixel, ia);
	    }
	    // draw the text
	    if (my_text.Length > 0) {
		int t_x = n_left + n_width - size_text.Width;
		int t_y = n_top + n_height/2 + 1 - size_text.Height/2;
		Color c_back = color_back;
		Color c_text = color_text;
		// Selection replaces both colors; tracking changes only the text color and adds an
		// underline below.
		if (is_select) {
		    c_back = Color.FromKnownColor (KnownColor.Highlight);
		    c_text = Color.FromKnownColor (KnownColor.HighlightText);
		} else if (is_track) {
		    c_text = Color.FromKnownColor (KnownColor.HotTrack);
		}
		// color_base comes from the root's Paint call; a background equal to it is not filled.
		if (c_back != color_base) {
		    // if the background color is different from the base then paint it
		    Brush b = new SolidBrush (c_back);
		    g.FillRectangle (b, t_x, t_y, size_text.Width, size_text.Height);
		    b.Dispose();
		}
		// find out if we already have the font
		int fs = (int)(font_size * node_scale); // scale the font with the image
		FontStyle fx = FontStyle.Regular;
		if (font_bold) { fx |= FontStyle.Bold; }
		if (font_italic) { fx |= FontStyle.Italic; }
		if (font_under || is_track) { fx |= FontStyle.Underline; } // hot tracking always uses underlining
		if (font_strike) { fx |= FontStyle.Strikeout; }
		Font f = null;
		// the_fonts is created per Paint call by CtrlTreeRoot and disposed afterwards. Rows with
		// the same name, pixel size and style share one Font. Fonts are built in pixels, so Size
		// compares directly with fs.
		foreach (Font ff in the_fonts) {
		    if (string.Compare (ff.Name, font_name, true) == 0 && ff.Size == fs && ff.Style == fx) {
			f = ff;
			break;
		    }
		}
		if (f == null) {
		    f = new Font (font_name, fs, fx, GraphicsUnit.Pixel);
		    the_fonts.Add (f);
		}
		// draw the string
		Brush brush = new SolidBrush (Color.FromArgb((int)(c_text.A*alpha), c_text));
		g.DrawString (my_text, f, brush, t_x, t_y);
		brush.Dispose();
	    }
	    // mouse test - record this node for every row it covers
	    for (int i=0; i<n_height; i++) {
		int n_index = n_top + i;
		if (n_index >= 0 && n_index <= m.Length - 1) { m[n_index] = this; }
	    }
	}
	// Children are always passed on; the base loop stops at the first child whose top is at or
	// below the view's bottom.
	base.NodePaint (g, my_view, draw_style, show_lines, p_lines, color_base, the_fonts, m, n_tracked, n_selected);
    }
    #endregion Main Drawing Method

    #region Drawing Help Routines
    /// <summary>
    /// White fill, a 2-pixel grey shade on the inner bottom and right edges, then a black outline.
    /// Alpha fades the pens but not the fill.
    /// </summary>
    protected void DrawBox(Graphics g, Rectangle r, float alpha) {
        Brush b = new SolidBrush (Color.FromArgb(255, 255, 255));
        g.FillRectangle (b, r);
	b.Dispose();
	Pen p = new Pen (Color.FromArgb((int)(255.0f*alpha), 180, 180, 180), 2.0f);
	g.DrawLine (p, r.Left+1, r.Bottom-1, r.Right-1, r.Bottom-1);
	g.DrawLine (p, r.Right-1, r.Top+1, r.Right-1, r.Bottom-1);
	p.Dispose();
	p = new Pen (Color.FromArgb((int)(255.0f*alpha), 0, 0, 0));
	g.DrawRectangle (p, r);
	p.Dispose();
    }
    /// <summary>
    /// White-filled triangle with a grey outline, used for the collapsed door.
    /// </summary>
    protected void DrawPoly(Graphics g, Point[] p, float alpha) {
        Brush b = new SolidBrush (Color.FromArgb(255, 255, 255));
        g.FillPolygon (b, p);
	b.Dispose();
	Pen wp = new Pen (Color.FromArgb((int)(255.0f*alpha), 128, 128, 128));
	g.DrawPolygon (wp, p);
	wp.Dispose();
    }
    /// <summary>
    /// Solid black triangle, used for the expanded door.
    /// </summary>
    protected void FillPoly(Graphics g, Point[] p, float alpha) {
        Brush b = new SolidBrush (Color.FromArgb((int)(255.0f*alpha), 0, 0, 0));
        g.FillPolygon (b, p);
	b.Dispose();
    }
    #endregion Drawing Help Routines
}

}
