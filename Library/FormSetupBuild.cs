/*
 * Shows a small fixed-size dialog that asks whether to display a popup window when connecting to
 * the web, and exposes the answer through UsePopup. The constructor builds the controls, selects
 * No by default, and stores a grow rate that the Load handler passes to a Sizer's Update and then
 * FormSize. OK and Cancel close the dialog through their DialogResult values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	public class FormSetupBuild : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private System.Windows.Forms.RadioButton RadioPopupNo;
		private System.Windows.Forms.RadioButton RadioPopupYes;
		private System.Windows.Forms.Label LabelPopup;

		private Sizer TheSizer;
		private float GrowRate;

		private System.ComponentModel.Container components = null;

		public FormSetupBuild(float grow_rate)
		{
			InitializeComponent();
			TheSizer = new Sizer(this);
			GrowRate = grow_rate;

			// Starting on No means UsePopup reads false unless the caller sets it or the user
			// picks Yes.
			RadioPopupNo.Checked = true;
		}

        /// <summary>
        /// Only RadioPopupYes is read; assigning false checks No, which clears Yes because
        /// auto-check radio buttons in one container exclude each other.
        /// </summary>
        public bool UsePopup
        {
            get
            {
                bool c = false;
                if (RadioPopupYes.Checked == true)
                {
                    c = true;
                }
                return c;
            }
            set
            {
                if (value == true)
                {
                    RadioPopupYes.Checked = true;
                }
                else
                {
                    RadioPopupNo.Checked = true;
                }
            }
        }

        protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.PushCancel = new System.Windows.Forms.Button();
            this.PushOK = new System.Windows.Forms.Button();
            this.LabelPopup = new System.Windows.Forms.Label();
            this.RadioPopupNo = new System.Windows.Forms.RadioButton();
            this.RadioPopupYes = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // PushCancel
            // 
            this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.PushCancel.Location = new System.Drawing.Point(88, 88);
            this.PushCancel.Name = "PushCancel";
            this.PushCancel.Size = new System.Drawing.Size(64, 24);
            this.PushCancel.TabIndex = 4;
            this.PushCancel.Text = "Cancel";
            // 
            // PushOK
            // 
            this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.PushOK.Location = new System.Drawing.Point(16, 88);
            this.PushOK.Name = "PushOK";
            this.PushOK.Size = new System.Drawing.Size(64, 24);
            this.PushOK.TabIndex = 3;
            this.PushOK.Text = "OK";
            // 
            // LabelPopup
            // 
            this.LabelPopup.Location = new System.Drawing.Point(8, 8);
            this.LabelPopup.Name = "LabelPopup";
            this.LabelPopup.Size = new System.Drawing.Size(152, 32);
            this.LabelPopup.TabIndex = 0;
            this.LabelPopup.Text = "Display a popup window when connecting to the web?";
            // 
            // RadioPopupNo
            // 
            this.RadioPopupNo.Location = new System.Drawing.Point(36, 44);
            this.RadioPopupNo.Name = "RadioPopupNo";
            this.RadioPopupNo.Size = new System.Drawing.Size(48, 16);
            this.RadioPopupNo.TabIndex = 1;
            this.RadioPopupNo.Text = "No";
            // 
            // RadioPopupYes
            // 
            this.RadioPopupYes.Location = new System.Drawing.Point(36, 60);
            this.RadioPopupYes.Name = "RadioPopupYes";
            this.RadioPopupYes.Size = new System.Drawing.Size(48, 16);
            this.RadioPopupYes.TabIndex = 2;
            this.RadioPopupYes.Text = "Yes";
            // 
            // FormSetupBuild
            // 
            this.AcceptButton = this.PushOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.PushCancel;
            this.ClientSize = new System.Drawing.Size(166, 116);
            this.ControlBox = false;
            this.Controls.Add(this.RadioPopupYes);
            this.Controls.Add(this.RadioPopupNo);
            this.Controls.Add(this.LabelPopup);
            this.Controls.Add(this.PushCancel);
            this.Controls.Add(this.PushOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSetupBuild";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Internet Popup Window";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FormSetupBuild_Closing);
            this.Load += new System.EventHandler(this.FormSetupBuild_Load);
            this.ResumeLayout(false);

		}
		#endregion

		private void FormSetupBuild_Load(object sender, System.EventArgs e)
		{
			TheSizer.Update(GrowRate);
			TheSizer.FormSize(GrowRate);
		}

		private void FormSetupBuild_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
	}
}
