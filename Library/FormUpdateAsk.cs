/*
 * A modal dialog asking whether to check for updates, titled "Internet Update Required" when the
 * update is required. The Yes and No buttons set DialogResult directly, and Enter and Escape map
 * to them. The link opens the proxy settings form and saves them only on OK. When the form loads,
 * the Sizer scales the layout by grow_rate.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;

namespace Library
{
	public class FormUpdateAsk : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button PushNo;
		private System.Windows.Forms.Button PushYes;
		private System.Windows.Forms.PictureBox PictureIcon;
		private System.Windows.Forms.Label LabelAsk;
		private System.Windows.Forms.LinkLabel LinkProxy;
		private System.Windows.Forms.Label LabelProxy;
		private System.Windows.Forms.Label LabelNoteText;
		private System.Windows.Forms.Label LabelNoteTag;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Created in the constructor after InitializeComponent, so that the controls exist when
		/// Load rescales them.
		/// </summary>
		private Sizer					TheSizer;

		private float					grow_rate;

		private ProxySetup				proxy_setup;

		public FormUpdateAsk(float grow_rate, ProxySetup proxy_setup, bool required)
		{
			InitializeComponent();

			TheSizer					= new Sizer(this);

			this.grow_rate				= grow_rate;

			this.proxy_setup			= proxy_setup;

			if (required == true)
			{
				Text						= "Internet Update Required";
			}
			else
			{
				Text						= "Internet Update";
			}

			PictureIcon.Image			= SystemIcons.Question.ToBitmap();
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.PushNo = new System.Windows.Forms.Button();
			this.PushYes = new System.Windows.Forms.Button();
			this.LabelAsk = new System.Windows.Forms.Label();
			this.PictureIcon = new System.Windows.Forms.PictureBox();
			this.LinkProxy = new System.Windows.Forms.LinkLabel();
			this.LabelNoteText = new System.Windows.Forms.Label();
			this.LabelProxy = new System.Windows.Forms.Label();
			this.LabelNoteTag = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// PushNo
			// 
			this.PushNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.PushNo.Location = new System.Drawing.Point(128, 120);
			this.PushNo.Name = "PushNo";
			this.PushNo.Size = new System.Drawing.Size(64, 24);
			this.PushNo.TabIndex = 4;
			this.PushNo.Text = "No";
			// 
			// PushYes
			// 
			this.PushYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.PushYes.Location = new System.Drawing.Point(56, 120);
			this.PushYes.Name = "PushYes";
			this.PushYes.Size = new System.Drawing.Size(64, 24);
			this.PushYes.TabIndex = 3;
			this.PushYes.Text = "Yes";
			// 
			// LabelAsk
			// 
			this.LabelAsk.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelAsk.Location = new System.Drawing.Point(52, 12);
			this.LabelAsk.Name = "LabelAsk";
			this.LabelAsk.Size = new System.Drawing.Size(188, 24);
			this.LabelAsk.TabIndex = 0;
			this.LabelAsk.Text = "Check for updates?";
			// 
			// PictureIcon
			// 
			this.PictureIcon.Location = new System.Drawing.Point(12, 8);
			this.PictureIcon.Name = "PictureIcon";
			this.PictureIcon.Size = new System.Drawing.Size(32, 32);
			this.PictureIcon.TabIndex = 14;
			this.PictureIcon.TabStop = false;
			// 
			// LinkProxy
			// 
			this.LinkProxy.Location = new System.Drawing.Point(8, 96);
			this.LinkProxy.Name = "LinkProxy";
			this.LinkProxy.Size = new System.Drawing.Size(60, 16);
			this.LinkProxy.TabIndex = 5;
			this.LinkProxy.TabStop = true;
			this.LinkProxy.Text = "Click here";
			this.LinkProxy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkProxy_LinkClicked);
			// 
			// LabelNoteText
			// 
			this.LabelNoteText.Location = new System.Drawing.Point(52, 52);
			this.LabelNoteText.Name = "LabelNoteText";
			this.LabelNoteText.Size = new System.Drawing.Size(188, 28);
			this.LabelNoteText.TabIndex = 2;
			this.LabelNoteText.Text = "There must be an open internet connection before continuing.";
			// 
			// LabelProxy
			// 
			this.LabelProxy.Location = new System.Drawing.Point(68, 96);
			this.LabelProxy.Name = "LabelProxy";
			this.LabelProxy.Size = new System.Drawing.Size(172, 16);
			this.LabelProxy.TabIndex = 6;
			this.LabelProxy.Text = "to setup an internet proxy server.";
			// 
			// LabelNoteTag
			// 
			this.LabelNoteTag.Location = new System.Drawing.Point(8, 52);
			this.LabelNoteTag.Name = "LabelNoteTag";
			this.LabelNoteTag.Size = new System.Drawing.Size(44, 16);
			this.LabelNoteTag.TabIndex = 1;
			this.LabelNoteTag.Text = "NOTE:";
			// 
			// FormUpdateAsk
			// 
			this.AcceptButton = this.PushYes;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushNo;
			this.ClientSize = new System.Drawing.Size(246, 148);
			this.ControlBox = false;
			this.Controls.Add(this.LabelNoteTag);
			this.Controls.Add(this.LabelProxy);
			this.Controls.Add(this.LabelNoteText);
			this.Controls.Add(this.LinkProxy);
			this.Controls.Add(this.LabelAsk);
			this.Controls.Add(this.PictureIcon);
			this.Controls.Add(this.PushNo);
			this.Controls.Add(this.PushYes);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormUpdateAsk";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Internet Update";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormUpdateAsk_Closing);
			this.Load += new System.EventHandler(this.FormUpdateAsk_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void FormUpdateAsk_Load(object sender, System.EventArgs e)
		{
			// Applies the same rate to the controls first and then to the form size.
			TheSizer.Update(grow_rate);
			TheSizer.FormSize(grow_rate);
		}

		private void FormUpdateAsk_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		private void LinkProxy_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Settings are written only when the proxy form returns OK; cancelling leaves the
			// stored parameters unchanged.
			if (proxy_setup.FormUser(this, grow_rate) == DialogResult.OK)
			{
				proxy_setup.ParamUser.Write();
			}

			// Marked visited whether or not the settings were saved.
			LinkProxy.LinkVisited				= true;
		}
	}
}
