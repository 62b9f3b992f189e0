/*
 * A fixed-size setup dialog with two check boxes, read and set through ShowDiagram and ShowGraph,
 * and OK and Cancel buttons whose DialogResult values close it. On load it resizes its controls
 * and itself by the font scale passed to the constructor, then restores saved state from an init
 * file. On closing it writes that state back to the same file, whichever button closed it.
 */
using System;
using Library;

namespace Stretch
{
	/// <summary>
	/// 設定の確認を行うフォーム
	/// </summary>
	public class FormSetup : System.Windows.Forms.Form
	{
		internal System.Windows.Forms.Button PushCancel;
		internal System.Windows.Forms.Button PushOK;
		private System.Windows.Forms.TabPage PageDisplay;
		private System.Windows.Forms.CheckBox CheckGraph;
		private System.Windows.Forms.TabControl TabMain;
		private System.Windows.Forms.CheckBox CheckDiagram;

		/// <summary>
		/// Designer による必須のコンストラクタ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// イニシャルファイル名
		/// </summary>
		private string IName;

		/// <summary>
		/// イニシャルファイル
		/// </summary>
		public Library.InitFile Init;

		/// <summary>
		/// フォームサイズ変更
		/// </summary>
		private Library.Sizer TheSizer;
		/// <summary>
		/// Kept from the constructor so the Load handler can apply the scale once the form's
		/// controls exist.
		/// </summary>
		private float FontScale;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="font_scale">フォントの尺度</param>
		public FormSetup(float font_scale)
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			// 変数の初期化
			IName = "FormSetupStretch.Init";
			Init = new Library.InitFile();
			TheSizer = new Library.Sizer(this);
			FontScale = font_scale;
		}

		/// <summary>
		/// 図を表示するかどうかのステータス
		/// </summary>
		public bool ShowDiagram
		{
			get
			{
				// Reads the check box directly, so the value reflects whatever the user left when
				// the dialog closed.
				return CheckDiagram.Checked;
			}
			set
			{
				CheckDiagram.Checked = value;
			}
		}

		/// <summary>
		/// グラフを表示するかどうかのステータス
		/// </summary>
		public bool ShowGraph
		{
			get
			{
				return CheckGraph.Checked;
			}
			set
			{
				CheckGraph.Checked = value;
			}
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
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

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.TabMain = new System.Windows.Forms.TabControl();
			this.PageDisplay = new System.Windows.Forms.TabPage();
			this.CheckGraph = new System.Windows.Forms.CheckBox();
			this.CheckDiagram = new System.Windows.Forms.CheckBox();
			this.TabMain.SuspendLayout();
			this.PageDisplay.SuspendLayout();
			this.SuspendLayout();
			// 
			// PushCancel
			// 
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(120, 100);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 2;
			this.PushCancel.Text = "Cancel";
			// 
			// PushOK
			// 
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(52, 100);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 1;
			this.PushOK.Text = "OK";
			// 
			// TabMain
			// 
			this.TabMain.Controls.Add(this.PageDisplay);
			this.TabMain.Location = new System.Drawing.Point(4, 4);
			this.TabMain.Name = "TabMain";
			this.TabMain.SelectedIndex = 0;
			this.TabMain.Size = new System.Drawing.Size(224, 88);
			this.TabMain.TabIndex = 0;
			// 
			// PageDisplay
			// 
			this.PageDisplay.Controls.Add(this.CheckDiagram);
			this.PageDisplay.Controls.Add(this.CheckGraph);
			this.PageDisplay.Location = new System.Drawing.Point(4, 22);
			this.PageDisplay.Name = "PageDisplay";
			this.PageDisplay.Size = new System.Drawing.Size(216, 62);
			this.PageDisplay.TabIndex = 0;
			this.PageDisplay.Text = "Display";
			// 
			// CheckGraph
			// 
			this.CheckGraph.Location = new System.Drawing.Point(8, 28);
			this.CheckGraph.Name = "CheckGraph";
			this.CheckGraph.Size = new System.Drawing.Size(120, 16);
			this.CheckGraph.TabIndex = 1;
			this.CheckGraph.Text = "Show Graph";
			// 
			// CheckDiagram
			// 
			this.CheckDiagram.Location = new System.Drawing.Point(8, 8);
			this.CheckDiagram.Name = "CheckDiagram";
			this.CheckDiagram.Size = new System.Drawing.Size(120, 16);
			this.CheckDiagram.TabIndex = 0;
			this.CheckDiagram.Text = "Show Diagram";
			// 
			// FormSetup
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(234, 128);
			this.ControlBox = false;
			this.Controls.Add(this.TabMain);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormSetup";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Setup";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormSetup_Closing);
			this.Load += new System.EventHandler(this.FormSetup_Load);
			this.TabMain.ResumeLayout(false);
			this.PageDisplay.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// ロード
		/// </summary>
		private void FormSetup_Load(object sender, System.EventArgs e)
		{
			// 全体のサイズ変更
			TheSizer.Update(FontScale);

			// フォームのサイズ変更
			TheSizer.FormSize(FontScale);

			// イニシャルファイルの読み込み
			Init.FileLoad(IName);
			// The file is loaded first so there is stored data to apply to this form.
			Init.FormLoad(this);
		}

		/// <summary>
		/// クロージング
		/// </summary>
		private void FormSetup_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// イニシャルファイルの保存
			Init.FormSave(this);
			// The form state is gathered first, so the file saved here holds the current settings.
			Init.FileSave(IName);
		}
	}
}
