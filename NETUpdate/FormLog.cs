using System;
using System.Drawing;
using System.Windows.Forms;

namespace NETUpdate
{
	/// <summary>
	/// Lists what the update could not do (files it could not replace or delete), one line each.
	/// </summary>
	public class FormLog : Form
	{
		private Label LabelMessage;
		private TextBox TextLog;
		private Button PushClose;

		public FormLog(string errorlog)
		{
			InitializeComponent();
			TextLog.Text = errorlog;
			// Leaves the caret at the start with nothing selected, so the log opens at its first
			// line.
			TextLog.Select(0, 0);
		}

		private void InitializeComponent()
		{
			this.LabelMessage = new System.Windows.Forms.Label();
			this.TextLog = new System.Windows.Forms.TextBox();
			this.PushClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LabelMessage
			// 
			this.LabelMessage.Location = new System.Drawing.Point(4, 4);
			this.LabelMessage.Name = "LabelMessage";
			this.LabelMessage.Size = new System.Drawing.Size(400, 32);
			this.LabelMessage.TabIndex = 0;
			this.LabelMessage.Text = "The update was not fully successful.  The following could not be done:";
			// 
			// TextLog
			// 
			this.TextLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.TextLog.Location = new System.Drawing.Point(4, 40);
			this.TextLog.Multiline = true;
			this.TextLog.Name = "TextLog";
			this.TextLog.ReadOnly = true;
			this.TextLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.TextLog.Size = new System.Drawing.Size(400, 120);
			this.TextLog.TabIndex = 1;
			this.TextLog.WordWrap = false;
			// 
			// PushClose
			// 
			this.PushClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PushClose.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushClose.Location = new System.Drawing.Point(172, 168);
			this.PushClose.Name = "PushClose";
			this.PushClose.Size = new System.Drawing.Size(64, 24);
			this.PushClose.TabIndex = 2;
			this.PushClose.Text = "Close";
			// 
			// FormLog
			// 
			this.AcceptButton = this.PushClose;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushClose;
			this.ClientSize = new System.Drawing.Size(408, 198);
			this.Controls.Add(this.PushClose);
			this.Controls.Add(this.TextLog);
			this.Controls.Add(this.LabelMessage);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(300, 160);
			this.Name = "FormLog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Internet Update";
			this.ResumeLayout(false);
		}
	}
}
