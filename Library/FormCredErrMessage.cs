/*
 * Shows an error as a fixed dialog with the caller's title, a short body text and the system hand
 * icon, and keeps a longer message for later. Close ends the dialog with OK. Details opens
 * FormCredErrDetails modally over this form with the kept message, and this form stays open after
 * it closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Library;

namespace Library
{
	public class FormCredErrMessage : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox PictureIcon;
		private System.Windows.Forms.Label LabelBody;
		private System.Windows.Forms.Button PushClose;
		private System.Windows.Forms.Button PushDetails;

		// Message to display:
		private string m;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormCredErrMessage (string t_head, string t_body, string m)
			: base ()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.Text = t_head;
			this.LabelBody.Text = t_body;
			this.m = m;
			
			// PictureBox.Image takes an Image, so the system icon is converted to a bitmap first.
			PictureIcon.Image = System.Drawing.SystemIcons.Hand.ToBitmap();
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
			this.PictureIcon = new System.Windows.Forms.PictureBox();
			this.LabelBody = new System.Windows.Forms.Label();
			this.PushClose = new System.Windows.Forms.Button();
			this.PushDetails = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// PictureIcon
			// 
			this.PictureIcon.Location = new System.Drawing.Point(8, 12);
			this.PictureIcon.Name = "PictureIcon";
			this.PictureIcon.Size = new System.Drawing.Size(32, 32);
			this.PictureIcon.TabIndex = 0;
			this.PictureIcon.TabStop = false;
			// 
			// LabelBody
			// 
			this.LabelBody.Location = new System.Drawing.Point(48, 8);
			this.LabelBody.Name = "LabelBody";
			this.LabelBody.Size = new System.Drawing.Size(208, 40);
			this.LabelBody.TabIndex = 1;
			// 
			// PushClose
			// 
			this.PushClose.Location = new System.Drawing.Point(136, 60);
			this.PushClose.Name = "PushClose";
			this.PushClose.Size = new System.Drawing.Size(64, 24);
			this.PushClose.TabIndex = 2;
			this.PushClose.Text = "Close";
			this.PushClose.Click += new System.EventHandler(this.PushClose_Click);
			// 
			// PushDetails
			// 
			this.PushDetails.Location = new System.Drawing.Point(264, 12);
			this.PushDetails.Name = "PushDetails";
			this.PushDetails.Size = new System.Drawing.Size(64, 24);
			this.PushDetails.TabIndex = 3;
			this.PushDetails.Text = "Details";
			this.PushDetails.Click += new System.EventHandler(this.PushDetails_Click);
			// 
			// FormUpdateErrMessage
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(334, 88);
			this.ControlBox = false;
			this.Controls.Add(this.PictureIcon);
			this.Controls.Add(this.LabelBody);
			this.Controls.Add(this.PushClose);
			this.Controls.Add(this.PushDetails);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormUpdateErrMessage";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Error";
			this.ResumeLayout(false);

		}
		#endregion

		private void PushClose_Click (object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		private void PushDetails_Click (object sender, System.EventArgs e)
		{
			FormCredErrDetails f;
			// Each click builds a new details form from m, so the details can be reopened any
			// number of times.
			f = new FormCredErrDetails(m);
			f.ShowDialog(this);
		}
	}
}
