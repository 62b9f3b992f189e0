/*
 * A fixed modal dialog that offers the given printer names in a drop-down list beside an
 * attachment checkbox. The caller may preset both through PrintDevice and PrintAttach, shows the
 * form, and reads the same properties back after OK or Cancel closes it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Library {
	/// <summary>
	/// FormPrint の概要の説明です。
	/// </summary>
	public class FormPrint : System.Windows.Forms.Form {
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private System.Windows.Forms.Label LabelPrinter;
		private System.Windows.Forms.ComboBox DropPrinter;
		private System.Windows.Forms.CheckBox CheckAttach;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormPrint(string[] printers) {
			//
			// 必要な初期化を行う
			//
			InitializeComponent();

			// プリンタを追加
			for(int i=0;i<printers.Length;i++)
				DropPrinter.Items.Add(printers[i]);
			// The printers array must hold at least one name, because the first entry is selected
			// here and PrintDevice's getter casts the selected item.
			DropPrinter.SelectedIndex = 0;
		}
		public string	PrintDevice {
			get { return (string)DropPrinter.SelectedItem; }
			set {
				int select = -1;
				for(int i=0;i<DropPrinter.Items.Count;i++) {
					// Matching ignores case, and the first equal name wins.
					if(string.Compare((string)DropPrinter.Items[i],value,true) == 0) {
						select = i;
						break;
					}
				}
				// A name that is not in the list selects the first printer instead.
				if(select == -1) select = 0;
				DropPrinter.SelectedIndex = select;
			}
		}
		public bool	PrintAttach {
			get { return CheckAttach.Checked; }
			set { CheckAttach.Checked = value; }
		}
		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.LabelPrinter = new System.Windows.Forms.Label();
			this.DropPrinter = new System.Windows.Forms.ComboBox();
			this.CheckAttach = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// PushCancel
			// 
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(164, 72);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 4;
			this.PushCancel.Text = "Cancel";
			// 
			// PushOK
			// 
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(96, 72);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 3;
			this.PushOK.Text = "OK";
			// 
			// LabelPrinter
			// 
			this.LabelPrinter.Location = new System.Drawing.Point(8, 12);
			this.LabelPrinter.Name = "LabelPrinter";
			this.LabelPrinter.Size = new System.Drawing.Size(48, 16);
			this.LabelPrinter.TabIndex = 0;
			this.LabelPrinter.Text = "Printer";
			// 
			// DropPrinter
			// 
			this.DropPrinter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DropPrinter.Location = new System.Drawing.Point(60, 8);
			this.DropPrinter.Name = "DropPrinter";
			this.DropPrinter.Size = new System.Drawing.Size(256, 21);
			this.DropPrinter.TabIndex = 1;
			// 
			// CheckAttach
			// 
			this.CheckAttach.Location = new System.Drawing.Point(60, 40);
			this.CheckAttach.Name = "CheckAttach";
			this.CheckAttach.Size = new System.Drawing.Size(128, 16);
			this.CheckAttach.TabIndex = 2;
			this.CheckAttach.Text = "Print Attachments";
			// 
			// FormPrint
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(322, 100);
			this.ControlBox = false;
			this.Controls.Add(this.CheckAttach);
			this.Controls.Add(this.LabelPrinter);
			this.Controls.Add(this.DropPrinter);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormPrint";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Print";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
