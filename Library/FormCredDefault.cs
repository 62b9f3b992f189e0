/*
 * Shows the software activation prompt as a fixed dialog. Its OK and Cancel buttons close it with
 * the matching DialogResult, so the caller reads the user's choice from ShowDialog. Its only state
 * is the ProxySetup passed in. The proxy link opens that object's own form and writes the user
 * settings only when that form returns OK.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Library;

namespace Library
{
	public class FormCredDefault : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label LabelActivate;
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private System.Windows.Forms.Label LabelNoteTag;
		private System.Windows.Forms.Label LabelProxy;
		private System.Windows.Forms.Label LabelNoteText;
		private System.Windows.Forms.LinkLabel LinkProxy;

		// Encapsulated proxy information:
		private ProxySetup proxy_setup;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// proxy_setup is stored without a check, and the link handler calls into it directly, so
		/// it must be non-null before the link can be clicked.
		/// </summary>
		public FormCredDefault (ProxySetup proxy_setup)
			: base ()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.proxy_setup = proxy_setup;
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
			this.LabelActivate = new System.Windows.Forms.Label();
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.LabelNoteTag = new System.Windows.Forms.Label();
			this.LabelProxy = new System.Windows.Forms.Label();
			this.LabelNoteText = new System.Windows.Forms.Label();
			this.LinkProxy = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// LabelActivate
			// 
			this.LabelActivate.Location = new System.Drawing.Point(8, 8);
			this.LabelActivate.Name = "LabelActivate";
			this.LabelActivate.Size = new System.Drawing.Size(232, 40);
			this.LabelActivate.TabIndex = 0;
			this.LabelActivate.Text = "This software must be activated over the internet before it can be used.  Click O" +
				"K to activate, or Cancel to exit.";
			// 
			// PushCancel
			// 
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(124, 132);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 6;
			this.PushCancel.Text = "Cancel";
			// 
			// PushOK
			// 
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(56, 132);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 5;
			this.PushOK.Text = "OK";
			// 
			// LabelNoteTag
			// 
			this.LabelNoteTag.Location = new System.Drawing.Point(8, 64);
			this.LabelNoteTag.Name = "LabelNoteTag";
			this.LabelNoteTag.Size = new System.Drawing.Size(44, 16);
			this.LabelNoteTag.TabIndex = 1;
			this.LabelNoteTag.Text = "NOTE:";
			// 
			// LabelProxy
			// 
			this.LabelProxy.Location = new System.Drawing.Point(68, 108);
			this.LabelProxy.Name = "LabelProxy";
			this.LabelProxy.Size = new System.Drawing.Size(172, 16);
			this.LabelProxy.TabIndex = 4;
			this.LabelProxy.Text = "to setup an internet proxy server.";
			// 
			// LabelNoteText
			// 
			this.LabelNoteText.Location = new System.Drawing.Point(52, 64);
			this.LabelNoteText.Name = "LabelNoteText";
			this.LabelNoteText.Size = new System.Drawing.Size(188, 28);
			this.LabelNoteText.TabIndex = 2;
			this.LabelNoteText.Text = "There must be an open internet connection before continuing.";
			// 
			// LinkProxy
			// 
			this.LinkProxy.Location = new System.Drawing.Point(8, 108);
			this.LinkProxy.Name = "LinkProxy";
			this.LinkProxy.Size = new System.Drawing.Size(60, 16);
			this.LinkProxy.TabIndex = 3;
			this.LinkProxy.TabStop = true;
			this.LinkProxy.Text = "Click here";
			this.LinkProxy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkProxy_LinkClicked);
			// 
			// FormCredDefault
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(246, 160);
			this.ControlBox = false;
			this.Controls.Add(this.LabelNoteTag);
			this.Controls.Add(this.LabelProxy);
			this.Controls.Add(this.LabelNoteText);
			this.Controls.Add(this.LinkProxy);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.Controls.Add(this.LabelActivate);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormCredDefault";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Software Activation";
			this.ResumeLayout(false);

		}
		#endregion

		// Change proxy server:
		private void LinkProxy_LinkClicked (object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			DialogResult d;
			d = proxy_setup.FormUser(this, 1.0F);
			// Only OK saves the settings; any other result keeps the stored ones, yet the link is
			// still marked visited below.
			if (d == DialogResult.OK)
			{
				// Save information:
				proxy_setup.ParamUser.Write();
			}

			// Change state:
			LinkProxy.LinkVisited = true;
		}
	}
}
