/*
 * Dialog shown after an unhandled error. FormMain passes in contact, service and update settings,
 * then assigns the DoReport and DoUpdate callbacks before calling ShowDialog. The Report and
 * Update buttons forward the stored settings to those callbacks. Each button's DialogResult closes
 * the modal dialog once its click handler returns.
 */
namespace LaunchCritical
{
	using LaunchCritical.Properties;

	using Library;
	using System;
	using System.Web;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for FormCritical.
	/// </summary>
	public class FormCritical : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ListBox ListHistory;
		private System.Windows.Forms.TextBox TextHistory;
		private System.Windows.Forms.Button ButtonOkay;
		private System.Windows.Forms.Button ButtonReport;
		private System.Windows.Forms.Button ButtonUpdate;
		private System.ComponentModel.Container components = null;
		
		private string Contact    = string.Empty;
		private string ContactTo  = string.Empty;
		private string Program    = string.Empty;
		private string Error      = string.Empty;
		private string FormPath   = string.Empty;
		private string URL        = string.Empty;
		private int    TimeOut    = 30000;
		private string Gate       = string.Empty;
		private string Key        = string.Empty;
		private string Runtime    = string.Empty;
		private string Build      = string.Empty;
		private string UpdateURL  = string.Empty;
		private int    UpdateTimeout = 0;
		private string UpdateGate = string.Empty;
		private string UpdateKey  = string.Empty;
		private string NameUser   = string.Empty;
		private string SerialUser = string.Empty;
		/// <summary>
		/// When true, the update request sends SerialUser instead of the fixed default identifier.
		/// </summary>
		private bool   Upgrade    = false;

		/// <summary>
		/// Must be assigned before the Report button is clicked, because ButtonReport_Click calls
		/// it directly.
		/// </summary>
		public CallbackDoReport DoReport = null;

		public CallbackDoUpdate DoUpdate = null;

		/// <summary>
		/// Arguments are copied to fields purely by position, so this parameter list and the call
		/// in FormMain must change together.
		/// </summary>
		public FormCritical(	string the_contact,
									string the_contact_to,
									string the_code,
									string the_error,			string program,
									string form_path,			string url,
									int timeout,				string gate,
									string key,					string runtime,
									string build,				string update_url,
									int update_timeout,		string update_gate,
									string update_key,		string name_user,
									string serial_user		)
		{
			InitializeComponent();
			
			// initialize.
			
			Contact		= the_contact;
			ContactTo	= the_contact_to;
			Error			= the_error;
			Program     = program;

			FormPath		= form_path;	
			URL			= url;
			TimeOut	   = timeout;
			Gate		   = gate;

			Key			= key;
			Runtime     = runtime;

			Build       = build;			
			UpdateURL   = update_url;
			UpdateTimeout  = update_timeout;
			UpdateGate  = update_gate;
			UpdateKey   = update_key;

			NameUser    = name_user;
			SerialUser  = serial_user;

			// icon.

			Icon = (System.Drawing.Icon) Resources.GetObject("MyIcon");
		}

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
			this.ListHistory = new System.Windows.Forms.ListBox();
			this.TextHistory = new System.Windows.Forms.TextBox();
			this.ButtonOkay = new System.Windows.Forms.Button();
			this.ButtonReport = new System.Windows.Forms.Button();
			this.ButtonUpdate = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// ListHistory
			// 
			this.ListHistory.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			this.ListHistory.HorizontalScrollbar = true;
			this.ListHistory.ItemHeight = 16;
			this.ListHistory.Location = new System.Drawing.Point(8, 8);
			this.ListHistory.Name = "ListHistory";
			this.ListHistory.ScrollAlwaysVisible = true;
			this.ListHistory.Size = new System.Drawing.Size(632, 84);
			this.ListHistory.TabIndex = 0;
			this.ListHistory.SelectedIndexChanged += new EventHandler(ListHistory_SelectedIndexChanged);
			// 
			// TextHistory
			// 
			this.TextHistory.AcceptsReturn = true;
			this.TextHistory.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			this.TextHistory.Location = new System.Drawing.Point(8, 104);
			this.TextHistory.Multiline = true;
			this.TextHistory.Name = "TextHistory";
			this.TextHistory.ReadOnly = true;
			this.TextHistory.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.TextHistory.Size = new System.Drawing.Size(632, 72);
			this.TextHistory.TabIndex = 1;
			// 
			// ButtonOkay
			// 
			this.ButtonOkay.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.ButtonOkay.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			this.ButtonOkay.Location = new System.Drawing.Point(8, 184);
			this.ButtonOkay.Name = "ButtonOkay";
			this.ButtonOkay.Size = new System.Drawing.Size(72, 24);
			this.ButtonOkay.TabIndex = 2;
			this.ButtonOkay.Text = "&Cancel";
			// 
			// ButtonReport
			// 
			this.ButtonReport.DialogResult = System.Windows.Forms.DialogResult.No;
			this.ButtonReport.Enabled = false;
			this.ButtonReport.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			this.ButtonReport.Location = new System.Drawing.Point(248, 184);
			this.ButtonReport.Name = "ButtonReport";
			this.ButtonReport.Size = new System.Drawing.Size(72, 24);
			this.ButtonReport.TabIndex = 3;
			this.ButtonReport.Text = "Report";
			this.ButtonReport.Click += new EventHandler(ButtonReport_Click);
			// 
			// ButtonUpdate
			// 
			this.ButtonUpdate.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.ButtonUpdate.Enabled = false;
			this.ButtonUpdate.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			this.ButtonUpdate.Location = new System.Drawing.Point(488, 184);
			this.ButtonUpdate.Name = "ButtonUpdate";
			this.ButtonUpdate.Size = new System.Drawing.Size(72, 24);
			this.ButtonUpdate.TabIndex = 4;
			this.ButtonUpdate.Text = "&Update";
			this.ButtonUpdate.Click += new EventHandler(ButtonUpdate_Click);
			// 
			// FormCritical
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(648, 216);
			this.ControlBox = false;
			this.Controls.Add(this.ButtonUpdate);
			this.Controls.Add(this.ButtonReport);
			this.Controls.Add(this.ButtonOkay);
			this.Controls.Add(this.TextHistory);
			this.Controls.Add(this.ListHistory);
			this.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormCritical";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Runtime Critical Error";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Mirrors the selected history entry into the read-only text box; a SelectedIndex of -1
		/// clears it.
		/// </summary>
		private void ListHistory_SelectedIndexChanged(object sender, EventArgs e)
		{
			if ( ListHistory.SelectedIndex >= 0 )
			{
				TextHistory.Text = ListHistory.Items[ListHistory.SelectedIndex].ToString();
			}
			else
			{
				TextHistory.Text = string.Empty;
			}
		}

		private void ButtonReport_Click(object sender, EventArgs e)
		{
			// The description sent is whatever TextHistory currently shows, so it follows the
			// selected history entry.
			DoReport(this,new ProxyParamMachine(),new ProxyParamUser(),URL,TimeOut,Gate,Key,Program,Build,TextHistory.Text,NameUser);
		}

		private void ButtonUpdate_Click(object sender, EventArgs e)
		{
			string	the_guid;
			FormConnect		pChild;

			the_guid = "0000000000000000000000000000000000000000000000000000000000000000";
			if ( Upgrade == true )
			{
				the_guid = SerialUser;
			}
			pChild			= new FormConnect();
			pChild.Owner	= this;
			pChild.Show();
			pChild.Activate();
			// Disabling the owner blocks input to this dialog for the whole blocking DoUpdate
			// call. DoEvents then lets the connect box paint before that call starts.
			pChild.Owner.Enabled = false;
			try
			{
				Application.DoEvents();
				DoUpdate(this,new ProxyParamMachine(),new ProxyParamUser(),UpdateURL,UpdateTimeout,UpdateGate,UpdateKey,Runtime,Build,the_guid);
			}
			finally
			{
				// This is in the finally block, so the dialog is re-enabled and the connect box
				// closed even if DoUpdate throws.
				pChild.Owner.Enabled = true;
				pChild.Close();
			}
			// Pumps pending messages so the closed connect box is gone from the screen before the
			// handler returns.
			Application.DoEvents();
		}
	}
}
