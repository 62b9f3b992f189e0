/*
 * Shows a fixed modal dialog that collects a first, middle and last name, a phone number and an
 * e-mail address before activation. DoForm sets up the proxy object, fills the trial banner in
 * Create mode and copies any given record into the text boxes. It then shows the dialog and, on
 * OK, writes the trimmed entries back into that record. The Closing handler blocks an OK close
 * until the entries pass its checks, and the proxy link relies on p_setup, which DoForm assigns.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Library;

namespace CredentialForm
{
	/// <summary>
	/// Gets and optionally creates software credentials from an end user.
	/// </summary>
	public class CredentialForm : CredForm
	{
		private Button PushCancel;
		private Button PushOK;
		private Label LabelActivate;
		private TextBox TextAgentPhone;
		private Label LabelAgentPhone;
		private TextBox TextAgentNameLast;
		private TextBox TextAgentNameMiddle;
		private TextBox TextAgentNameFirst;
		private Label LabelAgentName;
		private Label LabelAgentNameLast;
		private Label LabelAgentNameMiddle;
		private Label LabelAgentNameFirst;
		private Label LabelAgreement;
		private Label LabelTrial;
		private TextBox TextAgentEMail;
		private Label LabelAgentEMail;
		private Label LabelNote;
		private Label LabelNoteTag;
		private Label LabelProxy;
		private Label LabelNoteText;
		private LinkLabel LinkProxy;
		/// <summary>
		/// Null from construction until DoForm runs; the proxy link handler calls through it
		/// without a null check.
		/// </summary>
		private ProxySetup p_setup;

		/// <summary>
		/// Internal Component Designer variable.
		/// </summary>
#pragma warning disable 0169
		private Container components = null;

		public CredentialForm()
		{
			InitializeComponent();
			Library.AssemblyInfo a = new Library.AssemblyInfo();
			this.VNum = a.Version.ToString();
			this.Comment = a.Description;
			this.RPath = a.RPath;
			// Replaces the assembly version string assigned above, so VNum ends as "2".
			this.VNum = "2";
			this.p_setup = null;
		}

		/// <summary>
		/// Internal routine as provided by VS.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Internal routine as provided by VS.
		/// </summary>
		private void InitializeComponent()
		{
			this.PushCancel = new Button();
			this.PushOK = new Button();
			this.LabelActivate = new Label();
			this.TextAgentPhone = new TextBox();
			this.LabelAgentPhone = new Label();
			this.TextAgentNameLast = new TextBox();
			this.TextAgentNameMiddle = new TextBox();
			this.TextAgentNameFirst = new TextBox();
			this.LabelAgentName = new Label();
			this.LabelAgentNameLast = new Label();
			this.LabelAgentNameMiddle = new Label();
			this.LabelAgentNameFirst = new Label();
			this.LabelAgreement = new Label();
			this.LabelTrial = new Label();
			this.TextAgentEMail = new TextBox();
			this.LabelAgentEMail = new Label();
			this.LabelNote = new Label();
			this.LabelNoteTag = new Label();
			this.LabelProxy = new Label();
			this.LabelNoteText = new Label();
			this.LinkProxy = new LinkLabel();
			this.SuspendLayout();
			//
			// PushCancel
			//
			this.PushCancel.DialogResult = DialogResult.Cancel;
			this.PushCancel.Location = new Point(200, 328);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new Size(64, 24);
			this.PushCancel.TabIndex = 20;
			this.PushCancel.Text = "Cancel";
			//
			// PushOK
			//
			this.PushOK.DialogResult = DialogResult.OK;
			this.PushOK.Location = new Point(132, 328);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new Size(64, 24);
			this.PushOK.TabIndex = 19;
			this.PushOK.Text = "OK";
			//
			// LabelActivate
			//
			this.LabelActivate.Location = new Point(8, 8);
			this.LabelActivate.Name = "LabelActivate";
			this.LabelActivate.Size = new Size(380, 28);
			this.LabelActivate.TabIndex = 0;
			this.LabelActivate.Text = "This software must be activated over the internet before it can be used.  Click OK" +
									" to activate, or Cancel to exit.";
			//
			// TextAgentPhone
			//
			this.TextAgentPhone.Location = new Point(56, 148);
			this.TextAgentPhone.MaxLength = 30;
			this.TextAgentPhone.Name = "TextAgentPhone";
			this.TextAgentPhone.Size = new Size(180, 20);
			this.TextAgentPhone.TabIndex = 11;
			this.TextAgentPhone.Text = "";
			//
			// LabelAgentPhone
			//
			this.LabelAgentPhone.Location = new Point(8, 152);
			this.LabelAgentPhone.Name = "LabelAgentPhone";
			this.LabelAgentPhone.Size = new Size(44, 16);
			this.LabelAgentPhone.TabIndex = 10;
			this.LabelAgentPhone.Text = "Phone";
			//
			// TextAgentNameLast
			//
			this.TextAgentNameLast.Location = new Point(280, 120);
			this.TextAgentNameLast.MaxLength = 30;
			this.TextAgentNameLast.Name = "TextAgentNameLast";
			this.TextAgentNameLast.Size = new Size(108, 20);
			this.TextAgentNameLast.TabIndex = 9;
			this.TextAgentNameLast.Text = "";
			//
			// TextAgentNameMiddle
			//
			this.TextAgentNameMiddle.Location = new Point(168, 120);
			this.TextAgentNameMiddle.MaxLength = 30;
			this.TextAgentNameMiddle.Name = "TextAgentNameMiddle";
			this.TextAgentNameMiddle.Size = new Size(108, 20);
			this.TextAgentNameMiddle.TabIndex = 7;
			this.TextAgentNameMiddle.Text = "";
			//
			// TextAgentNameFirst
			//
			this.TextAgentNameFirst.Location = new Point(56, 120);
			this.TextAgentNameFirst.MaxLength = 30;
			this.TextAgentNameFirst.Name = "TextAgentNameFirst";
			this.TextAgentNameFirst.Size = new Size(108, 20);
			this.TextAgentNameFirst.TabIndex = 5;
			this.TextAgentNameFirst.Text = "";
			//
			// LabelAgentName
			//
			this.LabelAgentName.Location = new Point(8, 124);
			this.LabelAgentName.Name = "LabelAgentName";
			this.LabelAgentName.Size = new Size(44, 16);
			this.LabelAgentName.TabIndex = 3;
			this.LabelAgentName.Text = "Name";
			//
			// LabelAgentNameLast
			//
			this.LabelAgentNameLast.Location = new Point(284, 104);
			this.LabelAgentNameLast.Name = "LabelAgentNameLast";
			this.LabelAgentNameLast.Size = new Size(44, 16);
			this.LabelAgentNameLast.TabIndex = 8;
			this.LabelAgentNameLast.Text = "Last";
			//
			// LabelAgentNameMiddle
			//
			this.LabelAgentNameMiddle.Location = new Point(172, 104);
			this.LabelAgentNameMiddle.Name = "LabelAgentNameMiddle";
			this.LabelAgentNameMiddle.Size = new Size(44, 16);
			this.LabelAgentNameMiddle.TabIndex = 6;
			this.LabelAgentNameMiddle.Text = "Middle";
			//
			// LabelAgentNameFirst
			//
			this.LabelAgentNameFirst.Location = new Point(60, 104);
			this.LabelAgentNameFirst.Name = "LabelAgentNameFirst";
			this.LabelAgentNameFirst.Size = new Size(44, 16);
			this.LabelAgentNameFirst.TabIndex = 4;
			this.LabelAgentNameFirst.Text = "First";
			//
			// LabelAgreement
			//
			this.LabelAgreement.Location = new Point(8, 208);
			this.LabelAgreement.Name = "LabelAgreement";
			this.LabelAgreement.Size = new Size(380, 52);
			this.LabelAgreement.TabIndex = 14;
			this.LabelAgreement.Text = "I agree that the above information is correct and that by installing this softwar" +
									"e I have established a business relationship with Northwind Labs as defined by the N" +
									"ational Do Not Call Registry. Northwind Labs may revoke this license and disable thi" +
									"s software at any time and return all monies paid.";
			//
			// LabelTrial
			//
			this.LabelTrial.Font = new Font("Microsoft Sans Serif", 14.25f, FontStyle.Regular, GraphicsUnit.Point, (0));
			this.LabelTrial.Location = new Point(8, 48);
			this.LabelTrial.Name = "LabelTrial";
			this.LabelTrial.Size = new Size(380, 24);
			this.LabelTrial.TabIndex = 1;
			this.LabelTrial.Text = "0 day trial expires 00/00/0000";
			this.LabelTrial.TextAlign = ContentAlignment.MiddleCenter;
			//
			// TextAgentEMail
			//
			this.TextAgentEMail.Location = new Point(56, 176);
			this.TextAgentEMail.MaxLength = 40;
			this.TextAgentEMail.Name = "TextAgentEMail";
			this.TextAgentEMail.Size = new Size(180, 20);
			this.TextAgentEMail.TabIndex = 13;
			this.TextAgentEMail.Text = "";
			//
			// LabelAgentEMail
			//
			this.LabelAgentEMail.Location = new Point(8, 180);
			this.LabelAgentEMail.Name = "LabelAgentEMail";
			this.LabelAgentEMail.Size = new Size(44, 16);
			this.LabelAgentEMail.TabIndex = 12;
			this.LabelAgentEMail.Text = "E-Mail";
			//
			// LabelNote
			//
			this.LabelNote.Location = new Point(8, 84);
			this.LabelNote.Name = "LabelNote";
			this.LabelNote.Size = new Size(380, 16);
			this.LabelNote.TabIndex = 2;
			this.LabelNote.Text = "Enter the following information as you would like it to appear on the output:";
			//
			// LabelNoteTag
			//
			this.LabelNoteTag.Location = new Point(8, 272);
			this.LabelNoteTag.Name = "LabelNoteTag";
			this.LabelNoteTag.Size = new Size(44, 16);
			this.LabelNoteTag.TabIndex = 15;
			this.LabelNoteTag.Text = "NOTE:";
			//
			// LabelProxy
			//
			this.LabelProxy.Location = new Point(68, 300);
			this.LabelProxy.Name = "LabelProxy";
			this.LabelProxy.Size = new Size(172, 16);
			this.LabelProxy.TabIndex = 18;
			this.LabelProxy.Text = "to setup an internet proxy server.";
			//
			// LabelNoteText
			//
			this.LabelNoteText.Location = new Point(52, 272);
			this.LabelNoteText.Name = "LabelNoteText";
			this.LabelNoteText.Size = new Size(336, 16);
			this.LabelNoteText.TabIndex = 16;
			this.LabelNoteText.Text = "There must be an open internet connection before continuing.";
			//
			// LinkProxy
			//
			this.LinkProxy.Location = new Point(8, 300);
			this.LinkProxy.Name = "LinkProxy";
			this.LinkProxy.Size = new Size(60, 16);
			this.LinkProxy.TabIndex = 17;
			this.LinkProxy.TabStop = true;
			this.LinkProxy.Text = "Click here";
			this.LinkProxy.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LinkProxy_LinkClicked);
			//
			// CredentialForm
			//
			this.AutoScaleBaseSize = new Size(5, 13);
			this.ClientSize = new Size(394, 356);
			this.ControlBox = false;
			this.Controls.Add(this.LabelNoteTag);
			this.Controls.Add(this.LabelProxy);
			this.Controls.Add(this.LabelNoteText);
			this.Controls.Add(this.LinkProxy);
			this.Controls.Add(this.LabelNote);
			this.Controls.Add(this.TextAgentEMail);
			this.Controls.Add(this.LabelAgentEMail);
			this.Controls.Add(this.LabelTrial);
			this.Controls.Add(this.LabelAgreement);
			this.Controls.Add(this.TextAgentPhone);
			this.Controls.Add(this.LabelAgentPhone);
			this.Controls.Add(this.TextAgentNameLast);
			this.Controls.Add(this.TextAgentNameMiddle);
			this.Controls.Add(this.TextAgentNameFirst);
			this.Controls.Add(this.LabelAgentName);
			this.Controls.Add(this.LabelAgentNameLast);
			this.Controls.Add(this.LabelAgentNameMiddle);
			this.Controls.Add(this.LabelAgentNameFirst);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.Controls.Add(this.LabelActivate);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CredentialForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Software Activation";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CredentialForm_Closing);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Present the user interface with or without an input record.
		/// </summary>
		/// <param name="the_parent">The parent of this form.</param>
		/// <param name="the_mode">Whether this is a creation or display window.</param>
		/// <param name="record">Optional record that is used to fill the form.</param>
		/// <param name="trial">The number of days left of the trial period.</param>
		/// <param name="init_parent">Parameter information from any parent routine.</param>
		/// <param name="proxy_setup">If proxy setup requested.</param>
		/// <param name="the_states">The list of states and countries.</param>
		/// <returns>The dialog result from the displayed form.</returns>
		public override DialogResult DoForm(Form the_parent, CredFormMode the_mode, CredRecord record, int trial, InitFile init_parent, ProxySetup proxy_setup, StateList the_states)
		{
			DialogResult drc = DialogResult.None;
			// With no proxy object supplied, a new one is made, so the link handler has an object
			// while the dialog is open.
			if (proxy_setup == null) {
				this.p_setup = new ProxySetup();
			} else {
				this.p_setup = proxy_setup;
			}
			switch (the_mode)
			{
				case CredFormMode.Create:
					if (trial > 0) {
						// For example, trial 30 shows "30 day trial expires " followed by the date
						// 30 days after today in M/d/yyyy form.
						this.LabelTrial.Text = trial.ToString() + " day trial expires " + DateTime.Today.AddDays(trial).ToString("M/d/yyyy");
					} else {
						// A trial of zero or less blanks the banner.
						this.LabelTrial.Text = string.Empty;
					}
						break;
				// View mode leaves the banner with the placeholder text set in
				// InitializeComponent.
				case CredFormMode.View:
					break;
			}
			// With a null record the fields start empty and whatever is typed is discarded after
			// the dialog closes.
			if (record != null) {
				this.TextAgentNameFirst.Text = record["NameFirst"];
				this.TextAgentNameMiddle.Text = record["NameMiddle"];
				this.TextAgentNameLast.Text = record["NameLast"];
				this.TextAgentPhone.Text = record["Phone"];
				this.TextAgentEMail.Text = record["EMail"];
			}
			// show the form
			drc = this.ShowDialog(the_parent);
			// Cancel leaves the record unchanged; the values are trimmed the same way the Closing
			// checks trim them.
			if (drc == DialogResult.OK && record != null) {
				//Update the record from the displayed form.
				record["NameFirst"] = this.TextAgentNameFirst.Text.Trim();
				record["NameMiddle"] = this.TextAgentNameMiddle.Text.Trim();
				record["NameLast"] = this.TextAgentNameLast.Text.Trim();
				record["Phone"] = this.TextAgentPhone.Text.Trim();
				record["EMail"] = this.TextAgentEMail.Text.Trim();
			}
			return drc;
		}
		/// <summary>
		/// Verify correct entries were made.
		/// </summary>
		/// <param name="sender">Not used.</param>
		/// <param name="e">For setting cancel.</param>
		private void CredentialForm_Closing(object sender, CancelEventArgs e)
		{
			bool tf; string s; int j;
			// Only an OK close is checked. Each failed check shows a message, focuses the field
			// and cancels the close, so the dialog stays open. The middle name is not checked.
			if (this.DialogResult == DialogResult.OK) {
				if (this.TextAgentNameFirst.Text.Trim().Length == 0) {
					MessageBox.Show(this, "Please enter your first name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					this.TextAgentNameFirst.Focus();
					e.Cancel = true;
					return;
				} else if (this.TextAgentNameLast.Text.Trim().Length == 0) {
					MessageBox.Show(this, "Please enter your last name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					this.TextAgentNameLast.Focus();
					e.Cancel = true;
					return;
				} else {
					s = this.TextAgentPhone.Text.Trim();
					j = 0;
					// Counts digits anywhere in the text and ignores punctuation, so "(123)
					// 456-7890" passes with 10 digits, and more than 10 digits is also accepted.
					for (int i = 0; i < s.Length; i++) {
						char c = s[i];
						tf = System.Char.IsNumber(c);
						if (tf) {
							j++;
						}
					}
					if (j < 10) {
						MessageBox.Show(this, "Please enter your full 10-digit phone number.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						this.TextAgentPhone.Focus();
						e.Cancel = true;
						return;
					}
				}
				// The e-mail address is only required to be non-empty; its format is not checked.
				if (this.TextAgentEMail.Text.Trim().Length == 0) {
					MessageBox.Show(this, "Please enter your e-mail address.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					this.TextAgentEMail.Focus();
					e.Cancel = true;
				}
			}
		}
		/// <summary>
		/// Invoke the proxy setup routine.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void LinkProxy_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Proxy settings are written only when the proxy form returns OK, but the link is
			// marked visited either way.
			if (this.p_setup.FormUser(this, 1.0f) == DialogResult.OK) {
				this.p_setup.ParamUser.Write();
			}
			LinkProxy.LinkVisited = true;
		}
	}
}
