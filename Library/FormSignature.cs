/*
 * Runs a dialog that captures a signature from a tablet device and turns it into a bitmap with a
 * fixed width-to-height ratio and the writing's baseline at a set fraction of the height. On load
 * it reads the saved device name from a settings file beside the assembly, builds one Device menu
 * item per tablet and opens the matching or first device through TabletStart. OK copies the
 * tablet's bitmap and runs Process, which crops it, picks a baseline and pads it onto the bitmap
 * returned by Signature. Closing stops capture and saves the device in use.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Reflection;
namespace Library
{
	public class FormSignature: System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private System.Windows.Forms.MainMenu MenuMain;
		private System.Windows.Forms.MenuItem MainDevice;
		private System.Windows.Forms.Label LabelCapture;
		private System.Windows.Forms.MenuItem MainImage;
		private System.Windows.Forms.MenuItem MainImageClear;
		private string IName;
		public InitFile Init;
		private string DevName;
		private int DevNum;
		/// <summary>
		/// Ratio is output width divided by output height; Base is the fraction of output height at
		/// which the baseline is placed.
		/// </summary>
		public float Ratio;
		public float Base;
		public Color CPen;
		public Color CPaper;
		private Bitmap the_bitmap;
		private WinTabCapture the_tablet;
		private System.ComponentModel.Container components = null;

		public FormSignature()
		{
			InitializeComponent();
			string n = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
			// Keeps the directory with its trailing backslash, so the settings file sits next to
			// the assembly.
			n = n.Substring(0, n.LastIndexOf('\\') + 1);
			IName = n + "LibFormSignature.Init";
			Init = new InitFile();
			DevName = string.Empty;
			DevNum = -1;
			Ratio = 4.0f;
			Base = 0.65f;
			CPen = Color.Black;
			CPaper = Color.White;
			the_bitmap = null;
			try
			{
				the_tablet = new WinTabCapture();
			}
			catch (Exception e)
			{
				throw new Exception("No tablet device(s) available");
			}
			// The constructor throws when the tablet list is empty, so callers must be ready to
			// catch.
			if (the_tablet.TheList.List.Count == 0)
			{
				throw new Exception("No tablet device(s) available");
			}
		}

		public Bitmap Signature
		{
			get
			{
				return the_bitmap;
			}
		}

		/// <summary>
		/// Used when no device could be opened, leaving only Cancel usable.
		/// </summary>
		private void EnableOff()
		{
			MainImage.Enabled = false;
			PushOK.Enabled = false;
			PushCancel.Enabled = true;
		}

		private void EnableOn()
		{
			MainImage.Enabled = true;
			PushOK.Enabled = true;
			PushCancel.Enabled = true;
		}

		// Process the signature bitmap into a standard format
		private void Process(Bitmap b)
		{
			// Crop the image
			try
			{
				b = Imaging.AutoCrop(b, CPaper);
			}
			catch (Exception e)
			{
				// Any AutoCrop failure is reported as an empty image; PushOK_Click shows this
				// message and keeps the dialog open.
				throw new Exception("Image empty");
			}
			// Process the image
			int n;
			int x;
			int y;
			int xsize = b.Size.Width;
			int ysize = b.Size.Height;
			BitmapData dinput = b.LockBits(new Rectangle(Point.Empty, b.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			// Pixels are read as 32-bit ARGB, row by row, so pixel (x, y) is at y * xsize + x.
			int[] input = Pointer.GetInt32(dinput.Scan0, xsize * ysize);
			b.UnlockBits(dinput);
			// Find the bottom of each column of the input image
			int[] column = new int[xsize];
			for (x = 0; x < xsize; x++)
			{
				column[x] = -1;
			}
			// Afterwards column[x] holds the lowest row with a visible pixel that differs from the
			// paper colour, or -1 if there is none.
			for (y = 0; y < ysize; y++)
			{
				for (x = 0; x < xsize; x++)
				{
					n = (y * xsize) + x;
					int a = (input[n] >> 24) & 0xFF;
					if (a > 0)
					{
						// Draw pixels
						int r = (input[n] >> 16) & 0xFF;
						int g = (input[n] >> 8) & 0xFF;
						int bl = (input[n]) & 0xFF;
						if ((r != CPaper.R) || (g != CPaper.G) || (bl != CPaper.B))
						{
							column[x] = y;
						}
					}
				}
			}
			// Find the best baseline
			int yline = 0;
			int ycount = 0;
			// Scores each row from the bottom up (row 0 is never scored). Weights use truncating
			// division: for a column ending at row 50, rows 52 and 53 score 16 and rows 49 to 51
			// score 8. The bottom row is always taken first, and a strict > keeps the lower row on
			// ties.
			for (y = ysize - 1; y > 0; y--)
			{
				// Count the number of samples at this level
				int count = 0;
				for (x = 0; x < xsize; x++)
				{
					if (column[x] != -1)
					{
						int i = (y - column[x]) / 2;
						switch (i)
						{
							case -3:
								count += 1;
								break;
							case -2:
								count += 2;
								break;
							case -1:
								count += 4;
								break;
							case 0:
								count += 8;
								break;
							case 1:
								count += 16;
								break;
							case 2:
								count += 8;
								break;
							case 3:
								count += 4;
								break;
							case 4:
								count += 2;
								break;
							case 5:
								count += 1;
								break;
						}
					}
				}
				if ((y == (ysize - 1)) || (count > ycount))
				{
					yline = y;
					ycount = count;
				}
			}
			// Compute the crop and offsets
			int xout = 0;
			int yout = 0;
			float b1 = Base;
			int ysize2 = yline;
			// If the baseline lies above fraction Base of the cropped height, the part below it is
			// sized instead. Example: Base 0.65, ysize 100, yline 40 gives b1 0.35 and ysize2 60.
			if (((float)yline / (float)ysize) < Base)
			{
				b1 = 1.0f - Base;
				ysize2 = ysize - yline;
			}
			float cr = Ratio / b1;
			float sr = (float)xsize / (float)ysize2;
			// Width limits the output when the crop is wider than the scaled ratio. Example: Ratio
			// 4, b1 0.65, xsize 300, ysize2 60 gives cr 6.15 and sr 5, so yout 92 and xout 368.
			if (sr > cr)
			{
				xout = xsize;
				yout = (int)(xout / Ratio);
			}
			else
			{
				yout = (int)(ysize2 / b1);
				xout = (int)(yout * Ratio);
			}
			int xoffset = (xout - xsize) / 2;
			// Continuing the example, xoffset is 34 and yoffset is 59 - 60 = -1, which puts the
			// baseline at Base of the output height.
			int yoffset = (int)(yout * Base) - yline;
			// Crop the image
			the_bitmap = new Bitmap(xout, yout, b.PixelFormat);
			Graphics g2 = Graphics.FromImage(the_bitmap);
			// Filling with the paper colour first makes the padding match the background.
			g2.FillRectangle(new SolidBrush(CPaper), 0, 0, xout, yout);
			g2.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
			g2.DrawImage(b, xoffset, yoffset);
			g2.Dispose();
			b.Dispose();
		}

		// Start the tablet capture
		private void TabletStart(string dname, int dnum, int xsize, int ysize)
		{
			// Closes any open capture before opening another device.
			TabletStop();
			bool err = false;
			// Compute size of capture area
			float r = 400.0f / (float)xsize;
			int x = 2;
			int y = 2;
			int l = 2;
			int w = LabelCapture.Size.Width - 8;
			int h = LabelCapture.Size.Height - 8;
			// Open the tablet
			try
			{
				the_tablet.Open(dnum, LabelCapture, new Rectangle(x, y, w, h), r, l, CPen, CPaper);
			}
			catch (Exception e)
			{
				MessageBox.Show(this, "Cannot open tablet device", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				err = true;
			}
			// Open disabled
			if (err)
			{
				EnableOff();
				LabelCapture.Text = "Click \"Device\" to select a tablet device";
				DevName = string.Empty;
				DevNum = -1;
				return;
			}
			// Open enabled
			LabelCapture.Text = string.Empty;
			EnableOn();
			DevName = dname;
			DevNum = dnum;
		}

		// Stop the tablet capture
		private void TabletStop()
		{
			the_tablet.Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				// The tablet capture is released together with the form.
				the_tablet.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.MenuMain = new System.Windows.Forms.MainMenu();
			this.MainDevice = new System.Windows.Forms.MenuItem();
			this.MainImage = new System.Windows.Forms.MenuItem();
			this.MainImageClear = new System.Windows.Forms.MenuItem();
			this.LabelCapture = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// PushCancel
			// 
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(124, 184);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 3;
			this.PushCancel.Text = "Cancel";
			// 
			// PushOK
			// 
			this.PushOK.Location = new System.Drawing.Point(52, 184);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 2;
			this.PushOK.Text = "OK";
			this.PushOK.Click += new System.EventHandler(this.PushOK_Click);
			// 
			// MenuMain
			// 
			this.MenuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
															   this.MainDevice,
															   this.MainImage});
			// 
			// MainDevice
			// 
			this.MainDevice.Index = 0;
			this.MainDevice.Text = "Device";
			this.MainDevice.Popup += new System.EventHandler(this.MainDevice_Popup);
			// 
			// MainImage
			// 
			this.MainImage.Index = 1;
			this.MainImage.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
															  this.MainImageClear});
			this.MainImage.Text = "Image";
			// 
			// MainImageClear
			// 
			this.MainImageClear.Index = 0;
			this.MainImageClear.Text = "Clear";
			this.MainImageClear.Click += new System.EventHandler(this.MainImageClear_Click);
			// 
			// LabelCapture
			// 
			this.LabelCapture.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.LabelCapture.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelCapture.Location = new System.Drawing.Point(4, 4);
			this.LabelCapture.Name = "LabelCapture";
			this.LabelCapture.Size = new System.Drawing.Size(232, 176);
			this.LabelCapture.TabIndex = 0;
			this.LabelCapture.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// FormSignature
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(242, 211);
			this.ControlBox = false;
			this.Controls.Add(this.LabelCapture);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Menu = this.MenuMain;
			this.MinimizeBox = false;
			this.Name = "FormSignature";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Signature Capture";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormSignature_Closing);
			this.Load += new System.EventHandler(this.FormSignature_Load);
			this.ResumeLayout(false);

		}

		// Form load
		private void FormSignature_Load(object sender, System.EventArgs e)
		{
			the_bitmap = null;
			// Load the init data
			Init.FileLoad(IName);
			string devname = Init.GetString("DeviceName");
			string name2 = string.Empty;
			int dnum2 = -1;
			int xsize2 = -1;
			int ysize2 = -1;
			// Show list of available tablets
			MainDevice.MenuItems.Clear();
			int n = the_tablet.TheList.List.Count;
			for (int i = 0; i < n; i++)
			{
				WinTabDevice d = (WinTabDevice)the_tablet.TheList.List[i];
				string name = d.Name;
				int xsize = d.Surface.Width;
				int ysize = d.Surface.Height;
				// Items are added in list order, so each item's Index equals its device number,
				// which DeviceSelect relies on.
				MainDevice.MenuItems.Add(new MenuItemDevice(new EventHandler(DeviceSelect), name, xsize, ysize));
				// Device 0 is the default; a case-insensitive name match overrides it, and the
				// last match wins.
				if ((i == 0) || (string.Compare(devname, name, true) == 0))
				{
					name2 = name;
					dnum2 = i;
					xsize2 = xsize;
					ysize2 = ysize;
				}
			}
			// Enable the tablet
			TabletStart(name2, dnum2, xsize2, ysize2);
		}

		// Form closing
		private void FormSignature_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			TabletStop();
			// Save the INI
			Init.TokenSet("DeviceName", DevName);
			Init.FileSave(IName);
		}

		// MainDevice popup
		private void MainDevice_Popup(object sender, System.EventArgs e)
		{
			MenuItem me = (MenuItem)sender;
			int n = me.MenuItems.Count;
			for (int i = 0; i < n; i++)
			{
				bool c = false;
				// Only the item for the open device is checked; none is checked when DevNum is -1.
				if (i == DevNum)
				{
					c = true;
				}
				me.MenuItems[i].Checked = c;
			}
		}

		// MainImageClear click
		private void MainImageClear_Click(object sender, System.EventArgs e)
		{
			the_tablet.Clear();
		}

		// Select device
		private void DeviceSelect(object sender, System.EventArgs e)
		{
			MenuItemDevice m = (MenuItemDevice)sender;
			// Reselecting the device already open does nothing.
			if (DevNum != m.Index)
			{
				TabletStart(m.Text, m.Index, m.XSize, m.YSize);
			}
		}

		// Button ok
		private void PushOK_Click(object sender, System.EventArgs e)
		{
			// Copy the input data
			Bitmap b = new Bitmap(the_tablet.TheBitmap);
			// Process works on a copy. On success, setting DialogResult closes the dialog; on
			// failure the message is shown and the dialog stays open. The copy is disposed either
			// way.
			try
			{
				// Process the bitmap
				Process(b);
				DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			// Delete temp image
			b.Dispose();
		}

		/// The tablet device menu item

		private class MenuItemDevice: MenuItem
		{
			public int XSize;
			public int YSize;

			/// <summary>
			/// The parameters shadow the fields, so this. is needed to assign them.
			/// </summary>
			public MenuItemDevice(EventHandler Click, string Text, int XSize, int YSize) : base()
			{
				this.Click += new EventHandler(Click);
				this.Text = Text;
				this.XSize = XSize;
				this.YSize = YSize;
			}
		}
	}
}
