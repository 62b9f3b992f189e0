/*
 * Shows a colour-picking dialog: twelve hue columns in ten shades plus a gray column, drawn once
 * into a bitmap in the constructor, with a ring marking the chosen cell. Mouse presses and drags
 * map the pointer to a cell and take its colour. The Selected property moves the ring to the
 * nearest cell but keeps the exact colour, and the hex box sets Selected when it loses focus.
 * Every path updates SColor and SPos and ends in Redraw, which repaints the grid and refreshes the
 * sample panel and hex text.
 */
namespace Library {
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
public class FormColor:Form {
private System.Windows.Forms.Label LabelSample;
private System.Windows.Forms.Panel PanelSample;
private System.Windows.Forms.Button PushOK;
private System.Windows.Forms.Button PushCancel;
private System.Windows.Forms.Label LabelRGB;
private System.Windows.Forms.TextBox TextRGB;

//--required designer variable

private System.ComponentModel.Container components = null;

// ----- Initialize ------------------------------------
private string IName="";
public InitFile Init;
// ------------------------------------------------------
// ----- Public ----------------------------------------
public Color Selected {
 get { return(ColorFromInt(SColor)); }
 set {
  // The setter checks every palette cell for the smallest squared RGB distance, keeping the first
  // cell on ties, and moves the ring there. It stores the exact colour, not the cell's, so the
  // sample and hex text show the value given. For example, White matches the top gray cell at
  // distance 0.
  int r=value.R; int g=value.G; int b=value.B;
  int bd=0;
  for (int x=0; x < PSize.Width; x++) {
  for (int y=0; y < PSize.Height; y++) {
   int rgb=Pal[x,y];
   int dr=r - (rgb & 0xff);
   int dg=g - ((rgb & 0xff00)>>8);
   int db=b - ((rgb & 0xff0000)>>16);
   int dist=(dr*dr)+(dg*dg)+(db*db);
   bool store=false;
   // The first cell seeds bd, so no starting maximum is needed.
   if ((x==0) && (y==0)) { store=true; }
   else if (dist < bd) { store=true; }
   if (store) {
    bd=dist;
    SPos.X=x; SPos.Y=y;
   }
  }
  }
  SColor=IntFromColor(value);
  Redraw();
 }
}
// ----- Private ---------------------------------------
private void Mouse(Point mpos) {
 // Integer division turns the pixel into a cell inside the one-pixel frame. Columns 0..11 are
 // hues, 12 is the unframed gap and is ignored, and 13..15 are the three-wide gray block, folded
 // onto palette column 12; an offset of 160 gives 160/12=13, which becomes 12.
 int x=(mpos.X - (BPos.X+1))/CSize.Width;
 int y=(mpos.Y - (BPos.Y+1))/CSize.Height;
 if (x < 0) { return; }
 if (x >= PSize.Width + 3) { return; }
 if (y < 0) { return; }
 if (y >= PSize.Height) { return; }
 if (x == PSize.Width - 1) { return; }
 if (x >= PSize.Width) { x=PSize.Width-1; }
 SPos.X=x; SPos.Y=y;
 SColor=Pal[x,y];
 Redraw();
}
private void Redraw() {
 // Update paints at once, so the ring follows a drag immediately.
 Invalidate(false); Update();
 Color c=Selected;
 PanelSample.BackColor=c;
 TextRGB.Text=HexFromColor(c);
 TextRGB.Select(0,0);
}
// ------------------------------------------------------
// ----- Display ---------------------------------------
private Size CSize;
/// <summary>
/// PSize counts cells: 13 columns (12 hues plus gray) by 10 rows. Band, Mix and Pal are all sized
/// from it.
/// </summary>
private Size PSize;
private int[,] Band;
private int[,] Mix;
/// <summary>
/// Pal is indexed [column,row] and holds colours packed by IntFromColor.
/// </summary>
private int[,] Pal;
private Point BPos;
private Size BSize;
private Bitmap BImage;
private Size TSize;
private Bitmap TImage;
/// <summary>
/// SPos is the cell under the ring, which need not hold SColor exactly.
/// </summary>
private Point SPos;
/// <summary>
/// Red is in the low byte, green in the next and blue in the third, matching IntFromColor and
/// ColorFromInt.
/// </summary>
private int SColor;
// ------------------------------------------------------
// ----- Mouse -----------------------------------------
private bool Drag;
// ------------------------------------------------------
// ----- Construct -------------------------------------
public FormColor() {
 InitializeComponent();
 AssemblyInfo a=new AssemblyInfo();
 IName=a.RPath + "LibFormColor.Init";
 Init=new InitFile();
 // 12 hue columns and a gray column, each of 10 shades, in cells of 12x12 pixels.
 CSize=new Size(12, 12);
 PSize=new Size(13, 10);
 // Band holds the red, green and blue of each hue at full strength, every 30 degrees round the
 // colour wheel from red.
 int hues=PSize.Width - 1;
 Band=new int[hues, 3];
 for (int x=0; x < hues; x++) {
  Color h=HueColor(x * 360 / hues);
  Band[x,0]=h.R; Band[x,1]=h.G; Band[x,2]=h.B;
 }
 // Mix holds, for each shade, how much white and how much black goes in (0..255): the top rows
 // are pale, the middle row is the pure hue and the bottom rows are dark.
 int half=PSize.Height / 2;
 Mix=new int[PSize.Height, 2];
 for (int y=0; y < PSize.Height; y++) {
  // With half=5, row 0 mixes in 212 of white and row 4 mixes in 42; row 5 mixes in 42 of black and
  // row 9 mixes in 212.
  if (y < half) { Mix[y,0]=255 * (half - y) / (half + 1); Mix[y,1]=0; }
  else { Mix[y,0]=0; Mix[y,1]=255 * (y - half + 1) / (PSize.Height - half + 1); }
 }
 // The palette: shades of each hue, then the gray column from white to black.
 Pal=new int[PSize.Width, PSize.Height];
 for (int y=0; y < PSize.Height; y++) {
  for (int x=0; x < hues; x++) {
   int[] c=new int[3];
   for (int k=0; k < 3; k++) {
    int v=Band[x,k];
    // White is blended in first, then black. Red in row 0 gets green 0+255*212/255=212, giving
    // (255,212,212).
    v=v + ((255 - v) * Mix[y,0]) / 255;
    v=v - (v * Mix[y,1]) / 255;
    c[k]=v;
   }
   Pal[x,y]=IntFromColor(Color.FromArgb(c[0], c[1], c[2]));
  }
  // Runs from 255 in row 0 to 0 in row 9; row 4 gives 255*5/9=141.
  int gray=255 * (PSize.Height - 1 - y) / (PSize.Height - 1);
  Pal[hues,y]=IntFromColor(Color.FromArgb(gray, gray, gray));
 }
 // The boxes: a gap column before the gray column, which is drawn three cells wide; one pixel of
 // frame round it all.
 BSize=new Size((PSize.Width + 3) * CSize.Width + 2, PSize.Height * CSize.Height + 2);
 // BSize is 16*12+2=194 wide, so with the 222-pixel client width set by InitializeComponent,
 // BPos.X is 14. InitializeComponent must therefore run first.
 BPos=new Point((this.ClientSize.Width - BSize.Width) / 2, 30);
 BImage=new Bitmap(BSize.Width, BSize.Height);
 Graphics g=Graphics.FromImage(BImage);
 g.Clear(this.BackColor);
 for (int y=0; y < PSize.Height; y++) {
  for (int x=0; x < PSize.Width; x++) {
   int cx=x;
   int cw=1;
   if (x == hues) { cx=PSize.Width; cw=3; }
   Brush b=new SolidBrush(ColorFromInt(Pal[x,y]));
   g.FillRectangle(b, 1 + cx * CSize.Width, 1 + y * CSize.Height, cw * CSize.Width, CSize.Height);
   b.Dispose();
  }
 }
 // One frame surrounds the twelve hue columns and a second surrounds the gray block, leaving the
 // gap between them unframed.
 g.DrawRectangle(Pens.Black, 0, 0, hues * CSize.Width + 1, BSize.Height - 1);
 g.DrawRectangle(Pens.Black, PSize.Width * CSize.Width, 0, 3 * CSize.Width + 1, BSize.Height - 1);
 g.Dispose();
 // The selector: a black and white ring inside the cell, clear in the middle.
 TSize=new Size(CSize.Width - 2, CSize.Height - 2);
 TImage=new Bitmap(TSize.Width, TSize.Height);
 g=Graphics.FromImage(TImage);
 g.Clear(Color.Transparent);
 g.DrawRectangle(Pens.Black, 0, 0, TSize.Width - 1, TSize.Height - 1);
 g.DrawRectangle(Pens.White, 1, 1, TSize.Width - 3, TSize.Height - 3);
 g.Dispose();
 Drag=false;
 SPos=Point.Empty;
 // Runs last because the setter needs Pal, the controls and Redraw; White lands on the top gray
 // cell.
 Selected=Color.White;
}
// Full-strength colour of a hue in degrees (0 red, 120 green, 240 blue).
private static Color HueColor(int hue) {
 // Folds negative and large angles into 0..359. For example, 30 gives sextant 0 and f=127,
 // producing (255,127,0).
 int h=((hue % 360) + 360) % 360;
 int s=h / 60;
 int f=(h % 60) * 255 / 60;
 switch (s) {
  case 0: return(Color.FromArgb(255, f, 0));
  case 1: return(Color.FromArgb(255 - f, 255, 0));
  case 2: return(Color.FromArgb(0, 255, f));
  case 3: return(Color.FromArgb(0, 255 - f, 255));
  case 4: return(Color.FromArgb(f, 0, 255));
  default: return(Color.FromArgb(255, 0, 255 - f));
 }
}
// ------------------------------------------------------


protected override void Dispose(bool disposing) {
 if (disposing && (components != null)) { components.Dispose(); }
 base.Dispose(disposing);
}

//--NOTE: required for Windows Form Designer support...do not modify
//--the contents of this with the code editor!
private void InitializeComponent() {
  this.PushCancel = new System.Windows.Forms.Button();
  this.PushOK = new System.Windows.Forms.Button();
  this.LabelSample = new System.Windows.Forms.Label();
  this.PanelSample = new System.Windows.Forms.Panel();
  this.LabelRGB = new System.Windows.Forms.Label();
  this.TextRGB = new System.Windows.Forms.TextBox();
  this.SuspendLayout();
  // 
  // PushCancel
  // 
  this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
  this.PushCancel.Location = new System.Drawing.Point(116, 168);
  this.PushCancel.Name = "PushCancel";
  this.PushCancel.Size = new System.Drawing.Size(64, 24);
  this.PushCancel.TabIndex = 5;
  this.PushCancel.Text = "Cancel";
  // 
  // PushOK
  // 
  this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
  this.PushOK.Location = new System.Drawing.Point(44, 168);
  this.PushOK.Name = "PushOK";
  this.PushOK.Size = new System.Drawing.Size(64, 24);
  this.PushOK.TabIndex = 4;
  this.PushOK.Text = "OK";
  // 
  // LabelSample
  // 
  this.LabelSample.Location = new System.Drawing.Point(8, 8);
  this.LabelSample.Name = "LabelSample";
  this.LabelSample.Size = new System.Drawing.Size(36, 16);
  this.LabelSample.TabIndex = 0;
  this.LabelSample.Text = "Color:";
  // 
  // PanelSample
  // 
  this.PanelSample.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
  this.PanelSample.Location = new System.Drawing.Point(48, 4);
  this.PanelSample.Name = "PanelSample";
  this.PanelSample.Size = new System.Drawing.Size(60, 20);
  this.PanelSample.TabIndex = 1;
  // 
  // LabelRGB
  // 
  this.LabelRGB.Location = new System.Drawing.Point(116, 8);
  this.LabelRGB.Name = "LabelRGB";
  this.LabelRGB.Size = new System.Drawing.Size(36, 16);
  this.LabelRGB.TabIndex = 2;
  this.LabelRGB.Text = "RGB:";
  // 
  // TextRGB
  // 
  this.TextRGB.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
  this.TextRGB.Location = new System.Drawing.Point(156, 4);
  this.TextRGB.MaxLength = 6;
  this.TextRGB.Name = "TextRGB";
  this.TextRGB.Size = new System.Drawing.Size(60, 20);
  this.TextRGB.TabIndex = 3;
  this.TextRGB.TabStop = false;
  this.TextRGB.Text = "";
  this.TextRGB.Leave += new System.EventHandler(this.TextRGB_Leave);
  // 
  // FormColor
  // 
  this.AcceptButton = this.PushOK;
  this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
  this.CancelButton = this.PushCancel;
  this.ClientSize = new System.Drawing.Size(222, 196);
  this.ControlBox = false;
  this.Controls.Add(this.TextRGB);
  this.Controls.Add(this.LabelRGB);
  this.Controls.Add(this.PanelSample);
  this.Controls.Add(this.LabelSample);
  this.Controls.Add(this.PushCancel);
  this.Controls.Add(this.PushOK);
  this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
  this.MaximizeBox = false;
  this.MinimizeBox = false;
  this.Name = "FormColor";
  this.ShowInTaskbar = false;
  this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
  this.Text = "Select a Color";
  this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormColor_MouseDown);
  this.Closing += new System.ComponentModel.CancelEventHandler(this.FormColor_Closing);
  this.Load += new System.EventHandler(this.FormColor_Load);
  this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FormColor_MouseUp);
  this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormColor_Paint);
  this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormColor_MouseMove);
  this.ResumeLayout(false);
 }
// ------------------------------------------------------
//--Form Events ---------------------------------------
private void FormColor_Load(object sender, System.EventArgs e) {
 // Passes the same IName path used on closing, where FormSave runs before FileSave.
 Init.FileLoad(IName);
 Init.FormLoad(this);
}
private void FormColor_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
 Init.FormSave(this);
 Init.FileSave(IName);
}
/// <summary>
/// Left empty so the background is not erased separately; Paint fills it in its offscreen buffer
/// and copies the whole frame at once.
/// </summary>
protected override void OnPaintBackground(PaintEventArgs pevent) {
}
private void FormColor_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
 Brush brush;
 Size fsize=this.ClientSize;
 Bitmap buffer=new Bitmap(fsize.Width, fsize.Height);
 Graphics g=Graphics.FromImage(buffer);
 // ----- Background ------------------------------------
 brush=new SolidBrush(this.BackColor);
 g.FillRectangle(brush, 0, 0, fsize.Width, fsize.Height);
 brush.Dispose();
 // ----- Color boxes -----------------------------------
 g.DrawImage(BImage, BPos.X, BPos.Y);
 // ----- Selector --------------------------------------
 Point tpos=new Point(BPos.X + 1 + (SPos.X * CSize.Width) + ((CSize.Width - TSize.Width)/2),
  BPos.Y + 1 + (SPos.Y * CSize.Height) + ((CSize.Height - TSize.Height)/2));
 // The ring is inset (12-10)/2=1 pixel in its cell. For gray it is shifted two cells right, to the
 // middle of the three-wide block.
 if (SPos.X == (PSize.Width - 1)) { tpos.X += (CSize.Width * 2); }
 g.DrawImage(TImage, tpos.X, tpos.Y);
 g.Dispose();
 e.Graphics.DrawImage(buffer, 0, 0);
 buffer.Dispose();
}
// ------------------------------------------------------
// --Mouse Events -----------------------------------
private void FormColor_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
 if (Drag) { Mouse(new Point(e.X, e.Y)); }
}
private void FormColor_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
 // Drag stays true until release, so moves keep selecting cells.
 Drag=true;
 Mouse(new Point(e.X, e.Y));
}
private void FormColor_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
 Drag=false;
}
// ------------------------------------------------------
// ----- Fields ----------------------------------------
private void TextRGB_Leave(object sender, System.EventArgs e) {
 // Whatever GetHex yields is read as RRGGBB and then snapped by Selected, so the ring shows the
 // nearest cell.
 Selected=ColorFromHex(((TextBox)sender).Text);
}
// ------------------------------------------------------
// ----- Convert ---------------------------------------
private Color ColorFromInt(int i) {
 int r=(i & 0xff);
 int g=(i & 0xff00)>>8;
 int b=(i & 0xff0000)>>16;
 Color z=Color.FromArgb(r, g, b);
 return(z);
}
private int IntFromColor(System.Drawing.Color c) {
 int r=c.R; int g=c.G; int b=c.B;
 int z=r | (g << 8) | (b << 16);
 return(z);
}
private Color ColorFromHex(string h) {
 int i=(int)TextForm.GetHex(h);
 // The hex text puts red in the high byte, the reverse of the internal packing, where red is the
 // low byte.
 int r=(i & 0xff0000)>>16;
 int g=(i & 0xff00)>>8;
 int b=(i & 0xff);
 Color z=Color.FromArgb(r,g,b);
 return(z);
}
private string HexFromColor(Color c) {
 // Writes R, G and B in the order ColorFromHex reads them back.
 string z=TextForm.SetHex(c.R, 2) + TextForm.SetHex(c.G, 2) + TextForm.SetHex(c.B, 2);
 return(z);
}
// ------------------------------------------------------
}
}
