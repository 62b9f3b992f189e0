/*
 * A modal dialog that collects proxy settings: whether to use a proxy, its host and port, optional
 * credentials and an optional domain. The three sections are nested panels, and each is switched
 * on by a checkbox inside the panel above it. The Resolve methods either enable a panel, or clear
 * its fields and uncheck the next checkbox inward, whose CheckedChanged handler then carries the
 * reset down a level. Callers read and write values through the properties, but setters only write
 * while the owning panel is enabled, so the Use flags must be set outermost first.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Library;

namespace Library {
	public class FormSetupUser : Form {
		private Button PushCancel;
		private Button PushOK;
		private CheckBox CheckUseProxy;
		private Panel PanelProxy;
		private TextBox TextProxyPort;
		private Label LabelProxyPort;
		private TextBox TextCredUser;
		private Label LabelCredUser;
		private TextBox TextCredPass;
		private Label LabelCredPass;
		private TextBox TextProxyHost;
		private Label LabelProxyHost;
		private CheckBox CheckUseCredential;
		private Panel PanelCredential;
		private Panel PanelDomain;
		private TextBox TextDomainName;
		private Label LabelDomainName;
		private CheckBox CheckUseDomain;
		private Sizer TheSizer;
		private float GrowRate;
		private Container components = null;

		public FormSetupUser (float grow_rate) {
			InitializeComponent( );
			TheSizer = new Sizer(this);
			GrowRate = grow_rate;
			TextCredPass.PasswordChar = '●';
			// update local parameters.
			ResolveDomain(CheckUseDomain.Checked);
			ResolveCredential(CheckUseCredential.Checked);
			ResolveProxy(CheckUseProxy.Checked);
		}

		public bool UseProxy {
			get { return CheckUseProxy.Checked; }
			set { CheckUseProxy.Checked = value; }
		}

		public string ProxyHost {
			get { return TextProxyHost.Text.Trim( ); }
			set {
				// Writes are ignored while the proxy panel is disabled, so UseProxy must be set to
				// true first or the host is silently dropped.
				if (PanelProxy.Enabled) {
					TextProxyHost.Text = value;
				}
			}
		}

		public int ProxyPort {
			get { return TextForm.GetInt32(TextProxyPort.Text); }
			set {
				if (PanelProxy.Enabled) {
					// Clamps to 0..100000, so 123456 is stored as "100000" and -1 as "0". Set this
					// after UseProxy, because turning the proxy on rewrites the port text in
					// ResolveProxy.
					TextProxyPort.Text = Math.Max(0, Math.Min(100000, value)).ToString( );
				}
			}
		}

		public bool UseCredential {
			get { return CheckUseCredential.Checked; }
			set {
				// This is guarded by the proxy panel rather than the credential panel, since this
				// checkbox sits inside PanelProxy.
				if (PanelProxy.Enabled) {
					CheckUseCredential.Checked = value;
				}
			}
		}

		public string CredUser {
			get { return TextCredUser.Text.Trim( ); }
			set {
				if (PanelCredential.Enabled) {
					TextCredUser.Text = value;
				}
			}
		}

		public string CredPass {
			get { return TextCredPass.Text.Trim( ); }
			set {
				if (PanelCredential.Enabled) {
					TextCredPass.Text = value;
				}
			}
		}

		public bool UseDomain {
			get { return CheckUseDomain.Checked; }
			set {
				if (PanelCredential.Enabled) {
					CheckUseDomain.Checked = value;
				}
			}
		}

		public string DomainName {
			get { return TextDomainName.Text.Trim( ); }
			set {
				if (PanelDomain.Enabled) {
					TextDomainName.Text = value;
				}
			}
		}

		/// <summary>
		/// 使用しているリソースを破棄します。
		/// </summary>
		protected override void Dispose (bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose( );
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent( ) {
			this.PushCancel = new System.Windows.Forms.Button ();
			this.PushOK = new System.Windows.Forms.Button ();
			this.CheckUseProxy = new System.Windows.Forms.CheckBox ();
			this.PanelProxy = new System.Windows.Forms.Panel ();
			this.PanelCredential = new System.Windows.Forms.Panel ();
			this.PanelDomain = new System.Windows.Forms.Panel ();
			this.TextDomainName = new System.Windows.Forms.TextBox ();
			this.LabelDomainName = new System.Windows.Forms.Label ();
			this.CheckUseDomain = new System.Windows.Forms.CheckBox ();
			this.TextCredPass = new System.Windows.Forms.TextBox ();
			this.LabelCredPass = new System.Windows.Forms.Label ();
			this.TextCredUser = new System.Windows.Forms.TextBox ();
			this.LabelCredUser = new System.Windows.Forms.Label ();
			this.CheckUseCredential = new System.Windows.Forms.CheckBox ();
			this.TextProxyPort = new System.Windows.Forms.TextBox ();
			this.LabelProxyPort = new System.Windows.Forms.Label ();
			this.TextProxyHost = new System.Windows.Forms.TextBox ();
			this.LabelProxyHost = new System.Windows.Forms.Label ();
			this.PanelProxy.SuspendLayout ();
			this.PanelCredential.SuspendLayout ();
			this.PanelDomain.SuspendLayout ();
			this.SuspendLayout ();
			// 
			// PushCancel
			// 
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point (140, 216);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size (64, 24);
			this.PushCancel.TabIndex = 3;
			this.PushCancel.Text = "Cancel";
			// 
			// PushOK
			// 
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point (68, 216);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size (64, 24);
			this.PushOK.TabIndex = 2;
			this.PushOK.Text = "OK";
			// 
			// CheckUseProxy
			// 
			this.CheckUseProxy.Location = new System.Drawing.Point (8, 8);
			this.CheckUseProxy.Name = "CheckUseProxy";
			this.CheckUseProxy.Size = new System.Drawing.Size (140, 16);
			this.CheckUseProxy.TabIndex = 0;
			this.CheckUseProxy.Text = "Use a proxy server";
			this.CheckUseProxy.CheckedChanged += new System.EventHandler (this.CheckUseProxy_CheckedChanged);
			// 
			// PanelProxy
			// 
			this.PanelProxy.Controls.Add (this.PanelCredential);
			this.PanelProxy.Controls.Add (this.CheckUseCredential);
			this.PanelProxy.Controls.Add (this.TextProxyPort);
			this.PanelProxy.Controls.Add (this.LabelProxyPort);
			this.PanelProxy.Controls.Add (this.TextProxyHost);
			this.PanelProxy.Controls.Add (this.LabelProxyHost);
			this.PanelProxy.Location = new System.Drawing.Point (20, 24);
			this.PanelProxy.Name = "PanelProxy";
			this.PanelProxy.Size = new System.Drawing.Size (248, 188);
			this.PanelProxy.TabIndex = 1;
			// 
			// PanelCredential
			// 
			this.PanelCredential.Controls.Add (this.PanelDomain);
			this.PanelCredential.Controls.Add (this.CheckUseDomain);
			this.PanelCredential.Controls.Add (this.TextCredPass);
			this.PanelCredential.Controls.Add (this.LabelCredPass);
			this.PanelCredential.Controls.Add (this.TextCredUser);
			this.PanelCredential.Controls.Add (this.LabelCredUser);
			this.PanelCredential.Location = new System.Drawing.Point (16, 76);
			this.PanelCredential.Name = "PanelCredential";
			this.PanelCredential.Size = new System.Drawing.Size (228, 108);
			this.PanelCredential.TabIndex = 5;
			// 
			// PanelDomain
			// 
			this.PanelDomain.Controls.Add (this.TextDomainName);
			this.PanelDomain.Controls.Add (this.LabelDomainName);
			this.PanelDomain.Location = new System.Drawing.Point (16, 76);
			this.PanelDomain.Name = "PanelDomain";
			this.PanelDomain.Size = new System.Drawing.Size (208, 28);
			this.PanelDomain.TabIndex = 5;
			// 
			// TextDomainName
			// 
			this.TextDomainName.Location = new System.Drawing.Point (76, 4);
			this.TextDomainName.Name = "TextDomainName";
			this.TextDomainName.Size = new System.Drawing.Size (128, 20);
			this.TextDomainName.TabIndex = 1;
			this.TextDomainName.Text = "";
			// 
			// LabelDomainName
			// 
			this.LabelDomainName.Location = new System.Drawing.Point (4, 8);
			this.LabelDomainName.Name = "LabelDomainName";
			this.LabelDomainName.Size = new System.Drawing.Size (68, 16);
			this.LabelDomainName.TabIndex = 0;
			this.LabelDomainName.Text = "Name:";
			// 
			// CheckUseDomain
			// 
			this.CheckUseDomain.Location = new System.Drawing.Point (4, 60);
			this.CheckUseDomain.Name = "CheckUseDomain";
			this.CheckUseDomain.Size = new System.Drawing.Size (140, 16);
			this.CheckUseDomain.TabIndex = 4;
			this.CheckUseDomain.Text = "Domain";
			this.CheckUseDomain.CheckedChanged += new System.EventHandler (this.CheckUseDomain_CheckedChanged);
			// 
			// TextCredPass
			// 
			this.TextCredPass.Location = new System.Drawing.Point (76, 28);
			this.TextCredPass.Name = "TextCredPass";
			this.TextCredPass.TabIndex = 3;
			this.TextCredPass.Text = "";
			// 
			// LabelCredPass
			// 
			this.LabelCredPass.Location = new System.Drawing.Point (4, 32);
			this.LabelCredPass.Name = "LabelCredPass";
			this.LabelCredPass.Size = new System.Drawing.Size (68, 16);
			this.LabelCredPass.TabIndex = 2;
			this.LabelCredPass.Text = "Password:";
			// 
			// TextCredUser
			// 
			this.TextCredUser.Location = new System.Drawing.Point (76, 4);
			this.TextCredUser.Name = "TextCredUser";
			this.TextCredUser.TabIndex = 1;
			this.TextCredUser.Text = "";
			// 
			// LabelCredUser
			// 
			this.LabelCredUser.Location = new System.Drawing.Point (4, 8);
			this.LabelCredUser.Name = "LabelCredUser";
			this.LabelCredUser.Size = new System.Drawing.Size (68, 16);
			this.LabelCredUser.TabIndex = 0;
			this.LabelCredUser.Text = "User Name:";
			// 
			// CheckUseCredential
			// 
			this.CheckUseCredential.Location = new System.Drawing.Point (4, 60);
			this.CheckUseCredential.Name = "CheckUseCredential";
			this.CheckUseCredential.Size = new System.Drawing.Size (140, 16);
			this.CheckUseCredential.TabIndex = 4;
			this.CheckUseCredential.Text = "Credentials required";
			this.CheckUseCredential.CheckedChanged += new System.EventHandler (this.CheckUseCredential_CheckedChanged);
			// 
			// TextProxyPort
			// 
			this.TextProxyPort.Location = new System.Drawing.Point (76, 28);
			this.TextProxyPort.Name = "TextProxyPort";
			this.TextProxyPort.Size = new System.Drawing.Size (48, 20);
			this.TextProxyPort.TabIndex = 3;
			this.TextProxyPort.Text = "";
			this.TextProxyPort.Leave += new System.EventHandler (this.TextProxyPort_Leave);
			// 
			// LabelProxyPort
			// 
			this.LabelProxyPort.Location = new System.Drawing.Point (4, 32);
			this.LabelProxyPort.Name = "LabelProxyPort";
			this.LabelProxyPort.Size = new System.Drawing.Size (68, 16);
			this.LabelProxyPort.TabIndex = 2;
			this.LabelProxyPort.Text = "Port:";
			// 
			// TextProxyHost
			// 
			this.TextProxyHost.Location = new System.Drawing.Point (76, 4);
			this.TextProxyHost.Name = "TextProxyHost";
			this.TextProxyHost.Size = new System.Drawing.Size (128, 20);
			this.TextProxyHost.TabIndex = 1;
			this.TextProxyHost.Text = "";
			// 
			// LabelProxyHost
			// 
			this.LabelProxyHost.Location = new System.Drawing.Point (4, 8);
			this.LabelProxyHost.Name = "LabelProxyHost";
			this.LabelProxyHost.Size = new System.Drawing.Size (68, 16);
			this.LabelProxyHost.TabIndex = 0;
			this.LabelProxyHost.Text = "Address:";
			// 
			// FormSetupUser
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size (5, 13);
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size (270, 244);
			this.ControlBox = false;
			this.Controls.Add (this.PanelProxy);
			this.Controls.Add (this.CheckUseProxy);
			this.Controls.Add (this.PushCancel);
			this.Controls.Add (this.PushOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSetupUser";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Internet Proxy Server";
			this.Closing += new System.ComponentModel.CancelEventHandler (this.FormSetupUser_Closing);
			this.Load += new System.EventHandler (this.FormSetupUser_Load);
			this.PanelProxy.ResumeLayout (false);
			this.PanelCredential.ResumeLayout (false);
			this.PanelDomain.ResumeLayout (false);
			this.ResumeLayout (false);

		}

		private void FormSetupUser_Load (object sender, EventArgs e) {
			// サイズ調整
			TheSizer.Update(GrowRate);
			// Sizing is handed to the Sizer built in the constructor, using the grow rate passed
			// to the constructor.
			TheSizer.FormSize(GrowRate);
		}

		private void FormSetupUser_Closing (object sender, CancelEventArgs e) {
			// Only an OK close with the proxy on is validated. Fields are checked from outer to
			// inner, and the first empty one warns and sets e.Cancel to keep the dialog open. The
			// getters trim, so whitespace-only input counts as empty.
			if (DialogResult == DialogResult.OK && PanelProxy.Enabled) {
				if (ProxyHost.Length == 0) {
					MessageBox.Show(this, "Enter the proxy host address.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					e.Cancel = true;
				} else if (PanelCredential.Enabled) {
					if (CredUser.Length == 0) {
						MessageBox.Show(this, "Enter the credential user name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						e.Cancel = true;
					} else if (CredPass.Length == 0) {
						MessageBox.Show(this, "Enter the credential password.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						e.Cancel = true;
					} else if (PanelDomain.Enabled && DomainName.Length == 0) {
						MessageBox.Show(this, "Enter the domain name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						e.Cancel = true;
					}
				}
			}
		}

		private void CheckUseProxy_CheckedChanged (object sender, EventArgs e) {
			ResolveProxy(CheckUseProxy.Checked);
		}

		private void TextProxyPort_Leave (object sender, EventArgs e) {
			// Applies the same 0..100000 clamp as the ProxyPort setter when focus leaves the box.
			TextProxyPort.Text = Math.Max(0, Math.Min(100000, TextForm.GetInt32(TextProxyPort.Text))).ToString( );
		}

		private void CheckUseCredential_CheckedChanged (object sender, EventArgs e) {
			ResolveCredential(CheckUseCredential.Checked);
		}

		private void CheckUseDomain_CheckedChanged (object sender, EventArgs e) {
			ResolveDomain(CheckUseDomain.Checked);
		}

		private void ResolveProxy (bool enable) {
			if (enable) {
				// Turning the proxy on resets the port text to 80, replacing any value set
				// earlier.
				TextProxyPort.Text = TextForm.SetInteger(80);
				PanelProxy.Enabled = true;
			} else {
				TextProxyHost.Text = string.Empty;
				TextProxyPort.Text = string.Empty;
				// If the box was checked, this raises CheckUseCredential_CheckedChanged, which
				// clears the credentials and, through the domain checkbox, the domain name.
				CheckUseCredential.Checked = false;
				PanelProxy.Enabled = false;
			}
		}

		private void ResolveCredential (bool enable) {
			if (enable) {
				PanelCredential.Enabled = true;
			} else {
				TextCredUser.Text = string.Empty;
				TextCredPass.Text = string.Empty;
				// Unchecking cascades into ResolveDomain through the domain checkbox handler.
				CheckUseDomain.Checked = false;
				PanelCredential.Enabled = false;
			}
		}

		private void ResolveDomain (bool enable) {
			if (enable) {
				PanelDomain.Enabled = true;
			} else {
				// The name is cleared before the panel is disabled, so re-enabling the domain
				// starts from an empty field.
				TextDomainName.Text = string.Empty;
				PanelDomain.Enabled = false;
			}
		}
	}
}
