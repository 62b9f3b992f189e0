/*
 * Shows a fixed-size warning dialog reporting that web services cannot be reached and offering
 * Retry or Fail. When opened with ShowDialog, the buttons close it with DialogResult.Retry or
 * DialogResult.Abort, and Enter picks Retry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LaunchCritical
{
	public class FormRetryFail : System.Windows.Forms.Form
	{	
		private System.Windows.Forms.Label LabelReason;
		private System.Windows.Forms.PictureBox PictureIcon;
		private System.Windows.Forms.Label LabelMessage;
		private System.Windows.Forms.Button PushFail;
		private System.Windows.Forms.Button PushRetry;
		private System.Windows.Forms.Label LabelHelpOpt2;
		private System.Windows.Forms.Label LabelHelpPrompt;
		private System.Windows.Forms.Label LabelHelpOpt1;
		private System.Windows.Forms.Label LabelCorrect;
		
		private System.ComponentModel.Container components = null;

		public FormRetryFail()
		{
			InitializeComponent();	
			// Must run after InitializeComponent, which creates PictureIcon, and takes the warning
			// icon from the system.
			PictureIcon.Image	= System.Drawing.SystemIcons.Warning.ToBitmap();
		}
		
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				// components is never assigned here, so it stays null and this check skips it.
				if (components != null) 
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
			this.LabelReason = new System.Windows.Forms.Label();
			this.PictureIcon = new System.Windows.Forms.PictureBox();
			this.LabelMessage = new System.Windows.Forms.Label();
			this.PushFail = new System.Windows.Forms.Button();
			this.PushRetry = new System.Windows.Forms.Button();
			this.LabelHelpOpt2 = new System.Windows.Forms.Label();
			this.LabelHelpPrompt = new System.Windows.Forms.Label();
			this.LabelHelpOpt1 = new System.Windows.Forms.Label();
			this.LabelCorrect = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// LabelReason
			// 
			this.LabelReason.Location = new System.Drawing.Point(44, 48);
			this.LabelReason.Name = "LabelReason";
			this.LabelReason.Size = new System.Drawing.Size(248, 44);
			this.LabelReason.TabIndex = 1;
			this.LabelReason.Text = "This probably occured because the internet is not available, the service timed o" +
    "ut, or the server encountered an error.";
			// 
			// PictureIcon
			// 
			this.PictureIcon.Location = new System.Drawing.Point(8, 8);
			this.PictureIcon.Name = "PictureIcon";
			this.PictureIcon.Size = new System.Drawing.Size(32, 32);
			this.PictureIcon.TabIndex = 13;
			this.PictureIcon.TabStop = false;
			// 
			// LabelMessage
			// 
			this.LabelMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelMessage.Location = new System.Drawing.Point(44, 12);
			this.LabelMessage.Name = "LabelMessage";
			this.LabelMessage.Size = new System.Drawing.Size(248, 24);
			this.LabelMessage.TabIndex = 0;
			this.LabelMessage.Text = "Cannot access web services";
			this.LabelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// PushFail
			// 
			this.PushFail.DialogResult = System.Windows.Forms.DialogResult.Abort;
			this.PushFail.Location = new System.Drawing.Point(168, 184);
			this.PushFail.Name = "PushFail";
			this.PushFail.Size = new System.Drawing.Size(64, 24);
			this.PushFail.TabIndex = 7;
			this.PushFail.Text = "Fail";
			// 
			// PushRetry
			// 
			this.PushRetry.DialogResult = System.Windows.Forms.DialogResult.Retry;
			this.PushRetry.Location = new System.Drawing.Point(96, 184);
			this.PushRetry.Name = "PushRetry";
			this.PushRetry.Size = new System.Drawing.Size(64, 24);
			this.PushRetry.TabIndex = 6;
			this.PushRetry.Text = "Retry";
			// 
			// LabelHelpOpt2
			// 
			this.LabelHelpOpt2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelHelpOpt2.Location = new System.Drawing.Point(100, 160);
			this.LabelHelpOpt2.Name = "LabelHelpOpt2";
			this.LabelHelpOpt2.Size = new System.Drawing.Size(136, 16);
			this.LabelHelpOpt2.TabIndex = 5;
			this.LabelHelpOpt2.Text = "• Fail with an error";
			// 
			// LabelHelpPrompt
			// 
			this.LabelHelpPrompt.Location = new System.Drawing.Point(84, 124);
			this.LabelHelpPrompt.Name = "LabelHelpPrompt";
			this.LabelHelpPrompt.Size = new System.Drawing.Size(168, 16);
			this.LabelHelpPrompt.TabIndex = 3;
			this.LabelHelpPrompt.Text = "You can:";
			// 
			// LabelHelpOpt1
			// 
			this.LabelHelpOpt1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelHelpOpt1.Location = new System.Drawing.Point(100, 144);
			this.LabelHelpOpt1.Name = "LabelHelpOpt1";
			this.LabelHelpOpt1.Size = new System.Drawing.Size(136, 16);
			this.LabelHelpOpt1.TabIndex = 4;
			this.LabelHelpOpt1.Text = "• Retry (recommended)";
			// 
			// LabelCorrect
			// 
			this.LabelCorrect.Location = new System.Drawing.Point(44, 96);
			this.LabelCorrect.Name = "LabelCorrect";
			this.LabelCorrect.Size = new System.Drawing.Size(248, 16);
			this.LabelCorrect.TabIndex = 2;
			this.LabelCorrect.Text = "If possible, please correct the problem.";
			// 
			// FormRetryFail
			// 
			this.AcceptButton = this.PushRetry;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(324, 214);
			this.ControlBox = false;
			this.Controls.Add(this.LabelCorrect);
			this.Controls.Add(this.LabelHelpOpt2);
			this.Controls.Add(this.LabelHelpPrompt);
			this.Controls.Add(this.LabelHelpOpt1);
			this.Controls.Add(this.PushFail);
			this.Controls.Add(this.PushRetry);
			this.Controls.Add(this.LabelReason);
			this.Controls.Add(this.PictureIcon);
			this.Controls.Add(this.LabelMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormRetryFail";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Unexpected Problem";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
