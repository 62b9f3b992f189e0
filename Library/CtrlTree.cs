/*
 * A self-drawn tree control that holds a CtrlTreeRoot, lays it out, paints it into an off-screen
 * bitmap and maps mouse positions back to nodes. Node changes reach it through the root's
 * callbacks as Rebuild or Redraw. While the control is suspended, these callbacks only set dirty
 * flags. DisplayBuild lays out the tree and refits the scroll bars, and DisplayDraw repaints at
 * once. Tree_Paint fills VMap with one entry per view row, and TestMap uses it for hover and click
 * hit tests. Scrolling moves VPos, the offset of the view into the tree's full area, and the
 * tracked and selected nodes are checked again after each layout.
 */
using Library;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
namespace Library
{
public class CtrlTree: Control
{
//########
//## Constructor/Destructor
private VScrollBar ScrollV;
private HScrollBar ScrollH;
/// <summary>
/// Top of the node hierarchy; its Layout, Paint, AreaAll and size properties drive most of this
/// control's work.
/// </summary>
public CtrlTreeRoot Root;
/// <summary>
/// Scroll offset, the tree point shown at the view's top-left corner: client point (x, y) is tree
/// point (x + VPos.X, y + VPos.Y).
/// </summary>
private Point VPos;
/// <summary>
/// Visible tree area, the client size less the scroll bar width and height, set in ScrollResize.
/// </summary>
private Size VSize;
/// <summary>
/// Built anew by each unsuspended paint, with one entry per view row holding the node painted on
/// that row or null; TestMap reads it.
/// </summary>
private object[] VMap;
/// <summary>
/// Control font size at construction, the base against which font_scale is computed.
/// </summary>
private float font_size;
private float font_scale;

/// <summary>
/// While true, Rebuild and Redraw only set the dirty flags, paint shows only the back fills, and
/// mouse handling leaves the nodes alone.
/// </summary>
private bool suspended;
/// <summary>
/// Set by Rebuild and cleared by DisplayBuild once Root.Layout has run; dirty_draw works the same
/// way for DisplayDraw.
/// </summary>
private bool dirty_build;
private bool dirty_draw;

/// <summary>
/// Passed to Root.Paint; nothing in this control changes it from 0.
/// </summary>
private int draw_style;
private bool show_lines;
private Color color_back;
private Color color_line;
private Bitmap i_back_tile;
private Bitmap i_back_stretch;
private Bitmap i_fore_tile;
private Bitmap i_fore_stretch;

/// <summary>
/// Count of nested MouseLockOn calls; while it is above zero, the move, down and leave handlers
/// ignore the mouse.
/// </summary>
private int mouse_lock;
/// <summary>
/// Last pointer position, or -1 when the pointer is outside; Tree_MouseMove skips repeats of the
/// same point.
/// </summary>
private int x_mouse;
private int y_mouse;

/// <summary>
/// Tip window shown after hovering a node that has a tip; t_offset places it from the cursor, and
/// t_on and t_off are passed to its timer.
/// </summary>
private TipPopup t_popup;
private int t_offset;
private int t_on;
private int t_off;

private bool t_active;
/// <summary>
/// When true, the tracked node is passed to Root.Paint, and a change of tracked node repaints.
/// </summary>
private bool hot_tracking;
/// <summary>
/// When true, the selected node is not passed to Root.Paint, and selection changes cause no
/// repaint.
/// </summary>
private bool hide_select;

/// <summary>
/// Node under the pointer. It stays null over disabled nodes and over the indent area in front of a
/// node.
/// </summary>
private CtrlTreeNode n_tracked;
private CtrlTreeNode n_selected;

public CtrlTree()
      {
      // The tree draws itself, the scroll bars are its only children.
      this.TabStop = false;
      this.Paint += new PaintEventHandler(this.Tree_Paint);
      this.Resize += new EventHandler(this.Tree_Resize);
      this.DoubleClick += new EventHandler(this.Tree_DoubleClick);
      this.MouseMove += new MouseEventHandler(this.Tree_MouseMove);
      this.MouseDown += new MouseEventHandler(this.Tree_MouseDown);
      this.MouseLeave += new EventHandler(this.Tree_MouseLeave);
      this.MouseWheel += new MouseEventHandler(this.Tree_MouseWheel);
      this.FontChanged += new EventHandler(this.Tree_FontChanged);

      // Bars start hidden; ScrollResolve shows them once the laid-out tree exceeds the view.
      this.ScrollV = new VScrollBar();
      this.ScrollV.Visible = false;
      this.ScrollV.ValueChanged += new EventHandler(this.ScrollV_ValueChanged);
      this.ScrollH = new HScrollBar();
      this.ScrollH.Visible = false;
      this.ScrollH.ValueChanged += new EventHandler(this.ScrollH_ValueChanged);
      this.Controls.Add(this.ScrollV);
      this.Controls.Add(this.ScrollH);

      // The root hands the nodes' rebuild, redraw, door and check notices to this control.
      this.Root = new CtrlTreeRoot(this, new CtrlTreeRootAction(this.Rebuild), new CtrlTreeRootAction(this.Redraw), new CtrlTreeRootNotify(this.NewDoor), new CtrlTreeRootNotify(this.NewCheck));
      this.VPos = Point.Empty;
      this.VSize = Size.Empty;
      this.VMap = null;
      // Node fonts are scaled by this control's font against the size it starts with.
      this.font_size = this.Font.Size;
      this.font_scale = 1.0f;

      this.suspended = false;
      // Both flags start dirty so that the first Resume, Rebuild or node access lays the tree out
      // and paints it.
      this.dirty_build = true;
      this.dirty_draw = true;

      this.draw_style = 0;
      this.show_lines = true;
      this.color_back = SystemColors.Window;
      this.color_line = SystemColors.GrayText;
      this.i_back_tile = null;
      this.i_back_stretch = null;
      this.i_fore_tile = null;
      this.i_fore_stretch = null;

      this.mouse_lock = 0;
      this.x_mouse = -1;
      this.y_mouse = -1;

      // The tip is placed 24 px right and below the cursor, as in the ledger.
      this.t_popup = new TipPopup();
      this.t_offset = 24;
      this.t_on = 10;
      this.t_off = 200;

      this.t_active = false;
      this.hot_tracking = false;
      this.hide_select = false;

      this.n_tracked = null;
      this.n_selected = null;
      }

//########
//## Draw Access
public int DrawStyle
      {get
         {
         return draw_style;
         }
      }

/// <summary>
/// Each drawing setter stores its value and calls Redraw, which repaints at once unless the control
/// is suspended.
/// </summary>
public bool ShowLines
      {get
         {
         return show_lines;
         }
      set
         {
         show_lines = value;
         Redraw();
         }
      }

public Color ColorOfBack
      {get
         {
         return color_back;
         }
      set
         {
         color_back = value;
         Redraw();
         }
      }

public Color ColorOfLine
      {get
         {
         return color_line;
         }
      set
         {
         color_line = value;
         Redraw();
         }
      }

public Bitmap ImageBackTile
      {get
         {
         return i_back_tile;
         }
      set
         {
         i_back_tile = value;
         Redraw();
         }
      }

public Bitmap ImageBackStretch
      {get
         {
         return i_back_stretch;
         }
      set
         {
         i_back_stretch = value;
         Redraw();
         }
      }

public Bitmap ImageForeTile
      {get
         {
         return i_fore_tile;
         }
      set
         {
         i_fore_tile = value;
         Redraw();
         }
      }

public Bitmap ImageForeStretch
      {get
         {
         return i_fore_stretch;
         }
      set
         {
         i_fore_stretch = value;
         Redraw();
         }
      }

//########
//## Tip Access
public bool TipActive
      {get
         {
         return t_active;
         }
      // Hides any tip that was showing while tips were on; while false, ResolveTip shows none.
      set
         {
         if (t_active)
            t_popup.DisplayOff();
         t_active = value;
         }
      }

//########
//## Node Access
public bool HotTracking
      {get
         {
         return hot_tracking;
         }
      set
         {
         hot_tracking = value;
         Redraw();
         }
      }

public bool HideSelect
      {get
         {
         return hide_select;
         }
      set
         {
         hide_select = value;
         Redraw();
         }
      }

public CtrlTreeNode NodeTracked
      {get
         {
         return n_tracked;
         }
      // Checks that the node belongs to this control and is enabled, lays the tree out, exposes
      // the node, then tracks it and raises TreeNodeTrack. Null only clears tracking, and setting
      // the current node does nothing.
      set
         {
         CtrlTreeNode n = value;
         if (!object.ReferenceEquals(n_tracked, n))
            {
            if (n != null)
               {
               if (!object.ReferenceEquals(this, n.Owner))
                  throw new Exception("CtrlTree - Node \"" + n.MyText + "\" not owned by this control");
               if (!n.IsEnabled)
                  throw new Exception("CtrlTree - Node \"" + n.MyText + "\" not enabled");
               // DisplayBuild ignores suspension, so the layout is current before Expose and again
               // after it.
               DisplayBuild();
               n.Expose();
               DisplayBuild();
               }
            DoTrack(n);
            }
         }
      }

public CtrlTreeNode NodeSelected
      {get
         {
         return n_selected;
         }
      // Same checks and layout steps as NodeTracked, ending in DoSelect and TreeNodeSelect.
      set
         {
         CtrlTreeNode n = value;
         if (!object.ReferenceEquals(n_selected, n))
            {
            if (n != null)
               {
               if (!object.ReferenceEquals(this, n.Owner))
                  throw new Exception("CtrlTree - Node \"" + n.MyText + "\" not owned by this control");
               if (!n.IsEnabled)
                  throw new Exception("CtrlTree - Node \"" + n.MyText + "\" not enabled");
               DisplayBuild();
               n.Expose();
               DisplayBuild();
               }
            DoSelect(n);
            }
         }
      }

//########
//## Access
public void Suspend()
      {
      suspended = true;
      }

/// <summary>
/// Runs the layout and paint that were put off, each only if its flag is set.
/// </summary>
public void Resume()
      {
      suspended = false;
      DisplayBuild();
      DisplayDraw();
      }

/// <summary>
/// Locks nest: only the first lock clears the pointer state and tracking, and only the MouseLockOff
/// that brings the count back to zero rereads the pointer through MouseRefresh.
/// </summary>
public void MouseLockOn()
      {
      if (mouse_lock == 0)
         MouseOff();
      mouse_lock++;
      }

public void MouseLockOff()
      {
      mouse_lock--;
      if (mouse_lock == 0)
         MouseRefresh();
      }

/// <summary>
/// Rereads the cursor; a point outside the client area or over a scroll bar counts as leaving the
/// tree.
/// </summary>
public void MouseRefresh()
      {
      bool r = false;
      // test inside borders
      Point p = PointToClient(Cursor.Position);
      if (ClientRectangle.Contains(p))
         if (GetChildAtPoint(p) == null)
            r = true;
      if (r)
         MouseOn(p.X, p.Y);
      else
         MouseOff();
      }

/// <summary>
/// Takes client coordinates and returns the node on that row whose area holds the point, or null,
/// with no enabled or indent filter. On return, x and y are tree coordinates; with VPos (0, 40),
/// client (10, 5) becomes (10, 45).
/// </summary>
public CtrlTreeNode HitTest(ref int x, ref int y)
      {
      CtrlTreeNode n = TestMap(x, y);
      x = x + VPos.X;
      y = y + VPos.Y;
      return n;
      }

public void BringIntoView(CtrlTreeNode n)
      {
      // Scrolls the least distance that shows the node's own area. Unlike the node setters, it
      // accepts disabled nodes.
      if (n != null)
         {
         if (!object.ReferenceEquals(this, n.Owner))
            throw new Exception("CtrlTree - Node \"" + n.MyText + "\" not owned by this control");
         DisplayBuild();
         n.Expose();
         DisplayBuild();
         ViewArea(n.Area);
         }
      }

public void BringIntoViewAll(CtrlTreeNode n)
      {
      // Same as BringIntoView but brings n.AreaAll into view instead of n.Area.
      if (n != null)
         {
         if (!object.ReferenceEquals(this, n.Owner))
            throw new Exception("CtrlTree - Node \"" + n.MyText + "\" not owned by this control");
         DisplayBuild();
         n.Expose();
         DisplayBuild();
         ViewArea(n.AreaAll);
         }
      }
      
public void BringIntoViewY(CtrlTreeNode n)
      {
      // Same steps, but scrolls only vertically.
      if (n != null)
         {
         if (!object.ReferenceEquals(this, n.Owner))
            throw new Exception("CtrlTree - Node \"" + n.MyText + "\" not owned by this control");
         DisplayBuild();
         n.Expose();
         DisplayBuild();
         ViewY(n.Area);
         }
      }

public void ClickNode(CtrlTreeNode n, int x, int y, MouseButtons b)
      {
      // Acts as a click at offset (x, y) inside n. It scrolls that point into view, tracks and
      // selects the node, paints, and raises TreeNodeClick with the node rectangle in client
      // coordinates. Unlike MouseClick, it never toggles expansion or the check box.
      if (n != null)
         {
         if (!object.ReferenceEquals(this, n.Owner))
            throw new Exception("CtrlTree - Node \"" + n.MyText + "\" not owned by this control");
         if (!n.IsEnabled)
            throw new Exception("CtrlTree - Node \"" + n.MyText + "\" not enabled");

         DisplayBuild();
         n.Expose();
         DisplayBuild();
         // A 1x1 rectangle makes ViewArea scroll just enough to show the clicked point.
         ViewArea(new Rectangle(n.Area.X + x, n.Area.Y + y, 1, 1));
         if (!object.ReferenceEquals(n_tracked, n))
            DoTrack(n);
         if (!object.ReferenceEquals(n_selected, n))
            DoSelect(n);
         // Flushes any pending repaint before the click event is raised.
         DisplayDraw();

         if (on_node_click != null)
            {
            Rectangle r = n.Area;
            // Shifted by the scroll offset so the rectangle is in client coordinates.
            r.Offset(-VPos.X, -VPos.Y);
            Point p = new Point(x, y);
            on_node_click(n, r, p, b);
            }
         }
      }

//########
//## Events
private EventTreeNodeTrack on_node_track;
/// <summary>
/// Each event's add and remove lock the instance while combining delegates; TreeScrolled is raised
/// after a scroll bar value change or a non-empty resize.
/// </summary>
public event EventTreeNodeTrack TreeNodeTrack
      {[MethodImpl(MethodImplOptions.Synchronized)]
      add
         {
         on_node_track = (EventTreeNodeTrack)Delegate.Combine(on_node_track, value);
         }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
         {
         on_node_track = (EventTreeNodeTrack)Delegate.Remove(on_node_track, value);
         }
      }
      
private EventTreeNodeSelect on_node_select;
public event EventTreeNodeSelect TreeNodeSelect
      {[MethodImpl(MethodImplOptions.Synchronized)]
      add
         {
         on_node_select = (EventTreeNodeSelect)Delegate.Combine(on_node_select, value);
         }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
         {
         on_node_select = (EventTreeNodeSelect)Delegate.Remove(on_node_select, value);
         }
      }
      
private EventTreeNodeClick on_node_click;
public event EventTreeNodeClick TreeNodeClick
      {[MethodImpl(MethodImplOptions.Synchronized)]
      add
         {
         on_node_click = (EventTreeNodeClick)Delegate.Combine(on_node_click, value);
         }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
         {
         on_node_click = (EventTreeNodeClick)Delegate.Remove(on_node_click, value);
         }
      }
      
private EventTreeNodeDoor on_node_door;
public event EventTreeNodeDoor TreeNodeDoor
      {[MethodImpl(MethodImplOptions.Synchronized)]
      add
         {
         on_node_door = (EventTreeNodeDoor)Delegate.Combine(on_node_door, value);
         }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
         {
         on_node_door = (EventTreeNodeDoor)Delegate.Remove(on_node_door, value);
         }
      }
      
private EventTreeNodeCheck on_node_check;
public event EventTreeNodeCheck TreeNodeCheck
      {[MethodImpl(MethodImplOptions.Synchronized)]
      add
         {
         on_node_check = (EventTreeNodeCheck)Delegate.Combine(on_node_check, value);
         }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
         {
         on_node_check = (EventTreeNodeCheck)Delegate.Remove(on_node_check, value);
         }
      }
      
private EventTreeScrolled on_scrolled;
public event EventTreeScrolled TreeScrolled
      {[MethodImpl(MethodImplOptions.Synchronized)]
      add
         {
         on_scrolled = (EventTreeScrolled)Delegate.Combine(on_scrolled, value);
         }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
         {
         on_scrolled = (EventTreeScrolled)Delegate.Remove(on_scrolled, value);
         }
      }
      
//########
//## Overrides
protected override void OnPaintBackground(PaintEventArgs pevent)
      {
      // do nothing
      }
      
//########
//## Event Handlers
private void Tree_Paint(object sender, PaintEventArgs e)
      {
      // create output image
      int width = this.ClientSize.Width;
      int height = this.ClientSize.Height;
      // Nothing to draw at size 0 (Mono paints even then), nor without a tree area.
      if (width <= 0 || height <= 0 || this.VSize.Width <= 0 || this.VSize.Height <= 0)
         return;
      // Everything is composed off screen and copied to the screen in one call at the end.
      Bitmap output_bitmap = new Bitmap(width, height);
      Graphics output_graph = Graphics.FromImage(output_bitmap);

      // put back area
      Brush b0 = new SolidBrush(this.BackColor);
      // BackColor covers the whole client, including the corner beneath the scroll bars;
      // color_back then covers just the tree view.
      output_graph.FillRectangle(b0, 0, 0, width, height);
      b0.Dispose();
      Brush b1 = new SolidBrush(this.color_back);
      output_graph.FillRectangle(b1, 0, 0, this.VSize.Width, this.VSize.Height);
      b1.Dispose();

      // While suspended, only the two fills above appear.
      if (!suspended)
         {
         // create temporary image
         Bitmap temp_bitmap = new Bitmap(this.VSize.Width, this.VSize.Height);
         Graphics temp_graph = Graphics.FromImage(temp_bitmap);
         
         // put back image
         if (this.i_back_tile != null) this.DrawTile(temp_graph, this.VSize, this.i_back_tile);
         // Layer order is tiled then stretched background, then the tree, then tiled then
         // stretched foreground.
         if (this.i_back_stretch != null) this.DrawStretch(temp_graph, this.VSize, this.i_back_stretch);

         // determine tracked node
         CtrlTreeNode tracker = null;
         // Root.Paint receives null here when hot tracking is off, and null for the selection when
         // it is hidden.
         if (this.hot_tracking == true) tracker = this.n_tracked;

         // determine selected node
         CtrlTreeNode selector = null;
         if (this.hide_select == false) selector = this.n_selected;

         // put tree image
         this.VMap = new object[this.VSize.Height];
         // Root.Paint draws the part of the tree at VPos within VSize and records each row's node
         // in the new VMap, so hit tests follow the last painted layout.
         Bitmap tree_bitmap = this.Root.Paint(this.VPos, this.VSize, this.draw_style, this.show_lines, this.color_back, this.color_line, this.VMap, tracker, selector);
         temp_graph.DrawImage(tree_bitmap, 0, 0);
         tree_bitmap.Dispose();

         // put fore image
         if (this.i_fore_tile != null) this.DrawTile(temp_graph, this.VSize, this.i_fore_tile);
         if (this.i_fore_stretch != null) this.DrawStretch(temp_graph, this.VSize, this.i_fore_stretch);
         
         // clean up temp image
         temp_graph.Dispose();

         // set enabled state
         ColorMatrix m = new ColorMatrix();
         // Identity matrix except alpha, so a disabled control shows at half opacity over the back
         // fill.
         m.Matrix00 = 1.0f;
         m.Matrix11 = 1.0f;
         m.Matrix22 = 1.0f;
         if (this.Enabled == true)
            m.Matrix33 = 1.0f;
         else
            m.Matrix33 = 0.5f;
         m.Matrix44 = 1.0f;
         ImageAttributes a = new ImageAttributes();
         a.SetColorMatrix(m, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

         // put big image on small image
         output_graph.DrawImage(temp_bitmap, new Rectangle(0, 0, this.VSize.Width, this.VSize.Height), 0, 0, this.VSize.Width, this.VSize.Height, GraphicsUnit.Pixel, a);
         temp_bitmap.Dispose();
         }
         
      // clean up output image
      output_graph.Dispose();

      // put small image on screen
      e.Graphics.DrawImage(output_bitmap, 0, 0);
      output_bitmap.Dispose();
      }

private void Tree_Resize(object sender, EventArgs e)
      {
      // Zero-size resizes are skipped, so the bar bounds and VSize keep their last values.
      if (this.ClientSize.Width == 0) return;
      if (this.ClientSize.Height == 0) return;

      // Repositions the bars, which resets VSize and the scroll ranges, then repaints.
      ScrollResize();
      Redraw();
      if (on_scrolled != null)
         on_scrolled();
      }

private void Tree_DoubleClick(object sender, EventArgs e)
      {
      t_popup.DisplayOff();
      }

private void Tree_MouseMove(object sender, MouseEventArgs e)
      {
      // Only real moves reach MouseOn; the same point twice is ignored.
      if (mouse_lock == 0)
         if (x_mouse != e.X || y_mouse != e.Y)
            MouseOn(e.X, e.Y);
      }

private void Tree_MouseDown(object sender, MouseEventArgs e)
      {
      if (mouse_lock == 0)
         {
         // The click is handled before focus is taken, and focus is what enables wheel scrolling.
         MouseClick(e.X, e.Y, e.Button);
         if (!this.Focused) this.Focus();
         }
      }

private void Tree_MouseLeave(object sender, EventArgs e)
      {
      if (mouse_lock == 0)
         MouseOff();
      }

private void Tree_MouseWheel(object sender, MouseEventArgs e)
      {
      // Works only while the control is focused and the vertical bar is visible.
      if (this.Focused && this.ScrollV.Visible)
         {
         // Example: one notch up (Delta 120) with 3 wheel lines gives m = 3 and d = 24, so the
         // value drops by 24 px. A Delta of 30 gives m = 0 and no scroll.
         int m = e.Delta * SystemInformation.MouseWheelScrollLines / 120;
         if (m != 0)
            {
            int d = m * 8;
            int n = this.ScrollV.Value - d;
            Size s =  this.Root.AreaAll.Size;
            if (n < 0)
               n = 0;
            // The value is kept between 0 and the tree height less the bar height; setting it
            // scrolls through ScrollV_ValueChanged.
            if (n > s.Height - this.ScrollV.Size.Height)
               n = s.Height - this.ScrollV.Size.Height;
            if (this.ScrollV.Value != n)
               this.ScrollV.Value = n;
            }
         }
      }

private void Tree_FontChanged(object sender, EventArgs e)
      {
      // New size over construction size, clamped to 0.1 through 10; a font going from 8.25 to 16.5
      // gives 2. The same factor also goes into each tip's markup.
      font_scale = Math.Max(Math.Min(this.Font.Size / this.font_size, 10.0f), 0.1f);
      Root.Scale(font_scale);
      }

private void ScrollV_ValueChanged(object sender, EventArgs e)
      {
      // The bars' values are copied into VPos here; ViewX, ViewY and the wheel set the bar, which
      // ends here to repaint and raise TreeScrolled.
      VPos.Y = ScrollV.Value;
      Redraw();
      if (on_scrolled != null)
         on_scrolled();
      }

private void ScrollH_ValueChanged(object sender, EventArgs e)
      {
      VPos.X = ScrollH.Value;
      Redraw();
      if (on_scrolled != null)
         on_scrolled();
      }

//########################
//## Private
//## Control
private void Rebuild()
      {
      // Root callback for structural changes: marks layout and paint dirty and, unless suspended,
      // lays out and paints at once.
      dirty_build = true;
      dirty_draw = true;
      if (!suspended)
         {
         DisplayBuild();
         DisplayDraw();
         }
      }

private void Redraw()
      {
      // Path for appearance-only changes, used by the root and by the property setters.
      dirty_draw = true;
      if (!suspended)
         {
         DisplayDraw();
         }
      }

//## Nodes
private void NewDoor(CtrlTreeNode n)
      {
      // Root callbacks for a node's door or check change, passed on to TreeNodeDoor and
      // TreeNodeCheck when handled.
      if (on_node_door != null)
         on_node_door(n);
      }

private void NewCheck(CtrlTreeNode n)
      {
      if (on_node_check != null)
         on_node_check(n);
      }

//## Support
private void DrawTile(Graphics the_graphics, Size the_size, Bitmap the_bitmap)
      {
      // Tiles from the top-left corner, left to right then row by row. It wraps once x passes the
      // width and stops once y passes the height, and the target bitmap clips tiles past the edge.
      int x = 0;
      int y = 0;
      bool d = false;
      do
         {
         the_graphics.DrawImage(the_bitmap, x, y);
         x = x + the_bitmap.Width;
         if (x > the_size.Width)
            {
            x = 0;
            y = y + the_bitmap.Height;
            if (y > the_size.Height)
               {
               d = true;
               }
            }
         } while (!d);
      }

private void DrawStretch(Graphics the_graphics, Size the_size, Bitmap the_bitmap)
      {
      // Fits the bitmap inside the area with its aspect ratio kept, then centres it. Example: area
      // 200x100 (ratio 2) and bitmap 50x50 (ratio 1); the height limits, so it is drawn 100x100 at
      // (50, 0).
      float area_ratio = (float)the_size.Width / (float)the_size.Height;
      float bitmap_ratio = (float)the_bitmap.Width / (float)the_bitmap.Height;
      
      int d_width;
      int d_height;
      if (bitmap_ratio > area_ratio)
         {
         d_width = the_size.Width;
         d_height = (int)(the_size.Width / bitmap_ratio);
         }
      else
         {
         d_width = (int)(the_size.Height * bitmap_ratio);
         d_height = the_size.Height;
         }
      
      int d_x = (the_size.Width - d_width) / 2;
      int d_y = (the_size.Height - d_height) / 2;

      the_graphics.DrawImage(the_bitmap, new Rectangle(d_x, d_y, d_width, d_height));
      }
      
private void ViewArea(Rectangle a)
      {
      // Vertical first, then horizontal; each scrolls the smallest amount that shows the
      // rectangle.
      ViewY(a);
      ViewX(a);
      }

private void ViewX(Rectangle a)
      {
      // First scrolls right just enough to show the right edge, then back if the left edge is
      // hidden, so an area wider than the view shows its left part. Setting ScrollH.Value repaints
      // through ScrollH_ValueChanged.
      if (VPos.X < a.Right - VSize.Width)
         VPos.X = a.Right - VSize.Width;
      if (VPos.X > a.Left)
         VPos.X = a.Left;
      if (ScrollH.Value != VPos.X)
         ScrollH.Value = VPos.X;
      }

private void ViewY(Rectangle a)
      {
      // Example: view height 100, VPos.Y 0, area Top 150 and Bottom 170. The first test sets
      // VPos.Y to 70 and the second keeps it, so the area sits at the bottom edge.
      if (VPos.Y < a.Bottom - VSize.Height)
         VPos.Y = a.Bottom - VSize.Height;
      if (VPos.Y > a.Top)
         VPos.Y = a.Top;
      if (ScrollV.Value != VPos.Y)
         ScrollV.Value = VPos.Y;
      }

//########################
//## Private
//## Mouse
private void MouseOn(int x, int y)
      {
      // Hides the tip and finds the node on the pointer's row. The node is dropped if disabled or
      // if the pointer is in the indent area before its content; the result is tracked and the tip
      // restarted.
      x_mouse = x;
      y_mouse = y;
      t_popup.DisplayOff();

      if (!suspended)
         {
         CtrlTreeNode n = this.TestMap(x, y);
         if (n != null)
            {
            int i = Root.SizeOfIndent;
            // Example: indent 16, node area X 32, VPos.X 0 and pointer x 40 give o = 8, which is
            // below 16, so no node is tracked.
            int o = x + VPos.X - n.Area.X;
            if (!n.IsEnabled)
               n = null;
            else if (o < i)
               n = null;
            }

         if (!object.ReferenceEquals(n_tracked, n))
            DoTrack(n);

         ResolveTip();
         }
      }
      
private void MouseOff()
      {
      // Clears the pointer position and hides the tip; tracking is cleared only when not
      // suspended.
      x_mouse = -1;
      y_mouse = -1;
      t_popup.DisplayOff();
      
      if (!suspended)
         if (n_tracked != null)
            DoTrack(null);
      }

private void MouseClick(int x, int y, MouseButtons b)
      {
      // Steps in order: toggle expansion if the door box was hit, filter as MouseOn does, track,
      // scroll to and select, toggle the check box if hit, raise TreeNodeClick, restart the tip.
      x_mouse = x;
      y_mouse = y;
      t_popup.DisplayOff();

      if (!suspended)
         {
         CtrlTreeNode n = this.TestMap(x, y);

         if (n != null)
            {
            int i = Root.SizeOfIndent;
            int g = Root.SizeOfDoor;
            int o = x + VPos.X - n.Area.X;
            int p = y + VPos.Y - n.Area.Y;
            if (n.NodeCount > 0)
               {
               const int q = 2;
               // The door box sits 2 px in, is g px wide and is centred vertically. Example: area
               // height 20 and door 9 give r = 10 + 1 - 4 = 7, so the box spans x 2 to 11 and y 7
               // to 16 inside the node.
               int r = n.Area.Height / 2 + 1 - g / 2;
               if (o >= q && o <= q + g)
                  if (p >= r && p <= r + g)
                     {
                     // Expansion toggles before the enabled check, so it works on disabled nodes
                     // too; opening a node scrolls to show its AreaAll.
                     n.IsExpanded = !n.IsExpanded;
                     if (n.IsExpanded)
                        ViewArea(n.AreaAll);
                     }
               }
            if (!n.IsEnabled)
               n = null;
            else if (o < i)
               n = null;
            }

         if (!object.ReferenceEquals(n_tracked, n))
            DoTrack(n);

         if (n != null)
            {
            int i = Root.SizeOfIndent;
            int c = Root.SizeOfCheck;
            int o = x + VPos.X - n.Area.X;
            int p = y + VPos.Y - n.Area.Y;
            ViewArea(n.Area);
            if (!object.ReferenceEquals(n_selected, n))
               DoSelect(n);
            if (b == MouseButtons.Left && n.CheckBox)
               {
               // The check box starts one pixel past the indent and is centred vertically in the
               // same way as the door box; only a left click toggles it.
               int s = i + 1;
               int t = n.Area.Height / 2 + 1 - c / 2;
               if (o >= s && o <= s + c)
                  if (p >= t && p <= t + c)
                     n.IsChecked = !n.IsChecked;
               }
            if (on_node_click != null)
               {
               Rectangle r = n.Area;
               r.Offset(-VPos.X, -VPos.Y);
               // The point passed is the click offset inside the node, not a client position.
               Point p_ = new Point(o, p);
               on_node_click(n, r, p_, b);
               }
            }
            
         ResolveTip();
         }
      }

private CtrlTreeNode TestMap(int x, int y)
      {
      // Returns the node recorded for row y only if its area holds the point in tree coordinates,
      // so blank space beside a node gives null. Rows outside the map, or having no map before the
      // first paint, also give null.
      CtrlTreeNode m = null;
      if (VMap != null)
         if (y >= 0 && y <= VMap.Length - 1)
            {
            CtrlTreeNode m_ = (CtrlTreeNode)VMap[y];
            if (m_ != null)
               if (m_.Area.Contains(x + VPos.X, y + VPos.Y))
                  m = m_;
            }
      return m;
      }

private void ResolveTip()
      {
      // Shows a tip only when tips are on, a node is tracked and its MyTip is not empty. The text
      // gets scale and font markup prefixed and is shown at the cursor plus t_offset, using t_on
      // and t_off.
      if (t_active)
         if (n_tracked != null)
            {
            string v = n_tracked.MyTip;
            if (v.Length > 0)
               {
               v = 
                  "~Scale," +
                  font_scale.ToString().Replace(",", "_,") +
                  "~~Font," +
                  n_tracked.FontName + "," +
                  n_tracked.FontSize.ToString() + ",false,false,false~" +
                  v;
               t_popup.DisplayTimer(true, (Form)TopLevelControl, v, Cursor.Position.X + t_offset, Cursor.Position.Y + t_offset, t_on, t_off);
               }
            }
      }

private void DoTrack(CtrlTreeNode n)
      {
      // Each caller sets a different node than the current one. A repaint happens only when hot
      // tracking is on, and TreeNodeTrack is raised for null too.
      n_tracked = n;
      if (hot_tracking)
         Redraw();
      if (on_node_track != null)
         on_node_track(n);
      }
      
private void DoSelect(CtrlTreeNode n)
      {
      // Same pattern as DoTrack: the repaint happens only when the selection is drawn, and
      // TreeNodeSelect is raised for null too.
      n_selected = n;
      if (!hide_select)
         Redraw();
      if (on_node_select != null)
         on_node_select(n);
      }
      
//########################
//## Private
//## Display
private void DisplayBuild()
      {
      // Lays out only when dirty and refits the scroll ranges to the new AreaAll. Afterwards, a
      // tracked or selected node that is no longer owned, exposed or enabled is dropped, and its
      // event is raised with null.
      if (dirty_build)
         {
         dirty_build = false;

         Root.Layout();
         ScrollResolve();

         // test if tracked node is still valid
         if (n_tracked != null)
            if (!object.ReferenceEquals(this, n_tracked.Owner) || !n_tracked.IsExposed || !n_tracked.IsEnabled)
               DoTrack(null);
         // test if selected node is still valid
         if (n_selected != null)
            if (!object.ReferenceEquals(this, n_selected.Owner) || !n_selected.IsExposed || !n_selected.IsEnabled)
               DoSelect(null);
         }
      }
      
private void DisplayDraw()
      {
      if (dirty_draw)
         {
         // Hides the tip, then Invalidate followed by Update makes the paint happen before
         // returning rather than on a later message.
         dirty_draw = false;
         t_popup.DisplayOff();
         this.Invalidate(false);
         this.Update();
         }
      }

//########################
//## Private
//## Scroll Bars
private void ScrollResize()
      {
      // Places the vertical bar on the right and the horizontal bar at the bottom, each stopping
      // short of the other, and takes VSize from them whether or not they are shown. Example:
      // client 300x200 with 17 px bars gives VSize 283x183.
      int wv = SystemInformation.VerticalScrollBarWidth;
      int wh = SystemInformation.HorizontalScrollBarHeight;
      ScrollV.SetBounds(this.ClientSize.Width - wv, 0, wv, this.ClientSize.Height - wh);
      ScrollH.SetBounds(0, this.ClientSize.Height - wh, this.ClientSize.Width - wv, wh);
      VSize.Width = ScrollH.Size.Width;
      VSize.Height = ScrollV.Size.Height;
      ScrollResolve();
      }

private void ScrollResolve()
      {
      Size z = Root.AreaAll.Size;

      if (z.Height > ScrollV.Size.Height)
         {
         // vertical scrolling mode
         int height = z.Height - ScrollV.Size.Height;
         // Keeps the offset within the largest scroll; a tree height of 500 in a 200 px view
         // allows 300.
         if (VPos.Y > height)
            VPos.Y = height;
         // When the range grows, Maximum is raised before Value is set; when it shrinks, the
         // already clamped Value is set first. Value therefore stays within Minimum..Maximum,
         // which ScrollBar enforces with an exception.
         if (ScrollV.Maximum < z.Height - 1)
            {
            ScrollV.Minimum = 0;
            ScrollV.Maximum = z.Height - 1;
            ScrollV.Value = VPos.Y;
            }
         else
            {
            ScrollV.Value = VPos.Y;
            ScrollV.Minimum = 0;
            ScrollV.Maximum = z.Height - 1;
            }
         ScrollV.SmallChange = 16;
         // With LargeChange equal to the view size, the highest reachable value is Maximum -
         // LargeChange + 1; in the example that is 499 - 200 + 1 = 300, matching the clamp.
         ScrollV.LargeChange = ScrollV.Size.Height;
         // In the designer the bar is disabled rather than hidden, so it stays visible.
         if (this.DesignMode)
            ScrollV.Enabled = true;
         else
            ScrollV.Visible = true;
         }
      else
         {
         // no vertical scrolling mode
         if (VPos.Y > 0)
            VPos.Y = 0;
         if (this.DesignMode)
            ScrollV.Enabled = false;
         else
            ScrollV.Visible = false;
         ScrollV.Value = 0;
         ScrollV.Minimum = 0;
         ScrollV.Maximum = 0;
         }

      // Horizontal handling mirrors the vertical case, using widths.
      if (z.Width > ScrollH.Size.Width)
         {
         // horizontal scrolling mode
         int width = z.Width - ScrollH.Size.Width;
         if (VPos.X > width)
            VPos.X = width;
         if (ScrollH.Maximum < z.Width - 1)
            {
            ScrollH.Minimum = 0;
            ScrollH.Maximum = z.Width - 1;
            ScrollH.Value = VPos.X;
            }
         else
            {
            ScrollH.Value = VPos.X;
            ScrollH.Minimum = 0;
            ScrollH.Maximum = z.Width - 1;
            }
         ScrollH.SmallChange = 16;
         ScrollH.LargeChange = ScrollH.Size.Width;
         if (this.DesignMode)
            ScrollH.Enabled = true;
         else
            ScrollH.Visible = true;
         }
      else
         {
         // no horizontal scrolling mode
         if (VPos.X > 0)
            VPos.X = 0;
         if (this.DesignMode)
            ScrollH.Enabled = false;
         else
            ScrollH.Visible = false;
         ScrollH.Value = 0;
         ScrollH.Minimum = 0;
         ScrollH.Maximum = 0;
         }
      }

} // end CtrlTree

} // end namespace
