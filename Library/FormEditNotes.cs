/*
 * Shows a notes dialog: a multiline text box with OK and Cancel buttons tied to Enter and Escape.
 * On load, a Sizer scales the form by the grow rate, then the stored form state is read and
 * applied. When a close goes ahead, the state is written back.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using Library;

namespace Library {
public class FormEditNotes : System.Windows.Forms.Form
{
	private System.Windows.Forms.Button PushCancel;
	private System.Windows.Forms.Button PushOK;
	public  System.Windows.Forms.TextBox TextNotes;

	private String IName;
	public  InitFile Init;
	private Sizer   TheSizer;
	private float   GrowRate;

	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.Container components = null;

	public FormEditNotes(float grow_rate)
	{
		InitializeComponent();
		this.IName   = "FormEditNotes.Init";
		this.Init    = new InitFile();
		this.TheSizer
		             = new Sizer(this);
		this.GrowRate = grow_rate;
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
	private void InitializeComponent() {
		this.PushCancel = new System.Windows.Forms.Button();
		this.PushOK = new System.Windows.Forms.Button();
		this.TextNotes = new System.Windows.Forms.TextBox();
		this.SuspendLayout();
		// PushCancel
		this.PushCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
		this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.PushCancel.Location = new System.Drawing.Point(132, 136);
		this.PushCancel.Name = "PushCancel";
		this.PushCancel.Size = new System.Drawing.Size(64, 24);
		this.PushCancel.TabIndex = 2;
		this.PushCancel.Text = "Cancel";
		// PushOK
		this.PushOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
		this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
		this.PushOK.Location = new System.Drawing.Point(36, 136);
		this.PushOK.Name = "PushOK";
		this.PushOK.Size = new System.Drawing.Size(64, 24);
		this.PushOK.TabIndex = 1;
		this.PushOK.Text = "OK";
		// TextNotes
		this.TextNotes.AcceptsReturn = true;
		this.TextNotes.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
		this.TextNotes.Location = new System.Drawing.Point(4, 4);
		this.TextNotes.Multiline = true;
		this.TextNotes.Name = "TextNotes";
		this.TextNotes.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		this.TextNotes.Size = new System.Drawing.Size(224, 128);
		this.TextNotes.TabIndex = 0;
		this.TextNotes.Text = "";
		// FormEditNotes
		this.AcceptButton = this.PushOK;
		this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		this.CancelButton = this.PushCancel;
		this.ClientSize = new System.Drawing.Size(232, 166);
		this.ControlBox = false;
		this.Controls.Add(this.TextNotes);
		this.Controls.Add(this.PushCancel);
		this.Controls.Add(this.PushOK);
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.MinimumSize = new System.Drawing.Size(240, 160);
		this.Name = "FormEditNotes";
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
		this.Text = "Notes";
		this.Closing += new System.ComponentModel.CancelEventHandler(this.FormEditNotes_Closing);
		this.Load += new System.EventHandler(this.FormEditNotes_Load);
		this.ResumeLayout(false);
	}

	private void FormEditNotes_Load(object sender, System.EventArgs e)
	{
		// Scaling runs before the stored state is applied.
		TheSizer.Update(GrowRate);
		TheSizer.FormMin(GrowRate);
		Init.FileLoad(IName);
		Init.FormLoad(this);
		// Puts the caret after any loaded text so typing appends.
		this.TextNotes.SelectionStart = this.TextNotes.Text.Length;
		this.TextNotes.SelectionLength = this.TextNotes.Text.Length;
	}

	private void FormEditNotes_Closing(object sender, System.ComponentModel.CancelEventArgs e)
	{
		// Skips saving when the close has been cancelled.
		if(e.Cancel==false) {
			Init.FormSave(this);
			Init.FileSave(IName);
		}
	}
}
}
