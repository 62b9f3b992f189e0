/*
 * Shows an image scaled to fit a 240 by 180 area in a fixed dialog and lets the user drag a crop
 * frame over it, then maps that frame back to source pixels. ImageLoad sets the display scale and
 * an initial frame; Paint draws the image, frame and handles; MouseDown picks a handle, MouseMove
 * resizes or moves the frame inside the image, and MouseUp ends the drag. The geometry is kept in
 * client coordinates, and only CRect and ImageSave convert it back through Factor. When Ratio is
 * nonzero, the corner handles are hidden and each edit keeps width equal to height times Ratio.
 * Form settings are read on Load and written on Closing through Init.
 */
namespace Library {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Windows.Forms;

	public class FormCrop: System.Windows.Forms.Form {
		// constants
		private const int  dx = 240,
		                   dy = 180,
		                   nx = 8,
		                   ny = 8;
		// constructor controls
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		// designer variables
		private System.ComponentModel.Container components = null;
		// internal fields
		private string       IName;
		// public
		public InitFile      Init;
		/// <summary>
		/// BPos and BSize are the shown image's rectangle in client coordinates, and Factor is the
		/// number of displayed pixels per source pixel (1 or less).
		/// </summary>
		private Bitmap       BShow;
		private Point        BPos;
		private Size         BSize;
		private float        Factor;
		/// <summary>
		/// CPos and CSize are the crop frame in client coordinates; every handle position is
		/// derived from them.
		/// </summary>
		private Point        CPos;
		private Size         CSize;
		/// <summary>
		/// Ratio is width divided by height; zero means free cropping. Set it before ImageLoad so
		/// the initial frame already has that shape.
		/// </summary>
		public float         Ratio;
		/// <summary>
		/// DragNode is 0 when no drag is active, otherwise the handle number 1 to 9 from
		/// GetNodePos; XDrag and YDrag hold the click's offset from that handle's centre.
		/// </summary>
		private int          DragNode;
		private int          XDrag;
		private int          YDrag;
		// public properties
		public Bitmap BImage {
			get {
				return BShow;
			}
		}
		public Rectangle CRect {
			get {
				// Removes the display offset and divides by Factor, rounding to the nearest pixel;
				// for example, with Factor 0.5 and CPos.X 20 past BPos.X, x is 40.
				int      x = (int)( (CPos.X - BPos.X)/Factor + 0.5f),
				         y = (int)( (CPos.Y - BPos.Y)/Factor + 0.5f),
				         w = (int)(  CSize.Width /Factor + 0.5f),
				         h = (int)(  CSize.Height/Factor + 0.5f);
				// The width is rebuilt from the rounded height so the returned size keeps Ratio
				// exactly after rounding.
				if(Ratio != 0f) {
					w =  (int)(h * Ratio + 0.5f);
				}
				return new Rectangle(x, y, w, h);
			}
		}
		// construction/destruction
		public FormCrop() {
			InitializeComponent();
			// Settings go to LibFormCrop.Init beside the program, or to the parent's token of
			// that name when Init.Parent is set.
			AssemblyInfo a = new AssemblyInfo();
			IName  = a.RPath + "LibFormCrop.Init";
			Init   = new InitFile();
			BShow  = null;
			BPos   = Point.Empty;
			BSize  = Size.Empty;
			Factor = 1.0f;
			CPos   = Point.Empty;
			CSize  = Size.Empty;
			Ratio  = 0f;
			DragNode = 0;
			XDrag  = 0;
			YDrag  = 0;
		}
		public void ImageLoad(string FName) {
			// The previous image is dropped first, so a missing file leaves the form with no image
			// and ImageSave will then throw.
			ImageDump();
			if(File.Exists(FName)) {
				BShow = Picture.SafeLoad(FName);
			} else {
				throw new Exception("Library.FormCrop - Image file \"" + FName + "\" not found");
			}
			int      w = BShow.Size.Width,
			         h = BShow.Size.Height;
			// Small images are shown at full size; larger ones use the smaller of the two fit
			// factors. For example, 480 by 270 gives fw 0.5 and fh 0.667, so Factor is 0.5 and the
			// image is shown at 240 by 135.
			if(w <= dx && h <= dy) {
				Factor = 1.0f;
			} else {
				float    fw = (float)(dx)/(float)(w),
				         fh = (float)(dy)/(float)(h);
				if(fw < fh) {
					Factor = fw;
				} else {
					Factor = fh;
				}
				w = (int)(w * Factor + 0.5f);
				h = (int)(h * Factor + 0.5f);
			}
			BSize.Width  = w;
			BSize.Height = h;
			// Centres the image in the box: for 240 by 135, BPos is (4, 26).
			BPos.X = 4 + (dx - w)/2;
			BPos.Y = 4 + (dy - h)/2;
			// The initial frame covers 80 percent of the shown image, here 192 by 108.
			int      ws = (int)(w * 0.8f + 0.5f),
			         hs = (int)(h * 0.8f + 0.5f);
			// If the frame is narrower than Ratio, the height is reduced first; the width is then
			// always recomputed from the height. With Ratio 1, 192 by 108 becomes 108 by 108.
			if(Ratio != 0f) {
				if((float)(ws)/(float)(hs) < Ratio) {
					hs = (int)(ws / Ratio + 0.5f);
				}
				ws = (int)(hs * Ratio + 0.5f);
			}
			CSize.Width  = ws;
			CSize.Height = hs;
			CPos.X = BPos.X + (w - ws)/2;
			CPos.Y = BPos.Y + (h - hs)/2;
			Refresh();
		}
		public void ImageSave(string FName, ImageFormat FForm) {
			if(BShow != null) {
				// Copies the CRect region of the full-size bitmap, so the saved image has source
				// resolution rather than display resolution.
				Rectangle rect = CRect;
				Bitmap    save = new Bitmap(rect.Width, rect.Height);
				Graphics  gri  = Graphics.FromImage(save);
				gri.DrawImage(BShow, 0, 0, rect, GraphicsUnit.Pixel);
				Picture.SafeSave(save, FName, FForm);
			} else {
				throw new Exception("Library.FormCrop - No image found");
			}
		}
		public void ImageDump() {
			BShow    = null;
		}
		// overrides
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		// utilities
		private void GetNodePos(int n, ref int x, ref int y) {
			x = y = 0;
			switch(n) {
				case 1:   x = CPos.X + CSize.Width/2;      y = CPos.Y;                          break;
				case 2:   x = CPos.X + CSize.Width;        y = CPos.Y;                          break;
				case 3:   x = CPos.X + CSize.Width;        y = CPos.Y    + CSize.Height/2;      break;
				case 4:   x = CPos.X + CSize.Width;        y = CPos.Y    + CSize.Height;        break;
				case 5:   x = CPos.X + CSize.Width/2;      y = CPos.Y    + CSize.Height;        break;
				case 6:   x = CPos.X;                      y = CPos.Y    + CSize.Height;        break;
				case 7:   x = CPos.X;                      y = CPos.Y    + CSize.Height/2;      break;
				case 8:   x = CPos.X;                      y = CPos.Y;                          break;
				case 9:   x = CPos.X    + CSize.Width/2;   y = CPos.Y    + CSize.Height/2;      break;
			}
		}
		/// <summary>
		/// Returns the 8 by 8 hit and draw square centred on the node.
		/// </summary>
		private void GetNodeRect(int n, ref Rectangle r) {
			int      x = 0,
			         y = 0;
			GetNodePos(n, ref x, ref y);
			r.X = x - 4;
			r.Y = y - 4;
			r.Width = 8;
			r.Height = 8;
		}
		// designer code     
		private void InitializeComponent() {
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// PushCancel
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(128,192);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64,24);
			this.PushCancel.TabIndex = 3;
			this.PushCancel.Text = "Cancel";
			// PushOK
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(56,192);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64,24);
			this.PushOK.TabIndex = 2;
			this.PushOK.Text = "OK";
			// Window
			this.AutoScaleBaseSize = new System.Drawing.Size(5,13);
			this.ClientSize = new System.Drawing.Size(250,220);
			this.ControlBox = false;
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormCrop";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Image Crop";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormCrop_MouseDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormCrop_Closing);
			this.Load += new System.EventHandler(this.FormCrop_Load);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.FormCrop_MouseUp);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormCrop_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormCrop_MouseMove);
			this.ResumeLayout(false);
		}      
		// event responders
		private void FormCrop_Load(object sender,System.EventArgs e) {
			// Load reads the settings file before applying it to the form; Closing captures the
			// form first, then writes the file.
			Init.FileLoad(IName);
			Init.FormLoad(this);
		}
		private void FormCrop_Closing(object sender,System.ComponentModel.CancelEventArgs e) {
			Init.FormSave(this);
			Init.FileSave(IName);
		}
		/// <summary>
		/// Left empty because Paint fills the whole client area itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent) {
		}
		/// <summary>
		/// Composes everything into an off-screen bitmap and copies it to the screen in one draw
		/// call.
		/// </summary>
		private void FormCrop_Paint(object sender,System.Windows.Forms.PaintEventArgs e) {
			Brush    hback;
			Bitmap   back;
			Graphics gr;
			Size     size = this.ClientSize;
			back = new Bitmap(size.Width, size.Height);
			gr   = Graphics.FromImage(back);
			hback = new SolidBrush(this.BackColor);
			gr.FillRectangle(hback, 0, 0, size.Width, size.Height);
			hback.Dispose();
			if(BShow != null) {
				Rectangle rect = new Rectangle(BPos, BSize);
				rect.Inflate(1, 1);
				gr.DrawRectangle(Pens.Black, rect);
				gr.DrawImage(BShow, BPos.X, BPos.Y, BSize.Width, BSize.Height);
				int      x = 0,
				         y = 0;
				// Rebuilds the frame from the top-left and bottom-right nodes, which gives CPos
				// and CSize.
				GetNodePos(8, ref x, ref y);
				Point    org  = new Point(x, y);
				GetNodePos(4, ref x, ref y);
				x -= org.X;
				y -= org.Y;
				Size     csize = new Size(x, y);
				rect = new Rectangle(org, csize);
				// Black, white, then black outlines keep the frame visible on both light and dark
				// images.
				gr.DrawRectangle(Pens.Black, rect);
				rect.Inflate(1, 1);
				gr.DrawRectangle(Pens.White, rect);
				rect.Inflate(1, 1);
				gr.DrawRectangle(Pens.Black, rect);
				for(int i = 0; i < 9; i++) {
					bool       bok = true;
					// With a fixed ratio, odd i (corner nodes 2, 4, 6 and 8) is skipped. MouseDown
					// applies the same rule, so hidden corners cannot be grabbed.
					if(Ratio != 0f && (i & 1) != 0) {
						bok = false;
					}
					if(bok) {
						GetNodeRect(i+1, ref rect);
						gr.FillRectangle(Brushes.Black, rect);
						rect.Inflate(-1, -1);
						gr.FillRectangle(Brushes.White, rect);
					}
				}
			}
			gr.Dispose();
			e.Graphics.DrawImage(back, 0, 0);
			back.Dispose();
		}
		private void FormCrop_MouseMove(object sender,System.Windows.Forms.MouseEventArgs e) {
			if(DragNode != 0) {
				Point    org;
				Size     size;
				bool     edge = false;
				int      x = 0,
				         y = 0;
				GetNodePos(8, ref x, ref y);
				org = new Point(x, y);
				GetNodePos(4, ref x, ref y);
				x -= org.X;
				y -= org.Y;
				size = new Size(x, y);
				// Subtracting the grab offset makes the dragged handle's centre follow the pointer
				// without jumping.
				x  = e.X - XDrag;
				y  = e.Y - YDrag;
				switch(DragNode) {
					case 1:
						// The top edge stays at or below the image top and at least one pixel
						// above the bottom. For example, with org.Y 50 and height 100, y 30 gives
						// org.Y 30 and height 120.
						y         = Math.Max(Math.Min(y, org.Y + size.Height - 1), BPos.Y);
						size.Height -= (y - org.Y);
						org.Y     = y;
						if(Ratio != 0f) {
							// Width follows the new height and is re-centred on the old centre; if
							// that would leave the image, edge is set and the whole move is
							// discarded.
							int      wv = (int)(size.Height * Ratio + 0.5f);
							org.X    += size.Width/2 - wv/2;
							size.Width= wv;
							if(org.X < BPos.X || (org.X + size.Width) > (BPos.X + BSize.Width)) {
								edge = true;
							}
						}
						break;
					case 2:
						x         = Math.Max(Math.Min(x, BPos.X + BSize.Width), org.X + 1);
						size.Width = x - org.X;
						y         = Math.Max(Math.Min(y, org.Y + size.Height - 1), BPos.Y);
						size.Height -= (y - org.Y);
						org.Y     = y;
						break;
					case 3:
						x         = Math.Max(Math.Min(x, BPos.X + BSize.Width), org.X + 1);
						size.Width = x - org.X;
						if(Ratio != 0f) {
							// Height follows the new width, centred vertically. The width is then
							// rebuilt from the rounded height so the ratio stays exact.
							int      hv = (int)(size.Width / Ratio + 0.5f);
							org.Y    += size.Height/2 - hv/2;
							size.Height= hv;
							if(org.Y < BPos.Y || (org.Y + size.Height) > (BPos.Y + BSize.Height)) {
								edge = true;
							} else {
								int      wv = (int)(size.Height * Ratio + 0.5f);
								size.Width= wv;
							}
						}
						break;
					case 4:
						x         = Math.Max(Math.Min(x, BPos.X + BSize.Width), org.X + 1);
						size.Width = x - org.X;
						y         = Math.Max(Math.Min(y, BPos.Y + BSize.Height), org.Y + 1);
						size.Height = y - org.Y;
						break;
					case 5:
						y         = Math.Max(Math.Min(y, BPos.Y + BSize.Height), org.Y + 1);
						size.Height = y - org.Y;
						if(Ratio != 0f) {
							int      wv = (int)(size.Height * Ratio + 0.5f);
							org.X    += size.Width/2 - wv/2;
							size.Width= wv;
							if(org.X < BPos.X || (org.X + size.Width) > (BPos.X + BSize.Width)) {
								edge = true;
							}
						}
						break;
					case 6:
						x         = Math.Max(Math.Min(x, org.X + size.Width - 1), BPos.X);
						size.Width -= (x - org.X);
						org.X     = x;
						y         = Math.Max(Math.Min(y, BPos.Y + BSize.Height), org.Y + 1);
						size.Height = y - org.Y;
						break;
					case 7:
						x         = Math.Max(Math.Min(x, org.X + size.Width - 1), BPos.X);
						size.Width -= (x - org.X);
						org.X     = x;
						if(Ratio != 0f) {
							int      hv = (int)(size.Width / Ratio + 0.5f);
							org.Y    += size.Height/2 - hv/2;
							size.Height= hv;
							if(org.Y < BPos.Y || (org.Y + size.Height) > (BPos.Y + BSize.Height)) {
								edge = true;
							} else {
								int      wv = (int)(size.Height * Ratio + 0.5f);
								// Shifting org.X by the width change keeps the right edge fixed
								// while the left handle is dragged.
								org.X    += size.Width - wv;
								size.Width= wv;
							}
						}
						break;
					case 8:
						x         = Math.Max(Math.Min(x, org.X + size.Width - 1), BPos.X);
						size.Width -= (x - org.X);
						org.X     = x;
						y         = Math.Max(Math.Min(y, org.Y + size.Height - 1), BPos.Y);
						size.Height -= (y - org.Y);
						org.Y     = y;
						break;
					case 9:
						// The centre handle moves the frame without resizing it, clamped so the
						// frame stays inside the image.
						x         = Math.Max(Math.Min(x - size.Width/2, BPos.X + BSize.Width - size.Width), BPos.X);
						org.X     = x;
						y         = Math.Max(Math.Min(y - size.Height/2, BPos.Y + BSize.Height - size.Height), BPos.Y);
						org.Y     = y;
						break;
				}
				// A rejected fixed-ratio step leaves the frame and display unchanged.
				if(!edge) {
					CPos.X  = org.X;
					CPos.Y  = org.Y;
					CSize.Width = size.Width;
					CSize.Height= size.Height;
					Refresh();
				}
			}
		}
		private void FormCrop_MouseDown(object sender,System.Windows.Forms.MouseEventArgs e) {
			DragNode = 0;
			XDrag    = 0;
			YDrag    = 0;
			Rectangle rect = new Rectangle(0, 0, 0, 0);
			// The first visible handle whose square holds the click wins; a click elsewhere leaves
			// DragNode at 0, so MouseMove does nothing.
			for(int i = 0; i < 9; i++) {
				bool       bok = true;
				if(Ratio != 0f && (i & 1) != 0) {
					bok = false;
				}
				if(bok) {
					int      n = i+1;
					GetNodeRect(n, ref rect);
					if(rect.Contains(e.X, e.Y)) {
						DragNode = n;
						XDrag    = e.X - (rect.X + 4);
						YDrag    = e.Y - (rect.Y + 4);
						return;
					}
				}
			}
		}
		private void FormCrop_MouseUp(object sender,System.Windows.Forms.MouseEventArgs e) {
			// Releasing the button ends any drag, so later moves without a press are ignored.
			DragNode = 0;
			XDrag    = 0;
			YDrag    = 0;
		}
	}
}
