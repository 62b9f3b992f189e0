/*
 * Previews the pages of a supplied Canvas in a CtrlPreview and offers File menu commands to print
 * them on a chosen printer or export them to PDF. Load sizes the form and restores its window
 * state, the last printer name and the last PDF path from the init file. If the canvas has pages,
 * Load sets a pixels-per-inch resolution from the widest page's width in inches and fills the
 * preview. When the preview is resized, the resolution is recomputed and every page is redrawn,
 * but only if the value changed. Closing writes the printer name and PDF path back to the init
 * file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	public class FormOutputView : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private CtrlPreview PreviewOutput;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem MainFile;
		private System.Windows.Forms.MenuItem MainFilePrint;
		private System.Windows.Forms.MenuItem MainFileLine0;
		private System.Windows.Forms.MenuItem MainFilePDF;

		private string IName; 
		public InitFile Init;
		private Sizer TheSizer;
		private float GrowRate;
		private Canvas MyCanvas;

		private string print_device;
		private string print_file;

		private System.ComponentModel.Container components = null;

		// Constructor/Destructor --------------------------------------------
		public FormOutputView(float grow_rate, Canvas my_canvas)
		{
			InitializeComponent();

			IName = "LibFormOutputView.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
			GrowRate = grow_rate;

			MyCanvas = my_canvas;
			
			// Empty means no choice has been made yet, and the print command then uses the default
			// printer.
			print_device = String.Empty;
			print_file = String.Empty;
		}

		// Dispose -----------------------------------------------------------
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( ( components != null ) )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		// Layout ------------------------------------------------------------
		private void InitializeComponent()
		{
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.PreviewOutput = new Library.CtrlPreview();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.MainFile = new System.Windows.Forms.MenuItem();
			this.MainFilePrint = new System.Windows.Forms.MenuItem();
			this.MainFileLine0 = new System.Windows.Forms.MenuItem();
			this.MainFilePDF = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// PushCancel
			// 
			this.PushCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(336, 277);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 2;
			this.PushCancel.Text = "Cancel";
			// 
			// PushOK
			// 
			this.PushOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(232, 277);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 1;
			this.PushOK.Text = "OK";
			// 
			// PreviewOutput
			// 
			this.PreviewOutput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.PreviewOutput.Location = new System.Drawing.Point(4, 4);
			this.PreviewOutput.Name = "PreviewOutput";
			this.PreviewOutput.Size = new System.Drawing.Size(624, 268);
			this.PreviewOutput.TabIndex = 0;
			this.PreviewOutput.TabStop = false;
			this.PreviewOutput.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
			this.PreviewOutput.SizeChanged += new System.EventHandler(this.PreviewOutput_SizeChanged);
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.MainFile});
			// 
			// MainFile
			// 
			this.MainFile.Index = 0;
			this.MainFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.MainFilePrint,
																					 this.MainFileLine0,
																					 this.MainFilePDF});
			this.MainFile.Text = "File";
			// 
			// MainFilePrint
			// 
			this.MainFilePrint.Index = 0;
			this.MainFilePrint.Text = "Print";
			this.MainFilePrint.Click += new System.EventHandler(this.MainFilePrint_Click);
			// 
			// MainFileLine0
			// 
			this.MainFileLine0.Index = 1;
			this.MainFileLine0.Text = "-";
			// 
			// MainFilePDF
			// 
			this.MainFilePDF.Index = 2;
			this.MainFilePDF.Text = "Export to PDF";
			this.MainFilePDF.Click += new System.EventHandler(this.MainFilePDF_Click);
			// 
			// FormOutputView
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(632, 305);
			this.ControlBox = false;
			this.Controls.Add(this.PreviewOutput);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.MaximizeBox = false;
			this.Menu = this.mainMenu1;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(640, 320);
			this.Name = "FormOutputView";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Preview";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormOutputView_Closing);
			this.Load += new System.EventHandler(this.FormOutputView_Load);
			this.ResumeLayout(false);

		}

		// Events ---------------------------------------------------------------
		private void FormOutputView_Load(object sender, System.EventArgs e)
		{
			TheSizer.Update(GrowRate);
			TheSizer.FormMin(GrowRate);

			// retrieve from INI file
			Init.FileLoad(IName);
			Init.FormLoad(this);

			print_device = Init.GetString("PrintDevice");
			print_file = Init.GetString("PrintFile");

			// With no pages nothing is put in the preview, so PreviewOutput_SizeChanged does
			// nothing either.
			if ( MyCanvas.PageTotal > 0 )
			{
				// PageMaxWidth is a decimal, so the division keeps the fraction: at 1440 per inch a
				// width of 12240 is 8.5 inches.
				int resolution = PreviewOutput.PixelPerInch(MyCanvas.PageMaxWidth / Canvas.Twips);
				// Stored on the canvas so PreviewOutput_SizeChanged can compare a new resolution
				// against it.
				MyCanvas.DrawResolution = resolution;
				MyCanvas.ToPreview(PreviewOutput);
			}
		}

		private void FormOutputView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// save to INI
			Init.TokenSet("PrintDevice",print_device);
			Init.TokenSet("PrintFile",print_file);
			Init.FormSave(this);
			Init.FileSave(IName);
		}

		private void MainFilePrint_Click(object sender, System.EventArgs e)
		{
			if ( MyCanvas.PageTotal == 0 )
			{
				MessageBox.Show("The output is empty.","Error",
					MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}

			// Create a canvas to get all of the printers
			Canvas device_canvas = new Canvas();
			string[] printers = device_canvas.Printers;
			// A null list means no printers, and the command ends before any dialog is shown.
			if ( printers == null )
			{
				MessageBox.Show(this,"There are no printers available","Error",
					MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}

			// Create a print dialog and select a printer
			FormOutputPrinter printerForm = new FormOutputPrinter(printers);
			// On first use the system default printer is preselected, and the dialog falls back to
			// its first entry if that name is not listed.
			if ( print_device.Length == 0 )
				print_device = device_canvas.DefaultPrinter;
			printerForm.PrintDevice = print_device;
			if ( printerForm.ShowDialog() == DialogResult.OK )
			{
				// The choice is remembered only on OK, so a cancelled selection does not replace
				// the saved printer.
				print_device = printerForm.PrintDevice;

				// create the canvas for printing on the given device
				device_canvas.Reset(print_device);
				// A true Status() is treated as the printer being unavailable, and the print is
				// abandoned.
				if ( device_canvas.Status() )
				{
					MessageBox.Show(
						"The selected printer is offline, out of paper, or otherwise unavailable." +
						"\r\nPlease correct the problem or select a different printer.",
						"Error",
						MessageBoxButtons.OK,MessageBoxIcon.Warning);
					return;
				}

				// import the presentation and print it
				Cursor = Cursors.WaitCursor;
				// The device canvas takes MyCanvas's pages and prints them under the job name
				// "Presentation".
				device_canvas.Import(MyCanvas);
				device_canvas.Print("Presentation");

				// reset the output device and restore the cursor
				device_canvas.Reset();
				Cursor = Cursors.Default;
			}
		}

		private void MainFilePDF_Click(object sender, System.EventArgs e)
		{
			if ( MyCanvas.PageTotal == 0 )
			{
				MessageBox.Show("The output is empty.","Error",
					MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}

			SaveFileDialog saveDlg = new SaveFileDialog();
			saveDlg.Filter = "Adobe PDF Files (*.PDF)|*.PDF";
			// Starts the dialog at the last export path.
			saveDlg.FileName = print_file;
			saveDlg.RestoreDirectory = true;
			if ( saveDlg.ShowDialog(this) == DialogResult.OK )
			{
				// The path is remembered even if the export below fails.
				print_file = saveDlg.FileName;
				// Lets the closed save dialog finish repainting before the long export starts.
				Application.DoEvents();
				Cursor = Cursors.WaitCursor;
				try
				{
					MyCanvas.ExportToPDF(print_file);
				}
				catch
				{
					MessageBox.Show(this,
						"Cannot export to PDF (is the file being used by another process?)","Error",
						MessageBoxButtons.OK,MessageBoxIcon.Information);
				}
				Cursor = Cursors.Default;
			}
		}

		private void PreviewOutput_SizeChanged(object sender, System.EventArgs e)
		{
			if ( PreviewOutput.Count > 0 )
			{
				int resolution = PreviewOutput.PixelPerInch(MyCanvas.PageMaxWidth / Canvas.Twips);
				// Redrawing happens only when the resolution changes, so a resize that leaves
				// pixels per inch unchanged costs nothing.
				if ( MyCanvas.DrawResolution != resolution )
				{
					MyCanvas.DrawResolution = resolution;
					for ( int loop = 0; loop < MyCanvas.PageTotal; loop++ )
						PreviewOutput[loop] = MyCanvas.Draw(loop+1);
				}
			}
		}

	}
}
