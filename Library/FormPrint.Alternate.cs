/*
 * Modal dialog that lists printer names in a drop-down list and returns the chosen one through
 * PrintDevice. Its OK and Cancel buttons set the DialogResult seen by the caller.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;


namespace Library
{
	/// <summary>
	/// Summary description for FormPrint.
	/// </summary>
	public class FormPrint : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private System.Windows.Forms.Label LabelPrinter;
		private System.Windows.Forms.ComboBox DropPrinter;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FormPrint(String [] printers)
		{											// C-TOR
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();										// LOCAL

			// Names are added in array order and the first is selected, so the array needs at
			// least one entry.
			for(int c=printers.Length,printer=0;printer<c;printer++)		// ADD Printers To Combo
				DropPrinter.Items.Add(printers[printer]);

			DropPrinter.SelectedIndex=0;
		}											// C-TOR

		public String PrintDevice		// SET/GET
		{											// PROPERTY
			// The search ignores case and stops at the first match, so with duplicate names the
			// earlier one wins. A name that is not in the list, or is null, selects the first
			// entry.
			set
			{										// SET
				int selected=-1;

				for(int printer=0,c=DropPrinter.Items.Count;printer<c;printer++)
					if(String.Compare((String)DropPrinter.Items[printer],value,true)==0)
					{
						selected=printer;
						break;
					}
				if(selected==-1) selected=0;
				DropPrinter.SelectedIndex=selected;
			}										// SET
			get
			{										// GET
				return (String)DropPrinter.SelectedItem;
			}										// GET
		}											// PROPERTY

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{										// PROCEDURE
			if(disposing && (components != null)) components.Dispose();
			base.Dispose( disposing );
		}										// PROCEDURE

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{										// LOCAL
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.LabelPrinter = new System.Windows.Forms.Label();
			this.DropPrinter = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// PushCancel
			// 
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(164, 44);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 4;
			this.PushCancel.Text = "Cancel";
			// 
			// PushOK
			// 
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(96, 44);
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
			// FormPrint
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(322, 72);
			this.ControlBox = false;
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

		}											// LOCAL
		#endregion
	}
}
