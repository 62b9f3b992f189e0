/*
 * Shows a small OK/Cancel dialog that lists the printer names passed to the constructor in a
 * drop-down list. PrintDevice reads the selected name or selects a name without regard to case. A
 * caller fills the list, presets PrintDevice, shows the dialog, and reads PrintDevice back after
 * OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	public class FormOutputPrinter : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button PushCancel;
		private System.Windows.Forms.Button PushOK;
		private System.Windows.Forms.Label LabelPrinter;
		private System.Windows.Forms.ComboBox DropPrinter;

		private System.ComponentModel.Container components = null;

		// Constructor/Destructor --------------------------------------------
		public FormOutputPrinter(string[] printers)
		{
			InitializeComponent();

			for ( int loop = 0; loop < printers.Length; loop++ )
				DropPrinter.Items.Add(printers[loop]);

			// This requires at least one name, because setting index 0 on an empty list throws
			// ArgumentOutOfRangeException.
			DropPrinter.SelectedIndex = 0;
		}

		// Accessors ---------------------------------------------------------
		public string PrintDevice
		{
			get
			{
				return (string)DropPrinter.SelectedItem;
			}
			set
			{
				int sel = -1;
				for ( int loop = 0; loop < DropPrinter.Items.Count; loop++ )
					if ( String.Compare((string)DropPrinter.Items[loop],value,true) == 0 )
					{
						sel = loop;
						break;
					}
				// A name that is not in the list falls back to the first printer.
				if ( sel == -1 )
					sel = 0;
				DropPrinter.SelectedIndex = sel;
			}
		}

		// Dispose -----------------------------------------------------------
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( ( components != null ) )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		// Layout ------------------------------------------------------------
		private void InitializeComponent()
		{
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
			// FormOutputPrinter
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
			this.Name = "FormOutputPrinter";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Print";
			this.ResumeLayout(false);

		}
	}
}
