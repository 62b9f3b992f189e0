/*
 * Shows a modal activation dialog that collects a first, middle and last name plus a password.
 * When the user presses OK, it passes them with Product to Library.Activate to obtain Expire. The
 * OK button stays disabled while the password box is blank, and this is re-checked on every edit.
 * If the activation call throws, the close is cancelled so the user can retry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Library;

namespace Library {
    public class FormActivate:System.Windows.Forms.Form {
        #region Constructor

        public FormActivate() {
            InitializeComponent();
            // Runs after InitializeComponent, so the initially empty password box leaves OK
            // disabled from the start.
            ResolveForm();
        }

        #endregion

        #region Actions

        /// <summary>
        /// Passed unchanged to Activate.PasswordIn on OK, so the caller must set it before the user
        /// confirms.
        /// </summary>
        public string Product;

        /// <summary>
        /// Assigned only when PasswordIn returns without throwing; otherwise it keeps its prior
        /// value, 0 by default.
        /// </summary>
        public int Expire;

        public string Instructions {
            get {
                return LabelText2.Text;
            }
            set {
                LabelText2.Text=value;
            }
        }

        /// <summary>
        /// The getters trim, but the setters store the text exactly as given.
        /// </summary>
        public string NameFirst {
            get {
                return TextNameFirst.Text.Trim();
            }
            set {
                TextNameFirst.Text=value;
            }
        }

        public string NameMiddle {
            get {
                return TextNameMiddle.Text.Trim();
            }
            set {
                TextNameMiddle.Text=value;
            }
        }

        public string NameLast {
            get {
                return TextNameLast.Text.Trim();
            }
            set {
                TextNameLast.Text=value;
            }
        }

        private void ResolveForm() {
            // Whitespace counts as empty; for example, "  " trims to length 0 and keeps OK
            // disabled.
            if(TextPassword.Text.Trim().Length==0) {
                PushOK.Enabled=false;
            }
            else {
                PushOK.Enabled=true;
            }
        }

        #endregion

        #region Dispose Method

        protected override void Dispose(bool disposing) {
            if(disposing && components!=null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        private System.Windows.Forms.Button PushCancel;
        private System.Windows.Forms.Button PushOK;
        private System.Windows.Forms.Label LabelStep1;
        private System.Windows.Forms.Label LabelStep2;
        private System.Windows.Forms.Label LabelStep3;
        private System.Windows.Forms.Label LabelText1;
        private System.Windows.Forms.Label LabelText2;
        private System.Windows.Forms.Label LabelText3;
        private Container components=null;
        private System.Windows.Forms.TextBox TextNameLast;
        private System.Windows.Forms.TextBox TextNameMiddle;
        private System.Windows.Forms.TextBox TextNameFirst;
        private System.Windows.Forms.Label LabelNameLast;
        private System.Windows.Forms.Label LabelNameMiddle;
        private System.Windows.Forms.Label LabelNameFirst;
        private System.Windows.Forms.Label LabelPassword;
        private System.Windows.Forms.TextBox TextPassword;

        private void InitializeComponent() {
            this.PushCancel=new System.Windows.Forms.Button();
            this.PushOK=new System.Windows.Forms.Button();
            this.LabelStep1=new System.Windows.Forms.Label();
            this.LabelStep2=new System.Windows.Forms.Label();
            this.LabelStep3=new System.Windows.Forms.Label();
            this.LabelText1=new System.Windows.Forms.Label();
            this.LabelText2=new System.Windows.Forms.Label();
            this.LabelText3=new System.Windows.Forms.Label();
            this.TextNameLast=new System.Windows.Forms.TextBox();
            this.TextNameMiddle=new System.Windows.Forms.TextBox();
            this.TextNameFirst=new System.Windows.Forms.TextBox();
            this.LabelNameLast=new System.Windows.Forms.Label();
            this.LabelNameMiddle=new System.Windows.Forms.Label();
            this.LabelNameFirst=new System.Windows.Forms.Label();
            this.LabelPassword=new System.Windows.Forms.Label();
            this.TextPassword=new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            //
            // PushCancel
            //
            this.PushCancel.DialogResult=System.Windows.Forms.DialogResult.Cancel;
            this.PushCancel.Location=new System.Drawing.Point(216, 204);
            this.PushCancel.Name="PushCancel";
            this.PushCancel.Size=new System.Drawing.Size(64, 24);
            this.PushCancel.TabIndex=15;
            this.PushCancel.Text="Cancel";
            //
            // PushOK
            //
            this.PushOK.DialogResult=System.Windows.Forms.DialogResult.OK;
            this.PushOK.Location=new System.Drawing.Point(144, 204);
            this.PushOK.Name="PushOK";
            this.PushOK.Size=new System.Drawing.Size(64, 24);
            this.PushOK.TabIndex=14;
            this.PushOK.Text="OK";
            //
            // LabelStep1
            //
            this.LabelStep1.Font=new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelStep1.Location=new System.Drawing.Point(8, 8);
            this.LabelStep1.Name="LabelStep1";
            this.LabelStep1.Size=new System.Drawing.Size(76, 28);
            this.LabelStep1.TabIndex=0;
            this.LabelStep1.Text="Step 1";
            //
            // LabelStep2
            //
            this.LabelStep2.Font=new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelStep2.Location=new System.Drawing.Point(8, 88);
            this.LabelStep2.Name="LabelStep2";
            this.LabelStep2.Size=new System.Drawing.Size(76, 28);
            this.LabelStep2.TabIndex=8;
            this.LabelStep2.Text="Step 2";
            //
            // LabelStep3
            //
            this.LabelStep3.Font=new System.Drawing.Font("Microsoft Sans Serif", 15.75f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LabelStep3.Location=new System.Drawing.Point(8, 140);
            this.LabelStep3.Name="LabelStep3";
            this.LabelStep3.Size=new System.Drawing.Size(76, 28);
            this.LabelStep3.TabIndex=10;
            this.LabelStep3.Text="Step 3";
            //
            // LabelText1
            //
            this.LabelText1.Location=new System.Drawing.Point(88, 8);
            this.LabelText1.Name="LabelText1";
            this.LabelText1.Size=new System.Drawing.Size(332, 28);
            this.LabelText1.TabIndex=1;
            this.LabelText1.Text="Enter your name as you would like it appear on the output";
            //
            // LabelText2
            //
            this.LabelText2.Location=new System.Drawing.Point(88, 88);
            this.LabelText2.Name="LabelText2";
            this.LabelText2.Size=new System.Drawing.Size(332, 44);
            this.LabelText2.TabIndex=9;
            this.LabelText2.Text="Call Northwind Software at (555) 010-0100 to obtain an activation password for your software.";
            //
            // LabelText3
            //
            this.LabelText3.Location=new System.Drawing.Point(88, 140);
            this.LabelText3.Name="LabelText3";
            this.LabelText3.Size=new System.Drawing.Size(332, 28);
            this.LabelText3.TabIndex=11;
            this.LabelText3.Text="Enter the password below and click the OK button.";
            //
            // TextNameLast
            //
            this.TextNameLast.Location=new System.Drawing.Point(312, 56);
            this.TextNameLast.Name="TextNameLast";
            this.TextNameLast.Size=new System.Drawing.Size(108, 20);
            this.TextNameLast.TabIndex=7;
            this.TextNameLast.Text="";
            //
            // TextNameMiddle
            //
            this.TextNameMiddle.Location=new System.Drawing.Point(200, 56);
            this.TextNameMiddle.Name="TextNameMiddle";
            this.TextNameMiddle.Size=new System.Drawing.Size(108, 20);
            this.TextNameMiddle.TabIndex=5;
            this.TextNameMiddle.Text="";
            //
            // TextNameFirst
            //
            this.TextNameFirst.Location=new System.Drawing.Point(88, 56);
            this.TextNameFirst.Name="TextNameFirst";
            this.TextNameFirst.Size=new System.Drawing.Size(108, 20);
            this.TextNameFirst.TabIndex=3;
            this.TextNameFirst.Text="";
            //
            // LabelNameLast
            //
            this.LabelNameLast.Location=new System.Drawing.Point(312, 40);
            this.LabelNameLast.Name="LabelNameLast";
            this.LabelNameLast.Size=new System.Drawing.Size(44, 16);
            this.LabelNameLast.TabIndex=6;
            this.LabelNameLast.Text="Last";
            //
            // LabelNameMiddle
            //
            this.LabelNameMiddle.Location=new System.Drawing.Point(200, 40);
            this.LabelNameMiddle.Name="LabelNameMiddle";
            this.LabelNameMiddle.Size=new System.Drawing.Size(44, 16);
            this.LabelNameMiddle.TabIndex=4;
            this.LabelNameMiddle.Text="Middle";
            //
            // LabelNameFirst
            //
            this.LabelNameFirst.Location=new System.Drawing.Point(88, 40);
            this.LabelNameFirst.Name="LabelNameFirst";
            this.LabelNameFirst.Size=new System.Drawing.Size(44, 16);
            this.LabelNameFirst.TabIndex=2;
            this.LabelNameFirst.Text="First";
            //
            // LabelPassword
            //
            this.LabelPassword.Location=new System.Drawing.Point(88, 176);
            this.LabelPassword.Name="LabelPassword";
            this.LabelPassword.Size=new System.Drawing.Size(64, 16);
            this.LabelPassword.TabIndex=12;
            this.LabelPassword.Text="Password";
            //
            // TextPassword
            //
            this.TextPassword.Location=new System.Drawing.Point(156, 172);
            this.TextPassword.Name="TextPassword";
            this.TextPassword.Size=new System.Drawing.Size(108, 20);
            this.TextPassword.TabIndex=13;
            this.TextPassword.Text="";
            this.TextPassword.TextChanged+=new System.EventHandler(this.TextPassword_TextChanged);
            //
            // FormActivate
            //
            this.AcceptButton=this.PushOK;
            this.AutoScaleBaseSize=new System.Drawing.Size(5, 13);
            this.CancelButton=this.PushCancel;
            this.ClientSize=new System.Drawing.Size(426, 232);
            this.ControlBox=false;
            this.Controls.Add(this.TextPassword);
            this.Controls.Add(this.LabelPassword);
            this.Controls.Add(this.TextNameLast);
            this.Controls.Add(this.TextNameMiddle);
            this.Controls.Add(this.TextNameFirst);
            this.Controls.Add(this.LabelNameLast);
            this.Controls.Add(this.LabelNameMiddle);
            this.Controls.Add(this.LabelNameFirst);
            this.Controls.Add(this.LabelText3);
            this.Controls.Add(this.LabelText2);
            this.Controls.Add(this.LabelText1);
            this.Controls.Add(this.LabelStep3);
            this.Controls.Add(this.LabelStep2);
            this.Controls.Add(this.LabelStep1);
            this.Controls.Add(this.PushCancel);
            this.Controls.Add(this.PushOK);
            this.FormBorderStyle=System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox=false;
            this.MinimizeBox=false;
            this.Name="FormActivate";
            this.ShowInTaskbar=false;
            this.StartPosition=System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text="Software Activation";
            this.Closing+=new System.ComponentModel.CancelEventHandler(this.FormActivate_Closing);
            this.ResumeLayout(false);

        }
        #endregion

        #region Validation

        /// <summary>
        /// DialogResult is OK only via PushOK or Enter (AcceptButton); Cancel and Escape close
        /// without validation.
        /// </summary>
        private void FormActivate_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if(DialogResult==System.Windows.Forms.DialogResult.OK) {
                try {
                    // Passes the raw box texts, not the trimmed property values.
                    Expire=Library.Activate.PasswordIn(TextPassword.Text,Library.Activate.NameResolve(TextNameFirst.Text,TextNameMiddle.Text,TextNameLast.Text),Product);
                }
                catch {
                    System.Windows.Forms.MessageBox.Show("Invalid password.","Error",System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Warning);
                    // Cancelling Closing keeps the dialog open with its inputs intact.
                    e.Cancel=true;
                }
            }
        }

        private void TextPassword_TextChanged(object sender, System.EventArgs e) {
            ResolveForm();
        }
        #endregion
    }
}
