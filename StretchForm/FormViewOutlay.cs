/*
 * A resizable dialog that hosts a CtrlEditOutlay for viewing an outlay, with OK, Cancel and Help
 * buttons. The caller reads or fills the public OutlayView control directly, since the form itself
 * moves no data. On load it applies the sizer and restores saved settings under IName, and on
 * every close it saves them back, with no validation.
 */
using System;
using System.Windows.Forms;
using Library;

namespace StretchForm
{
	/// <summary>
	/// View outlay
	/// </summary>
	public class FormViewOutlay : Form
	{
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		public CtrlEditOutlay OutlayView;
		private System.Windows.Forms.Button PushHelp;
		private System.Windows.Forms.Label LabelHint;

		private string IName;
		public InitFile Init;
		private Sizer TheSizer;
        private float GrowRate;

        public CallbackShowHelpFile ShowHelpFile;

        private System.ComponentModel.Container components = null;

// constructor /////////////////////////////////////////////////////////////////

		public FormViewOutlay(float grow_rate)
		{
			InitializeComponent();

			IName = "FormViewOutlay.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
            GrowRate = grow_rate;

			// Set in code because the label needs a line break between the two hints.
			LabelHint.Text = "Left-Click to Edit,\r\nRight-Click to Copy";
		}

// component designer generated code ///////////////////////////////////////////

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.OutlayView = new Library.CtrlEditOutlay();
			this.PushHelp = new System.Windows.Forms.Button();
			this.LabelHint = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// PushCancel
			// 
			this.PushCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(76, 228);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 3;
			this.PushCancel.Text = "Cancel";
			// 
			// PushOK
			// 
			this.PushOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(4, 228);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 2;
			this.PushOK.Text = "OK";
			// 
			// OutlayView
			// 
			this.OutlayView.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.OutlayView.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.OutlayView.IndexMode = 0;
			this.OutlayView.Location = new System.Drawing.Point(36, 36);
			this.OutlayView.Name = "OutlayView";
			this.OutlayView.Size = new System.Drawing.Size(148, 188);
			this.OutlayView.TabIndex = 1;
			this.OutlayView.TabStop = false;
			// 
			// PushHelp
			// 
			this.PushHelp.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.PushHelp.Location = new System.Drawing.Point(148, 228);
			this.PushHelp.Name = "PushHelp";
			this.PushHelp.Size = new System.Drawing.Size(64, 24);
			this.PushHelp.TabIndex = 4;
			this.PushHelp.Text = "Help";
			this.PushHelp.Click += new System.EventHandler(this.PushHelp_Click);
			// 
			// LabelHint
			// 
			this.LabelHint.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelHint.Location = new System.Drawing.Point(36, 4);
			this.LabelHint.Name = "LabelHint";
			this.LabelHint.Size = new System.Drawing.Size(148, 28);
			this.LabelHint.TabIndex = 0;
			this.LabelHint.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// FormViewOutlay
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(216, 254);
			this.ControlBox = false;
			this.Controls.Add(this.LabelHint);
			this.Controls.Add(this.PushHelp);
			this.Controls.Add(this.OutlayView);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(224, 248);
			this.Name = "FormViewOutlay";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "View";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormViewOutlay_Closing);
			this.Load += new System.EventHandler(this.FormViewOutlay_Load);
			this.ResumeLayout(false);

		}
		#endregion

// handlers ////////////////////////////////////////////////////////////////////

		private void FormViewOutlay_Load(object sender, System.EventArgs e)
		{
			TheSizer.Update(GrowRate);
			// FormMin is used here rather than FormSize, so the form keeps a minimum size while
			// its anchored controls stretch.
			TheSizer.FormMin(GrowRate);

			Init.FileLoad(IName);
			Init.FormLoad(this);
		}

		private void FormViewOutlay_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Saves on every close, whether the dialog ends with OK or Cancel.
			Init.FormSave(this);
			Init.FileSave(IName);
		}

		private void PushHelp_Click(object sender, System.EventArgs e)
		{
            // Help does nothing unless the owner has assigned a ShowHelpFile callback.
            if(ShowHelpFile != null)
            {
                ShowHelpFile("ViewOutlay");
            }
		}
	}
}
