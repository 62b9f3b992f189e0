/*
 * A fixed dialog that shows twelve preset colour swatches in one CtrlSelect strip and reports the
 * chosen colour through TheColor. The constructor draws each swatch with MakeItem and keeps the
 * pure colour in that item's Tag. TheColor reads the Tag of the selected item, and assigning any
 * colour selects the nearest preset.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Library {
	/// <summary>
	/// FormTrackColor の概要の説明です。
	/// </summary>
	public class FormTrackColor : System.Windows.Forms.Form {
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private CtrlSelect SelectColor;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormTrackColor() {
			//
			// 必要な初期化を行う
			//
			InitializeComponent();

			// The 256-pixel-wide strip is split into twelve cells, so integer division makes each
			// swatch 21 by 24 pixels.
			int w = this.SelectColor.Size.Width / 12;
			int h = this.SelectColor.Size.Height;

			this.SelectColor.Count = 12;
			this.SelectColor[ 0] = this.MakeItem(w,h, Color.FromArgb(255, 80, 80) );	// Red
			this.SelectColor[ 1] = this.MakeItem(w,h, Color.FromArgb(255,144, 48) );	// Orange
			this.SelectColor[ 2] = this.MakeItem(w,h, Color.FromArgb(224,224,  0) );	// Yellow
			this.SelectColor[ 3] = this.MakeItem(w,h, Color.FromArgb(144,255, 48) );	// Green
			this.SelectColor[ 4] = this.MakeItem(w,h, Color.FromArgb( 80,255, 80) );	// Lime
			this.SelectColor[ 5] = this.MakeItem(w,h, Color.FromArgb( 48,255,144) );	// Aqua
			this.SelectColor[ 6] = this.MakeItem(w,h, Color.FromArgb(  0,255,255) );	// LightBlue
			this.SelectColor[ 7] = this.MakeItem(w,h, Color.FromArgb( 48,144,255) );	// Blue
			this.SelectColor[ 8] = this.MakeItem(w,h, Color.FromArgb( 96, 96,255) );
			this.SelectColor[ 9] = this.MakeItem(w,h, Color.FromArgb(144, 48,255) );	// Purple
			this.SelectColor[10] = this.MakeItem(w,h, Color.FromArgb(255, 32,255) );	// Fuchsia
			this.SelectColor[11] = this.MakeItem(w,h, Color.FromArgb(255, 48,144) );	// Pink
			// The designer leaves SelectIndex at -1, so selecting the first swatch gives
			// TheColor's getter a valid index.
			this.SelectColor.SelectIndex = 0;
		}
		public Color	TheColor {
			get { return (Color)this.SelectColor[this.SelectColor.SelectIndex].Tag; }
			set {
				int item = -1;
				int diff = 0;
				for(int i=0;i<this.SelectColor.Count;i++) {
					Color c = (Color)this.SelectColor[i].Tag;
					// This is the squared RGB distance, with alpha ignored. For (255,0,0), red
					// scores 0+6400+6400 = 12800 and pink scores 0+2304+20736 = 23040, so red
					// wins.
					int d = (c.R-value.R)*(c.R-value.R)+(c.G-value.G)*(c.G-value.G)+(c.B-value.B)*(c.B-value.B);
					if(item == -1) {
						item = i;
						diff = d;
					} else if(diff>d) {
						item = i;
						diff = d;
					}
				}
				SelectColor.SelectIndex = item;
			}
		}
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.SelectColor = new CtrlSelect();
			this.SuspendLayout();
			// 
			// PushCancel
			// 
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(136, 40);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 2;
			this.PushCancel.Text = "Cancel";
			// 
			// PushOK
			// 
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(68, 40);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 1;
			this.PushOK.Text = "OK";
			// 
			// SelectColor
			// 
			this.SelectColor.Count = 0;
			this.SelectColor.Cursor = System.Windows.Forms.Cursors.Hand;
			this.SelectColor.HotTracking = true;
			this.SelectColor.ItemLayout = 1;
			this.SelectColor.Location = new System.Drawing.Point(8, 8);
			this.SelectColor.Name = "SelectColor";
			this.SelectColor.SelectIndex = -1;
			this.SelectColor.Size = new System.Drawing.Size(256, 24);
			this.SelectColor.TabIndex = 0;
			this.SelectColor.TabStop = false;
			// 
			// FormTrackColor
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(266, 68);
			this.ControlBox = false;
			this.Controls.Add(this.SelectColor);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormTrackColor";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Tracking Color";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The image is an x-by-y swatch, and the Tag holds the unaltered colour c that TheColor
		/// compares against.
		/// </summary>
		private CtrlSelectItem MakeItem(int x,int y,Color c) {
			CtrlSelectItem s = new CtrlSelectItem();
			Bitmap bm = new Bitmap(x,y);
			Graphics g = Graphics.FromImage(bm);

			// This 1-by-16 overlay starts fully transparent, with white highlight rows at the top
			// and dark rows at the bottom, and is stretched over the whole swatch.
			Bitmap bl = new Bitmap(1,16);
			bl.SetPixel( 0, 1, Color.FromArgb( 80,255,255,255) );
			bl.SetPixel( 0, 2, Color.FromArgb(160,255,255,255) );
			bl.SetPixel( 0, 3, Color.FromArgb( 80,255,255,255) );
			bl.SetPixel( 0, 4, Color.FromArgb( 40,255,255,255) );
			bl.SetPixel( 0,13, Color.FromArgb( 20,  0,  0,  0) );
			bl.SetPixel( 0,14, Color.FromArgb( 40,  0,  0,  0) );
			bl.SetPixel( 0,15, Color.FromArgb( 80,  0,  0,  0) );

			g.FillRectangle(Brushes.White,0,0,x,y);
			// Painting at alpha 160 over white makes the swatch a lighter tint of c.
			Brush b = new SolidBrush(Color.FromArgb(160,c.R,c.G,c.B));
			g.FillRectangle(b,0,0,x,y);
			b.Dispose();
			g.DrawImage(bl,new Rectangle(0,0,x,y), 0,0,bl.Width,bl.Height, GraphicsUnit.Pixel);
			bl.Dispose();

			g.Dispose();

			s.Image = bm;
			s.Tag   = c;

			return s;
		}
	}
}
