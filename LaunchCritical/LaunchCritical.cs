/*
 * Shows a dialog after an unexpected failure, with a message, recovery steps and provider contact
 * details, and offers to send an error report and to check for updates. The constructor stores the
 * service and update settings. The caller then assigns the DoReport and DoUpdate callbacks, and
 * when the form loads, each option without its callback is disabled. On Close, if either Yes radio
 * is checked, a connect form is shown, proxy settings are read, and the report and then the update
 * callback run before the dialog returns OK. FormDetails shows the full details text read-only,
 * and the mail link builds a mailto URL with the escaped details in its body.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Web.Services;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Diagnostics;

namespace LaunchCritical
{
	/// <summary>
	/// Only the constructor assigns the private string and int fields, and the handlers only read
	/// them. The public callback fields are the only state a caller sets after construction.
	/// </summary>
	public class FormCritical : System.Windows.Forms.Form
	{
	  System.Windows.Forms.Label LabelCPhone;
	  System.Windows.Forms.LinkLabel LinkCMail;
	  System.Windows.Forms.Label LabelCName;
		private System.Windows.Forms.Label LabelMessage;
		private System.Windows.Forms.PictureBox PictureIcon;
		private System.Windows.Forms.Button PushDetails;
		private System.Windows.Forms.Button PushClose;
		private System.Windows.Forms.Panel PanelReport;
		private System.Windows.Forms.RadioButton RadioReportYes;
		private System.Windows.Forms.RadioButton RadioReportNo;
		private System.Windows.Forms.Label LabelReport;
		private System.Windows.Forms.Panel PanelUpdate;
		private System.Windows.Forms.RadioButton RadioUpdateYes;
		private System.Windows.Forms.RadioButton RadioUpdateNo;
		private System.Windows.Forms.Label LabelPromptOpt1;
		private System.Windows.Forms.Label LabelOpt1Step3;
		private System.Windows.Forms.Label LabelOpt1Step2;
		private System.Windows.Forms.Label LabelOpt1Step1;
		private System.Windows.Forms.Label LabelPromptOpt2;
		private System.Windows.Forms.Label LabelOpt2Step2;
		private System.Windows.Forms.Label LabelOpt2Step1;
		private System.Windows.Forms.Label LabelPromptOpt3;
		private System.Windows.Forms.Label LabelOpt2Note;
		private System.Windows.Forms.Label LabelReportNote;
    private System.Windows.Forms.Label LabelUpdateNote;
    private System.Windows.Forms.Label LabelUpdate;

		/// <summary>
		/// Program is used in three places: the window title prefix, the mail body, and an argument
		/// to DoReport.
		/// </summary>
		private string Program;
		private string FormPath;
		private string Details;
		private string ServiceURL;
		private int ServiceTimeout;
		private string ServiceGate;
		private string ServiceKey;
		/// <summary>
		/// UpdateGroup goes to DoUpdate and also forms the first half of the version string sent
		/// with a report.
		/// </summary>
		private string UpdateGroup;
		private string UpdateBuild;
		private string UpdateURL;
		private int UpdateTimeout;
		private string UpdateGate;
		private string UpdateKey;
		private string TheGuid;
		private string TheUser;

		public CallbackDoReport DoReport;
		public CallbackDoUpdate DoUpdate;

		private System.ComponentModel.Container components = null;
		
		public FormCritical( 
		  string c_name, string c_phone, string c_mail,
		  string the_program, 
		  string the_details,
		  string form_path,
		  string service_url, int service_timeout, string service_gate, string service_key,
		  string update_group, string update_build, string update_url, int update_timeout,
		  string update_gate, string update_key,
		  string the_guid, string the_user)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			Program = the_program;
			
			FormPath = form_path;
			
			Details = the_details;
			ServiceURL = service_url;
			ServiceTimeout = service_timeout;
			ServiceGate = service_gate;
			ServiceKey = service_key;
			
			UpdateGroup = update_group;
			UpdateBuild = update_build;
			UpdateURL = update_url;
			UpdateTimeout = update_timeout;
			UpdateGate = update_gate;
			UpdateKey = update_key;
			
			TheGuid = the_guid;
			TheUser = the_user;
			
			// This prefixes the designer title, e.g. "App - Unexpected Error".
			Text = Program + " - " + Text;
			
			PictureIcon.Image = SystemIcons.Warning.ToBitmap();
			
			// The mail label's text is also used as the mailto recipient in LinkCMail_LinkClicked,
			// so it must hold a usable address.
			LabelCName.Text = c_name;
			LabelCPhone.Text = c_phone;
			LinkCMail.Text = c_mail;
			
			// Callers must assign DoReport and DoUpdate after construction and before the form
			// loads, or those options stay disabled.
			DoReport = null;
			DoUpdate = null;
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormCritical));
			this.LabelPromptOpt1 = new System.Windows.Forms.Label();
			this.LabelCPhone = new System.Windows.Forms.Label();
			this.LinkCMail = new System.Windows.Forms.LinkLabel();
			this.LabelCName = new System.Windows.Forms.Label();
			this.LabelMessage = new System.Windows.Forms.Label();
			this.PictureIcon = new System.Windows.Forms.PictureBox();
			this.PushDetails = new System.Windows.Forms.Button();
			this.PushClose = new System.Windows.Forms.Button();
			this.PanelReport = new System.Windows.Forms.Panel();
			this.RadioReportYes = new System.Windows.Forms.RadioButton();
			this.RadioReportNo = new System.Windows.Forms.RadioButton();
			this.LabelReport = new System.Windows.Forms.Label();
			this.PanelUpdate = new System.Windows.Forms.Panel();
			this.RadioUpdateYes = new System.Windows.Forms.RadioButton();
			this.RadioUpdateNo = new System.Windows.Forms.RadioButton();
			this.LabelUpdate = new System.Windows.Forms.Label();
			this.LabelOpt1Step3 = new System.Windows.Forms.Label();
			this.LabelOpt1Step2 = new System.Windows.Forms.Label();
			this.LabelOpt1Step1 = new System.Windows.Forms.Label();
			this.LabelPromptOpt2 = new System.Windows.Forms.Label();
			this.LabelOpt2Step2 = new System.Windows.Forms.Label();
			this.LabelOpt2Step1 = new System.Windows.Forms.Label();
			this.LabelOpt2Note = new System.Windows.Forms.Label();
			this.LabelPromptOpt3 = new System.Windows.Forms.Label();
			this.LabelReportNote = new System.Windows.Forms.Label();
			this.LabelUpdateNote = new System.Windows.Forms.Label();
			this.PanelReport.SuspendLayout();
			this.PanelUpdate.SuspendLayout();
			this.SuspendLayout();
			// 
			// LabelPromptOpt1
			// 
			this.LabelPromptOpt1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelPromptOpt1.Location = new System.Drawing.Point(40, 204);
			this.LabelPromptOpt1.Name = "LabelPromptOpt1";
			this.LabelPromptOpt1.Size = new System.Drawing.Size(292, 20);
			this.LabelPromptOpt1.TabIndex = 3;
			this.LabelPromptOpt1.Text = "If the problem persists, you should:";
			// 
			// LabelCPhone
			// 
			this.LabelCPhone.Location = new System.Drawing.Point(60, 436);
			this.LabelCPhone.Name = "LabelCPhone";
			this.LabelCPhone.Size = new System.Drawing.Size(252, 16);
			this.LabelCPhone.TabIndex = 13;
			// 
			// LinkCMail
			// 
			this.LinkCMail.Location = new System.Drawing.Point(60, 456);
			this.LinkCMail.Name = "LinkCMail";
			this.LinkCMail.Size = new System.Drawing.Size(252, 16);
			this.LinkCMail.TabIndex = 14;
			this.LinkCMail.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkCMail_LinkClicked);
			// 
			// LabelCName
			// 
			this.LabelCName.Location = new System.Drawing.Point(60, 420);
			this.LabelCName.Name = "LabelCName";
			this.LabelCName.Size = new System.Drawing.Size(252, 16);
			this.LabelCName.TabIndex = 12;
			// 
			// LabelMessage
			// 
			this.LabelMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelMessage.Location = new System.Drawing.Point(44, 12);
			this.LabelMessage.Name = "LabelMessage";
			this.LabelMessage.Size = new System.Drawing.Size(288, 24);
			this.LabelMessage.TabIndex = 0;
			this.LabelMessage.Text = "An unexpected error occurred.";
			this.LabelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// PictureIcon
			// 
			this.PictureIcon.Location = new System.Drawing.Point(8, 8);
			this.PictureIcon.Name = "PictureIcon";
			this.PictureIcon.Size = new System.Drawing.Size(32, 32);
			this.PictureIcon.TabIndex = 12;
			this.PictureIcon.TabStop = false;
			// 
			// PushDetails
			// 
			this.PushDetails.Location = new System.Drawing.Point(332, 12);
			this.PushDetails.Name = "PushDetails";
			this.PushDetails.Size = new System.Drawing.Size(64, 24);
			this.PushDetails.TabIndex = 16;
			this.PushDetails.Text = "Details";
			this.PushDetails.Click += new System.EventHandler(this.PushDetails_Click);
			// 
			// PushClose
			// 
			this.PushClose.Location = new System.Drawing.Point(152, 480);
			this.PushClose.Name = "PushClose";
			this.PushClose.Size = new System.Drawing.Size(64, 24);
			this.PushClose.TabIndex = 15;
			this.PushClose.Text = "Close";
			this.PushClose.Click += new System.EventHandler(this.PushClose_Click);
			// 
			// PanelReport
			// 
			this.PanelReport.Controls.Add(this.LabelReportNote);
			this.PanelReport.Controls.Add(this.RadioReportYes);
			this.PanelReport.Controls.Add(this.RadioReportNo);
			this.PanelReport.Controls.Add(this.LabelReport);
			this.PanelReport.Location = new System.Drawing.Point(36, 44);
			this.PanelReport.Name = "PanelReport";
			this.PanelReport.Size = new System.Drawing.Size(304, 72);
			this.PanelReport.TabIndex = 1;
			// 
			// RadioReportYes
			// 
			this.RadioReportYes.Location = new System.Drawing.Point(24, 52);
			this.RadioReportYes.Name = "RadioReportYes";
			this.RadioReportYes.Size = new System.Drawing.Size(56, 16);
			this.RadioReportYes.TabIndex = 3;
			this.RadioReportYes.Text = "Yes";
			// 
			// RadioReportNo
			// 
			this.RadioReportNo.Location = new System.Drawing.Point(24, 36);
			this.RadioReportNo.Name = "RadioReportNo";
			this.RadioReportNo.Size = new System.Drawing.Size(56, 16);
			this.RadioReportNo.TabIndex = 2;
			this.RadioReportNo.Text = "No";
			// 
			// LabelReport
			// 
			this.LabelReport.Location = new System.Drawing.Point(4, 4);
			this.LabelReport.Name = "LabelReport";
			this.LabelReport.Size = new System.Drawing.Size(296, 16);
			this.LabelReport.TabIndex = 0;
			this.LabelReport.Text = "Would you like to submit an error report over the internet?";
			// 
			// PanelUpdate
			// 
			this.PanelUpdate.Controls.Add(this.LabelUpdateNote);
			this.PanelUpdate.Controls.Add(this.RadioUpdateYes);
			this.PanelUpdate.Controls.Add(this.RadioUpdateNo);
			this.PanelUpdate.Controls.Add(this.LabelUpdate);
			this.PanelUpdate.Location = new System.Drawing.Point(36, 120);
			this.PanelUpdate.Name = "PanelUpdate";
			this.PanelUpdate.Size = new System.Drawing.Size(304, 72);
			this.PanelUpdate.TabIndex = 2;
			// 
			// RadioUpdateYes
			// 
			this.RadioUpdateYes.Location = new System.Drawing.Point(24, 52);
			this.RadioUpdateYes.Name = "RadioUpdateYes";
			this.RadioUpdateYes.Size = new System.Drawing.Size(56, 16);
			this.RadioUpdateYes.TabIndex = 3;
			this.RadioUpdateYes.Text = "Yes";
			// 
			// RadioUpdateNo
			// 
			this.RadioUpdateNo.Location = new System.Drawing.Point(24, 36);
			this.RadioUpdateNo.Name = "RadioUpdateNo";
			this.RadioUpdateNo.Size = new System.Drawing.Size(56, 16);
			this.RadioUpdateNo.TabIndex = 2;
			this.RadioUpdateNo.Text = "No";
			// 
			// LabelUpdate
			// 
			this.LabelUpdate.Location = new System.Drawing.Point(4, 4);
			this.LabelUpdate.Name = "LabelUpdate";
			this.LabelUpdate.Size = new System.Drawing.Size(296, 16);
			this.LabelUpdate.TabIndex = 0;
			this.LabelUpdate.Text = "Would you like to check the internet for updates?";
			// 
			// LabelOpt1Step3
			// 
			this.LabelOpt1Step3.Location = new System.Drawing.Point(60, 260);
			this.LabelOpt1Step3.Name = "LabelOpt1Step3";
			this.LabelOpt1Step3.Size = new System.Drawing.Size(252, 16);
			this.LabelOpt1Step3.TabIndex = 6;
			this.LabelOpt1Step3.Text = "3) Attempt another internet update";
			// 
			// LabelOpt1Step2
			// 
			this.LabelOpt1Step2.Location = new System.Drawing.Point(60, 244);
			this.LabelOpt1Step2.Name = "LabelOpt1Step2";
			this.LabelOpt1Step2.Size = new System.Drawing.Size(252, 16);
			this.LabelOpt1Step2.TabIndex = 5;
			this.LabelOpt1Step2.Text = "2) Restart the computer";
			// 
			// LabelOpt1Step1
			// 
			this.LabelOpt1Step1.Location = new System.Drawing.Point(60, 228);
			this.LabelOpt1Step1.Name = "LabelOpt1Step1";
			this.LabelOpt1Step1.Size = new System.Drawing.Size(252, 16);
			this.LabelOpt1Step1.TabIndex = 4;
			this.LabelOpt1Step1.Text = "1) Close all running applications";
			// 
			// LabelPromptOpt2
			// 
			this.LabelPromptOpt2.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelPromptOpt2.Location = new System.Drawing.Point(40, 288);
			this.LabelPromptOpt2.Name = "LabelPromptOpt2";
			this.LabelPromptOpt2.Size = new System.Drawing.Size(292, 20);
			this.LabelPromptOpt2.TabIndex = 7;
			this.LabelPromptOpt2.Text = "If it still continues, you should:";
			// 
			// LabelOpt2Step2
			// 
			this.LabelOpt2Step2.Location = new System.Drawing.Point(60, 328);
			this.LabelOpt2Step2.Name = "LabelOpt2Step2";
			this.LabelOpt2Step2.Size = new System.Drawing.Size(252, 16);
			this.LabelOpt2Step2.TabIndex = 9;
			this.LabelOpt2Step2.Text = "2) Download the latest version and reinstall";
			// 
			// LabelOpt2Step1
			// 
			this.LabelOpt2Step1.Location = new System.Drawing.Point(60, 312);
			this.LabelOpt2Step1.Name = "LabelOpt2Step1";
			this.LabelOpt2Step1.Size = new System.Drawing.Size(252, 16);
			this.LabelOpt2Step1.TabIndex = 8;
			this.LabelOpt2Step1.Text = "1) Uninstall the software";
			// 
			// LabelOpt2Note
			// 
			this.LabelOpt2Note.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelOpt2Note.Location = new System.Drawing.Point(76, 348);
			this.LabelOpt2Note.Name = "LabelOpt2Note";
			this.LabelOpt2Note.Size = new System.Drawing.Size(220, 36);
			this.LabelOpt2Note.TabIndex = 10;
			this.LabelOpt2Note.Text = "NOTE:  Your data and settings should be preserved.  However, if possible, you sho" +
  "uld first use the File|Backup menu option to backup your data.";
			// 
			// LabelPromptOpt3
			// 
			this.LabelPromptOpt3.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelPromptOpt3.Location = new System.Drawing.Point(40, 396);
			this.LabelPromptOpt3.Name = "LabelPromptOpt3";
			this.LabelPromptOpt3.Size = new System.Drawing.Size(292, 20);
			this.LabelPromptOpt3.TabIndex = 11;
			this.LabelPromptOpt3.Text = "Finally, contact your provider:";
			// 
			// LabelReportNote
			// 
			this.LabelReportNote.Location = new System.Drawing.Point(4, 20);
			this.LabelReportNote.Name = "LabelReportNote";
			this.LabelReportNote.Size = new System.Drawing.Size(296, 16);
			this.LabelReportNote.TabIndex = 1;
			this.LabelReportNote.Text = "(no personal information will be sent)";
			// 
			// LabelUpdateNote
			// 
			this.LabelUpdateNote.Location = new System.Drawing.Point(4, 20);
			this.LabelUpdateNote.Name = "LabelUpdateNote";
			this.LabelUpdateNote.Size = new System.Drawing.Size(296, 16);
			this.LabelUpdateNote.TabIndex = 1;
			this.LabelUpdateNote.Text = "(there may have been a fix posted for this problem)";
			// 
			// FormCritical
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(402, 508);
			this.ControlBox = false;
			this.Controls.Add(this.LabelPromptOpt3);
			this.Controls.Add(this.LabelOpt2Note);
			this.Controls.Add(this.LabelOpt2Step2);
			this.Controls.Add(this.LabelOpt2Step1);
			this.Controls.Add(this.LabelPromptOpt2);
			this.Controls.Add(this.LabelOpt1Step3);
			this.Controls.Add(this.LabelOpt1Step2);
			this.Controls.Add(this.LabelOpt1Step1);
			this.Controls.Add(this.PanelUpdate);
			this.Controls.Add(this.PanelReport);
			this.Controls.Add(this.LabelPromptOpt1);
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
			this.Name = "FormCritical";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Unexpected Error";
			this.Load += new System.EventHandler(this.FormCritical_Load);
			this.PanelReport.ResumeLayout(false);
			this.PanelUpdate.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void FormCritical_Load(object sender, System.EventArgs e)
		{
			// Preselecting both No radios means closing without touching anything sends and checks
			// nothing.
			RadioReportNo.Checked = true;
			RadioUpdateNo.Checked = true;
			
			// With the panel disabled and "No" preselected, the Yes radio can't be chosen, so
			// PushClose_Click never invokes a null callback.
			if(DoReport == null)
			  PanelReport.Enabled = false;
			
			// An empty build string disables the update option even when DoUpdate is set.
			// UpdateBuild must not be null here.
			if(DoUpdate == null || UpdateBuild.Length == 0)
			  PanelUpdate.Enabled = false;
		}

		/// <summary>
		/// Given Program "App" and Details "a&amp;b", the body becomes "%0D%0A%0D%0AProgram:
		/// App%0D%0AMessage:  a%26b". Only Details is passed through URL_EscapeOut. Program and the
		/// label text are inserted as they are.
		/// </summary>
		private void LinkCMail_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
		  String exec="";
			exec += "mailto:" + LinkCMail.Text;

			exec += "?subject=Software Error Report";
			// Two blank lines open the body so the user can type above the generated text.
			exec += "&body=%0D%0A%0D%0A"
			  + "Program:  " + Program + "%0D%0A"
			  + "Message:  " + URL_EscapeOut(Details) ;

			// The finished string goes to NetRuntimeSystem.OpenLink, and the handler does not
			// check a result.
			NetRuntimeSystem.OpenLink(exec);

			// Marking the link visited changes only how the label is drawn.
			e.Link.Visited = true;
		}
		
		private void PushDetails_Click(object sender, System.EventArgs e)
		{
		  // ShowDialog blocks here until FormDetails sets its DialogResult in its own Close
		  // handler.
		  FormDetails form_details = new FormDetails(Details);
			form_details.ShowDialog();
		}

		private void PushClose_Click(object sender, System.EventArgs e)
		{
		  if(RadioReportYes.Checked || RadioUpdateYes.Checked)
			{
				// The connect form is shown modelessly so this method can continue on to run the
				// callbacks while the form stays visible.
				FormConnect form_connect = new FormConnect();
				form_connect.Owner = this;
				form_connect.Show();
				form_connect.Activate();
				// The dialog stays disabled while the blocking callbacks run; DoEvents lets the
				// connect form paint first.
				form_connect.Owner.Enabled = false;
				Application.DoEvents();
				
				// Proxy settings are read once and shared by both the report and the update calls.
				Library.ProxyParamMachine proxy_settings_machine = new Library.ProxyParamMachine();
				// The machine-level and user-level proxy settings are read separately, and both
				// are passed to each callback.
				proxy_settings_machine.Read();

				Library.ProxyParamUser proxy_settings_user = new Library.ProxyParamUser();
				proxy_settings_user.Read();
				
				// The report is sent before the update check.
				if(RadioReportYes.Checked)
				{
					// The version is passed as group and build joined by a backslash, e.g. "Main"
					// and "42" give "Main\42".
					DoReport(this, 
					  proxy_settings_machine, proxy_settings_user,
						ServiceURL, ServiceTimeout, ServiceGate, ServiceKey,
						Program, UpdateGroup + "\\" + UpdateBuild,
					  Details, TheUser);
				}
				
				// This check is independent of the report branch, so one click can send a report
				// and then run the update check.
				if(RadioUpdateYes.Checked)
				{
					DoUpdate(this, 
					  proxy_settings_machine, proxy_settings_user,
						UpdateURL, UpdateTimeout, UpdateGate, UpdateKey, UpdateGroup, UpdateBuild, TheGuid);
				}

				// The owner is re-enabled before the connect form closes so activation can return
				// to this dialog.
				form_connect.Owner.Enabled = true;
			  form_connect.Close();
				Application.DoEvents();
			}
			
			// Setting DialogResult closes the dialog. With ControlBox off, this button is the only
			// way out.
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Percent must be escaped first; otherwise the "%" added by later rules would be escaped
		/// again, e.g. "\r" would become "%250D" instead of "%0D". Example: "a&amp;b\n" becomes
		/// "a%26b%0A". A null input throws.
		/// </summary>
		private string URL_EscapeOut(string t)
		{
			// escape inputs

			t = t.Replace("%","%25");
			t = t.Replace("\r","%0D");
			t = t.Replace("\n","%0A");
			// Once percent, CR and LF are handled, quotes, ampersands, apostrophes and brackets
			// are escaped. An unescaped "&" would start a new mailto field and cut the body short.
			t = t.Replace("\"","%22");
			t = t.Replace("&","%26");
			t = t.Replace("'","%27");
			t = t.Replace("[","%5B");
			t = t.Replace("]","%5D");

			return t;
		}
	}

	/// <summary>
	/// Read-only viewer for the details text. The text box is anchored on all sides so it grows
	/// with the resizable form, and MinimumSize keeps the Close button from being squeezed out.
	/// With ControlBox off, Close is the only way to dismiss it.
	/// </summary>
	public class FormDetails : System.Windows.Forms.Form
	{
		
		private System.Windows.Forms.TextBox EditMessage;
		private System.Windows.Forms.Button PushClose;
		
		private System.ComponentModel.Container components = null;

		public FormDetails(string the_details)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// The full details go here unescaped, as a plain string. Any line breaks it contains
			// appear because the text box is multiline.
			EditMessage.Text = the_details;
			// This clears the selection so the read-only text doesn't appear fully highlighted.
			EditMessage.Select(0,0);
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
		
		private void InitializeComponent()
		{
			this.PushClose = new System.Windows.Forms.Button();
			this.EditMessage = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// PushClose
			// 
			this.PushClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.PushClose.Location = new System.Drawing.Point(164, 100);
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
			this.EditMessage.Size = new System.Drawing.Size(384, 92);
			this.EditMessage.TabIndex = 0;
			this.EditMessage.Text = "";
			// 
			// FormDetails
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(392, 128);
			this.ControlBox = false;
			this.Controls.Add(this.EditMessage);
			this.Controls.Add(this.PushClose);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 132);
			this.Name = "FormDetails";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Error Message";
			this.ResumeLayout(false);
		}

		private void PushClose_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult ends the ShowDialog call in FormCritical.PushDetails_Click.
			DialogResult = DialogResult.OK;
		}
	}
}
