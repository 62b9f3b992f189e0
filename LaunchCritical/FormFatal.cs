/*
 * Shows a fixed, centred fatal-error dialog with the system error icon and the provider contact
 * name, phone and mail address given to the constructor. It also keeps the program name and
 * details text: Details opens them in a modal FormDetails, and the mail link builds a mailto URI
 * that carries both, with the details escaped. Because the control box is hidden, Close is the
 * button that dismisses the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

namespace LaunchCritical
{
	public class FormFatal : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button PushDetails;
		private System.Windows.Forms.PictureBox PictureIcon;
		private System.Windows.Forms.Label LabelMessage;
		private System.Windows.Forms.Label LabelCName;
		private System.Windows.Forms.LinkLabel LinkCMail;
		private System.Windows.Forms.Label LabelCPhone;
		private System.Windows.Forms.Label LabelContact;
		private System.Windows.Forms.Label LabelNote;
		private System.Windows.Forms.Button PushClose;
        private string Program;
        private string Details;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormFatal(string c_name, string c_phone, string c_mail,
                string the_program, string the_details)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            Program = the_program;
            Details = the_details;
            // This must follow InitializeComponent, which sets Text to "Fatal Error", so a program
            // named "Foo" gives the caption "Foo Fatal Error".
            Text = Program + " " + Text;

			PictureIcon.Image = SystemIcons.Error.ToBitmap();

			LabelCName.Text = c_name;
			LabelCPhone.Text = c_phone;
			LinkCMail.Text = c_mail;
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
            System.Resources.ResourceManager resources =
                        new System.Resources.ResourceManager(typeof(FormFatal));
            this.PushClose = new System.Windows.Forms.Button();
            this.PushDetails = new System.Windows.Forms.Button();
            this.PictureIcon = new System.Windows.Forms.PictureBox();
            this.LabelMessage = new System.Windows.Forms.Label();
            this.LabelCName = new System.Windows.Forms.Label();
            this.LinkCMail = new System.Windows.Forms.LinkLabel();
            this.LabelCPhone = new System.Windows.Forms.Label();
            this.LabelContact = new System.Windows.Forms.Label();
            this.LabelNote = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // PushClose
            // 
            this.PushClose.Location = new System.Drawing.Point(108, 168);
            this.PushClose.Name = "PushClose";
            this.PushClose.Size = new System.Drawing.Size(64, 24);
            this.PushClose.TabIndex = 6;
            this.PushClose.Text = "Close";
            this.PushClose.Click += new System.EventHandler(this.PushClose_Click);
            // 
            // PushDetails
            // 
            this.PushDetails.Location = new System.Drawing.Point(244, 16);
            this.PushDetails.Name = "PushDetails";
            this.PushDetails.Size = new System.Drawing.Size(64, 24);
            this.PushDetails.TabIndex = 7;
            this.PushDetails.Text = "Details";
            this.PushDetails.Click += new System.EventHandler(this.PushDetails_Click);
            // 
            // PictureIcon
            // 
            this.PictureIcon.Location = new System.Drawing.Point(8, 12);
            this.PictureIcon.Name = "PictureIcon";
            this.PictureIcon.Size = new System.Drawing.Size(32, 32);
            this.PictureIcon.TabIndex = 4;
            this.PictureIcon.TabStop = false;
            // 
            // LabelMessage
            // 
            this.LabelMessage.Font = new System.Drawing.Font
                ("Microsoft Sans Serif", 14.25F,
                System.Drawing.FontStyle.Regular,
                System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.LabelMessage.Location = new System.Drawing.Point(44, 8);
            this.LabelMessage.Name = "LabelMessage";
            this.LabelMessage.Size = new System.Drawing.Size(196, 40);
            this.LabelMessage.TabIndex = 0;
            this.LabelMessage.Text = "A fatal error has occurred.";
            this.LabelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LabelCName
            // 
            this.LabelCName.Location = new System.Drawing.Point(44, 112);
            this.LabelCName.Name = "LabelCName";
            this.LabelCName.Size = new System.Drawing.Size(196, 16);
            this.LabelCName.TabIndex = 3;
            // 
            // LinkCMail
            // 
            this.LinkCMail.Location = new System.Drawing.Point(44, 148);
            this.LinkCMail.Name = "LinkCMail";
            this.LinkCMail.Size = new System.Drawing.Size(196, 16);
            this.LinkCMail.TabIndex = 5;
            this.LinkCMail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkCMail_LinkClicked);
            // 
            // LabelCPhone
            // 
            this.LabelCPhone.Location = new System.Drawing.Point(44, 128);
            this.LabelCPhone.Name = "LabelCPhone";
            this.LabelCPhone.Size = new System.Drawing.Size(196, 16);
            this.LabelCPhone.TabIndex = 4;
            // 
            // LabelContact
            // 
            this.LabelContact.Location = new System.Drawing.Point(44, 80);
            this.LabelContact.Name = "LabelContact";
            this.LabelContact.Size = new System.Drawing.Size(196, 28);
            this.LabelContact.TabIndex = 2;
            this.LabelContact.Text =
                        "If the problem persists, please contact your provider:";
            // 
            // LabelNote
            // 
            this.LabelNote.Font = new System.Drawing.Font
                    ("Microsoft Sans Serif", 8.25F,
                    (System.Drawing.FontStyle.Bold),
                    System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.LabelNote.ForeColor = System.Drawing.Color.FromArgb
                                            (((System.Byte)(192)),
                                            ((System.Byte)(0)),
                                            ((System.Byte)(0)));
            this.LabelNote.Location = new System.Drawing.Point(44, 56);
            this.LabelNote.Name = "LabelNote";
            this.LabelNote.Size = new System.Drawing.Size(196, 16);
            this.LabelNote.TabIndex = 1;
            this.LabelNote.Text = "The software must be reinstalled.";
            // 
            // FormFatal
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(314, 196);
            this.ControlBox = false;
            this.Controls.Add(this.LabelNote);
            this.Controls.Add(this.LabelContact);
            this.Controls.Add(this.LabelCPhone);
            this.Controls.Add(this.LinkCMail);
            this.Controls.Add(this.LabelCName);
            this.Controls.Add(this.LabelMessage);
            this.Controls.Add(this.PictureIcon);
            this.Controls.Add(this.PushDetails);
            this.Controls.Add(this.PushClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormFatal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Fatal Error";
            this.ResumeLayout(false);

		}
		#endregion

        #region Event Handlers

        private void LinkCMail_LinkClicked(object sender,
                                    LinkLabelLinkClickedEventArgs e)
        {
            string s1 = string.Empty;

            s1 += "mailto:" + LinkCMail.Text;
            s1 += "?subject=Software Error Report";

            // Line breaks are written already encoded as %0D%0A, so the mail body opens with two
            // blank lines before the Program and Message lines.
            s1 += "&body=%0D%0A%0D%0AProgram:  " + Program
                    + "%0D%0AMessage:  " + Escape(Details);
            
            NetRuntimeSystem.OpenLink(s1);
            e.Link.Visited = true;
        }

        private void PushDetails_Click(object sender, EventArgs e)
        {
            FormDetails fr = new FormDetails(Details);
            fr.ShowDialog(); // modal
        }

        private void PushClose_Click(object sender, EventArgs e)
        {
            // For a form shown with ShowDialog, setting DialogResult closes it and returns OK to
            // the caller.
            DialogResult = DialogResult.OK;
        }

        #endregion

        #region Private

        /// <summary>
        /// Percent-encodes characters that would break the mailto query. The "%" sign is replaced
        /// first so the "%" signs added by later replacements are not encoded again, e.g. "a&amp;b"
        /// becomes "a%26b" rather than "a%2526b".
        /// </summary>
        private string Escape(string t)
        {
            // minimal set of escapes
            // see http://www.w3.org/Addressing/URL/6_1_Reserved_Escapes.html

            t = t.Replace("%", "%25");
            t = t.Replace("\r", "%0D");
            t = t.Replace("\n", "%0A");
            t = t.Replace("[", "%5B");
            t = t.Replace("]", "%5D");
            t = t.Replace("\"", "%22");
            t = t.Replace("&", "%26");
            t = t.Replace("'", "%27");

            return t;
        }

        #endregion
    }
}
