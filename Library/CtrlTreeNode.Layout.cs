using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace Library {
/**
 * CtrlTreeNode
 *   The layout half: measuring a node and placing it and its children
 */
public partial class CtrlTreeNode : CtrlTreeBase {
    #region Layout Methods
    /*-------------------------------------------------------------------
     * Private: measuring
     *-----------------------------------------------------------------*/
    private void Measure() {
	// measures text and image at the node scale, as NodePaint draws them
	int fs = Math.Max (1, (int)(font_size * node_scale));
	FontStyle fx = FontStyle.Regular;
	if (font_bold) { fx |= FontStyle.Bold; }
	if (font_italic) { fx |= FontStyle.Italic; }
	if (font_under) { fx |= FontStyle.Underline; }
	if (font_strike) { fx |= FontStyle.Strikeout; }
	Font f = new Font (font_name, fs, fx, GraphicsUnit.Pixel);
	Bitmap b = new Bitmap (1, 1);
	Graphics g = Graphics.FromImage (b);
	// An empty text still takes the height of a line, so an empty row keeps its size.
	if (my_text.Length > 0) {
	    SizeF s = g.MeasureString (my_text, f);
	    size_text = new Size ((int)Math.Ceiling (s.Width), (int)Math.Ceiling (s.Height));
	} else {
	    size_text = new Size (0, f.Height);
	}
	g.Dispose();
	b.Dispose();
	f.Dispose();
	if (my_image != null) {
	    size_image = new Size ((int)(my_image.Width * node_scale), (int)(my_image.Height * node_scale));
	} else {
	    size_image = Size.Empty;
	}
    }

    /*-------------------------------------------------------------------
     * Protected: layout
     *-----------------------------------------------------------------*/
    protected override Size NodeArea (Point my_pos, bool hide) {
	// Places this node's row at my_pos and its children below it, one indent to the right,
	// returning the size of the whole from my_pos. A hidden node, or any child of a closed or
	// hidden node, gets an empty area (it is not exposed) and takes no room.
	if (hide || !is_visible) {
	    my_area = Rectangle.Empty;
	    my_area_all = Rectangle.Empty;
	    base.NodeArea (my_pos, true);
	    return Size.Empty;
	}
	// Row: the indent holds the door and the connector, then the check box, then the image and
	// the text, which NodePaint draws against the right edge of the row.
	int lead = size_indent;
	if (check_box) { lead += 1 + size_check + 2; }
	// A tab lines the images and texts up at one column of the tree.
	if (size_tab > 0) { lead = Math.Max (lead, size_tab - my_pos.X); }
	int width = lead + size_text.Width;
	if (my_image != null) { width += size_image.Width + 1; }
	int height = Math.Max (size_text.Height, size_image.Height);
	if (check_box) { height = Math.Max (height, size_check); }
	if (the_nodes.Count > 0) { height = Math.Max (height, size_door); }
	// One pixel above and below, as NodePaint centres with a one pixel drop.
	height += 2;
	my_area = new Rectangle (my_pos, new Size (width, height));
	// Children: only an open node shows them.
	Point n_pos = new Point (my_pos.X + size_indent, my_pos.Y + height);
	Size n_size = base.NodeArea (n_pos, !is_expanded);
	Rectangle all = my_area;
	if (!n_size.IsEmpty) {
	    all = Rectangle.Union (all, new Rectangle (n_pos, n_size));
	}
	my_area_all = all;
	return new Size (all.Right - my_pos.X, all.Height);
    }
    #endregion Layout Methods
}

}
