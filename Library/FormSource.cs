/*
 * Asks which of three sources an image comes from and remembers the answer between runs. Source
 * maps the three radio buttons to an ImageSource value in both directions. On Load the settings
 * file at IName is read and the stored value restores Source. On Closing the value is written back
 * only for OK, and the file is saved. FileLoad must run before the reads, and TokenSet before
 * FileSave, or the stored choice is lost.
 */
namespace Library
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	//-------------------------------------------------------------------------

	/// <summary>
	/// Step 1 of FormAcquire: where the image comes from, a file, a video device or a TWAIN
	/// scanner. The choice is kept in the settings for the next time.
	/// </summary>
	public class FormSource : System.Windows.Forms.Form
	{
		/// <summary>
		/// Full path of the settings file; Load and Closing both use it, so loading and saving hit
		/// the same file.
		/// </summary>
		private string IName;
		public InitFile Init;

		private System.Windows.Forms.RadioButton RadioFile;
		private System.Windows.Forms.RadioButton RadioDevice;
		private System.Windows.Forms.RadioButton RadioTWAIN;
		private System.Windows.Forms.Button PushOK;
		private System.Windows.Forms.Button PushCancel;

		private System.ComponentModel.Container components = null;

		//---------------------------------------------------------------------

		/// <summary>
		/// Constructor
		/// </summary>
		public FormSource()
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			AssemblyInfo A = new AssemblyInfo();
			IName = A.RPath + "LibFormSource.Init";
			Init = new InitFile();
		}

		//---------------------------------------------------------------------

		/// <summary>
		/// The source chosen
		/// </summary>
		public ImageSource Source
		{
			// Device and TWAIN are tested first, so with no button checked the result is FromFile.
			get
			{
				if (RadioDevice.Checked) return ImageSource.FromDevice;
				if (RadioTWAIN.Checked)  return ImageSource.FromTWAIN;
				return ImageSource.FromFile;
			}
			// Each button is set from its own comparison; a value matching none leaves all three
			// unchecked, which the getter then reads as FromFile.
			set
			{
				RadioFile.Checked   = (value == ImageSource.FromFile);
				RadioDevice.Checked = (value == ImageSource.FromDevice);
				RadioTWAIN.Checked  = (value == ImageSource.FromTWAIN);
			}
		}

		//---------------------------------------------------------------------

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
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
			this.RadioFile = new System.Windows.Forms.RadioButton();
			this.RadioDevice = new System.Windows.Forms.RadioButton();
			this.RadioTWAIN = new System.Windows.Forms.RadioButton();
			this.PushOK = new System.Windows.Forms.Button();
			this.PushCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// RadioFile
			// 
			this.RadioFile.Checked = true;
			this.RadioFile.Location = new System.Drawing.Point(16, 12);
			this.RadioFile.Name = "RadioFile";
			this.RadioFile.Size = new System.Drawing.Size(200, 24);
			this.RadioFile.TabIndex = 0;
			this.RadioFile.TabStop = true;
			this.RadioFile.Text = "From a file";
			// 
			// RadioDevice
			// 
			this.RadioDevice.Location = new System.Drawing.Point(16, 40);
			this.RadioDevice.Name = "RadioDevice";
			this.RadioDevice.Size = new System.Drawing.Size(200, 24);
			this.RadioDevice.TabIndex = 1;
			this.RadioDevice.Text = "From a video device";
			// 
			// RadioTWAIN
			// 
			this.RadioTWAIN.Location = new System.Drawing.Point(16, 68);
			this.RadioTWAIN.Name = "RadioTWAIN";
			this.RadioTWAIN.Size = new System.Drawing.Size(200, 24);
			this.RadioTWAIN.TabIndex = 2;
			this.RadioTWAIN.Text = "From a scanner (TWAIN)";
			// 
			// PushOK
			// 
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(44, 104);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 3;
			this.PushOK.Text = "OK";
			// 
			// PushCancel
			// 
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(116, 104);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 4;
			this.PushCancel.Text = "Cancel";
			// 
			// FormSource
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(224, 140);
			this.ControlBox = false;
			this.Controls.Add(this.RadioFile);
			this.Controls.Add(this.RadioDevice);
			this.Controls.Add(this.RadioTWAIN);
			this.Controls.Add(this.PushOK);
			this.Controls.Add(this.PushCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSource";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Image Source";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormSource_Closing);
			this.Load += new System.EventHandler(this.FormSource_Load);
			this.ResumeLayout(false);

		}
		#endregion

		//---------------------------------------------------------------------

		private void FormSource_Load(object sender, System.EventArgs e)
		{
			// Init.Parent is set by the caller before the dialog is shown, so the settings come
			// from the acquire guide's own file.
			Init.FileLoad(IName);
			Init.FormLoad(this);

			// A stored value that is no source falls back to a file.
			int s = Init.GetInt32("ImageSource");
			// Keeps the setter from being handed a number that matches no button.
			if (!Enum.IsDefined(typeof(ImageSource), s)) s = (int)ImageSource.FromFile;
			Source = (ImageSource)s;
		}

		//---------------------------------------------------------------------

		private void FormSource_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Only a confirmed choice is remembered.
			if (DialogResult == DialogResult.OK) Init.TokenSet("ImageSource", (int)Source);
			// The form's own state is saved even on Cancel; only the source choice depends on OK.
			Init.FormSave(this);
			Init.FileSave(IName);
		}

		//---------------------------------------------------------------------
	}
}
