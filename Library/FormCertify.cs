/*
 * A fixed modal dialog offers three mutually exclusive signature choices as radio buttons, with
 * OK/Enter to accept and Cancel/Escape to cancel. Callers set and read the choice as an integer
 * through TheState.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Library
{
	public class FormCertify : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private System.Windows.Forms.RadioButton RadioSigNo;
		private System.Windows.Forms.RadioButton RadioSigCertify;
		private System.Windows.Forms.RadioButton RadioSigYes;

		private System.ComponentModel.Container components = null;

		public FormCertify()
		{
			InitializeComponent();
			// Checks the first option, so a fresh form never reads -1.
			TheState = 0;
		}

		/// <summary>
		/// Maps the buttons top to bottom to 0, 1 and 2. The getter returns -1 when none is
		/// checked, and the setter throws on any other number.
		/// </summary>
		public int TheState
		{
			get {
				int r = -1;
				if (RadioSigNo.Checked)			r = 0;
				if (RadioSigCertify.Checked)	r = 1;
				if (RadioSigYes.Checked)		r = 2;
				return r;
			}
			set {
				switch (value)
				{
					case 0 : RadioSigNo.Checked = true		;	break;
					case 1 : RadioSigCertify.Checked = true	;	break;
					case 2 : RadioSigYes.Checked = true		;	break;
					default: throw new Exception("Invalid \"SigState\"");
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.RadioSigNo = new System.Windows.Forms.RadioButton();
			this.RadioSigCertify = new System.Windows.Forms.RadioButton();
			this.RadioSigYes = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// PushCancel
			// 
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(84, 80);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 4;
			this.PushCancel.Text = "Cancel";
			// 
			// PushOK
			// 
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(16, 80);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 3;
			this.PushOK.Text = "OK";
			// 
			// RadioSigNo
			// 
			this.RadioSigNo.Location = new System.Drawing.Point(12, 12);
			this.RadioSigNo.Name = "RadioSigNo";
			this.RadioSigNo.Size = new System.Drawing.Size(140, 16);
			this.RadioSigNo.TabIndex = 0;
			this.RadioSigNo.Text = "No signature";
			// 
			// RadioSigCertify
			// 
			this.RadioSigCertify.Location = new System.Drawing.Point(12, 32);
			this.RadioSigCertify.Name = "RadioSigCertify";
			this.RadioSigCertify.Size = new System.Drawing.Size(140, 16);
			this.RadioSigCertify.TabIndex = 1;
			this.RadioSigCertify.Text = "Signature on file";
			// 
			// RadioSigYes
			// 
			this.RadioSigYes.Location = new System.Drawing.Point(12, 52);
			this.RadioSigYes.Name = "RadioSigYes";
			this.RadioSigYes.Size = new System.Drawing.Size(140, 16);
			this.RadioSigYes.TabIndex = 2;
			this.RadioSigYes.Text = "Signed";
			// 
			// FormCertify
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(162, 112);
			this.ControlBox = false;
			this.Controls.Add(this.RadioSigYes);
			this.Controls.Add(this.RadioSigCertify);
			this.Controls.Add(this.RadioSigNo);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormCertify";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Signature";
			this.ResumeLayout(false);

		}
		#endregion	
	}
}
