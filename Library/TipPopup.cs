/*
 * Shows a borderless popup whose content comes from a marked-up string: plain text mixed with
 * ~CODE,param,...~ controls that change font, colour and position or add links and images, where
 * '_' makes the next character literal. The markup is laid out twice through MakeDisplay. The
 * first pass measures it on a throwaway 1x1 bitmap to size the windows, and the second draws it in
 * Paint_Info. Two no-activate TipForm windows are used: one for the content and a black one offset
 * behind it as a translucent shadow. Timed and faded showing and hiding are queued as TaskItem
 * steps that a 50 ms timer runs from the head. Clicks on link rectangles recorded during layout
 * raise LinkClick.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Library {
////////////////////////////////////////////////////////////////
public delegate void EventTipPopupLinkClick(string link);
/// <summary>
/// DisplayTimer, DisplayOn and DisplayOff all begin by clearing the task queue, so a newer call
/// cancels any steps still queued by an earlier one.
/// </summary>
public class TipPopup {
  //////////////////////////////////////////////////////////////
  // Data
  //////////////////////////////////////////////////////////////
  protected class TipForm : Form {
    //////////////////////////////////////////////////////////////
    // Data
    //////////////////////////////////////////////////////////////
    bool the_state;
    /// <summary>
    /// Pending window rectangle, set by Area and read by CreateParams and MoveWindow when the
    /// handle is built.
    /// </summary>
    Point d_pos;
    Size d_size;
    //////////////////////////////////////////////////////////////
    // Virtual
    //////////////////////////////////////////////////////////////
    protected override CreateParams CreateParams {
      get {
        // CreateParams is only read when a handle is created, so a new Area takes effect only at
        // the next DisplayOn, which rebuilds the handle.
        CreateParams t = base.CreateParams;
        // Showing the popup or clicking it leaves the owner form active rather than moving
        // activation to the popup.
        t.ExStyle |= 0x08000000; // WS_EX_NOACTIVATE
        t.X = d_pos.X;
        t.Y = d_pos.Y;
        t.Width = d_size.Width;
        t.Height = d_size.Height;
        return t;
      }
    }
    //////////////////////////////////////////////////////////////
    // Construct / Destruct
    //////////////////////////////////////////////////////////////
    public TipForm() {
      // A bare window: no frame, caption or taskbar button, placed where Area says, so the
      // client area is the whole popup.
      FormBorderStyle = FormBorderStyle.None;
      ControlBox = false;
      MinimizeBox = false;
      MaximizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.Manual;
      Text = string.Empty;
      the_state = false;
      d_pos = Point.Empty;
      d_size = Size.Empty;
    }
    //////////////////////////////////////////////////////////////
    ~TipForm() {
      DisplayOff();
    }
    //////////////////////////////////////////////////////////////
    // Members
    //////////////////////////////////////////////////////////////
    public void Area(int x_pos, int y_pos, int x_size, int y_size) {
      d_pos.X = x_pos;
      d_pos.Y = y_pos;
      d_size.Width = x_size;
      d_size.Height = y_size;
    }
    //////////////////////////////////////////////////////////////
    public void DisplayOn() {
      // Any existing handle is destroyed first, so CreateHandle builds a fresh window from the
      // current Area.
      DisplayOff();
      CreateHandle();
      // Shown without activation to match the no-activate style; the_state is set afterwards so
      // DisplayOff knows there is a handle to destroy.
      WinAPI.ShowWindow(Handle, 4); // SW_SHOWNA
      WinAPI.MoveWindow(Handle, d_pos.X, d_pos.Y, d_size.Width, d_size.Height, false);
      the_state = true;
    }
    //////////////////////////////////////////////////////////////
    public void DisplayOff() {
      // Only a handle created by DisplayOn is destroyed, so repeated calls, including the one from
      // the finalizer, do nothing further.
      if (the_state) {
        the_state = false;
        DestroyHandle();
      }
    }
    //////////////////////////////////////////////////////////////
    // Events
    //////////////////////////////////////////////////////////////
    protected override void OnPaintBackground(PaintEventArgs pevent) {
    }
    //////////////////////////////////////////////////////////////
  }
  //////////////////////////////////////////////////////////////
  protected class LinkItem {
    //////////////////////////////////////////////////////////////
    // Data
    //////////////////////////////////////////////////////////////
    public Rectangle area;
    /// <summary>
    /// The string raised through LinkClick when area is clicked; area is in the content window's
    /// client coordinates as laid out by MakeDisplay.
    /// </summary>
    public string link;
    //////////////////////////////////////////////////////////////
    // Construct
    //////////////////////////////////////////////////////////////
    public LinkItem() {
      area = Rectangle.Empty;
      link = string.Empty;
    }
    //////////////////////////////////////////////////////////////
    public LinkItem(Rectangle area, string link) {
      this.area = area;
      this.link = link;
    }
    //////////////////////////////////////////////////////////////
  }
  //////////////////////////////////////////////////////////////
  protected class TaskItem {
    //////////////////////////////////////////////////////////////
    // Data
    //////////////////////////////////////////////////////////////
    public int Wait;
    /// <summary>
    /// Task codes handled by Tick: 1 show, 2 hide, 3 fade in, 4 fade out.
    /// </summary>
    public int Task;
    //////////////////////////////////////////////////////////////
    // Construct
    //////////////////////////////////////////////////////////////
    public TaskItem() {
      Wait = 0;
      Task = 0;
    }
    //////////////////////////////////////////////////////////////
    public TaskItem(int the_wait, int the_task) {
      // Wait is stored negated so Tick can count it up by one per tick until it reaches zero; the
      // fade tasks then reuse it as a step counter from 0 to 5. Example: the_wait 20 is stored as
      // -20, so the task starts after 20 ticks of 50 ms, one second.
      Wait = the_wait * -1;
      Task = the_task;
    }
    //////////////////////////////////////////////////////////////
  }
  //////////////////////////////////////////////////////////////
  bool the_state;
  /// <summary>
  /// Markup last passed to DisplayTimer or DisplayOn; Paint_Info lays it out again on every paint.
  /// </summary>
  string the_text;
  /// <summary>
  /// Rebuilt on every MakeDisplay call, whether measuring or drawing.
  /// </summary>
  ArrayList link_list;
  /// <summary>
  /// Black window drawn p_shadow pixels down and right of TheInfo at 25 % opacity.
  /// </summary>
  TipForm TheShadow;
  TipForm TheInfo;
  Timer TheTimer;
  /// <summary>
  /// Margin in pixels that starts the layout and is added beyond the right and bottom edges of the
  /// content.
  /// </summary>
  int p_indent;
  /// <summary>
  /// Shadow offset in pixels on both axes.
  /// </summary>
  int p_shadow;
  Color c_back;
  /// <summary>
  /// Used as a queue: StackPush appends and StackPull removes index 0. Only the head item runs, and
  /// each item's Wait starts counting only once it reaches the head.
  /// </summary>
  ArrayList TaskStack;
  //////////////////////////////////////////////////////////////
  // Construct / Destruct
  //////////////////////////////////////////////////////////////
  public TipPopup() {
    the_state = false;
    the_text = string.Empty;
    link_list = new ArrayList();
    TheShadow = new TipForm();
    TheShadow.Paint += Paint_Shadow;
    TheInfo = new TipForm();
    TheInfo.Paint += Paint_Info;
    TheInfo.MouseDown += Info_MouseDown;
    TheInfo.MouseMove += Info_MouseMove;
    TheInfo.MouseLeave += Info_MouseLeave;
    TheTimer = new Timer();
    // The tick length is the unit of every Wait value.
    TheTimer.Interval = 50; // 20 per second
    TheTimer.Tick += Tick;
    p_indent = 4;
    p_shadow = 6;
    // Default content background; Paint_Info reads it on every paint, so a new ColorBack shows at
    // the next repaint.
    c_back = Color.FromKnownColor(KnownColor.Info);
    TaskStack = new ArrayList();
  }
  //////////////////////////////////////////////////////////////
  ~TipPopup() {
    DisplayOff();
  }
  //////////////////////////////////////////////////////////////
  // Properties
  //////////////////////////////////////////////////////////////
  public bool State {
    get {
      return the_state;
    }
  }
  //////////////////////////////////////////////////////////////
  public string Text {
    get {
      return the_text;
    }
  }
  //////////////////////////////////////////////////////////////
  public Color ColorBack {
    get {
      return c_back;
    }
    set {
      c_back = value;
    }
  }
  //////////////////////////////////////////////////////////////
  // Members
  //////////////////////////////////////////////////////////////
  public void DisplayTimer(bool fade, Form the_form, string text, int x_pos, int y_pos, int t_on, int t_off) {
    DisplayOff();
    the_text = text;
    // Get display info area
    Bitmap t = new Bitmap(1, 1);
    // Measuring pass with show false; the returned size, margins included, becomes the size of
    // both windows.
    Graphics g = Graphics.FromImage(t);
    Size z = MakeDisplay(g, false, the_text);
    g.Dispose();
    t.Dispose();
    // Set new display info area
    TheShadow.Owner = the_form;
    TheInfo.Owner = the_form;
    // The shadow keeps the same size but sits p_shadow lower and to the right, e.g. x_pos 100
    // gives a shadow at 106.
    TheShadow.Area(x_pos + p_shadow, y_pos + p_shadow, z.Width, z.Height);
    TheInfo.Area(x_pos, y_pos, z.Width, z.Height);
    // Wait and Display
    if (fade) {
      // The fade-in waits t_on ticks and then takes six more ticks. The fade-out's wait only
      // starts once it is at the head, so it counts from the end of the fade-in. Example: t_on 10
      // and t_off 40 give a 10-tick wait, 6 ticks of fade-in, a 30-tick wait, then 6 ticks of
      // fade-out.
      StackPush(new TaskItem(t_on, 3));
      // A negative difference is taken as zero, so hiding starts straight after showing.
      StackPush(new TaskItem(Math.Max(0, t_off - t_on), 4));
    } else {
      StackPush(new TaskItem(t_on, 1));
      // If t_off is below t_on, the stored Wait is positive rather than negative, so Tick runs the
      // hide on its first tick after the show.
      StackPush(new TaskItem(t_off - t_on, 2));
    }
  }
  //////////////////////////////////////////////////////////////
  public void DisplayOn(bool fade, Form the_form, string text, int x_pos, int y_pos) {
    DisplayOff();
    the_text = text;
    // Get display info area
    Bitmap t = new Bitmap(1, 1);
    Graphics g = Graphics.FromImage(t);
    Size z = MakeDisplay(g, false, the_text);
    g.Dispose();
    t.Dispose();
    // Set new display info area
    TheShadow.Owner = the_form;
    TheInfo.Owner = the_form;
    TheShadow.Area(x_pos + p_shadow, y_pos + p_shadow, z.Width, z.Height);
    TheInfo.Area(x_pos, y_pos, z.Width, z.Height);
    // Display
    if (fade) {
      // Queued with no delay, so the fade starts on the next tick; the_state becomes true only
      // then.
      StackPush(new TaskItem(0, 3));
      return;
    }
    the_state = true;
    // Both windows are created at zero opacity, then the content is raised to full and the shadow
    // to 25 %.
    TheShadow.Opacity = 0;
    TheInfo.Opacity = 0;
    TheShadow.DisplayOn();
    TheInfo.DisplayOn();
    TheInfo.Opacity = 1;
    TheInfo.AllowTransparency = false; // So we have 100% Opacity
    TheShadow.Opacity = 0.25;
  }
  //////////////////////////////////////////////////////////////
  public void DisplayOff() {
    DisplayOff(false);
  }
  //////////////////////////////////////////////////////////////
  public void DisplayOff(bool fade) {
    // Queued steps are dropped first, even a pending fade-out, so an older queued step cannot act
    // after this call.
    StackReset();
    if (the_state) {
      if (fade) {
        // The_state stays true until the last fade-out step destroys the windows; when nothing is
        // shown, no fade is queued.
        StackPush(new TaskItem(0, 4));
        return;
      }
      TheShadow.Opacity = 0;
      TheInfo.Opacity = 0;
      TheShadow.DisplayOff();
      TheInfo.DisplayOff();
      the_state = false;
    }
  }
  //////////////////////////////////////////////////////////////
  void StackReset() {
    // The timer is stopped only if something was queued; StackPush restarts it when the queue goes
    // from empty to one item.
    if (TaskStack.Count == 0) return;
    TaskStack.Clear();
    TheTimer.Enabled = false;
  }
  //////////////////////////////////////////////////////////////
  void StackPush(TaskItem i) {
    // The timer runs only while the queue holds items.
    if (TaskStack.Count == 0) TheTimer.Enabled = true;
    TaskStack.Add(i);
  }
  //////////////////////////////////////////////////////////////
  void StackPull() {
    if (TaskStack.Count == 0) return;
    TaskStack.RemoveAt(0);
    if (TaskStack.Count == 0) TheTimer.Enabled = false;
  }
  //////////////////////////////////////////////////////////////
  // Library
  //////////////////////////////////////////////////////////////
  void TestCount(ArrayList parms, int n) {
    // parms[0] is the code name, so the parameter count is Count - 1; ~SCALE,1.5~ gives ["SCALE",
    // "1.5"], a count of 2 and n = 1.
    if (parms.Count - 1 != n) {
      throw new Exception("Library.TipPopup - Control code \"" + parms[0] + "\" has the wrong number of parameters");
    }
  }
  //////////////////////////////////////////////////////////////
  int ToInt32(ArrayList parms, int i) {
    int r = 0;
    try {
      // Trim lets parameters carry spaces around commas; parsing uses the current culture.
      r = Convert.ToInt32(parms[i].ToString().Trim());
    } catch (Exception) {
      throw new Exception("Library.TipPopup - Control code \"" + parms[0] 
        + "\" has an invalid parameter {Parameter " + i + " is not Int32}");
    }
    return r;
  }
  //////////////////////////////////////////////////////////////
  float ToSingle(ArrayList parms, int i) {
    float r = 0;
    try {
      r = Convert.ToSingle(parms[i].ToString().Trim());
    } catch (Exception) {
      throw new Exception("Library.TipPopup - Control code \"" + parms[0] 
        + "\" has an invalid parameter {Parameter " + i + " is not Single}");
    }
    return r;
  }
  //////////////////////////////////////////////////////////////
  bool ToBoolean(ArrayList parms, int i) {
    bool r = false;
    try {
      r = Convert.ToBoolean(parms[i].ToString().Trim());
    } catch (Exception) {
      throw new Exception("Library.TipPopup - Control code \"" + parms[0] 
        + "\" has an invalid parameter {Parameter " + i + " is not Boolean}");
    }
    return r;
  }
  //////////////////////////////////////////////////////////////
  int LinkTest(int x, int y) {
    int r = -1;
    // The first rectangle containing the point wins; -1 means no link.
    for (int n = link_list.Count, i = 0; i < n; i++) {
      if (((LinkItem)link_list[i]).area.Contains(x, y)) {
        r = i;
        break;
      }
    }
    return r;
  }
  //////////////////////////////////////////////////////////////
  Size MakeDisplay(Graphics g, bool show, string text) {
    // Clear links
    link_list.Clear();
    // Prepare
    Size total_size = Size.Empty;
    // Layout starts at the top-left margin.
    Point next_pos = Point.Empty;
    next_pos.X = p_indent;
    next_pos.Y = p_indent;
    // Defaults apply at the start of every pass, so control codes never carry over between passes.
    Color display_color = Color.FromKnownColor(KnownColor.InfoText);
    int c1 = 0;
    int c2 = 0;
    int c3 = 0;
    int c4 = 0;
    bool display_shadow = false;
    string font_name = "Arial";
    int font_size = 12;
    bool font_bold = false;
    bool font_under = false;
    bool font_italic = false;
    float scale = 1.0F;
    string word = string.Empty;
    string temp = string.Empty;
    ArrayList control = new ArrayList();
    // Escape is true between an opening and a closing '~'; check is true when the previous
    // character was an unconsumed '_', which makes this one literal.
    bool escape = false;
    bool check = false;
    // The loop runs one step past the end (i == n) to flush the last text run and to detect an
    // unclosed control.
    for (int n = text.Length, i = 0; i <= n; i++) {
      if (i == n) { // End of text
        if (escape) {
          throw new Exception("Library.TipPopup - Control code incomplete {Unexpected end of text}");
        }
        // Display remaining text
        DisplayText(g, show, word, ref total_size, ref next_pos, display_color, display_shadow, font_name, font_size, font_bold, font_under, font_italic, scale);
        // Clear remaining text
        word = string.Empty;
        continue;
      }
      char c = text[i];
      // Check first character
      if (!check && c == '_') {
        // The underscore itself is never output. The next character is taken literally even when
        // it is '~', ',' or another '_', so "a_~b" shows "a~b".
        check = true;
        continue;
      }
      // Escape control
      if (escape) {
        if (!check && c == '~') { // End
          control.Add(temp);
          temp = string.Empty;
          // Only the code name is trimmed and upper-cased, so codes are case-insensitive. Font
          // names, link text and targets are kept exactly as written.
          string the_item = control[0].ToString().Trim().ToUpper();
          switch (the_item) {
            //////////////////////////////////////////////////////////////
            // ~BOOKMARK~  
            // Noop
            //////////////////////////////////////////////////////////////
            case "BOOKMARK": {
              break;
            }
            //////////////////////////////////////////////////////////////
            // ~SCALE,X~  
            // Scale X
            //////////////////////////////////////////////////////////////
            case "SCALE": {
              TestCount(control, 1);
              scale = ToSingle(control, 1);
              break;
            }
            //////////////////////////////////////////////////////////////
            // ~FONT,Name,Size,Bold,Under,Italic~  
            // Change font
            //////////////////////////////////////////////////////////////
            case "FONT": {
              TestCount(control, 5);
              font_name = control[1].ToString();
              font_size = ToInt32(control, 2);
              font_bold = ToBoolean(control, 3);
              font_under = ToBoolean(control, 4);
              font_italic = ToBoolean(control, 5);
              break;
            }
            //////////////////////////////////////////////////////////////
            // ~XTAB,X~  
            // Set next_pos.X to X;
            //////////////////////////////////////////////////////////////
            case "XTAB": {
              TestCount(control, 1);
              int x_tab = ToInt32(control, 1);
              // Example: XTAB,50 under SCALE,1.5 sets X to 4 + 75 = 79.
              next_pos.X = p_indent + (int)(x_tab * scale);
              break;
            }
            //////////////////////////////////////////////////////////////
            // ~YTAB,Y~  
            //   Set next_pos.Y to Y
            // ~YTAB,-Y~  
            //   Set next_pos.Y to bottom of display, then move down by Y - 1
            //////////////////////////////////////////////////////////////
            case "YTAB": {
              TestCount(control, 1);
              int y_tab = ToInt32(control, 1);
              if (y_tab < 0) {
                if (total_size.Height == 0) {
                  next_pos.Y = p_indent;
                } else {
                  // total_size.Height includes the bottom margin, so subtracting p_indent gives
                  // the bottom of the content so far. Example: height 40 with YTAB,-5 at scale 1
                  // gives 36 + 4 = 40.
                  next_pos.Y = total_size.Height - p_indent;
                }
                next_pos.Y += (int)((Math.Abs(y_tab) - 1) * scale);
              } else {
                next_pos.Y = p_indent + (int)(y_tab * scale);
              }
              break;
            }
            //////////////////////////////////////////////////////////////
            // ~COLOR,A,R,G,B~  
            // Color = A,R,G,B  
            //////////////////////////////////////////////////////////////
            case "COLOR": {
              TestCount(control, 4);
              // Each channel is clamped to 0..255 (300 becomes 255, -1 becomes 0), in the order
              // alpha, red, green, blue.
              c1 = Math.Min(255, Math.Max(0, ToInt32(control, 1)));
              c2 = Math.Min(255, Math.Max(0, ToInt32(control, 2)));
              c3 = Math.Min(255, Math.Max(0, ToInt32(control, 3)));
              c4 = Math.Min(255, Math.Max(0, ToInt32(control, 4)));
              display_color = Color.FromArgb(c1, c2, c3, c4);
              break;
            }
            //////////////////////////////////////////////////////////////
            // ~SHADOW,Shadow~  
            // Shadow = true or false
            //////////////////////////////////////////////////////////////
            case "SHADOW": {
              TestCount(control, 1);
              display_shadow = ToBoolean(control, 1);
              break;
            }
            //////////////////////////////////////////////////////////////
            // ~CRLF~  
            // Line feed
            //////////////////////////////////////////////////////////////
            case "CRLF": {
              TestCount(control, 0);
              next_pos.X = p_indent;
              // Each line advances by 120 % of the scaled font size, truncated, e.g. size 12 at
              // scale 1 gives 14. The step ignores the tallest item on the line.
              next_pos.Y += (int)(font_size * scale) * 120 / 100;
              break;
            }
            //////////////////////////////////////////////////////////////
            // ~LINK,Name,Link~  
            //////////////////////////////////////////////////////////////
            case "LINK": {
              TestCount(control, 2);
              string name = control[1].ToString();
              string link = control[2].ToString();
              int lxt = next_pos.X;
              int lyt = next_pos.Y;
              // Links are drawn in the HotTrack colour, underlined, in the current font name and
              // size but without bold, italic or shadow.
              Size link_size = DisplayText(g, show, name, ref total_size, ref next_pos, Color.FromKnownColor(KnownColor.HotTrack), false, font_name, font_size, false, true, false, scale);
              // The hit rectangle is built from the position before drawing and the measured size,
              // so it covers exactly the drawn link text.
              link_list.Add(new LinkItem(new Rectangle(lxt, lyt, link_size.Width, link_size.Height), link));
              break;
            }
            //////////////////////////////////////////////////////////////
            // ~IMAGEDATA,X,Y,$DATA~  
            //////////////////////////////////////////////////////////////
            case "IMAGEDATA": {
              TestCount(control, 3);
              int ix = ToInt32(control, 1);
              int iy = ToInt32(control, 2);
              string image_data = control[3].ToString();
              // The bitmap is ix by iy in 32-bit ARGB, and the decoded bytes go to Pointer.PutByte
              // with Scan0 while the bits are locked.
              byte[] arr = Convert.FromBase64String(image_data);
              Bitmap ibt = new Bitmap(ix, iy);
              BitmapData loba = ibt.LockBits(new Rectangle(Point.Empty, ibt.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
              Pointer.PutByte(loba.Scan0, arr);
              ibt.UnlockBits(loba);
              DisplayImage(g, show, ibt, ref total_size, ref next_pos, display_shadow, scale);
              ibt.Dispose();
              break;
            }
            //////////////////////////////////////////////////////////////
            // ~IMAGE,File~  
            //////////////////////////////////////////////////////////////
            case "IMAGE": {
              TestCount(control, 1);
              string image_file = control[1].ToString();
              // The file is loaded again on every pass, both measuring and painting, and disposed
              // straight after use.
              Bitmap ifl = new Bitmap(image_file);
              DisplayImage(g, show, ifl, ref total_size, ref next_pos, display_shadow, scale);
              ifl.Dispose();
              break;
            }
            //////////////////////////////////////////////////////////////
            // Unknown
            //////////////////////////////////////////////////////////////
            default: {
              throw new Exception("Library.TipPopup - Unknown control code \"" + control[0] + "\"");
            }
          }
          //////////////////////////////////////////////////////////////
          // Next
          //////////////////////////////////////////////////////////////
          control.Clear();
          escape = false;
        } else if (!check && c == ',') { // Next
          // A comma inside a control ends one parameter; "_," puts a literal comma into it.
          control.Add(temp);
          temp = string.Empty;
        } else {
          temp += c;
        }
      } else {
        if (!check && c == '~') { // Start
          // Pending text is flushed before the control is read, so a code affects only text after
          // it.
          DisplayText(g, show, word, ref total_size, ref next_pos, display_color, display_shadow, font_name, font_size, font_bold, font_under, font_italic, scale);
          word = string.Empty;
          escape = true;
        } else {
          word += c;
        }
      }
      // An underscore affects only the single character after it.
      check = false;
    }
    // The bounding box of everything placed, plus margins; empty or all-control text gives 0x0.
    return total_size;
  }
  //////////////////////////////////////////////////////////////
  Size DisplayText(Graphics g, bool show, string word,
      ref Size t_size, ref Point t_pos,
      Color d_color, bool d_shadow,
      string f_name, int f_size, bool f_bold, bool f_under, bool f_italic,
      float scale) {
    // Size
    Size text_size = Size.Empty;
    // Empty runs return Size.Empty and leave size and position unchanged, which happens at every
    // control with no text before it.
    if (word.Length > 0) {
      FontStyle s = FontStyle.Regular;
      if (f_bold) s |= FontStyle.Bold;
      if (f_under) s |= FontStyle.Underline;
      if (f_italic) s |= FontStyle.Italic;
      // The size is in pixels, f_size times scale, e.g. 12 at scale 1.5 gives an 18 px font.
      Font f = new Font(f_name, f_size * scale, s, GraphicsUnit.Pixel, 0);
      text_size = g.MeasureString(word, f).ToSize();
      if (show) {
        // Drop shadow
        if (d_shadow) {
          // The shadow offset is 5 % of the pixel size with a minimum of 1, so 12 px gives 1 and
          // 40 px gives 2. It is drawn first at alpha 64 so the text covers it.
          int dt = (int)Math.Max(1, (f_size * scale * 0.05F));
          Color di = Color.FromArgb(64, Color.Black);
          Brush db = new SolidBrush(di);
          g.DrawString(word, f, db, t_pos.X + dt, t_pos.Y + dt);
          db.Dispose();
        }
        // Normal text
        Brush b = new SolidBrush(d_color);
        g.DrawString(word, f, b, t_pos.X, t_pos.Y);
        b.Dispose();
      }
      f.Dispose();
      // Measurements
      t_size.Width = Math.Max(t_size.Width, t_pos.X + text_size.Width + p_indent);
      // The box grows to cover this run plus the margin. X advances while Y stays, so runs sit
      // side by side until CRLF or YTAB.
      t_size.Height = Math.Max(t_size.Height, t_pos.Y + text_size.Height + p_indent);
      t_pos.X += text_size.Width;
    }
    return text_size;
  }
  //////////////////////////////////////////////////////////////
  Size DisplayImage(Graphics g, bool show, Bitmap b, ref Size t_size, ref Point t_pos, bool d_shadow, float scale) {
    // Size
    Size image_size = new Size((int)(b.Width * scale), (int)(b.Height * scale));
    // The size is scaled and truncated, e.g. 30x20 at scale 1.5 gives 45x30. The measurement below
    // happens whether or not the image is drawn.
    if (show) {
      // Add image to display
      Rectangle d_rect = new Rectangle(t_pos, image_size);
      // Drop shadow
      if (d_shadow) {
        // A fixed 4 px offset, not scaled, filled at alpha 64 before the image so the image covers
        // it.
        int dt = 4;
        Rectangle r = new Rectangle(d_rect.X, d_rect.Y, d_rect.Width, d_rect.Height);
        r.Offset(dt, dt);
        Color di = Color.FromArgb(64, Color.Black);
        Brush db = new SolidBrush(di);
        g.FillRectangle(db, r);
        db.Dispose();
      }
      // Draw image
      g.DrawImage(b, d_rect, 0, 0, b.Width, b.Height, GraphicsUnit.Pixel);
    }
    // Measurements
    t_size.Width = Math.Max(t_size.Width, t_pos.X + image_size.Width + p_indent);
    t_size.Height = Math.Max(t_size.Height, t_pos.Y + image_size.Height + p_indent);
    // Like text, images advance X only.
    t_pos.X += image_size.Width;
    return image_size;
  }
  //////////////////////////////////////////////////////////////
  // Events
  //////////////////////////////////////////////////////////////
  public event EventTipPopupLinkClick LinkClick;
  //////////////////////////////////////////////////////////////
  void Tick(object sender, EventArgs e) {
    // Only the head item is processed, one step per tick.
    if (TaskStack.Count == 0) return;
    TaskItem it = (TaskItem)TaskStack[0];
    // A negative Wait is counted up first; the task body runs on the first tick after it reaches
    // zero.
    if (it.Wait < 0) {
      it.Wait++;
      return;
    }
    switch (it.Task) {
      //////////////////////////////////////////////////////////////
      // Display ON
      //////////////////////////////////////////////////////////////
      case 1: {
        // Same sequence as the immediate path in DisplayOn.
        the_state = true;
        TheShadow.Opacity = 0;
        TheInfo.Opacity = 0;
        TheShadow.DisplayOn();
        TheInfo.DisplayOn();
        TheInfo.Opacity = 1;
        TheInfo.AllowTransparency = false; // So we have 100% Opacity
        TheShadow.Opacity = 0.25;
        StackPull();
        break;
      }
      //////////////////////////////////////////////////////////////
      // Display OFF
      //////////////////////////////////////////////////////////////
      case 2: {
        TheShadow.Opacity = 0;
        TheInfo.Opacity = 0;
        TheShadow.DisplayOff();
        TheInfo.DisplayOff();
        the_state = false;
        StackPull();
        break;
      }
      //////////////////////////////////////////////////////////////
      // Display Fade ON
      //////////////////////////////////////////////////////////////
      case 3: {
        // The fade-in takes six ticks. Step 0 creates both windows at zero opacity, steps 1 to 4
        // raise the content by 0.2, and step 5 sets full opacity, shows the shadow and dequeues.
        // The shadow stays invisible during the fade.
        switch (it.Wait) {
          case 0: {
            the_state = true;
            TheShadow.Opacity = 0;
            TheInfo.Opacity = 0;
            TheShadow.DisplayOn();
            TheInfo.DisplayOn();
            it.Wait++;
            break;
          }
          case 1: {
            TheInfo.Opacity = 0.2;
            it.Wait++;
            break;
          }
          case 2: {
            TheInfo.Opacity = 0.4;
            it.Wait++;
            break;
          }
          case 3: {
            TheInfo.Opacity = 0.6;
            it.Wait++;
            break;
          }
          case 4: {
            TheInfo.Opacity = 0.8;
            it.Wait++;
            break;
          }
          case 5: {
            TheInfo.Opacity = 1;
            TheInfo.AllowTransparency = false; // So we have 100% Opacity
            TheShadow.Opacity = 0.25;
            StackPull();
            break;
          }
        }
        break;
      }
      //////////////////////////////////////////////////////////////
      // Display Fade OFF
      //////////////////////////////////////////////////////////////
      case 4: {
        // The fade-out hides the shadow on the first step and lowers the content by 0.2 per tick.
        // It destroys both windows on the sixth tick, and only then clears the_state.
        switch (it.Wait) {
          case 0: {
            TheShadow.Opacity = 0;
            TheInfo.Opacity = 0.8;
            it.Wait++;
            break;
          }
          case 1: {
            TheInfo.Opacity = 0.6;
            it.Wait++;
            break;
          }
          case 2: {
            TheInfo.Opacity = 0.4;
            it.Wait++;
            break;
          }
          case 3: {
            TheInfo.Opacity = 0.2;
            it.Wait++;
            break;
          }
          case 4: {
            TheInfo.Opacity = 0;
            it.Wait++;
            break;
          }
          case 5: {
            TheShadow.DisplayOff();
            TheInfo.DisplayOff();
            the_state = false;
            StackPull();
            break;
          }
        }
        break;
      }
    }
  }
  //////////////////////////////////////////////////////////////
  void Paint_Shadow(object sender, PaintEventArgs e) {
    // Fetch
    TipForm the_form = (TipForm)sender;
    // The whole client area is filled black; the window's 0.25 opacity is what makes the shadow
    // translucent.
    int x_size = the_form.ClientSize.Width;
    int y_size = the_form.ClientSize.Height;
    // Draw
    Color d_color = Color.Black;
    Brush b = new SolidBrush(d_color);
    e.Graphics.FillRectangle(b, 0, 0, x_size, y_size);
    b.Dispose();
  }
  //////////////////////////////////////////////////////////////
  void Paint_Info(object sender, PaintEventArgs e) {
    // Fetch
    TipForm the_form = (TipForm)sender;
    int x_size = the_form.ClientSize.Width;
    int y_size = the_form.ClientSize.Height;
    // Draw Buffer
    Bitmap t = new Bitmap(x_size, y_size);
    // Everything is drawn into a client-sized bitmap and copied in one DrawImage, which, with the
    // empty OnPaintBackground, puts only the finished image on screen.
    Graphics g = Graphics.FromImage(t);
    // Clear background
    Brush b = new SolidBrush(c_back);
    // The background is filled first so the edge and content are drawn over it.
    g.FillRectangle(b, 0, 0, x_size, y_size);
    b.Dispose();
    // Antialias
    g.SmoothingMode = SmoothingMode.AntiAlias;
		// The drawing pass below uses the same text as the measuring pass, so the content fits the
		// window and link_list gets rectangles matching what is drawn.
		g.InterpolationMode = InterpolationMode.HighQualityBilinear;
		g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
    // Make background edge
    Effects.Make3dEdge(g, new Rectangle(0, 0, x_size, y_size));
    // Display
    MakeDisplay(g, true, the_text);
    g.Dispose();
    // Draw Onscreen Buffer
    e.Graphics.DrawImage(t, 0, 0);
    t.Dispose();
  }
  //////////////////////////////////////////////////////////////
  void Info_MouseDown(object sender, MouseEventArgs e) {
    TipForm the_form = (TipForm)sender;
    // Activation goes back to the owner form, since the popup itself is never activated.
    the_form.Owner.Activate();
    // Hit-tested against the rectangles from the last layout pass, i.e. the last paint.
    int i = LinkTest(e.X, e.Y);
    if (i != -1) {
      the_form.Cursor = Cursors.Hand;
      if (LinkClick != null) {
        // Handlers receive the link target, not the displayed link text.
        LinkClick(((LinkItem)link_list[i]).link);
      }
    } else {
      the_form.Cursor = Cursors.Default;
    }
  }
  //////////////////////////////////////////////////////////////
  void Info_MouseMove(object sender, MouseEventArgs e) {
    TipForm the_form = (TipForm)sender;
    // The cursor shows a hand only over a link rectangle.
    int i = LinkTest(e.X, e.Y);
    if (i != -1) {
      the_form.Cursor = Cursors.Hand;
      return;
    }
    the_form.Cursor = Cursors.Default;
  }
  //////////////////////////////////////////////////////////////
  void Info_MouseLeave(object sender, EventArgs e) {
    TipForm the_form = (TipForm)sender;
    // Restores the normal cursor when the pointer leaves the popup.
    the_form.Cursor = Cursors.Default;
  }
  //////////////////////////////////////////////////////////////
}
////////////////////////////////////////////////////////////////
}
