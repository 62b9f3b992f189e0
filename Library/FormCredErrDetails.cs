/*
 * Shows a message in a read-only, multiline, vertically scrolling text box that stretches with the
 * window, which cannot shrink below 320 by 128. Close sets DialogResult to OK, which ends a modal
 * ShowDialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Library;

namespace Library
{
	public class FormCredErrDetails : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox EditMessage;
		private System.Windows.Forms.Button PushClose;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormCredErrDetails (string m)
			: base ()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.EditMessage.Text = m;
			// Select(0, 0) puts the caret at the start with nothing highlighted, so the text does
			// not appear selected when the box first gets focus.
			this.EditMessage.Select(0, 0);
		}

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
			this.PushClose = new System.Windows.Forms.Button();
			this.EditMessage = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// PushClose
			// 
			this.PushClose.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom));
			this.PushClose.Location = new System.Drawing.Point(124, 106);
			this.PushClose.Name = "PushClose";
			this.PushClose.Size = new System.Drawing.Size(64, 24);
			this.PushClose.TabIndex = 1;
			this.PushClose.Text = "Close";
			this.PushClose.Click += new System.EventHandler(this.PushClose_Click);
			// 
			// EditMessage
			// 
			this.EditMessage.AcceptsReturn = true;
			this.EditMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.EditMessage.Location = new System.Drawing.Point(4, 4);
			this.EditMessage.Multiline = true;
			this.EditMessage.Name = "EditMessage";
			this.EditMessage.ReadOnly = true;
			this.EditMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.EditMessage.Size = new System.Drawing.Size(304, 98);
			this.EditMessage.TabIndex = 0;
			this.EditMessage.Text = "";
			// 
			// FormUpdateErrDetails
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(312, 134);
			this.ControlBox = false;
			this.Controls.Add(this.EditMessage);
			this.Controls.Add(this.PushClose);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(320, 128);
			this.Name = "FormUpdateErrDetails";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Details";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Setting DialogResult is enough to close a form shown with ShowDialog.
		/// </summary>
		private void PushClose_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}
	}
}
