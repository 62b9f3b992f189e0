/*
 * Runs a borderless, initially transparent wizard window that takes the user through three steps:
 * choosing an image source, capturing an image from a file, a video device or TWAIN, and cropping
 * it before saving it as BMP to the given file name. Acquire disables the owner form through
 * Start, runs the steps behind a shadow overlay, and undoes this in Stop. DoStep_1, DoStep_2 and
 * DoStep_3 nest. Each loops on its own dialog and calls the next step; a true return means the
 * user backed out and the caller shows its dialog again, while false means the image was saved and
 * ends every loop.
 */
namespace Library
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	//-------------------------------------------------------------------------

	public enum ImageSource { FromFile, FromDevice, FromTWAIN };

	//-------------------------------------------------------------------------

	/// <summary>
	/// Summary description for FormAcquire.
	/// </summary>
	public class FormAcquire : System.Windows.Forms.Form
	{
		/// <summary>
		/// Path of the settings file, loaded in Start and saved in Stop.
		/// </summary>
		private string IName;
		/// <summary>
		/// Each child dialog gets this object as its Init.Parent.
		/// </summary>
		public InitFile Init;
		/// <summary>
		/// b_on marks the current step and b_done marks finished steps; black is made transparent
		/// after loading.
		/// </summary>
		private Bitmap b_on, b_done;
		private Font f_head, f_step, f_text;

		private string FName;
		/// <summary>
		/// When not empty, the crop keeps this aspect ratio and the output is scaled to exactly
		/// this size.
		/// </summary>
		private Size FSize;
		/// <summary>
		/// 0 means no step is marked; SetStep changes it and Paint reads it.
		/// </summary>
		private int Step;

		private System.ComponentModel.Container components = null;

		//---------------------------------------------------------------------

		/// <summary>
		/// Constructor
		/// </summary>
		public FormAcquire(string file_name, Size file_size)
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			// The settings file and the resource file are both looked up under A.RPath.
			AssemblyInfo A = new AssemblyInfo();
			string path = A.RPath;

			IName = path + "LibFormAcquire.Init";
			Init = new InitFile();

			string s = path + "LibFormAcquire.NETRes";

			// A missing resource file throws here, so the form never exists without the two
			// bitmaps that Paint and Dispose use.
			if (System.IO.File.Exists(s))
			{
				ResLoad R = new ResLoad();
				b_on   = R.LoadImage(s + "|Arrow.BMP");   b_on.MakeTransparent(Color.Black);
				b_done = R.LoadImage(s + "|Check.BMP");  b_done.MakeTransparent(Color.Black);
			}
			else throw(new Exception("Library.FormAcquire - File \"" + s + "\" is missing"));

			f_head = new Font("Microsoft Sans Serif", 15.75F, FontStyle.Bold, GraphicsUnit.Point);
			f_step = new Font("Microsoft Sans Serif", 12.75F, FontStyle.Bold, GraphicsUnit.Point);
			f_text = new Font("Microsoft Sans Serif", 12.00F, FontStyle.Regular, GraphicsUnit.Point);

			FName = file_name;
			FSize = file_size;
			Step  = 0;
		}

		//---------------------------------------------------------------------

		public void Start(Form TheParent)
		{
			// Settings are loaded before DoStep_1 creates child dialogs that refer to Init.
			Init.FileLoad(IName);

			Owner = TheParent;
			Show();
			Activate();
			// Disabling the owner after Show makes the form act modally while Acquire keeps
			// running the steps itself.
			Owner.Enabled = false;
		}

		//---------------------------------------------------------------------

		public void Stop()
		{
			// The owner is enabled again before the form hides, so focus can return to it.
			Owner.Enabled = true;
			Owner.Activate();
			Hide();

			Init.FileSave(IName);
		}

		//---------------------------------------------------------------------

		public bool DoStep_1()
		{
			bool result = true;

			FormSource FS = new FormSource();
			FS.Init.Parent = Init;

			do
			{
				SetStep(1);

				// Cancelling the source dialog ends the loop with result still true.
				if (FS.ShowDialog(ActiveForm) != DialogResult.OK) break;
				result = DoStep_2(FS.Source);
			}
			while (result);

			return result;
		}

		//---------------------------------------------------------------------

		private bool DoStep_2(ImageSource s)
		{
			bool result = true;

			switch (s)
			{
				case ImageSource.FromFile :

					System.Windows.Forms.OpenFileDialog OF = new OpenFileDialog();
					OF.Filter = "All Files|*.*";
					OF.RestoreDirectory = true;

					do
					{
						DialogResult D;

						SetStep(2);
						D = OF.ShowDialog(ActiveForm);

						if (D != DialogResult.OK) break;
						result = DoStep_3(OF.FileName);
					}
					while (result);
					break;

				case ImageSource.FromDevice :

					// The capture form gets a temporary path, and after OK the same path goes to
					// DoStep_3. It is deleted afterwards whether or not anything was captured.
					string t = System.IO.Path.GetTempFileName();
					FormCapture F = new FormCapture(t);
					F.Init.Parent = Init;

					int n = F.Video.ListDevice.Count;
					// With no device, the message is shown and result stays true, so the source
					// dialog appears again.
					if (n == 0)
					{
						MessageBox.Show(this, "No video device found", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
					else 
					{
						do
						{
							DialogResult D;

							SetStep(2);
							D = F.ShowDialog(ActiveForm);

							if (D != DialogResult.OK) break;
							result = DoStep_3(t);
						}
						while (result);
					}
					System.IO.File.Delete(t);
					break;

				case ImageSource.FromTWAIN :

					string u = System.IO.Path.GetTempFileName();
					do
					{
						SetStep(2);

						bool ok = false;
						// If this throws, the message is shown, ok stays false and the loop ends,
						// returning to source selection.
						try { ok = TWAINBridge.Image(u); }
						catch(Exception T)
						{
							MessageBox.Show(this, T.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
						if (!ok) break;
						result = DoStep_3(u);
					}
					while (result);
					System.IO.File.Delete(u);
					break;
			}

			return result;
		}

		//---------------------------------------------------------------------

		private bool DoStep_3(string t)
		{
			bool result = true;

			FormCrop F = new FormCrop();
			F.Init.Parent = Init;

			// For example, 320x240 gives a ratio of 1.333 for the crop frame.
			if (!FSize.IsEmpty) F.Ratio = (float)FSize.Width / (float)FSize.Height;

			bool ok = false;
			// If the image fails to load, result stays true, so the capture step is offered again.
			try   { F.ImageLoad(t);                 ok = true; }
			catch {  MessageBox.Show(this, "Cannot load image file", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning); }

			if (ok)
			{
				do
				{
					DialogResult D;

					SetStep(3);
					D = F.ShowDialog(ActiveForm);

					if (D != DialogResult.OK) break;

					if (!FSize.IsEmpty)
					{
						// CRect is in source pixels and is scaled into the target size; a 640x480
						// crop drawn into 320x240 halves both axes.
						Rectangle r = F.CRect;
						Bitmap b = new Bitmap(FSize.Width, FSize.Height);

						Graphics G = Graphics.FromImage(b);
						G.DrawImage(F.BImage, new Rectangle(0, 0, FSize.Width, FSize.Height), r, GraphicsUnit.Pixel);

						Picture.SafeSave(b, FName, System.Drawing.Imaging.ImageFormat.Bmp);
					}
					else
					{
						F.ImageSave(FName, System.Drawing.Imaging.ImageFormat.Bmp);
					}
					// False ends this loop and, through each return, every enclosing loop.
					result = false;
				}
				while (result);
			}

			return result;
		}

		//---------------------------------------------------------------------

		public bool Acquire()
		{
			return Acquire(ActiveForm);
		}

		//---------------------------------------------------------------------

		public bool Acquire(Form f)
		{
			// The shadow starts on the parent before the wizard shows. It fades out and stops
			// before Stop enables the owner again.
			FormShadow G = new FormShadow();
			G.Start(f);

			Start(f);

			G.ShadowTo(this);
			G.FadeIn(this);

			bool result = DoStep_1();

			G.FadeOut(this);
			G.Stop();

			Stop();

			G.Dispose();

			return result;
		}

		//---------------------------------------------------------------------

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// These were created in the constructor; a thrown constructor never gets here.
				b_on.Dispose();
				b_done.Dispose();

				f_head.Dispose();
				f_step.Dispose();
				f_text.Dispose();

				if (components != null) components.Dispose();
			}
			base.Dispose (disposing);
		}

		//---------------------------------------------------------------------

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(296, 124);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormAcquire";
			this.Opacity = 0;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Load += new System.EventHandler(this.FormAcquire_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormAcquire_Paint);

		}
		#endregion

		//---------------------------------------------------------------------

		private void FormAcquire_Load(object sender, System.EventArgs e)
		{
			CenterToParent();

			Cursor = Cursors.WaitCursor;
			// Every showing starts with no step marked.
			Step = 0;
		}

		//---------------------------------------------------------------------

		private void FormAcquire_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Rectangle r = new Rectangle();
			r.X = 0;
			r.Y = 0;
			r.Width  = ClientSize.Width;
			r.Height = ClientSize.Height;

			// Drawing goes to an off-screen bitmap copied in one DrawImage; together with the
			// empty OnPaintBackground, this avoids painting the window twice.
			Bitmap b = new Bitmap(r.Width, r.Height);
			Graphics G = Graphics.FromImage(b);

			Brush b_black = new SolidBrush(Color.FromArgb(96, 96, 96));
			G.FillRectangle(b_black, 0, 0, r.Width, r.Height);
			b_black.Dispose();

			G.SmoothingMode     = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			G.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
			G.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

			Effects.Make3dEdge(G, r);

			Brush b_gray = new SolidBrush(Color.FromArgb(240, 240, 240));
			Brush b_dark = new SolidBrush(Color.FromArgb(096, 000, 000, 000));

			int dx, dy;
			string t;
			Size z;

			t  = "Acquire an Image";
			z  = G.MeasureString(t, f_head).ToSize();

			// Centres the title; a 296-pixel client with a 200-pixel title gives dx 48.
			dx = (r.Width - z.Width) / 2;
			dy = 4;
			int d = 2;

			// A translucent copy offset by d pixels gives the title a drop shadow.
			G.DrawString(t, f_head, b_dark, dx+d, dy+d);
			G.DrawString(t, f_head, b_gray, dx,   dy);
			
			// Step rows sit 30 pixels apart, below the title.
			dx =  8;  dy = 30;
			DrawStep(G, b_gray, dx, dy, 1, "Select the image source");

			dx =  8;  dy = 60;
			DrawStep(G, b_gray, dx, dy, 2, "Capture the image");

			dx =  8;  dy = 90;
			DrawStep(G, b_gray, dx, dy, 3, "Crop the image");

			b_gray.Dispose();
			b_dark.Dispose();

			Effects.Make3dFace(G, r);

			G.Dispose();

			e.Graphics.DrawImage(b, 0, 0);
			b.Dispose();
		}

		//---------------------------------------------------------------------

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
			// do not paint background
		}

		//---------------------------------------------------------------------

		private void SetStep(int s)
		{
			Step = s;
			// Update paints at once, because the next call usually blocks in a modal dialog.
			Invalidate();  Update();
		}

		//---------------------------------------------------------------------

		private void DrawStep(Graphics g_draw, Brush b_text, int dx, int dy, int s, string t)
		{
			// The current step gets an arrow, earlier steps a check, later steps nothing.
			if (s == Step)
			{
				g_draw.DrawImage(b_on, dx, dy+4);		
			}
			else if (s < Step)
			{
				g_draw.DrawImage(b_done, dx, dy+4);		
			}
			string a = "Step " + s.ToString();

			// The step label starts 32 pixels in, leaving room for the marker; the description
			// starts at 96.
			g_draw.DrawString(a, f_step, b_text, dx+32, dy+6);
			g_draw.DrawString(t, f_text, b_text, dx+96, dy+6);
		}

		//---------------------------------------------------------------------
	}
}
