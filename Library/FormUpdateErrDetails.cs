/*
 * Shows the given text read-only and scrollable in a resizable modal dialog. Close sets
 * DialogResult, which ends a ShowDialog call.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Library {
public class FormUpdateErrDetails : Form {
  private TextBox EditMessage;
  private Button PushClose;
  private Container components = null;

  public FormUpdateErrDetails(string m) {
    InitializeComponent();
    EditMessage.Text = m;
    // Places the caret at the start with no text selected.
    EditMessage.Select(0,0);
  }
  protected override void Dispose(bool disposing) {
    if(disposing && (components != null)) {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
    PushClose = new System.Windows.Forms.Button();
    EditMessage = new System.Windows.Forms.TextBox();
    this.SuspendLayout();
    // 
    // PushClose
    // 
    this.PushClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
    this.PushClose.Location = new System.Drawing.Point(124, 106);
    this.PushClose.Name = "PushClose";
    this.PushClose.Size = new System.Drawing.Size(64, 24);
    this.PushClose.TabIndex = 1;
    this.PushClose.Text = "Close";
    this.PushClose.Click += new System.EventHandler(this.PushClose_Click);
    // 
    // EditMessage
    // 
    this.EditMessage.AcceptsReturn = true;
    this.EditMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
      | System.Windows.Forms.AnchorStyles.Left) 
      | System.Windows.Forms.AnchorStyles.Right));
    this.EditMessage.Location = new System.Drawing.Point(4, 4);
    this.EditMessage.Multiline = true;
    this.EditMessage.Name = "EditMessage";
    this.EditMessage.ReadOnly = true;
    this.EditMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
    this.EditMessage.Size = new System.Drawing.Size(304, 98);
    this.EditMessage.TabIndex = 0;
    this.EditMessage.Text = "";
    // 
    // FormUpdateErrDetails
    // 
    this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
    this.ClientSize = new System.Drawing.Size(312, 134);
    this.ControlBox = false;
    this.Controls.Add(this.EditMessage);
    this.Controls.Add(this.PushClose);
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.MinimumSize = new System.Drawing.Size(320, 128);
    this.Name = "FormUpdateErrDetails";
    this.ShowInTaskbar = false;
    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
    this.Text = "Details";
    this.ResumeLayout(false);

  }

  private void PushClose_Click(object sender, EventArgs e) {
    DialogResult = DialogResult.OK;
  }

}

}
