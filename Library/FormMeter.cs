/*
 * Shows a borderless progress window that draws a 20-cell bar, a faded mirror image of that bar
 * and a percentage label. The constructor scales the designer size by grow_rate and stores the
 * result in wx and wy, which every paint then uses as its drawing size. Setting Percent clamps the
 * value and repaints at once. Start ties the window to an owner form and disables that form, so
 * Stop must follow to re-enable it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using Library;

namespace Library
{
	//====================================================================
	// 進捗メーターウインドウ
	//====================================================================
	public class FormMeter : System.Windows.Forms.Form
	{
		/// <summary>
		/// Form width and height after scaling by grow_rate; the paint handler builds a bitmap of
		/// exactly this size.
		/// </summary>
		private int wx, wy;
		/// <summary>
		/// Current progress, kept within 0 to 100 by the Percent setter.
		/// </summary>
		private int the_percent;
		private System.ComponentModel.IContainer components = null;
		// ｺﾝｽﾄﾗｸﾀ
		public FormMeter(float grow_rate)
		{
			// The designer size is applied first so that the scaling below starts from 280x48;
			// with grow_rate 1.5 the form becomes 420x72.
			InitializeComponent();
			// ﾌｫｰﾑのｻｲｽﾞ変更
			wx = (int)(Size.Width * grow_rate);
			wy = (int)(Size.Height * grow_rate);
			Size = new Size(wx, wy);
			Cursor = Cursors.WaitCursor;
			the_percent = 0;
		}
		public int Percent
		{
			get
			{
				return the_percent;
			}
			set
			{
				// Out-of-range input is clamped, so 150 shows as 100 and -5 as 0; an unchanged
				// value skips the repaint.
				int new_percent = Math.Max(0, Math.Min(100, value));
				if (the_percent != new_percent) {
					the_percent = new_percent;
					Invalidate();
					// Update paints immediately instead of waiting for the message loop, so the
					// bar moves even while the caller is busy.
					Update();
				}
			}
		}
		// 開始処理
		public void Start(Form f) {
			// Owner is set before centering because CenterToParent positions the window relative
			// to the owner, and Stop later reads Owner back to find the form to re-enable.
			Owner = f;		// 親ﾌｫｰﾑの取得
			CenterToParent();
			Show();
			Activate();
			// 必ず最後に親ﾌｫｰﾑのｱｸﾃｨﾌﾞ解除
			f.Enabled = false;
		}

		// 終了処理
		public void Stop() {
			// 親ﾌｫｰﾑをｱｸﾃｨﾌﾞにする
			Form f = Owner;		// 親ﾌｫｰﾑの取得
			// Owner is only set by Start, so Stop must not be called before Start.
			f.Enabled = true;
			// ｱｸﾃｨﾌﾞにする
			f.Activate();
			// ﾀﾞｲｱﾛｸﾞを非表示にする
			Hide();
		}

		#region 破棄処理
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if( components != null ) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(280, 48);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormMeter";
			this.Opacity = 0.0D;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormMeter_Paint);
		}
		#endregion
		//----------------------------------------------------------------
		// 背景描画防止
		//----------------------------------------------------------------
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// 何もしない
		}
		//----------------------------------------------------------------
		// 描画イベント処理
		//----------------------------------------------------------------
		private void FormMeter_Paint(object sender, PaintEventArgs e)
		{
			//-----------------------
			// メモリ領域上にﾌｫｰﾑを描く
			//-----------------------
			int cx = wx;
			int cy = wy;
			// The whole window is composed off-screen and copied in one DrawImage; together with
			// the empty OnPaintBackground, this avoids flicker.
			Bitmap bmp_form = new Bitmap(cx, cy);
			Graphics m = Graphics.FromImage(bmp_form);		// Graphicsのｲﾝｽﾀﾝｽのﾒﾓﾘ展開
			// 外周部を塗りつぶす
			Brush b = new SolidBrush(Color.FromArgb(96, 96, 96));
			m.FillRectangle(b, 0, 0, cx, cy);
			b.Dispose();
			// 描画ﾓｰﾄﾞを設定
			m.SmoothingMode = SmoothingMode.AntiAlias;
			m.InterpolationMode = InterpolationMode.HighQualityBilinear;
			m.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

			// 外周部にベベル枠を付ける
			Effects.Make3dEdge(m, new Rectangle(0, 0, cx, cy));
			
			//-----------------------
			// 内部を描く
			//-----------------------
			// バーウィンドウのサイズ取得
			int bar_cx = (int)(cx * 0.9F);
			int bar_cy = (int)(cy * 0.35F);
			Bitmap bmp_bar = new Bitmap(bar_cx, bar_cy);
			Graphics bar = Graphics.FromImage(bmp_bar);
			// バーセルの作成
			int cell_count = 20;			// セルの数
			// Each cell is 2 pixels narrower than its slot to leave a gap; on a 280x48 form the
			// bar is 252x16, each slot is 12.6 pixels and each cell is 10 pixels wide.
			int cell_cx = bar_cx / cell_count - 2;	// セルの幅
			int cell_cy = bar_cy;			// セルの高さ
			Bitmap bmp_current = MakeCell(cell_cx, cell_cy, Color.FromArgb(96, 192, 255));
			Bitmap bmp_default = MakeCell(cell_cx, cell_cy, Color.FromArgb(0, 64, 128));
			// バーを表示
			for (int i = 0; i < cell_count; i++ ) {
				int x = i * bar_cx / cell_count;
				int y = 0;
				bool full;
				// A cell lights only when its upper bound is reached: cell i needs (i+1)*5
				// percent, so at 37 percent cells 0 to 6 are full and the eighth cell (40) stays
				// dark.
				if ( (i + 1) * 100 / cell_count > the_percent ) {
					full = false;
				} else {
					full = true;
				}
				if ( full ) {
					//  現在位置のﾊﾞｰ
					bar.DrawImage(bmp_current, x, y);
				} else {
					// 未達成のﾊﾞｰ
					bar.DrawImage(bmp_default, x, y);
				}
			}
			bmp_default.Dispose();
			bmp_current.Dispose();
			bar.Dispose();
			// 本体にﾊﾞｰを転送
			int bar_x = (cx - bar_cx) / 2;
			int bar_y = 8;
			m.DrawImage(bmp_bar, bar_x, bar_y);
			// 反射図形を作成
			Bitmap bmp_mono = new Bitmap(bmp_bar);
			bmp_mono.RotateFlip(RotateFlipType.RotateNoneFlipY);
			Imaging.AlphaFade(bmp_mono, ImagingFade.In, 64, 0);
			// 本体に反射図形を転送
			bar_x = (cx - bar_cx) / 2;
			bar_y = 6 + bar_cy;
			m.DrawImage(bmp_mono, bar_x, bar_y);
			bmp_mono.Dispose();
			bmp_bar.Dispose();
			// ﾌｫﾝﾄの大きさ(ﾋﾟｸｾﾙ)
			float point_size = cy * 0.4F;
			// The font size is given in pixels as 40 percent of the form height, for example 19.2
			// on a 48-pixel form.
			Font font = new Font("Microsoft Sans Serif", point_size, FontStyle.Bold, GraphicsUnit.Pixel);
			// ﾌｫﾝﾄサイズ(ﾋﾟｸｾﾙ) の存在範囲を取得
			string text = the_percent.ToString() + "%";
			Size text_size = m.MeasureString(text, font).ToSize();
			int text_cx = text_size.Width;
			int text_cy = text_size.Height;
			// 描画位置の決定
			int text_ox = ( cx - text_cx ) / 2;
			// The label is centered horizontally and aligned to the bottom of the form.
			int text_oy = cy - text_cy;
			// 影の描画位置
			int shift = Math.Max(1, (int)(point_size * 0.1F));
			// 影を描く
			Color shadow = Color.FromArgb(96, Color.Black);
			// The shadow is drawn first, offset by a tenth of the font size but at least one
			// pixel, so the white text lands on top of it.
			Brush bs = new SolidBrush(shadow);
			m.DrawString(text, font, bs, text_ox + shift, text_oy + shift);
			bs.Dispose();
			// 文字を描く
			Color textcolor = Color.White;
			Brush bt = new SolidBrush(textcolor);
			m.DrawString(text, font, bt, text_ox, text_oy);
			bt.Dispose();
			// 後処理
			font.Dispose();
			// ﾌｫｰﾑに枠を付ける
			Effects.Make3dFace(m, new Rectangle(0, 0, cx, cy));
			m.Dispose();
			
			//-----------------------
			// ﾒﾓﾘからﾌｫｰﾑに転送する。
			//-----------------------
			e.Graphics.DrawImage(bmp_form, 0, 0);
			bmp_form.Dispose();
		}
		//----------------------------------------
		// メーターのバーのセルを作成
		//		cx, cy のサイズの bitmap を作る
		// 		c で長方形を塗りつぶす。
		// 		枠付けする
		//----------------------------------------
		private Bitmap MakeCell(int cx, int cy, Color c)
		{
			// Returns a new bitmap that the caller owns; the paint handler disposes it after
			// drawing the bar.
			Bitmap bmp = new Bitmap(cx, cy);
			Graphics g = Graphics.FromImage(bmp);

			Brush b = new SolidBrush(c);
			g.FillRectangle(b, 0, 0, cx, cy);
			
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.InterpolationMode = InterpolationMode.HighQualityBilinear;
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

			Effects.Make3dEdge(g, new Rectangle(0, 0, cx, cy));
			g.Dispose();
			return bmp;
		}
	}
}
