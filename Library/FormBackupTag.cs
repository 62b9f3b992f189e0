/*
 * Shows a small fixed dialog where the user types a description for a backup, which the
 * Description property returns and sets with surrounding whitespace trimmed. On load the Sizer
 * scales the form by the growth rate, then InitFile reads the settings stored under
 * "FormBackupTag.Init" and applies them to the form. On close the form's state is written back to
 * that same store.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;

namespace Library
{
	// FormBackupTag - バックアップの説明を入力する為のフォーム
	//-------------------------------------
	public class FormBackupTag : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private System.Windows.Forms.Label LabelDescription;
		private System.Windows.Forms.TextBox TextDescription;
		private System.ComponentModel.Container components = null;

		private string			IName;
		public InitFile			Init;
		private Sizer			TheSizer;
		private float			GrowRate;

		// FormBackupTag - コンストラクタ
		//-------------------------------------
		public FormBackupTag(float grow_rate)
		{
			InitializeComponent();
			IName = "FormBackupTag.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
			GrowRate = grow_rate;
		}

		// プロパティ
		//-------------------------------------
		public string Description
		{
			// Trimming on both get and set means leading or trailing spaces never reach the
			// caller. For example, "  weekly  " comes back as "weekly".
			get {return TextDescription.Text.Trim();}
			set {TextDescription.Text = value.Trim();}
		}

		// 後始末
		//-------------------------------------
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		// Windows フォーム デザイナでは、この宣言が必要です
		//-------------------------------------
		private void InitializeComponent()
		{
			PushCancel = new System.Windows.Forms.Button();
			PushOK = new System.Windows.Forms.Button();
			LabelDescription = new System.Windows.Forms.Label();
			TextDescription = new System.Windows.Forms.TextBox();
			SuspendLayout();
			// PushCancel
			PushCancel.DialogResult = DialogResult.Cancel;
			PushCancel.Location = new System.Drawing.Point(152, 40);
			PushCancel.Name = "PushCancel";
			PushCancel.Size = new System.Drawing.Size(64, 24);
			PushCancel.TabIndex = 3;
			PushCancel.Text = "Cancel";
			// PushOK
			PushOK.DialogResult = DialogResult.OK;
			PushOK.Location = new System.Drawing.Point(80, 40);
			PushOK.Name = "PushOK";
			PushOK.Size = new System.Drawing.Size(64, 24);
			PushOK.TabIndex = 2;
			PushOK.Text = "OK";
			// LabelDescription
			LabelDescription.Location = new System.Drawing.Point(8, 12);
			LabelDescription.Name = "LabelDescription";
			LabelDescription.Size = new System.Drawing.Size(68, 16);
			LabelDescription.TabIndex = 0;
			LabelDescription.Text = "Description";
			// TextDescription
			TextDescription.Location = new System.Drawing.Point(80, 8);
			TextDescription.Name = "TextDescription";
			TextDescription.Size = new System.Drawing.Size(200, 20);
			TextDescription.TabIndex = 1;
			TextDescription.Text = "";
			// FormBackupTag
			AcceptButton = PushOK;
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			CancelButton = PushCancel;
			ClientSize = new System.Drawing.Size(292, 70);
			ControlBox = false;
			Controls.Add(TextDescription);
			Controls.Add(LabelDescription);
			Controls.Add(PushCancel);
			Controls.Add(PushOK);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "FormBackupTag";
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			Text = "Backup";
			Closing += new System.ComponentModel.CancelEventHandler(this.FormBackupTag_Closing);
			Load += new System.EventHandler(this.FormBackupTag_Load);
			ResumeLayout(false);
		}

		// フォーム - ロード
		//-------------------------------------
		private void FormBackupTag_Load(object sender, System.EventArgs e)
		{
			// Scaling runs first, so the stored settings applied by FormLoad come after it.
			TheSizer.Update(GrowRate);
			TheSizer.FormSize(GrowRate);
			Init.FileLoad(IName);
			Init.FormLoad(this);
		}

		// フォーム - クローズ
		//-------------------------------------
		private void FormBackupTag_Closing(object sender, CancelEventArgs e)
		{
			// Settings are only persisted when no other Closing handler has already cancelled the
			// close.
			if(!e.Cancel)
			{
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}
	}
}
