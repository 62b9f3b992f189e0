/*
 * Shows a fixed dialog with the stock hand icon and the given caption and body. The third string
 * is kept and shown in a new FormUpdateErrDetails each time Details is pressed.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Library {
public class FormUpdateErrMessage : Form {
  private PictureBox PictureIcon;
  private Label LabelBody;
  private Button PushClose;
  private Button PushDetails;

  private string m;
  private Container components = null;
  public FormUpdateErrMessage(string t_head,string t_body,string m) {
    InitializeComponent();
    Text = t_head;
    LabelBody.Text = t_body;
    this.m    = m;
    PictureIcon.Image = SystemIcons.Hand.ToBitmap();
  }
  protected override void Dispose(bool disposing) {
    if(disposing && (components != null)) {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
    PictureIcon = new System.Windows.Forms.PictureBox();
    LabelBody = new System.Windows.Forms.Label();
    PushClose = new System.Windows.Forms.Button();
    PushDetails = new System.Windows.Forms.Button();
    this.SuspendLayout();
    // 
    // PictureIcon
    // 
    this.PictureIcon.Location = new System.Drawing.Point(8, 12);
    this.PictureIcon.Name = "PictureIcon";
    this.PictureIcon.Size = new System.Drawing.Size(32, 32);
    this.PictureIcon.TabIndex = 0;
    this.PictureIcon.TabStop = false;
    // 
    // LabelBody
    // 
    this.LabelBody.Location = new System.Drawing.Point(48, 8);
    this.LabelBody.Name = "LabelBody";
    this.LabelBody.Size = new System.Drawing.Size(208, 40);
    this.LabelBody.TabIndex = 1;
    // 
    // PushClose
    // 
    this.PushClose.Location = new System.Drawing.Point(136, 60);
    this.PushClose.Name = "PushClose";
    this.PushClose.Size = new System.Drawing.Size(64, 24);
    this.PushClose.TabIndex = 2;
    this.PushClose.Text = "Close";
    this.PushClose.Click += new System.EventHandler(this.PushClose_Click);
    // 
    // PushDetails
    // 
    this.PushDetails.Location = new System.Drawing.Point(264, 12);
    this.PushDetails.Name = "PushDetails";
    this.PushDetails.Size = new System.Drawing.Size(64, 24);
    this.PushDetails.TabIndex = 3;
    this.PushDetails.Text = "Details";
    this.PushDetails.Click += new System.EventHandler(this.PushDetails_Click);
    // 
    // FormUpdateErrMessage
    // 
    this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
    this.ClientSize = new System.Drawing.Size(334, 88);
    this.ControlBox = false;
    this.Controls.Add(this.PictureIcon);
    this.Controls.Add(this.LabelBody);
    this.Controls.Add(this.PushClose);
    this.Controls.Add(this.PushDetails);
    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Name = "FormUpdateErrMessage";
    this.ShowInTaskbar = false;
    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
    this.Text = "Error";
    this.ResumeLayout(false);

  }
  private void PushClose_Click(object sender,EventArgs e) {
    DialogResult = DialogResult.OK;
  }

  private void PushDetails_Click(object sender,EventArgs e) {
    FormUpdateErrDetails d = new FormUpdateErrDetails(m);
    // Blocks until the details dialog closes. This form is its owner, which that dialog's
    // CenterParent start position uses to place it.
    d.ShowDialog(this);
  }
}

}
