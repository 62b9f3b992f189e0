using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Library
{
  // Control ledger
  public partial class CtrlLedger : Control
  {
    // Components
    private System.Windows.Forms.Timer TimerAnim;
    private System.Windows.Forms.VScrollBar ScrollV;
    private System.Windows.Forms.HScrollBar ScrollH;
    private SmoothWheel    MyWheel;
    private SmoothScroll   MyScroll;
    // Tracking
    private int         x_mouse;
    private int         y_mouse;
    private int         x_cell;
    private int         y_cell;
    private Rectangle   r_cell;
    private Point       p_cell;
    // Tip
    private TipPopup    t_popup;
    private int         t_offset;
    private int         t_on;
    private int         t_off;
    private bool        t_active;
    // Highlight tracking
    private int         x_track;
    private int         y_track;
    private Rectangle   r_track;
    private Point       p_track;
    private bool        track;
    // Event tracking
    private int         x_event;
    private int         y_event;
    private Rectangle   r_event;
    private Point       p_event;
    // Default cell size
    private int         x_size;
    private int         y_size;
    // Font table
    private ArrayList   flist;
    // Brush table
    private ArrayList   blist;
    // Public properties
    public  string      FontName;
    public  int         FontSize;
    public  bool        FontBold;
    public  bool        FontUnder;
    public  bool        FontItalic;
    public  bool        FontStrike;
    public  Color       ColorOfBack;
    public  Color       ColorOfText;
    // Public properties
    private int         x_align;
    private int         y_align;
    private bool        effects;
    private LedgerGridLines  grid_lines;
    private LedgerAutoSelect auto_sel;
    private int         sel_x;
    private int         sel_y;
    // Internal
    private bool        suspended;
    private bool        scroll_v;
    private bool        scroll_h;
    private int         hsize;
    private int         fsize;
    private int         x_index;
    private int         y_index;
    private Size        gsize;
    private object[,]   gcell;
    private int         xpel;
    private PixelSize      ypel;
    // Events
    private EventLedgerCellOver      cellOver;
    private EventLedgerCellClick     cellClick;
    private EventLedgerLinkClick     linkClick;
    private EventLedgerCheckChange   checkChange;
    private EventLedgerSelectChange  selectChange;
    private EventLedgerScrolled      scrolled;

    // Constructor
    public CtrlLedger()
    {
      // Set properties
      this.TabStop = false;
      // Add paint event handler
      this.Paint += new PaintEventHandler(this.Ledger_Paint);
      // Add resize event handler
      this.Resize += new EventHandler(this.Ledger_Resize);
      // Add double click event handler
      this.DoubleClick += new EventHandler(this.Ledger_DoubleClick);
      // Add mouse move event handler
      this.MouseMove += new MouseEventHandler(this.Ledger_MouseMove);
      // Add mouse down event handler
      this.MouseDown += new MouseEventHandler(this.Ledger_MouseDown);
      // Add mouse leave event handler
      this.MouseLeave += new EventHandler(this.Ledger_MouseLeave);
      // Add mouse wheel event handler
      this.MouseWheel += new MouseEventHandler(this.Ledger_MouseWheel);
      // Add EnabledChanged event handler
      this.EnabledChanged += new EventHandler(this.Ledger_EnabledChanged);
      // Create timer
      this.TimerAnim = new Timer();
      // The 50 ms timer interval sets the frame rate for both the smooth scroll and wheel
      // animations.
      this.TimerAnim.Interval = 50;
      // Add tick event handler
      this.TimerAnim.Tick += new EventHandler(this.TimerAnim_Tick);
      // Create scrollbars
      this.ScrollV = new VScrollBar();
      this.ScrollV.ValueChanged += new EventHandler(ScrollV_ValueChanged);
      this.ScrollH = new HScrollBar();
      this.ScrollH.ValueChanged += new EventHandler(ScrollH_ValueChanged);
      // Add scrollbars to control
      this.Controls.Add(this.ScrollV);
      this.Controls.Add(this.ScrollH);
      // Create control extenders
      this.MyWheel       = new SmoothWheel();
      this.MyWheel.ScrollToPoint += new CallbackScrollToPoint(this.SubScrollToPoint);
      this.MyScroll      = new SmoothScroll();
      this.MyScroll.ScrollToPoint += new CallbackScrollToPoint(this.SubScrollToPoint);
      // Tracking
      this.x_mouse = -1;
      this.y_mouse = -1;
      this.x_cell = 0;
      this.y_cell = 0;
      this.r_cell = Rectangle.Empty;
      this.p_cell = Point.Empty;
      // Tip
      this.t_popup = new TipPopup();
      // The tooltip is placed 24 px right and below the cursor. The t_on and t_off values are
      // passed through to the popup timer.
      this.t_offset = 24;
      this.t_on = 10;
      this.t_off = 200;
      this.t_active = false;
      // Highlight tracking
      this.x_track = 0;
      this.y_track = 0;
      this.r_track = Rectangle.Empty;
      this.p_track = Point.Empty;
      this.track = false;
      // Event tracking
      this.x_event = 0;
      this.y_event = 0;
      this.r_event = Rectangle.Empty;
      this.p_event = Point.Empty;
      // Default cell size
      this.x_size = 80;
      this.y_size = 16;
      // Font table
      this.flist = new ArrayList();
      // Brush table
      this.blist = new ArrayList();
      // Default properties
      DefFont();
      DefColor();
      // Default properties
      this.x_align     = 0;
      this.y_align     = 0;
      this.effects     = false;
      this.grid_lines  = LedgerGridLines.None;
      this.auto_sel    = LedgerAutoSelect.None;
      this.sel_x       = -1;
      this.sel_y       = -1;
      // Initial values
      this.suspended = false;
      this.scroll_v = true;
      this.scroll_h = false;
      this.hsize = 0;
      this.fsize = 0;
      this.x_index = 0;
      this.y_index = 0;
      // ypel.head is the heading height in pixels and ypel.body is the scrollable body height.
      // PixelTotal refreshes both.
      this.ypel = new PixelSize(0, 0);
      EmptyGrid();
    }

    // Destructor
   	~CtrlLedger()
    {
      // Dispose of mounted controls
      TimerAnim.Dispose();
    }

    // Tip active
    public bool TipActive
    {
      get {return t_active;}
      set
      {
        if (t_active)
          t_popup.DisplayOff();
        t_active = value;
      }
    }

    // Hot tracking
    public bool HotTracking
    {
      get {return track;}
      set {track = value; DisplayDraw();}
    }

    // Cell x alignment
    public int CellAlignX
    {
      get {return x_align;}
      set
      {
        switch (value)
        {
          case 0: x_align = value; break;
          case 1: x_align = value; break;
          case 2: x_align = value; break;
          default:
            throw new Exception("Library.CtrlLedger - Invalid alignment");
        }
      }
    }

    // Cell y alignment
    public int CellAlignY
    {
      get {return y_align;}
      set
      {
        switch (value)
        {
          case 0: y_align = value; break;
          case 1: y_align = value; break;
          case 2: y_align = value; break;
          default:
            throw new Exception("Library.CtrlLedger - Invalid alignment");
        }
      }
    }

    // Effects
    public bool Effects
    {
      get {return effects;}
      set {effects = value; DisplayDraw();}
    }

    // Grid lines
    public LedgerGridLines GridLines
    {
      get {return grid_lines;}
      set {grid_lines = value; DisplayDraw();}
    }

    // Auto select mode
    public LedgerAutoSelect AutoSelect
    {
      get {return auto_sel;}
      set {auto_sel = value;}
    }

    // Selected x
    public int SelectedX
    {
      get {return sel_x;}
      set
      {
        int X = value;
        // Out-of-range values clear the selection rather than throwing. SelectChange fires only on
        // a real change.
        if (X < 0 || X > gsize.Width - 1)
          X = -1;
        if (sel_x != X)
        {
          sel_x = X;
          DisplayDraw();
          if (selectChange != null)
            selectChange();
        }
      }
    }

    // Selected y
    public int SelectedY
    {
      get {return sel_y;}
      set
      {
        int Y = value;
        // The valid range counts body rows only. With 10 rows, 2 heading rows and 1 footnote row,
        // sel_y runs from 0 to 6, and anything else clears the selection to -1.
        if (Y < 0 || Y > gsize.Height - 1 - hsize - fsize)
          Y = -1;
        if (sel_y != Y)
        {
          sel_y = Y;
          DisplayDraw();
          if (selectChange != null)
            selectChange();
        }
      }
    }

    // Is suspended
    public bool IsSuspended
    {
      get {return suspended;}
    }

    // Can scroll vertical
    public bool CanScrollV
    {
      get {return scroll_v;}
      set {scroll_v = value; ScrollResize();}
    }

    // Can scroll horizontal
    public bool CanScrollH
    {
      get {return scroll_h;}
      set {scroll_h = value; ScrollResize();}
    }

    // Get y size of heading control
    public int HeadingSize
    {
      get {return hsize;}
      set
      {
        if (value < 0)
          throw new Exception("Library.CtrlLedger - Invalid size");
        hsize = value;
        bool fire = false;
        if (sel_y != -1)
        {
          sel_y = -1;
          fire = true;
        }
        // Changing the heading height clears the row selection and scrolls back to the top,
        // because body-relative indices shift.
        y_index = 0;
        NewLayout();
        if (fire && selectChange != null)
          selectChange();
      }
    }

    // Get y size of footnote control
    public int FootnoteSize
    {
      get {return fsize;}
      set
      {
        if (value < 0)
          throw new Exception("Library.CtrlLedger - Invalid size");
        fsize = value;
        bool fire = false;
        if (sel_y != -1)
        {
          sel_y = -1;
          fire = true;
        }
        DisplayDraw();
        if (fire && selectChange != null)
          selectChange();
      }
    }

    // Get size in cells of grid
    public int GridWidth
    {
      get {return gsize.Width;}
    }

    // Get size in cells of grid
    public int GridHeight
    {
      get {return gsize.Height;}
    }

    // Reset properties
    public void Reset()
    {
      // Font table
      flist.Clear();
      // Brush table
      blist.Clear();
      // Default properties
      DefFont();
      DefColor();
      // Default properties
      this.x_align     = 0;
      this.y_align     = 0;
      this.effects     = false;
      this.grid_lines  = LedgerGridLines.None;
      this.auto_sel    = LedgerAutoSelect.None;
      bool fire = false;
      if (sel_x != -1)
      {
        sel_x = -1;
        fire = true;
      }
      if (sel_y != -1)
      {
        sel_y = -1;
        fire = true;
      }
      if (fire && selectChange != null)
        selectChange();
      // Initial values
      this.scroll_v = true;
      this.scroll_h = false;
      this.hsize = 0;
      this.fsize = 0;
      this.x_index = 0;
      this.y_index = 0;
      EmptyGrid();
    }

    // Grow to size
    public void GrowTo(int x, int y)
    {
      // Test parameters
      if (x < 1 || y < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      // Grow cell table
      if (DoGrow(x, y))
        NewLayout();
    }

    // Method set
    public void Set(int x, int y, string text)
    {
      // Text in a cell
      if (x < 1 || y < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      // Set cell text
      DoText(x, y, text, false);
    }

    // Method get
    public string Get(int x, int y)
    {
      // Text in a cell
      if (x < 1 || y < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      // Get cell text
      string text = string.Empty;
      if (x <= gsize.Width && y <= gsize.Height && gcell[x, y] is CellItem)
      {
        CellItem c = (CellItem) gcell[x, y];
        text = c.tstring;
      }
      return text;
    }

    // Indexer
    public string this[int x, int y]
    {
      get {return Get(x, y);}
      set {Set(x, y, value);}
    }

    // Set span
    public void SetSpan(int x, int y, Size span)
    {
      // Span for a cell
      if (x < 1 || y < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      if (span.Width < 1 || span.Height < 1)
        throw new Exception("Library.CtrlLedger - Invalid cell span");
      // Set cell span
      CellItem c = DoCell(x, y);
      c.x_span = span.Width;
      c.y_span = span.Height;
      NewLayout();
    }

    // Get span
    public Size GetSpan(int x, int y)
    {
      // Span for a cell
      Size size = new Size(1, 1);
      if (x < 1 || y < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      if (x <= gsize.Width && y <= gsize.Height && gcell[x, y] is CellItem)
      {
        CellItem c = (CellItem) gcell[x, y];
        size.Width = c.x_span;
        size.Height = c.y_span;
      }
      return size;
    }

    // Set as hot link
    public void SetAsLink(int x, int y, string text)
    {
      // Set cell as hot link
      if (x < 1 || y < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      // Set cell text as link
      DoText(x, y, text, true);
    }

    // Has check box
    public void HasCheck(int x, int y, bool has)
    {
      // Enable a cell checkbox
      if (x < 1 || y < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      // Enable check box
      DoBox(x, y, has);
    }

    // Set check box
    public void SetCheck(int x, int y, bool check)
    {
      // Set a cell checkbox
      if (x < 1 || y < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      // Set cell checkbox
      bool found = false;
      if (x <= gsize.Width && y <= gsize.Height && gcell[x, y] is CellItem)
      {
        CellItem c = (CellItem) gcell[x, y];
        if (c.has_box == true)
        {
          found = true;
          if (c.bstate != check)
          {
            c.bstate = check;
            DisplayDraw();
            if (checkChange != null)
              checkChange(x, y);
          }
        }
      }
      if (found == false)
        throw new Exception("Library.CtrlLedger - Checkbox not found at cell " + x + "," + y);
    }

    // Get check box
    public bool GetCheck(int x, int y)
    {
      // Get a cell checkbox
      bool check = false;
      if (x < 1 || y < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      // Get cell checkbox
      bool found = false;
      if (x <= gsize.Width && y <= gsize.Height && gcell[x, y] is CellItem)
      {
        CellItem c = (CellItem) gcell[x, y];
        if (c.has_box == true)
        {
          found = true;
          check = c.bstate;
        }
      }
      if (found == false)
        throw new Exception("Library.CtrlLedger - Checkbox not found at cell " + x + "," + y);
      return check;
    }

    // Get x element size
    public int GetXSize(int x)
    {
      int size = 0;
      // Index 0 returns the total width of all columns. Columns beyond the grid report the default
      // width without growing the table.
      if (x == 0)
      {
        // Entire width
        int w = gsize.Width;
        for (int i = 1; i <= w; i++)
          size += (int) gcell[i, 0];
      }
      else
      {
        // Test parameter
        if (x < 1)
          throw new Exception("Library.CtrlLedger - Invalid index");
        // Single width
        if (x > gsize.Width)
          size = x_size;
        else
          size = (int) gcell[x, 0];
      }
      return size;
    }

    // Get y element size
    public int GetYSize(int y)
    {
      int size = 0;
      // Index 0 returns the total height of all rows, heading and footnote included.
      if (y == 0)
      {
        // Entire height
        int h = gsize.Height;
        for (int i = 1; i <= h; i++)
          size += (int) gcell[0, i];
      }
      else
      {
        // Test parameter
        if (y < 1)
          throw new Exception("Library.CtrlLedger - Invalid index");
        // Single height
        if (y > gsize.Height)
          size = y_size;
        else
          size = (int) gcell[0, y];
      }
      return size;
    }

    // Set x element size
    public void XSize(int x, int pixel)
    {
      // Test parameter
      if (x < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      // Grow cell table
      DoGrow(x, 0);
      // Set element width
      gcell[x, 0] = pixel;
      // Refresh
      NewLayout();
    }

    // Set y element size
    public void YSize(int y, int pixel)
    {
      // Test parameter
      if (y < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      // Grow cell table
      DoGrow(0, y);
      // Set element height
      gcell[0, y] = pixel;
      // Refresh
      NewLayout();
    }

    // Auto size x element
    public int XAuto(int x)
    {
      // Test parameter
      if (x < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      // Find max of column
      int max = 0;
      if (x <= gsize.Width)
      {
        int h = gsize.Height;
        for (int i = 1; i <= h; i++)
        {
          if (gcell[x, i] is CellItem)
          {
            CellItem c = (CellItem) gcell[x, i];
            // Spanning cells are left out, because their size is shared across several columns. A
            // column with no single cells returns 0.
            if (c.x_span == 1)
              max = Math.Max(max, c.DSize.Width + 4);
          }
        }
      }
      return max;
    }

    // Auto size y element
    public int YAuto(int y)
    {
      // Test parameter
      if (y < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      // Find max of row
      int max = 0;
      if (y <= gsize.Height)
      {
        int w = gsize.Width;
        for (int i = 1; i <= w; i++)
        {
          if (gcell[i, y] is CellItem)
          {
            CellItem c = (CellItem) gcell[i, y];
            if (c.y_span == 1)
              max = Math.Max(max, c.DSize.Height + 2);
          }
        }
      }
      return max;
    }

    // Repaint most cells
    public void Repaint()
    {
      if (gsize.Width > 0 && gsize.Height > 0)
        Repaint(1, 1, gsize.Width, gsize.Height);
    }

    // Repaint some cells
    public void Repaint(int x, int y, int width, int height)
    {
      // Test parameter
      if (x < 1 || y < 1)
        throw new Exception("Library.CtrlLedger.Repaint - Invalid index");
      if (width < 1 || height < 1)
        throw new Exception("Library.CtrlLedger.Repaint - Invalid size");
      // Test area
      if (x <= gsize.Width && y <= gsize.Height)
      {
        // Apply current colors to existing cells
        int back = FindBrush(ColorOfBack, BackColor);
        // Repaint only refreshes the stored brush indices, from the current ColorOfBack and
        // ColorOfText. The screen is redrawn later, by the next layout or paint.
        int y_stop = Math.Min(y + height, gsize.Height + 1);
        int x_stop = Math.Min(x + width, gsize.Width + 1);
        for (int j = y; j < y_stop; j++)
        {
          for (int i = x; i < x_stop; i++)
          {
            if (gcell[i, j] is CellItem)
            {
              CellItem c = (CellItem) gcell[i, j];
              c.bnum_back = back;
              Color color = ColorOfText;
              if (c.is_link)
                color = Color.FromKnownColor(KnownColor.HotTrack);
              c.bnum_text = FindBrush(color, ForeColor);
            }
          }
        }
      }
    }

    // Suspend
    public void Suspend()
    {
      suspended = true;
    }

    // Resume
    public void Resume()
    {
      suspended = false;
      // Fully resume
      NewLayout();
    }

    // Insert cells in already existing grid
    public void XInsert(int x)
    {
      // Test parameter
      if (x < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      if (x > gsize.Width)
        return;
      int a, i, j;
      // Create a bigger table
      Size gsize2 = new Size(gsize.Width + 1, gsize.Height);
      // Columns before x keep their index, and columns at x or beyond move one to the right,
      // header width included. Column x is left with null cells and gets the default width set
      // below. For example, inserting at x = 2 in a 3-column grid moves old columns 2 and 3 to
      // columns 3 and 4.
      object[,] gcell2 = new object[gsize2.Width + 1, gsize2.Height + 1];
      // Transfer cells to temporary table, shifting contents left of insertion
      for (j = 0; j <= gsize.Height; j++)
      {
        for (i = 0; i <= gsize.Width; i++)
        {
          if (i < x)
            a = i;
          else
            a = i + 1;
          gcell2[a, j] = gcell[i, j];
        }
      }
      // Insert blanks
      gcell2[x, 0] = x_size;
      // Replace old table
      gsize = gsize2;
      gcell = gcell2;
      // Refresh
      bool fire = false;
      // sel_x is zero-based (column index minus 1), so a selection at or right of the inserted
      // column moves one place to the right.
      if (sel_x >= x - 1)
      {
        sel_x++;
        fire = true;
      }
      NewLayout();
      if (fire && selectChange != null)
        selectChange();
    }

    // Remove cells from grid
    public void XDelete(int x)
    {
      // Test parameter
      if (x < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      if (x > gsize.Width)
        return;
      int a, i, j;
      // Create a smaller table
      Size gsize2 = new Size(gsize.Width - 1, gsize.Height);
      // Column x is dropped. Every later column, including its header width, moves one place to
      // the left.
      object[,] gcell2 = new object[gsize2.Width + 1, gsize2.Height + 1];
      // Transfer cells to temporary table, shifting contents left of remover
      for (j = 0; j <= gsize2.Height; j++)
      {
        for (i = 0; i <= gsize2.Width; i++)
        {
          if (i < x)
            a = i;
          else
            a = i + 1;
          gcell2[i, j] = gcell[a, j];
        }
      }
      // Replace old table
      gsize = gsize2;
      gcell = gcell2;
      // Refresh
      bool fire = false;
      // sel_x is zero-based here, while x is one-based.
      if (sel_x == x - 1)
      {
        sel_x = -1;
        fire = true;
      }
      else if (sel_x > x - 1)
      {
        sel_x--;
        fire = true;
      }
      NewLayout();
      if (fire && selectChange != null)
        selectChange();
    }

    // Insert cells in already existing grid
    public void YInsert(int y)
    {
      // Test parameter
      if (y < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      if (y > gsize.Height)
        return;
      int a, i, j;
      // Create a bigger table
      Size gsize2 = new Size(gsize.Width, gsize.Height + 1);
      object[,] gcell2 = new object[gsize2.Width + 1, gsize2.Height + 1];
      // Transfer cells to temporary table, shifting contents top of insertion
      for (j = 0; j <= gsize.Height; j++)
      {
        // Rows at y or below move down one, together with their height in column 0. The new row y
        // gets the default height and empty cells.
        if (j < y)
          a = j;
        else
          a = j + 1;
        for (i = 0; i <= gsize.Width; i++)
          gcell2[i, a] = gcell[i, j];
      }
      // Insert blanks
      gcell2[0, y] = y_size;
      // Replace old table
      gsize = gsize2;
      gcell = gcell2;
      // Refresh
      bool fire = false;
      // Inserting inside the heading rows makes the heading one row taller, so body rows keep
      // their body-relative selection index.
      if (y > hsize)
      {
        a = y - hsize - 1;
        if (sel_y >= a)
        {
          sel_y++;
          fire = true;
        }
      }
      else
        hsize++;
      NewLayout();
      if (fire && selectChange != null)
        selectChange();
    }

    // Remove cells from grid
    public void YDelete(int y)
    {
      // Test parameter
      if (y < 1)
        throw new Exception("Library.CtrlLedger - Invalid index");
      if (y > gsize.Height)
        return;
      int a, i, j;
      // Create a smaller table
      Size gsize2 = new Size(gsize.Width, gsize.Height - 1);
      object[,] gcell2 = new object[gsize2.Width + 1, gsize2.Height + 1];
      // Transfer cells to temporary table, shifting contents top of deletion
      for (j = 0; j <= gsize2.Height; j++)
      {
        if (j < y)
          a = j;
        else
          a = j + 1;
        for (i = 0; i <= gsize2.Width; i++)
          gcell2[i, j] = gcell[i, a];
      }
      // Replace old table
      gsize = gsize2;
      gcell = gcell2;
      // Refresh
      bool fire = false;
      // Deleting a heading row makes the heading one row shorter. Otherwise the zero-based body
      // index of the deleted row is y - hsize - 1.
      if (y > hsize)
      {
        a = y - hsize - 1;
        if (a == sel_y)
        {
          sel_y = -1;
          fire = true;
        }
        else if (a < sel_y)
        {
          sel_y--;
          fire = true;
        }
      }
      else
        hsize--;
      NewLayout();
      if (fire && selectChange != null)
        selectChange();
    }

    // Refresh mouse status
    public void MouseRefresh()
    {
      // Refresh mouse status
      ResolveMouse();
    }

    // Bring a single cell into view
    public Point BringIntoView(int x, int y)
    {
      // Using default setting for no mouse arguments
      return BringIntoView(x, y, MouseButtons.None);
    }

    // Bring a single cell into view
    public Point BringIntoView(int x, int y, MouseButtons click)
    {
      // Test parameters
      if (x < 1 || x > gsize.Width || y < hsize + 1 || y > gsize.Height)
        throw new Exception("Library.CtrlLedger - Invalid index");
      // Make it visible
      Rectangle r = ResolveView(x, y);
      // Fake a highlight and clicked event
      if (click != MouseButtons.None)
      {
        if (cellOver != null)
          cellOver(x, y);
        if (cellClick != null)
          cellClick(x, y, r, Point.Empty, click);
        // If the single cell is different, reset the earlier one
        if (x != x_event || y != y_event)
          if (cellOver != null)
            cellOver(x_event, y_event);
      }
      // Event location
      return r.Location;
    }

    // Hit test
    public void HitTest(int x_in, int y_in, ref int x_out, ref int y_out)
    {
      // Test translate
      x_out = 0;
      y_out = 0;
      int x = 0;
      int y = 0;
      Rectangle r = Rectangle.Empty;
      Point p = Point.Empty;
      Translate(x_in, y_in, ref x, ref y, ref r, ref p);
      // Coordinates outside the body, in the heading or footnote rows, return 0, 0.
      if (y > hsize && y <= gsize.Height - fsize)
      {
        // Is inside body
        x_out = x;
        y_out = y;
      }
    }

    // Qualify view
    private bool QualifyView(Rectangle r_test)
    {
      // An event cell counts only when its whole rectangle lies inside the scrolled body view
      // below the heading, away from both scrollbars. Partly hidden cells turn the hover event
      // off.
      bool yes = false;
      int w_bar = SystemInformation.VerticalScrollBarWidth;
      int h_bar = SystemInformation.HorizontalScrollBarHeight;
      int w_ctrl = this.ClientSize.Width;
      int h_ctrl = this.ClientSize.Height;
      int w_view = w_ctrl - w_bar;
      int h_view = h_ctrl - h_bar;
      int x_start = 0;
      int y_start = ypel.head;
      if (r_test.X >= x_start && r_test.X + r_test.Width <= w_view && r_test.Y >= y_start && r_test.Y + r_test.Height <= h_view)
        yes = true;
      return yes;
    }

    // Resolve view
    private Rectangle ResolveView(int x, int y)
    {
      // This scrolls just enough to show the whole cell, then returns the cell rectangle in
      // control coordinates. Example: columns are 80 px wide, x = 3, w_view = 200 and x_index = 0.
      // Then x_start is 160 and the earliest offset that shows the right edge is 160 + 80 - 200 =
      // 40, so xx_index becomes 40 and p.X = 160 - 40 + 1 = 121.
      int i;
      Point p;
      p = new Point();
      int w_bar = SystemInformation.VerticalScrollBarWidth;
      int h_bar = SystemInformation.HorizontalScrollBarHeight;
      int w_ctrl = this.ClientSize.Width;
      int h_ctrl = this.ClientSize.Height;
      int w_view = w_ctrl - w_bar;
      int h_view = h_ctrl - h_bar;
      int x_start = 0;
      int y_start = 0;
      // Calculate pixel start of cell
      for (i = 1; i < x; i++)
        x_start += (int) gcell[i, 0];
      for (i = 1; i < y; i++)
        y_start += (int) gcell[0, i];
      // Size of cell
      int w_cell = (int) gcell[x, 0];
      int h_cell = (int) gcell[0, y];
      // Pixel index start
      int xx_index = x_index;
      int yy_index = y_index;
      // Latest possible pixel index start
      if (w_cell > w_view)
        throw new Exception("Library.CtrlLedger - Cannot view {Control too small}");
      if (xx_index < x_start + w_cell - w_view)
        xx_index = x_start + w_cell - w_view;
      // Earliest possible pixel index start
      if (xx_index > x_start)
        xx_index = x_start;
    	// Screen position
      p.X = x_start - xx_index + 1;
      // Body rows scroll under the fixed heading, so the body view height is h_view minus the
      // heading height. y_start is made body-relative to match y_index.
      if (y > hsize)
      {
        if (h_cell > h_view - ypel.head)
          throw new Exception("Library.CtrlLedger - Cannot view {Control too small}");
        y_start -= ypel.head;
        if (yy_index < y_start + h_cell - (h_view - ypel.head))
          yy_index = y_start + h_cell - (h_view - ypel.head);
        if (yy_index > y_start)
          yy_index = y_start;
        p.Y = ypel.head + (y_start - yy_index) + 1;
    	}
    	else
    	{
        // Heading rows never scroll vertically, so they only have to fit inside the view.
        if (y_start + h_cell > h_view)
          throw new Exception("Library.CtrlLedger - Cannot view {Control too small}");
    		p.Y = y_start;
    	}
      // Do the scrolling
      if (x_index != xx_index || y_index != yy_index)
      {
        MyWheel.Reset();
        MyScroll.Setup(new Point(x_index, y_index), new Point(xx_index, yy_index));
        MyScroll.Begin();
        // Run the timer
   	    TimerAnim.Enabled = true;
        // This blocks the caller, pumping messages, until the smooth scroll animation stops the
        // timer. The returned rectangle then matches the final scroll position.
        while (TimerAnim.Enabled)
          AnimWait.DoEvents();
      }
      // Event location
      return new Rectangle(p.X, p.Y, w_cell, h_cell);
    }

    // Resolve mouse to normal status
    private void ResolveMouse()
    {
      // Turn on cell specifications except where suspended
      if (!suspended)
      {
        // Get mouse position relative to this control
        Point p = this.PointToClient(Cursor.Position);
        // See if mouse is outside this ledger
        // GetChildAtPoint test is needed to remove noise when another control is visiually on top
        bool inside = false;
        // A child control such as a scrollbar under the cursor counts as outside the grid.
        Control device = this.GetChildAtPoint(p);
        if (this.ClientRectangle.Contains(p) && device == null)
          inside = true;
        // Mouse is not in cell
        x_mouse = -1;
        y_mouse = -1;
        x_cell = 0;
        y_cell = 0;
        r_cell = Rectangle.Empty;
        p_cell = Point.Empty;
        // Inside this ledger
        if (inside)
        {
          // Position cursor within a cell
          if (CellTest(p.X, p.Y))
            ResolveTip();
        }
        else
        {
          // Outside this surface
          CellTrackOff();
          // Tip window is off
          t_popup.DisplayOff();
        }
      }
    }

    // Resolve tip
    private void ResolveTip()
    {
      // Display cell tip if active
      if (t_active)
      {
        bool okay = true;
        if (x_track > 0 && y_track > 0 && gcell[x_track, y_track] is CellItem)
        {
           CellItem c = (CellItem) gcell[x_track, y_track];
           // Link cells and cells with empty text show no tooltip, so okay stays true and any open
           // tip is closed.
           if (c.is_link == false)
           {
              // Do not show tip with link cells, (not needed)
              if (c.tstring.Length > 0)
              {
                // Do not show tip with empty cells, (not needed)
                Font d = ((MyFont) flist[c.fnum]).f;
                // The tooltip text carries a "~Font,...~" header in front of the cell text, giving
                // the font at 150% of the cell font height. For example, a 16 px font becomes 24
                // px.
                string text = "~Font," + d.Name + "," + (d.Height * 150 / 100) + "," + d.Bold + "," + d.Underline + "," + d.Italic + "~" + c.tstring;
                t_popup.DisplayTimer(true, (Form) this.TopLevelControl, text, Cursor.Position.X + t_offset, Cursor.Position.Y + t_offset, t_on, t_off);
                okay = false;
              }
           }
        }
        if (okay)
          t_popup.DisplayOff();
      }
    }

    /// <summary>
    /// Measure area required by text
    /// </summary>
    /// <param name="text">String to be measured</param>
    /// <param name="f">Font of displayed string</param>
    /// <returns>Size of area covering string</returns>
    private Size Measure(string text, Font f)
    {
      // Empty text measures as Size.Empty, so a cell holding only a checkbox is sized by its box
      // alone.
      Size size = Size.Empty;
      Bitmap b = new Bitmap(1, 1);
      Graphics g = Graphics.FromImage(b);
      if (text.Length != 0)
      {
        // If last character is a space, error is made in size
        if (text.EndsWith(" "))
          text = text.Substring(0, text.Length-1) + ".";
        // Measure string with no extra centering, height is minimum for "6ypgj" class
        // MeasureString produced narrow results under resize, use GenericTypographic for fit
        size = g.MeasureString(text, f, 0, StringFormat.GenericTypographic).ToSize();
      }
      g.Dispose();
      b.Dispose();
      return size;
    }

    // Grow to size
    private bool DoGrow(int x, int y)
    {
      int i, j;
      bool yes = false;
      // This returns true only when the table really grew. GrowTo uses that result to skip the
      // relayout when the requested size already fits.
      if (x > gsize.Width || y > gsize.Height)
      {
        // Create a bigger table
        Size gsize2 = new Size(Math.Max(gsize.Width, x), Math.Max(gsize.Height, y));
        // The new table is one larger in each direction because index 0 is the size header. New
        // columns get x_size (80) and new rows get y_size (16). New cell slots stay null, and null
        // means an empty cell everywhere the table is read.
        object[,] gcell2 = new object[gsize2.Width + 1, gsize2.Height + 1];
        // Transfer cells to temporary table
        for (j = 0; j <= gsize.Height; j++)
          for (i = 0; i <= gsize.Width; i++)
            gcell2[i, j] = gcell[i, j];
        // Initialise new table entries
        for (i = gsize.Width + 1; i <= gsize2.Width; i++)
          gcell2[i, 0] = x_size;
        for (j = gsize.Height + 1; j <= gsize2.Height; j++)
          gcell2[0, j] = y_size;
        // Replace old table
      	gsize = gsize2;
        gcell = gcell2;
        yes = true;
      }
      return yes;
    }

    // Set or create a cell
    private CellItem DoCell(int x, int y)
    {
      CellItem c = null;
      // Grow cell table
      DoGrow(x, y);
      // Create or get cell
      if (gcell[x, y] is CellItem)
      {
        // Existing cell
        c = (CellItem) gcell[x, y];
      }
      else
      {
        // New cell
        c = new CellItem();
        gcell[x, y] = c;
      }
      // Every call re-applies the current back color and alignment, so setting text again picks up
      // property changes made since the cell was created.
      c.bnum_back = FindBrush(ColorOfBack, BackColor);
      c.x_align = x_align;
      c.y_align = y_align;
      return c;
    }

    // Set or create a cell text
    private void DoText(int x, int y, string text, bool is_link)
    {
      // Set or create a cell
      CellItem c = DoCell(x, y);
      // Set properties
      c.is_link = is_link;
      // Link cells ignore FontBold, FontItalic and the other style flags and are always underlined
      // only. Their text color is the system HotTrack color.
      FontStyle f_style = 0;
      // All keeping underline is not good cos it dumbs the text
      if (c.is_link)
      {
        // Link
        f_style |= FontStyle.Underline;
      }
      else
      {
        if (FontBold)
          f_style |= FontStyle.Bold;
        if (FontUnder)
          f_style |= FontStyle.Underline;
        if (FontItalic)
          f_style |= FontStyle.Italic;
        if (FontStrike)
          f_style |= FontStyle.Strikeout;
      }
      c.fnum = FindFont(FontName, FontSize, f_style);
      Color color = ColorOfText;
      if (c.is_link)
        color = Color.FromKnownColor(KnownColor.HotTrack);
      c.bnum_text = FindBrush(color, ForeColor);
      c.tstring = text;
      // Measure in pixels
      c.tsize = Measure(text, ((MyFont) flist[c.fnum]).f);
      // Refresh table
      NewLayout();
    }

    // Set or create a cell checkbox
    private void DoBox(int x, int y, bool has_box)
    {
      // Set or create a cell
      CellItem c = DoCell(x, y);
      // Set properties
      if (c.has_box != has_box)
      {
        if (has_box)
        {
          c.has_box = true;
          // The checkbox is square and follows FontSize at the time it is enabled. Later FontSize
          // changes do not resize an existing box.
          c.bsize.Width = FontSize;
          c.bsize.Height = FontSize;
        }
        else
        {
          // Removing a checked box first unchecks it, so CheckChange fires once for the cleared
          // state.
          if (c.bstate == true)
          {
            c.bstate = false;
            DisplayDraw();
            if (checkChange != null)
              checkChange(x, y);
          }
          c.has_box = false;
          c.bsize = Size.Empty;
        }
        // Refresh table
      }
      NewLayout();
    }

    // Find font
    private int FindFont(string f_name, int f_size, FontStyle f_style)
    {
      int index = -1;
      int max = flist.Count;
      // Find cell
      for (int i = 0; i < max; i++)
      {
        // Fonts are shared by name, size and style. Name matching ignores case, and each distinct
        // combination is added only once, at the end of the list, so existing cell indices stay
        // valid.
        if (((MyFont) flist[i]).Test(f_name, f_size, f_style))
        {
          index = i;
          break;
        }
      }
      // If not found then append one
      if (index == -1)
      {
        index = flist.Count;
        flist.Add(new MyFont(f_name, f_size, f_style));
      }
      return index;
    }

    // Find brush
    private int FindBrush(Color c_brush, Color c_known)
    {
      int index = -1;
      // -1 means "same as the control's own color": such cells draw with the default brush or
      // leave the back unfilled, so later BackColor or ForeColor changes reach them. Matching
      // colors reuse a single table entry.
      if (c_brush != c_known)
      {
        int max = blist.Count;
        // Find cell
        for (int i = 0; i < max; i++)
        {
          if (((MyBrush) blist[i]).Test(c_brush))
          {
            index = i;
            break;
          }
        }
        // If not found then append one
        if (index == -1)
        {
          index = blist.Count;
          blist.Add(new MyBrush(c_brush));
        }
      }
      return index;
    }

    // Span size
    private Size SpanSize(CellItem c, int x, int y)
    {
      Size size = Size.Empty;
      if (c.x_span == 1)
      {
        size.Width = (int) gcell[x, 0];
      }
      else
      {
        // Spans that run past the grid edge are cut at the last column or row rather than reading
        // outside the table.
        for (int i = 0; i < c.x_span; i++)
        {
          int i_index = x + i;
          if (i_index > gsize.Width)
            break;
          size.Width += (int) gcell[i_index, 0];
        }
      }
      if (c.y_span == 1)
      {
        size.Height = (int) gcell[0, y];
      }
      else
      {
        for (int i = 0; i < c.y_span; i++)
        {
          int i_index = y + i;
          if (i_index > gsize.Height)
            break;
          size.Height += (int) gcell[0, i_index];
        }
      }
      return size;
    }

    // Default font
    private void DefFont()
    {
      this.FontName    = "Microsoft Sans Serif";
      this.FontSize    = 12;
      this.FontBold    = false;
      this.FontUnder   = false;
      this.FontItalic  = false;
      this.FontStrike  = false;
    }

    // Default color
    private void DefColor()
    {
      this.ColorOfBack = BackColor;
      this.ColorOfText = ForeColor;
    }

    // Empty grid
    private void EmptyGrid()
    {
      // The table always keeps row 0 and column 0 as the size header. gcell[i, 0] holds the pixel
      // width of column i, gcell[0, j] holds the pixel height of row j, and the cells sit at
      // [1..Width, 1..Height]. With an empty grid only [0, 0] exists, and it is set to 0 so that
      // every header slot holds a boxed int.
      gsize = Size.Empty;
      gcell = new object[gsize.Width + 1, gsize.Height + 1];
      gcell[0, 0] = 0;
      NewLayout();
    }

    // New layout
    private void NewLayout()
    {
      // Returns true when total size changed
      if (PixelTotal())
      {
        // Reset the control extenders
        MyScroll.Reset();
        MyWheel.Reset();
      }
      ScrollResize();
      DisplayDraw();
      ResolveMouse();
    }

    // Total size in pixels
    private bool PixelTotal()
    {
      // The result is true when the content extent changed. NewLayout then resets the smooth
      // scroll and wheel state, because their targets were computed for the old extent.
      bool yes = false;
      // Return early if suspended
      if (!suspended)
      {
        // Find total width
        int a_head = 0;
        int a_body = 0;
        int a_foot = 0;
        // Rows or columns with size 0 are skipped entirely. This is how a hidden row or column
        // takes no space.
        Point gpos = new Point(0, 0);
        Size gspan = new Size(0, 0);
        for (int j = 1; j <= gsize.Height; j++)
        {
          gpos.X = 0;
          gspan.Height = (int) gcell[0, j];
          if (gspan.Height != 0)
          {
            int t_row = gpos.Y + gspan.Height;
            for (int i = 1; i <= gsize.Width; i++)
            {
              gspan.Width = (int) gcell[i, 0];
              if (gspan.Width != 0)
              {
                int t_col = gpos.X + gspan.Width;
                int p_col = t_col;
                int p_row = t_row;
                if (gcell[i, j] is CellItem)
                {
                  CellItem c = (CellItem) gcell[i, j];
                  Size span = SpanSize(c, i, j);
                  Size size = c.DSize;
                  Point pos = c.DPos(gpos, span, size);
                  // A cell whose text or checkbox is larger than its slot still widens the content
                  // extent. It adds the same 4 px horizontal and 2 px vertical padding that XAuto
                  // and YAuto use.
                  a_head = Math.Max(a_head, p_col);
                  a_body = Math.Max(a_body, p_row);
                  p_col = Math.Max(p_col, pos.X + size.Width + 4);
                  p_row = Math.Max(p_row, pos.Y + size.Height + 2);
                }
                a_head = Math.Max(a_head, p_col);
                a_body = Math.Max(a_body, p_row);
                // While still in heading rows, a_foot follows the heading bottom. This covers a
                // heading row whose content overflows below the row itself.
                if (j <= hsize)
                  a_foot = a_body;
              }
              gpos.X += gspan.Width;
            }
          }
          // Calculate halfway point
          if (j == hsize + 1)
            a_foot = gpos.Y;
          // Move to next
          gpos.Y += gspan.Height;
        }
        // Size of data
        a_body = a_body - a_foot;
        // Changed
        if (xpel != a_head)
        {
          xpel = a_head;
          yes = true;
        }
        if (ypel.head != a_foot || ypel.body != a_body)
        {
          ypel.head = a_foot;
          ypel.body = a_body;
          yes = true;
        }
      }
      return yes;
    }

    // Scroll bar sizing
    private void ScrollResize()
    {
      if (!suspended)
      {
        // Get screen objects
        int w_bar = SystemInformation.VerticalScrollBarWidth;
        int h_bar = SystemInformation.HorizontalScrollBarHeight;
        int w_ctrl = this.ClientSize.Width;
        int h_ctrl = this.ClientSize.Height;
        int w_view = w_ctrl - w_bar;
        int h_view = h_ctrl - h_bar;
        // Get rectangles
        Rectangle rv = new Rectangle(w_view, 0, w_bar, h_view);
        Rectangle rh = new Rectangle(0, h_view, w_view, h_bar);
        // Vertical scrollbar
        if (scroll_v)
        {
          // Designed visual setup
          if (this.DesignMode)
          {
            ScrollV.SetBounds(rv.X, rv.Y, rv.Width, rv.Height);
            ScrollV.Value = 0;
            ScrollV.Minimum = 0;
            ScrollV.Maximum = 0;
            ScrollV.Enabled = false;
            ScrollV.Visible = true;
          }
          else
          {
            // The vertical bar sits only beside the body. Its top is pushed down by the heading
            // height, so it scrolls body rows only while the heading stays fixed.
            if (h_view > ypel.head)
            {
              rv.Height -= ypel.head;
              rv.Y += ypel.head;
              ScrollV.SetBounds(rv.X, rv.Y, rv.Width, rv.Height);
              if (ypel.body > ScrollV.Size.Height)
              {
                // latest is the largest scroll offset that still fills the bar. For example, with
                // a body of 500 px and a bar 300 px tall, latest is 200, and y_index is clamped
                // down to it after the content shrinks.
                int latest = ypel.body - ScrollV.Size.Height;
                if (y_index > latest)
                  y_index = latest;
                // Setting Value outside Minimum..Maximum throws. When the range grows, Maximum is
                // raised first and then Value is set. When it shrinks, Value is moved in first and
                // then Maximum is lowered.
                if (ScrollV.Maximum < ypel.body - 1)
                {
                  ScrollV.Minimum = 0;
                  ScrollV.Maximum = ypel.body - 1;
                  ScrollV.Value = y_index;
                }
                else
                {
                  ScrollV.Value = y_index;
                  ScrollV.Minimum = 0;
                  ScrollV.Maximum = ypel.body - 1;
                }
                ScrollV.SmallChange = 16;
                // Maximum is content size minus 1 and LargeChange is the visible height. Together
                // they make the largest reachable Value equal to latest (body size minus bar
                // height).
                ScrollV.LargeChange = ScrollV.Size.Height;
                ScrollV.Visible = true;
              }
              else
              {
                y_index = 0;
                ScrollV.Value = 0;
                ScrollV.Minimum = 0;
                ScrollV.Maximum = 0;
                ScrollV.Visible = false;
              }
            }
            else
            {
              ScrollV.Visible = false;
              ScrollV.Value = 0;
              ScrollV.Minimum = 0;
              ScrollV.Maximum = 0;
              ScrollV.SetBounds(rv.X, rv.Y, rv.Width, rv.Height);
            }
          }
        }
        else
        {
          ScrollV.Visible = false;
          ScrollV.Value = 0;
          ScrollV.Minimum = 0;
          ScrollV.Maximum = 0;
          ScrollV.SetBounds(rv.X, rv.Y, rv.Width, rv.Height);
        }
        // Horizontal scrollbar
        if (scroll_h)
        {
          // Designed visual setup
          if (this.DesignMode)
          {
            ScrollH.SetBounds(rh.X, rh.Y, rh.Width, rh.Height);
            ScrollH.Value = 0;
            ScrollH.Minimum = 0;
            ScrollH.Maximum = 0;
            ScrollH.Enabled = false;
            ScrollH.Visible = true;
          }
          else
          {
            if (w_view > 0)
            {
              ScrollH.SetBounds(rh.X, rh.Y, rh.Width, rh.Height);
              if (xpel > ScrollH.Size.Width)
              {
                int latest = xpel - ScrollH.Size.Width;
                if (x_index > latest)
                  x_index = latest;
                // This uses the same order rule as the vertical bar: widen the range before
                // setting Value, and set Value before narrowing the range, so Value never falls
                // outside the range.
                if (ScrollH.Maximum < xpel - 1)
                {
                  ScrollH.Minimum = 0;
                  ScrollH.Maximum = xpel - 1;
                  ScrollH.Value = x_index;
                }
                else
                {
                  ScrollH.Value = x_index;
                  ScrollH.Minimum = 0;
                  ScrollH.Maximum = xpel - 1;
                }
                ScrollH.SmallChange = 80;
                ScrollH.LargeChange = ScrollH.Size.Width;
                ScrollH.Visible = true;
              }
              else
              {
                x_index = 0;
                ScrollH.Value = 0;
                ScrollH.Minimum = 0;
                ScrollH.Maximum = 0;
                ScrollH.Visible = false;
              }
            }
            else
            {
              ScrollH.Visible = false;
              ScrollH.Value = 0;
              ScrollH.Minimum = 0;
              ScrollH.Maximum = 0;
              ScrollH.SetBounds(rh.X, rh.Y, rh.Width, rh.Height);
            }
          }
        }
        else
        {
          ScrollH.Visible = false;
          ScrollH.Value = 0;
          ScrollH.Minimum = 0;
          ScrollH.Maximum = 0;
          ScrollH.SetBounds(rh.X, rh.Y, rh.Width, rh.Height);
        }
      }
    }

    // Display draw
    private void DisplayDraw()
    {
      // Resume will not work without testing due to control not visible at paint
      if (!suspended)
      {
        // Redraw now
        this.Invalidate(false);
        // Update forces the paint to happen now. Callers such as the smooth scroll see the new
        // frame at each step.
        this.Update();
      }
    }

    // Draw ledger
    private void DrawLedger(Graphics g, int y_start, int y_stop, int ix, int iy, int bx, int by, Brush b_def_f, Brush b_sel_f, Brush b_sel_b)
    {
      // Drawing fit
      g.SmoothingMode = SmoothingMode.AntiAlias;
      g.InterpolationMode = InterpolationMode.HighQualityBilinear;
      g.TextRenderingHint = TextRenderingHint.AntiAlias;
      // Backs are painted in a first pass and text and checkboxes in a second. Text that overflows
      // or spans into a neighbour cell is then not painted over by that neighbour's back.
      bool[] passes = {false, true};
      int i, j;
      Point gpos = new Point(0, 0);
      Size gspan = new Size(0, 0);
      foreach (bool part in passes)
      {
        // Reset y position
        gpos.Y = iy * -1;
        for (j = y_start; j <= y_stop; j++)
        {
          gspan.Height = (int) gcell[0, j];
          if (gspan.Height != 0)
          {
            bool heading = (j <= hsize) ? true : false;
            bool footnote = (j > gsize.Height - fsize) ? true : false;
            // Reset x position
            gpos.X = ix * -1;
            for (i = 1; i <= gsize.Width; i++)
            {
              gspan.Width = (int) gcell[i, 0];
              if (gspan.Width != 0)
              {
                if (gcell[i, j] is CellItem)
                {
                  // Cell item at hand
                  CellItem c = (CellItem) gcell[i, j];
                  // Check if selected cell
                  bool sel = false;
                  // Protect against auto select indexes zero, sel_x and sel_y starts at -1 for none selected
                  if ((!(heading || footnote) && j - 1 - hsize == sel_y) || i - 1 == sel_x)
                    sel = true;
                  // Cell part at hand
                  if (part)
                  {
                    // Text part
                    Size csize = SpanSize(c, i, j);
                    if (c.tstring.Length != 0)
                    {
                      // Display only if cell text showing
                      Size tsize = c.tsize;
                      Point p1 = c.DPos(gpos, csize, tsize);
                      if (g.IsVisible(p1.X, p1.Y, tsize.Width, tsize.Height))
                      {
                        // Font and brush
                        Brush b1;
                        if (sel)
                        {
                          // Use selected font color
                          b1 = b_sel_f;
                        }
                        else
                        {
                          // Use default color
                          b1 = b_def_f;
                          //  Use specified color
                          if (c.bnum_text != -1)
                            b1 = ((MyBrush) blist[c.bnum_text]).b;
                        }
                        Font f1 = ((MyFont) flist[c.fnum]).f;
                        // Drop shadow for items under tracking
                        if (track && j == y_track && i == x_track)
                          g.DrawString(c.tstring, f1, b1, p1.X - 1, p1.Y, StringFormat.GenericTypographic);
                        g.DrawString(c.tstring, f1, b1, p1.X, p1.Y, StringFormat.GenericTypographic);
                      }
                    }
                    // Checkbox part
                    if (c.has_box)
                    {
                      Size boxsize = c.bsize;
                      Point boxpos = c.DPos(gpos, csize, boxsize);
                      if (g.IsVisible(boxpos.X, boxpos.Y, boxsize.Width, boxsize.Height))
                      {
                        // Display only if cell checkbox showing
                        Rectangle r2 = new Rectangle(boxpos, boxsize);
                        g.FillRectangle(Brushes.White, r2);
                        g.DrawLine(Pens.DarkGray, r2.X, r2.Y + r2.Height, r2.X, r2.Y);
                        g.DrawLine(Pens.DarkGray, r2.X, r2.Y, r2.X + r2.Width, r2.Y);
                        g.DrawLine(Pens.Black, r2.X + 1, r2.Y + r2.Height - 1, r2.X + 1, r2.Y + 1);
                        g.DrawLine(Pens.Black, r2.X + 1, r2.Y + 1, r2.X + r2.Width - 1, r2.Y + 1);
                        g.DrawLine(Pens.LightGray, r2.X + r2.Width - 1, r2.Y + 1, r2.X + r2.Width - 1, r2.Y + r2.Height - 1);
                        g.DrawLine(Pens.LightGray, r2.X + r2.Width - 1, r2.Y + r2.Height - 1, r2.X + 1, r2.Y + r2.Height - 1);
                        if (c.bstate == true)
                        {
                          // Three strokes, each offset by 1 px, give the tick a 3 px thickness.
                          // The tick points are fractions of the box width: 20%, 50% and 80%.
                          for (int k = 0; k < 3; k++)
                          {
                            g.DrawLine(Pens.Black, r2.X + (int) (r2.Width * 0.2) + k - 1, r2.Y + (int) (r2.Width * 0.5),
                              r2.X + (int) (r2.Width * 0.5) + k - 1, r2.Y + (int) (r2.Width * 0.8));
                            g.DrawLine(Pens.Black, r2.X + (int) (r2.Width * 0.5) + k - 1, r2.Y + (int) (r2.Width * 0.8),
                              r2.X + (int) (r2.Width * 0.8) + k - 1, r2.Y + (int) (r2.Width * 0.2));
                          }
                        }
                      }
                    }
                  }
                 	else
                 	{
                    // Back part
                    if (g.IsVisible(gpos.X, gpos.Y, gspan.Width, gspan.Height))
                    {
                      // Display only if cell back showing
                      Brush b2;
                      if (sel)
                      {
                        b2 = b_sel_b;
                        g.FillRectangle(b2, gpos.X, gpos.Y, gspan.Width, gspan.Height);
                      }
                      else if (c.bnum_back != -1)
                      {
                        b2 = ((MyBrush) blist[c.bnum_back]).b;
                        g.FillRectangle(b2, gpos.X, gpos.Y, gspan.Width, gspan.Height);
                      }
                    }
                  }
                }
              }
              // Next cell x position
              gpos.X += gspan.Width;
            }
          }
          // Halfway line
          if (part == false && j == gsize.Height - fsize + 1)
          {
            Color k1 = ForeColor;
            Pen p1 = new Pen(k1);
            g.DrawLine(p1, 0, gpos.Y, bx - 1, gpos.Y);
            p1.Dispose();
          }
          // Next cell y position
          gpos.Y += gspan.Height;
        }
        // Grid lines
        if (part == false)
        {
          if ((grid_lines & LedgerGridLines.Y) == LedgerGridLines.Y)
          {
            Color k2 = Color.FromArgb(64, ForeColor);
            Pen p2 = new Pen(k2);
            int t_pixel = iy * -1;
            for (j = y_start; j <= y_stop; j++)
            {
              int h_pixel = (int) gcell[0, j];
              if (h_pixel > 0)
              {
                // Lines at pixel 0 are skipped so there is no line on the top edge. Only body rows
                // get horizontal lines.
                if (t_pixel > 0 && t_pixel < by)
                {
                  if (j > hsize && j < gsize.Height - fsize + 1)
                    g.DrawLine(p2, 0, t_pixel, bx - 1, t_pixel);
                }
              }
              t_pixel += h_pixel;
            }
          }
          if ((grid_lines & LedgerGridLines.X) == LedgerGridLines.X)
          {
            Color k3 = Color.FromArgb(64, ForeColor);
            Pen p3 = new Pen(k3);
            int l_pixel = ix * -1;
            for (i = 1; i <= gsize.Width; i++)
            {
              int w_pixel = (int) gcell[i, 0];
              if (w_pixel > 0)
              {
                if (l_pixel > 0 && l_pixel < bx)
                  g.DrawLine(p3, l_pixel, 0, l_pixel, by - 1);
              }
              l_pixel += w_pixel;
            }
          }
          if (effects)
          {
            // Background timestrip style
            Bitmap e = new Bitmap(1, 16);
            e.SetPixel(0, 1, Color.FromArgb(80, 255, 255, 255));
            e.SetPixel(0, 2, Color.FromArgb(160, 255, 255, 255));
            e.SetPixel(0, 3, Color.FromArgb(80, 255, 255, 255));
            e.SetPixel(0, 4, Color.FromArgb(40, 255, 255, 255));
            e.SetPixel(0, 13, Color.FromArgb(20, 0, 0, 0));
            e.SetPixel(0, 14, Color.FromArgb(40, 0, 0, 0));
            e.SetPixel(0, 15, Color.FromArgb(80, 0, 0, 0));
            int v_pixel = iy * -1;
            for (j = y_start; j <= y_stop; j++)
            {
              int h_pixel = (int) gcell[0, j];
              if (h_pixel > 0)
              {
                if (v_pixel + h_pixel >= 0 || v_pixel < by)
                {
                  if (j > hsize && j < gsize.Height - fsize + 1)
                    g.DrawImage(e, new Rectangle(0, v_pixel, bx, h_pixel), 0, 0, e.Width, e.Height, GraphicsUnit.Pixel);
                }
              }
              v_pixel += h_pixel;
            }
            e.Dispose();
          }
        }
      }
    }

    // Cell test
    private bool CellTest(int x_test, int y_test)
    {
      bool yes = true;
      // Do not accept quicksilver motion match
      if (x_mouse == x_test && y_mouse == y_test)
      {
        yes = false;
      }
      else
      {
        // Mouse has moved to a different position
        x_mouse = x_test;
        y_mouse = y_test;
        // Translate mouse with respect to origin
        Translate(x_mouse, y_mouse, ref x_cell, ref y_cell, ref r_cell, ref p_cell);
        // Rectangle tracking
        if (y_cell > hsize && y_cell <= gsize.Height - fsize)
        {
          // Inside body
          CellTrack(x_cell, y_cell, r_cell, p_cell);
        }
        else
        {
          // Outside body
          CellTrackOff();
        }
      }
      return yes;
    }

    // Cell tracking off
    private void CellTrackOff()
    {
      // Cell tracking off
      CellTrack(0, 0, Rectangle.Empty, Point.Empty);
    }

    // Cell track
    private bool CellTrack(int x_test, int y_test, Rectangle r_test, Point p_test)
    {
      bool yes = true;
      // Do not accept quicksilver motion match
      if (x_track == x_test && y_track == y_test)
      {
        yes = false;
      }
      else
      {
        // Mouse has entered a new cell
        x_track = x_test;
        y_track = y_test;
        r_track = r_test;
        p_track = p_test;
        // Refresh hot tracking
        if (track)
          DisplayDraw();
        // Cell event
        if (QualifyView(r_test))
        {
          CellEvent(x_test, y_test, r_test, p_test);
        }
        else
        {
          // Event off
          CellEventOff();
        }
      }
      return yes;
    }

    // Cell event off
    private void CellEventOff()
    {
      // Cell event off
      CellEvent(0, 0, Rectangle.Empty, Point.Empty);
    }

    // Cell event
    private bool CellEvent(int x_test, int y_test, Rectangle r_test, Point p_test)
    {
      bool yes = true;
      // Do not accept quicksilver event repeat
      if (x_event == x_test && y_event == y_test)
      {
        yes = false;
      }
      else
      {
        // Cell event
        x_event = x_test;
        y_event = y_test;
        r_event = r_test;
        p_event = p_test;
        // Fire an event
        if (cellOver != null)
          cellOver(x_event, y_event);
      }
      return yes;
    }

    // Events-------------------------------------------------

    // This event occurs when the mouse moves over a cell
    public event EventLedgerCellOver CellOver
    {
      // The add and remove accessors lock the instance, so handlers can be attached from other
      // threads without losing updates.
      [MethodImpl(MethodImplOptions.Synchronized)]
      add {this.cellOver += value;}
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove {this.cellOver -= value;}
    }

    // This event occurs when the mouse is pressed on a cell
    public event EventLedgerCellClick CellClick
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add {this.cellClick += value;}
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove {this.cellClick -= value;}
    }

    // This event occurs when the hot link is pressed
    public event EventLedgerLinkClick LinkClick
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add {this.linkClick += value;}
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove {this.linkClick -= value;}
    }

    // This event occurs when the state of a checkbox changes
    public event EventLedgerCheckChange CheckChange
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add {this.checkChange += value;}
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove {this.checkChange -= value;}
    }

    // This event occurs when the cell select index changes
    public event EventLedgerSelectChange SelectChange
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add {this.selectChange += value;}
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove {this.selectChange -= value;}
    }

    // This event occurs when the scroll position changes
    public event EventLedgerScrolled Scrolled
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add {this.scrolled += value;}
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove {this.scrolled -= value;}
    }

    // Methods------------------------------------------------

    // Paint background
    protected override void OnPaintBackground(PaintEventArgs pevent)
    {
      // Ignore background painting
    }

    // Ledger paint event handler
    private void Ledger_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
    {
      int w_bar  = SystemInformation.VerticalScrollBarWidth;
      int h_bar  = SystemInformation.HorizontalScrollBarHeight;
      int w_ctrl = this.ClientSize.Width;
      int h_ctrl = this.ClientSize.Height;
      int w_view = w_ctrl - w_bar;
      int h_view = h_ctrl - h_bar;
      // A control smaller than its scrollbars has no view to draw (Mono paints even at size 0)
      if (w_view <= 0 || h_view <= 0)
        return;
      Color f_known = this.ForeColor;
      Color b_known = this.BackColor;
      Brush b_def_f = new SolidBrush(f_known);
      Brush b_def_b = new SolidBrush(b_known);
      Color f_sel = Color.FromKnownColor(KnownColor.HighlightText);
      Color b_sel = Color.FromKnownColor(KnownColor.Highlight);
      Brush b_sel_f = new SolidBrush(f_sel);
      Brush b_sel_b = new SolidBrush(b_sel);
      // Become dump one colour bitmap, then stack
      Bitmap u_view = new Bitmap(w_ctrl, h_ctrl);
      Graphics g_view = Graphics.FromImage(u_view);
      g_view.FillRectangle(b_def_b, 0, 0, u_view.Width, u_view.Height);
      // Matrix of transparency
      ColorMatrix y_matrx = new ColorMatrix();
      y_matrx.Matrix00 = 1;
      y_matrx.Matrix11 = 1;
      y_matrx.Matrix22 = 1;
      // When the control is disabled, alpha is halved, so the grid is drawn at 50% opacity over
      // the back color.
      if (this.Enabled)
        y_matrx.Matrix33 = 1f;
      else
        y_matrx.Matrix33 = 0.5f;
      y_matrx.Matrix44 = 1;
      // Attributes for transparency of drawing
      ImageAttributes i_matrx = new ImageAttributes();
      i_matrx.SetColorMatrix(y_matrx, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

      // Draw grid
      if (ypel.head == 0)
      {
        // Heading to body
        Bitmap r_body = new Bitmap(w_view, h_view);
        Graphics g_body = Graphics.FromImage(r_body);
        g_body.FillRectangle(b_def_b, 0, 0, r_body.Width, r_body.Height);
        DrawLedger(g_body, hsize + 1, gsize.Height, x_index, y_index, w_view, h_view, b_def_f, b_sel_f, b_sel_b);
        g_body.Dispose();
        g_view.DrawImage(r_body, new Rectangle(0, 0, r_body.Width, r_body.Height), 0, 0, r_body.Width, r_body.Height, GraphicsUnit.Pixel, i_matrx);
        r_body.Dispose();
      }
      else if (ypel.head + 1 >= h_view)
      {
        // Heading to bottom
        Bitmap r_head = new Bitmap(w_view, h_view);
        Graphics g_head = Graphics.FromImage(r_head);
        g_head.FillRectangle(b_def_b, 0, 0, r_head.Width, r_head.Height);
        DrawLedger(g_head, 1, hsize, x_index, 0, w_view, h_view, b_def_f, b_sel_f, b_sel_b);
        g_head.Dispose();
        g_view.DrawImage(r_head, new Rectangle(0, 0, r_head.Width, r_head.Height), 0, 0, r_head.Width, r_head.Height, GraphicsUnit.Pixel, i_matrx);
        r_head.Dispose();
      }
      else
      {
        // Clipped into 2 screens
        int h_screen = Math.Max(1, h_view - (ypel.head + 1));
        int w_screen = w_view;
        // Heading body
        Bitmap r_body = new Bitmap(w_screen, h_screen);
        Graphics g_body = Graphics.FromImage(r_body);
        g_body.FillRectangle(b_def_b, 0, 0, r_body.Width, r_body.Height);
        DrawLedger(g_body, hsize + 1, gsize.Height, x_index, y_index, w_screen, h_screen, b_def_f, b_sel_f, b_sel_b);
        g_body.Dispose();
        // Heading
        h_screen = ypel.head + 1;
        Bitmap r_head = new Bitmap(w_screen, h_screen);
        Graphics g_head = Graphics.FromImage(r_head);
        g_head.FillRectangle(b_def_b, 0, 0, r_head.Width, r_head.Height);
        DrawLedger(g_head, 1, hsize, x_index, 0, w_screen, h_screen, b_def_f, b_sel_f, b_sel_b);
      	// Line
      	Color l_color = ForeColor;
      	Pen l_pen = new Pen(l_color);
        g_head.DrawLine(l_pen, 0, h_screen - 1, w_screen - 1, h_screen - 1);
        l_pen.Dispose();
        g_head.Dispose();
        // Stack
        g_view.DrawImage(r_head, new Rectangle(0, 0, r_head.Width, r_head.Height), 0, 0, r_head.Width, r_head.Height, GraphicsUnit.Pixel, i_matrx);
        g_view.DrawImage(r_body, new Rectangle(0, h_screen, r_body.Width, r_body.Height), 0, 0, r_body.Width, r_body.Height, GraphicsUnit.Pixel, i_matrx);
        r_head.Dispose();
        r_body.Dispose();
      }
      g_view.Dispose();

      // Copy to screen
      e.Graphics.DrawImage(u_view, 0, 0);
      u_view.Dispose();

      // Clean up
      b_sel_b.Dispose();
      b_sel_f.Dispose();
      b_def_b.Dispose();
      b_def_f.Dispose();
    }

    // Ledger resize event handler
    private void Ledger_Resize(object sender, System.EventArgs e)
    {
      // A zero-sized client area, such as a minimized form, is ignored. Otherwise the scrollbar
      // and bitmap sizes would be computed from 0.
      if (this.ClientSize.Width != 0)
        if (this.ClientSize.Height != 0)
        {
          // Adjust scroll bar sizing
          ScrollResize();
          DisplayDraw();
        }
    }

    // Ledger double click event handler
    private void Ledger_DoubleClick(object sender, System.EventArgs e)
    {
      // Drop tip when double click starts
      t_popup.DisplayOff();
    }

    // Ledger mouse move event handler
    private void Ledger_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      // Test cell tracking
      if (CellTest(e.X, e.Y))
        // Display cell tip if active
        ResolveTip();
      // Set cursor for links
      bool is_link = false;
      if (x_cell > 0 && y_cell > 0 && gcell[x_cell, y_cell] is CellItem)
      {
        CellItem c = (CellItem) gcell[x_cell, y_cell];
        if (c.is_link)
        {
          Size span = SpanSize(c, x_cell, y_cell);
          if (c.HitTest(span, c.tsize, p_cell))
            is_link = true;
        }
      }
      // Show a hyperlink Hand for link cells
      if (is_link)
        Cursor = Cursors.Hand;
      else
        Cursor = null;
    }

    // Ledger mouse down event handler
    private void Ledger_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      // Focus gotfocus event is first
      if (!this.Focused)
        this.Focus();
      // Test cell tracking
      CellTest(e.X, e.Y);
      // Drop cell tip in case of auto timeout
      t_popup.DisplayOff();
      // Auto select
      bool fire = false;
      // Auto selection is applied before CellClick fires, so click handlers already see the new
      // selection. Clicks on heading or footnote rows do not change sel_y.
      if ((auto_sel & LedgerAutoSelect.X) == LedgerAutoSelect.X && x_cell > 0 && sel_x != x_cell - 1)
      {
        sel_x = x_cell - 1;
        fire = true;
      }
      if ((auto_sel & LedgerAutoSelect.Y) == LedgerAutoSelect.Y && y_cell > hsize && y_cell <= gsize.Height - fsize && sel_y != y_cell - 1 - hsize)
      {
        sel_y = y_cell - 1 - hsize;
        fire = true;
      }
      if (fire)
      {
        DisplayDraw();
        if (selectChange != null)
          selectChange();
      }
      // Double check that cell is qualified
      if (x_event > 0 && y_event > 0 && cellClick != null)
        cellClick(x_event, y_event, r_event, p_event, e.Button);
      // Do these chequers
      if (e.Button == MouseButtons.Left)
      {
        // Set hot link on or off if cell item is a link and is pressed
        if (x_cell > 0 && y_cell > 0 && gcell[x_cell, y_cell] is CellItem)
        {
          CellItem c = (CellItem) gcell[x_cell, y_cell];
          if (c.is_link)
          {
            Size span = SpanSize(c, x_cell, y_cell);
            if (c.HitTest(span, c.tsize, p_cell) && linkClick != null)
              linkClick(x_cell, y_cell, e.Button);
          }
        }
        // Tick on and off check box if cell item has it and is pressed
        if (x_cell > 0 && y_cell > 0 && gcell[x_cell, y_cell] is CellItem)
        {
          CellItem c = (CellItem) gcell[x_cell, y_cell];
          if (c.has_box)
          {
            Size span = SpanSize(c, x_cell, y_cell);
            // The click must fall inside the aligned box rectangle, not just anywhere in the cell,
            // for the checkbox to toggle.
            if (c.HitTest(span, c.bsize, p_cell))
            {
              c.bstate = !c.bstate;
              DisplayDraw();
              if (checkChange != null)
                checkChange(x_cell, y_cell);
            }
          }
        }
      }
    }

    // Ledger mouse leave event handler
    private void Ledger_MouseLeave(object sender, System.EventArgs e)
    {
      Cursor = null;
      // Mouse is not in cell
      x_mouse = -1;
      y_mouse = -1;
      x_cell = 0;
      y_cell = 0;
      r_cell = Rectangle.Empty;
      p_cell = Point.Empty;
      CellTrackOff();
      // Tip window is off
      t_popup.DisplayOff();
    }

    // Ledger mouse wheel event handler
    private void Ledger_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      // Smoothie extender
      if (this.Focused && ScrollV.Visible)
      {
        Size latest = Size.Empty;
        // The wheel limits are the largest scroll offsets. An axis without a visible bar gets a
        // limit of 0.
        if (ScrollH.Visible)
          latest.Width = xpel - ScrollH.Size.Width;
        if (ScrollV.Visible)
          latest.Height = ypel.body - ScrollV.Size.Height;
        // One notch is 120 units of Delta. With 3 scroll lines per notch, wheel is 3. pels is the
        // font height / 6, so a 13 px font gives 2 px and one notch requests 6 px upward movement
        // per line unit.
        int wheel = e.Delta * SystemInformation.MouseWheelScrollLines / 120;
        // Wheel input is ignored while a BringIntoView scroll is animating.
        if (wheel != 0 && !MyScroll.Busy)
        {
          // Pixels per option
          int pels = this.Font.Height / 6;
          // Start running the wheel timer
          MyWheel.Force(new Point(x_index, y_index), latest, new Point(0, -wheel * pels));
          TimerAnim.Enabled = true;
        }
      }
    }

    // Ledger enabled changed event handler
    private void Ledger_EnabledChanged(object sender, System.EventArgs e)
    {
      // Effect
      DisplayDraw();
    }

    // Timer tick event handler
    private void TimerAnim_Tick(object sender, System.EventArgs e)
    {
      // Stop anim on completion
      if (!MyScroll.Timer() && !MyWheel.Timer())
        TimerAnim.Enabled = false;
    }

    // Vertical scrollbar event handlers
    private void ScrollV_ValueChanged(object sender, System.EventArgs e)
    {
      // Hide cell tip in case of scrolling
      t_popup.DisplayOff();
      // Scroll request
      y_index = ScrollV.Value;
      DisplayDraw();
      ResolveMouse();
      if (scrolled != null)
        scrolled();
    }

    // Horizontal scrollbar event handlers
    private void ScrollH_ValueChanged(object sender, System.EventArgs e)
    {
      // Hide cell tip in case of scrolling
      t_popup.DisplayOff();
      // Scroll request
      x_index = ScrollH.Value;
      DisplayDraw();
      ResolveMouse();
      if (scrolled != null)
        scrolled();
    }

    // Sub scroll to point
    private void SubScrollToPoint(Point TPos)
    {
      // Values are set only when they differ, so ValueChanged, and with it a redraw and the
      // Scrolled event, fires only on a real move.
      if (ScrollH.Value != TPos.X)
        ScrollH.Value = TPos.X;
      if (ScrollV.Value != TPos.Y)
        ScrollV.Value = TPos.Y;
    }

    // Font table item
    protected class MyFont
    {
      public Font f;
      public MyFont(string fname, int fsize, FontStyle fstyle)
      {
        // The size is in pixels, not points. FontSize 12 therefore gives 12 px text, and the
        // checkbox is also FontSize px square.
        f = new Font(fname, fsize, fstyle, GraphicsUnit.Pixel, 0);
      }
      public bool Test(string fname, int fsize, FontStyle fstyle)
      {
        bool yes = false;
        // The font matches only when the stored size equals the requested whole pixel size.
        if (String.Compare(f.Name, fname, true) == 0 && f.Size == fsize && f.Style == fstyle)
          yes = true;
        return yes;
      }
    }

    // Brush table item
    protected class MyBrush
    {
      public SolidBrush b;
      public MyBrush(Color bcolor)
      {
        b = new SolidBrush(bcolor);
      }
      public bool Test(Color bcolor)
      {
        bool yes = false;
        if (b.Color.A == bcolor.A)
          if (b.Color.R == bcolor.R)
            if (b.Color.G == bcolor.G)
              if (b.Color.B == bcolor.B)
                yes = true;
        return yes;
      }
    }

    // Cell table item
    protected class CellItem
    {
      public int      bnum_back;
      public int      x_align;
      public int      y_align;
      public int      x_span;
      public int      y_span;
      public int      fnum;
      public int      bnum_text;
      public string   tstring;
      public Size     tsize;
      public bool     is_link;
      public bool     has_box;
      public Size     bsize;
      public bool     bstate;
      public CellItem()
      {
        this.bnum_back  = -1;
        this.x_align    = 0;
        this.y_align    = 0;
        this.x_span     = 1;
        this.y_span     = 1;
        this.fnum       = 0;
        this.bnum_text  = -1;
        this.tstring    = String.Empty;
        this.tsize      = Size.Empty;
        this.is_link    = false;
        this.has_box    = false;
        this.bsize      = Size.Empty;
        this.bstate     = false;
      }
      // Calculate display size
      public Size DSize
      {
        get
        {
          Size p = Size.Empty;
          // Text part
          p.Width = this.tsize.Width;
          p.Height = this.tsize.Height;
          // Checkbox part
          if (this.has_box)
          {
            p.Width = Math.Max(p.Width, this.bsize.Width);
            p.Height = Math.Max(p.Height, this.bsize.Height);
          }
          return p;
        }
      }

      // Position
      public Point DPos(Point cpos, Size csize, Size dsize)
      {
        // Starts at top left
        Point p = new Point(cpos.X, cpos.Y);
        // Horizontal position
        switch (x_align)
        {
          // Alignment 0 is left or top, 1 is centered and 2 is right or bottom. For example, a 30
          // px item in an 80 px cell centered starts at +25.
          case 1: p.X = cpos.X + csize.Width / 2 - dsize.Width / 2; break;
          case 2: p.X = cpos.X + csize.Width - dsize.Width; break;
        }
        // Vertical position
        switch (y_align)
        {
          case 1: p.Y = cpos.Y + csize.Height / 2 - dsize.Height / 2; break;
          case 2: p.Y = cpos.Y + csize.Height - dsize.Height; break;
        }
        return p;
      }

      // Hit test
      public bool HitTest(Size csize, Size dsize, Point p)
      {
        // The rectangle is cell-relative because p_cell is the mouse position inside the cell.
        Rectangle dbox = new Rectangle(this.DPos(Point.Empty, csize, dsize), dsize);
        return dbox.Contains(p);
      }
    }

    // Pixel size for heading and body
    protected class PixelSize
    {
      public int head;
      public int body;
      public PixelSize()
      {
        head = 0;
        body = 0;
      }
      public PixelSize(int head, int body)
      {
        this.head = head;
        this.body = body;
      }
    }
  }
}
