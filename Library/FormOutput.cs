/*
 * Shows a page file in a preview window and lets the user print it or export it to PDF. The
 * constructor loads the file into a Canvas, sets the canvas drawing resolution from the preview
 * width, and hands the pages to the preview. Resizing the preview redraws every page, but only
 * when that computed resolution changes. The chosen printer and PDF file name live in two fields:
 * the Load handler fills them from an initialization file, and the Closing handler writes them
 * back together with the form size.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;




namespace Library
{
	/// <summary>
	/// Summary description for FormOutput.
	/// </summary>
	public class FormOutput : System.Windows.Forms.Form
	{
		private CtrlPreview ThePreview;
		private System.Windows.Forms.MainMenu MenuMain;
		private System.Windows.Forms.MenuItem MainFile;
		private System.Windows.Forms.MenuItem MainFilePrint;
		private System.Windows.Forms.MenuItem MainFileClose;
		private System.Windows.Forms.MenuItem MainFileLine1;
		private System.Windows.Forms.MenuItem MainFilePDF;
		private System.Windows.Forms.MenuItem MainFileLine0;

		private String IName;							// Initialization file name
		public InitFile Init;							// Initialization File
		private Canvas TheCanvas;
		/// <summary>
		/// An empty print_device means no printer has been chosen yet, so Load or Print fill it in.
		/// </summary>
		private String print_device,print_file;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Constructor
		/// </summary>

		public FormOutput(String pname,String fname)
		{										// C-TOR
												// Required for Win Form Designer support
			InitializeComponent();										// LOCAL

			AssemblyInfo ai=new AssemblyInfo();							// LIB - Get Resource
			String path=ai.RPath;

			IName=path+"LibFormOutput.Init";					// Get INIT file name

			Init=new InitFile();											// CREATE Initialisation File

			TheCanvas=new Canvas();													// CREATE Canvas
			TheCanvas.FileIn(fname);
														// Get Resolution

			TheCanvas.DrawResolution=ThePreview.PixelPerInch(TheCanvas.PageMaxWidth/Canvas.Twips);

			TheCanvas.ToPreview(ThePreview);					// Send PAGEs to Preview

			// A printer passed in here takes priority, because Load only reads the saved printer
			// when this is still empty.
			print_device=pname;
			// Load later replaces this with the PDF name saved in the initialization file.
			print_file=String.Empty;
		}													// C-TOR

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{										// PROCEDURE
			if(disposing && (components != null)) components.Dispose();
			base.Dispose( disposing );
		}										// PROCEDURE

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{										// LOCAL
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormOutput));
			this.ThePreview = new CtrlPreview();
			this.MenuMain = new System.Windows.Forms.MainMenu();
			this.MainFile = new System.Windows.Forms.MenuItem();
			this.MainFilePrint = new System.Windows.Forms.MenuItem();
			this.MainFileLine0 = new System.Windows.Forms.MenuItem();
			this.MainFilePDF = new System.Windows.Forms.MenuItem();
			this.MainFileLine1 = new System.Windows.Forms.MenuItem();
			this.MainFileClose = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// ThePreview
			// 
			this.ThePreview.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
			this.ThePreview.Location = new System.Drawing.Point(4, 4);
			this.ThePreview.Name = "ThePreview";
			this.ThePreview.Size = new System.Drawing.Size(564, 296);
			this.ThePreview.TabIndex = 0;
			this.ThePreview.TabStop = false;
			this.ThePreview.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold);
			this.ThePreview.SizeChanged += new System.EventHandler(this.ThePreview_SizeChanged);
			// 
			// MenuMain
			// 
			this.MenuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.MainFile});
			// 
			// MainFile
			// 
			this.MainFile.Index = 0;
			this.MainFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.MainFilePrint,
																					 this.MainFileLine0,
																					 this.MainFilePDF,
																					 this.MainFileLine1,
																					 this.MainFileClose});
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
			// MainFileLine1
			// 
			this.MainFileLine1.Index = 3;
			this.MainFileLine1.Text = "-";
			// 
			// MainFileClose
			// 
			this.MainFileClose.Index = 4;
			this.MainFileClose.Text = "Close";
			this.MainFileClose.Click += new System.EventHandler(this.MainFileClose_Click);
			// 
			// FormOutput
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(572, 305);
			this.Controls.Add(this.ThePreview);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Menu = this.MenuMain;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(580, 300);
			this.Name = "FormOutput";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Output Viewer";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormOutput_Closing);
			this.Load += new System.EventHandler(this.FormOutput_Load);
			this.ResumeLayout(false);

		}										// LOCAL
		#endregion

		/// <summary>
		/// Methods
		/// </summary>


		private void MainFilePrint_Click(object sender, System.EventArgs e)
		{										// EVENT
			Canvas PCanvas;

			if(TheCanvas.PageTotal==0)								// PRINT Empty?
				{MessageBox.Show("The output is empty.","Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
					return;}

			// Printing uses a separate Canvas, which is reset to the chosen printer before it
			// imports the preview canvas's pages.
			PCanvas=new Canvas();

			String [] printers=PCanvas.Printers;

			if(printers==null)
				{MessageBox.Show(this,"There are no printers available","Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;}

			FormPrint FP=new FormPrint(printers);						// Create Dialog

			// If neither the caller nor the saved settings named a printer, the canvas default
			// printer is preselected. FormPrint selects its first entry if this name is not in its
			// list.
			if(this.print_device.Length==0)
				print_device=PCanvas.DefaultPrinter;

			FP.PrintDevice=print_device;

			if(FP.ShowDialog()==DialogResult.OK)
			{
				this.print_device=FP.PrintDevice;
				Cursor=Cursors.WaitCursor;
				try
				{
					PCanvas.Reset(print_device);
					// A true Status is treated as a failure and turned into an exception, so that
					// one catch reports every printer problem.
					if(PCanvas.Status())
						throw new Exception("Status Error");
					PCanvas.Import(TheCanvas);
					PCanvas.Print(Text);
					PCanvas.Reset();
				}
				catch
				{
					MessageBox.Show("The selected printer is offline, out of paper, or otherwise unavailable.\r\nPlease correct the problem or select a different printer.","Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				}
				// The cursor is restored in both cases, because the catch does not rethrow the
				// error.
				Cursor=Cursors.Default;
			}
		}										// EVENT

		private void MainFilePDF_Click(object sender, System.EventArgs e)
		{										// EVENT
			if(TheCanvas.PageTotal==0)								// PRINT Empty?
			{MessageBox.Show("The output is empty.","Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
			return;}

			SaveFileDialog dlg=new SaveFileDialog();							// Get Save File Name
			dlg.Filter="Adobe PDF Files (*.PDF)|*.PDF";
			// The last used PDF name fills the dialog, and RestoreDirectory puts back the working
			// directory after the dialog closes.
			dlg.FileName=print_file;
			dlg.RestoreDirectory=true;

			if(dlg.ShowDialog(this)==DialogResult.OK)
			{
				print_file=dlg.FileName;

				// Pending messages are handled so the area under the closed dialog repaints before
				// the export holds the UI thread.
				Application.DoEvents();
				Cursor=Cursors.WaitCursor;

				try{TheCanvas.ExportToPDF(print_file);}

				catch{System.Windows.Forms.MessageBox.Show(this,"Cannot export to PDF (is the file being used by another process?)","Error",MessageBoxButtons.OK,MessageBoxIcon.Information);}

				Cursor=Cursors.Default;
			}
		}										// EVENT


		private void MainFileClose_Click(object sender, System.EventArgs e)
		{										// EVENT
			// On a form shown with ShowDialog, setting DialogResult closes the form and raises
			// Closing, which saves the settings.
			DialogResult=DialogResult.OK;
		}										// EVENT

		private void FormOutput_Load(object sender, System.EventArgs e)
		{										// EVENT
			Init.FileLoad(IName);								// Read Initialization File
			Init.FormLoad(this,new FormSize(FormSizeMode.Fraction,0.8f,FormSizeMode.Fraction,0.9f));

			// The PDF name is always taken from the file, while the printer is taken only when
			// none was passed in.
			if(print_device.Length==0)
				print_device=Init.GetString("PrintDevice");		// default printer
			print_file=Init.GetString("PrintFile");					// Get PDF "Save as" filename
		}										// EVENT

		private void FormOutput_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{										// EVENT
			Init.TokenSet("PrintDevice",print_device);						// Store default printer
			Init.TokenSet("PrintFile",print_file);								// Store PDF filename

			Init.FormSave(this);							// Store size of this form
			Init.FileSave(IName);								// Save Initialization File
		}										// EVENT

		private void ThePreview_SizeChanged(object sender, System.EventArgs e)
		{										// EVENT
		// The resolution is worked out the same way as in the constructor. Pages are redrawn only
		// when this integer value differs, so a resize that gives the same value costs nothing.
		Int32 resolution=ThePreview.PixelPerInch(TheCanvas.PageMaxWidth/Canvas.Twips);

			if(TheCanvas.DrawResolution!=resolution)					// New resolution?
				{TheCanvas.DrawResolution=resolution;
				Cursor=Cursors.WaitCursor;
				int total=TheCanvas.PageTotal;							// Retrieve Page Count
				// Preview slots start at 0 but Draw numbers pages from 1, so slot c gets page c+1;
				// for example, slot 0 shows page 1.
				for(int c=0;c<total;c++)						// For Each Page ...
					ThePreview[c]=TheCanvas.Draw(c+1);						// Redraw
				Cursor=Cursors.Default;}

		}										// EVENT
	}
}
