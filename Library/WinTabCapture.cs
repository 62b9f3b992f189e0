/*
 * Hosts a WinTab tablet session inside a Windows Forms control and turns pen packets into strokes
 * on an off-screen bitmap. Open validates a device index against the list built in the
 * constructor, fits the control to the device's aspect ratio inside a frame, allocates the bitmap,
 * patches a context buffer and opens a WinTab context on this control's window handle. WndProc
 * then receives packet messages, scales their coordinates to the bitmap and draws line segments,
 * while Capture_Paint shows the bitmap stretched over the control. Close releases the context and
 * the bitmap, and Open calls it first so the control can be reopened.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Library {
public class WinTabCapture : Control {

 WinTabDeviceList	the_list;
 Bitmap  b_paper;
 /// <summary>
 /// Device surface width and height and pressure span, copied from the chosen device in Open;
 /// WndProc divides packet coordinates by dx and dy.
 /// </summary>
 int     dx;
 int     dy;
 int     dp;
 /// <summary>
 /// Last pen position in bitmap coordinates, or -1,-1 when no stroke is in progress, so the next
 /// packet starts a new line instead of joining the old one.
 /// </summary>
 int     px;
 int     py;
 int     p_size;
 Color   c_pen;
 Color   c_paper;
 /// <summary>
 /// True from the middle of Open until Close; tells Close that the bitmap and parent attachment
 /// still need releasing.
 /// </summary>
 bool    state;
 /// <summary>
 /// WinTab context handle, 0 when no context is open.
 /// </summary>
 int     h_context;

 public WinTabCapture() {

   // Querying WinTab here means the list holds the devices present when the control is created.
   the_list = new WinTabDeviceList();
   dx = 0;
   dy = 0;
   dp = 0;
   TabStop = false;

   Paint += new PaintEventHandler(Capture_Paint);

   b_paper  = null;
   p_size   = 1;
   c_pen    = Color.Black;
   c_paper  = Color.White;
   state    = false;
   h_context = 0;
   } //constructor

 public WinTabDeviceList TheList {
   get { return the_list; } 
   } //TheList

 public Bitmap TheBitmap {
   get { return b_paper; } 
   } //TheBitmap


 [DllImport("WinTab32.dll")]
   private static extern int WTInfo(int wCategory,	int nIndex,	byte[] lpOutput); 
 [DllImport("WinTab32.dll")]
   private static extern int WTOpen(int hWnd, byte[] lpLogCtx, bool fEnable); 
 [DllImport("WinTab32.dll")]
   private static extern bool WTEnable(int hCtx, bool fEnable); 
 [DllImport("WinTab32.dll")]
   private static extern bool WTClose(int hCtx);
 [DllImport("WinTab32.dll")]
   private static extern bool WTPacket(int hCtx, int wSerial, byte[] lpPkt);

 public void Open(int Device, Control Parent, Rectangle Frame, float Scale, 
                  int PSize, Color CPen, Color CPaper) {

   // Closing first releases any context and bitmap left by a previous Open, so repeated Open calls
   // start clean.
   Close();

   int i,j,k;
   int lo = 0;
   int hi = the_list.List.Count-1;
   // An empty device list gives hi = -1, so every index is rejected.
   if (Device < lo || Device > hi) 
       throw new Exception("Library.WinTabCapture.Open - Invalid device number");

   WinTabDevice dev = (WinTabDevice)the_list.List[Device];
   dx = dev.Surface.Width;
   dy = dev.Surface.Height;
   dp = dev.Pressure;

   // center and size the capture location
   float A0 = (float)Frame.Width / (float)Frame.Height;
   float A1 = (float)dx / (float)dy;
   int w, h;
   // Fit the device aspect inside Frame: for a 400x300 frame (A0 about 1.33) and a 2000x1000
   // surface (A1 = 2.0), A1 > A0 so w = 400 and h = 200, and y below is offset by 50 to center it
   // vertically.
   if (A1 > A0) {
     w = Frame.Width;
     h = (int)(Frame.Width / A1);
      }
   else {
     w = (int)(Frame.Height * A1);
     h = Frame.Height;
     }

   int x = Frame.Left + (Frame.Width-w)/2;
   int y = Frame.Top  + (Frame.Height-h)/2;
   base.Parent = Parent;
   SetBounds(x, y, w, h);

   // The bitmap size comes from the device surface times Scale, not from the control size;
   // painting stretches it to fit the control.
   int W = (int)(dx*Scale);
   int H = (int)(dy*Scale);

   // allocate bitmap
   b_paper = new Bitmap(W, H);
   p_size  = PSize;
   c_pen   = CPen;
   c_paper = CPaper;
   Clear();

   //display
   base.Visible = true;
   // state is set before WTOpen so that a failed open still lets Close dispose the bitmap and
   // detach the control.
   state = true;
   px    = -1;
   py    = -1;

   // WINTAB Interface Opening
   int x0,x1;
   // The default context is fetched into a 172-byte buffer and patched in place before opening.
   byte[] ax = new byte[172];
   k = WTInfo(WinTabConstant.WTI_DEFCONTEXT, 0, ax);

   UTF8Encoding enc = new UTF8Encoding(false);
   byte[] ay = enc.GetBytes("Library.WinTabCapture");
   // The first 40 bytes receive the UTF-8 name, truncated at 40 and zero-padded.
   for (i = 0; i < 40; i++)
     if (i < ay.Length)
       ax[i] = ay[i];
     else
       ax[i] = 0;

   x0 = BitConverter.ToInt32(ax,40);

   // CXO_MESSAGES is OR'd into the 32-bit word at offset 40 so the context posts WT_PACKET
   // messages, which WndProc handles.
   x1= x0 | WinTabConstant.CXO_MESSAGES;
   ay = BitConverter.GetBytes(x1);
   ax[40] = ay[0];
   ax[41] = ay[1];
   ax[42] = ay[2];
   ax[43] = ay[3];

   // The device index is written as a little 32-bit value at offset 56.
   ay = BitConverter.GetBytes(Device);
   ax[56] = ay[0];
   ax[57] = ay[1];
   ax[58] = ay[2];
   ax[59] = ay[3];

   // Requests button, X, Y and normal-pressure fields; WndProc reads them back as four 32-bit
   // values from a 16-byte packet.
   x0 = WinTabConstant.PK_BUTTONS | 
        WinTabConstant.PK_X |
	WinTabConstant.PK_Y |
	WinTabConstant.PK_NORMAL_PRESSURE;

   ay = BitConverter.GetBytes(x0);
   ax[64] =  ay[0];	
   ax[65] =  ay[1];	
   ax[66] =  ay[2];	
   ax[67] =  ay[3];	

   x0 = WinTabConstant.PK_BUTTONS;

   ay = BitConverter.GetBytes(x0);
   ax[68] =  ay[0];	
   ax[69] =  ay[1];	
   ax[70] =  ay[2];	
   ax[71] =  ay[3];	

   ax[72] = ax[64];
   ax[73] = ax[65];
   ax[74] = ax[66];
   ax[75] = ax[67];

   ax[80] = ax[76];
   ax[81] = ax[77];
   ax[82] = ax[78];
   ax[83] = ax[79];

   ay = BitConverter.GetBytes(0);
   ax[108] = ay[0];	
   ax[109] = ay[1];	
   ax[110] = ay[2];	
   ax[111] = ay[3];	

   ay = BitConverter.GetBytes(0);
   ax[112] = ay[0];	
   ax[113] = ay[1];	
   ax[114] = ay[2];	
   ax[115] = ay[3];	

   // The device extent dx, dy is written at offsets 120 and 124, the same extent WndProc divides
   // by when mapping to the bitmap.
   ay = BitConverter.GetBytes(dx);
   ax[120] =  ay[0];	
   ax[121] =  ay[1];	
   ax[122] =  ay[2];	
   ax[123] =  ay[3];	

   ay = BitConverter.GetBytes(dy);
   ax[124] =  ay[0];	
   ax[125] =  ay[1];	
   ax[126] =  ay[2];	
   ax[127] =  ay[3];	

   // WTOpen returns 0 on failure; Close then undoes the bitmap and parent setup before the
   // exception is thrown.
   h_context = WTOpen(this.Handle.ToInt32(), ax, true);
   if (h_context == 0) {
     Close();
     throw new Exception("Library.WinTabCapture.Open - Cannot open device.");
     }
   } //Open

 /// <summary>
 /// Requires an open capture, since b_paper is null before Open and after Close; Invalidate plus
 /// Update repaints at once.
 /// </summary>
 public void Clear() {
   Graphics g = Graphics.FromImage(b_paper);
   g.FillRectangle(new SolidBrush(c_paper), 0, 0, b_paper.Width, b_paper.Height);
   g.Dispose();
   Invalidate(); Update();
   } //Clear 

 /// <summary>
 /// Saving goes through Picture.SafeSave with the current bitmap; like Clear it needs an open
 /// capture.
 /// </summary>
 public void Write(String FName, ImageFormat FForm) {
   Picture.SafeSave(b_paper, FName, FForm);
   } //Write

 public  void Close() {
   if (h_context != 0)
      {
       // The context is disabled before closing, and the handle is zeroed so a second Close skips
       // this block.
       WTEnable(h_context, false);
       WTClose(h_context);
       h_context=0;
       }
   if (state) {
     state = false;

     base.Visible = false;
     // The control is detached from its parent here; Open attaches it again.
     base.Parent = null;
     b_paper.Dispose();
     b_paper = null;
     }
   } //Close

 protected override void WndProc (ref Message m) {
  
   // LParam is passed as the context handle and WParam as the packet serial to WTPacket.
   if (m.Msg == WinTabConstant.WT_PACKET) {

     byte[] ax = new byte[16];
     if (WTPacket(m.LParam.ToInt32(), m.WParam.ToInt32(), ax)) {
   
       int x0,x1,x2,x3,px1,py1;

       x0 = BitConverter.ToInt32(ax,0);
         
       // Only the upper 16 bits of the first word are compared with TBN_DOWN and TBN_UP.
       x0 >>= 16;
       
       x1 = BitConverter.ToInt32(ax,4);
       x2 = BitConverter.ToInt32(ax,8);
       x3 = BitConverter.ToInt32(ax,12);
   
       // Tablet units become bitmap pixels: with dx = 2000 and a 1000-pixel-wide bitmap, x1 = 1000
       // maps to 500.
       px1 = x1 * b_paper.Width / dx;
       py1 = x2 * b_paper.Height / dy;
   
       // A segment is drawn only when the event is not a press, a previous point exists and
       // pressure x3 is nonzero; Y is flipped so larger tablet Y values land higher on the bitmap.
       if (x0 != WinTabConstant.TBN_DOWN) {
         if (! (px == -1 && py == -1)) {
           if (x3 != 0) {
             Graphics g = Graphics.FromImage(b_paper);
   
             g.SmoothingMode = SmoothingMode.AntiAlias;

             g.DrawLine(new Pen(c_pen, p_size), 
                        px, b_paper.Height - py,
                        px1, b_paper.Height - py1);
             g.Dispose();
             Invalidate();
             }
           }
         }
   
       // A release ends the stroke; any other event, including the press, stores the point as the
       // start of the next segment.
       if (x0 == WinTabConstant.TBN_UP) {
          px=-1; py=-1;
          }
       else {
          px = px1; py = py1;
          }
        }
     }
   else
     base.WndProc (ref m);
   } //WndProc

 /// <summary>
 /// Background painting is skipped; Capture_Paint covers the whole client area with the stretched
 /// bitmap.
 /// </summary>
 protected override void OnPaintBackground(PaintEventArgs pevent) { }

 void Capture_Paint(Object sender, PaintEventArgs e) {
   if (b_paper!=null)
     e.Graphics.DrawImage(b_paper, 0, 0, base.Width, base.Height);
   } //Capture_Paint
 } //WinTabCapture

} //namespace
