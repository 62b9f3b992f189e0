using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// The Help|About box: the product's About.BMP picture, the activation code and its dates,
	/// the next required update, and the company links ("text,address" each: a web page, the
	/// order page, the support mail).
	/// </summary>
	public class FormAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox PictureAbout;
		private System.Windows.Forms.Label LabelDetails;
		private System.Windows.Forms.Panel PanelLinks;
		private System.Windows.Forms.Button PushOK;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Makes the About box.
		/// </summary>
		/// <param name="res_name">Resource file holding About.BMP.</param>
		/// <param name="the_code">Activation code.</param>
		/// <param name="date_on">Date the activation took effect.</param>
		/// <param name="date_off">Date the activation expires.</param>
		/// <param name="update_next">Note of the next required internet update, or empty.</param>
		/// <param name="the_links">Company links, each "text,address".</param>
		public FormAbout(string res_name, string the_code, string date_on, string date_off,
			string update_next, ArrayList the_links)
		{
			InitializeComponent();

			// A missing picture leaves the box without it; the text and links still show.
			try
			{
				ResLoad my_res = new ResLoad();
				PictureAbout.Image = my_res.LoadImage(res_name + "|About.BMP");
			}
			catch
			{
			}

			string my_text = string.Empty;
			if (the_code.Length > 0) my_text += "Activation code: " + the_code + "\r\n";
			if (date_on.Length > 0)  my_text += "Effective: " + date_on + "\r\n";
			if (date_off.Length > 0) my_text += "Expires: " + date_off + "\r\n";
			if (my_text.Length == 0) my_text += "Not activated\r\n";
			if (update_next.Length > 0) my_text += "\r\n" + update_next + "\r\n";
			LabelDetails.Text = my_text;

			// One link label a line; an item without a comma is its own address.
			int my_top = 0;
			foreach (object my_obj in the_links)
			{
				string my_item = my_obj.ToString().Trim();
				if (my_item.Length == 0) continue;
				int my_comma = my_item.IndexOf(',');
				string my_name = my_item;
				string my_link = my_item;
				if (my_comma >= 0)
				{
					my_name = my_item.Substring(0, my_comma).Trim();
					my_link = my_item.Substring(my_comma + 1).Trim();
				}
				LinkLabel my_label = new LinkLabel();
				my_label.AutoSize = true;
				my_label.Location = new Point(0, my_top);
				my_label.Text = my_name;
				my_label.Tag = my_link;
				my_label.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LinkCompany_LinkClicked);
				PanelLinks.Controls.Add(my_label);
				my_top += 20;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		private void InitializeComponent()
		{
			this.PictureAbout = new System.Windows.Forms.PictureBox();
			this.LabelDetails = new System.Windows.Forms.Label();
			this.PanelLinks = new System.Windows.Forms.Panel();
			this.PushOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// PictureAbout
			this.PictureAbout.Location = new System.Drawing.Point(8, 8);
			this.PictureAbout.Name = "PictureAbout";
			this.PictureAbout.Size = new System.Drawing.Size(128, 128);
			this.PictureAbout.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.PictureAbout.TabIndex = 0;
			this.PictureAbout.TabStop = false;
			// LabelDetails
			this.LabelDetails.Location = new System.Drawing.Point(144, 8);
			this.LabelDetails.Name = "LabelDetails";
			this.LabelDetails.Size = new System.Drawing.Size(248, 88);
			this.LabelDetails.TabIndex = 1;
			// PanelLinks
			this.PanelLinks.Location = new System.Drawing.Point(144, 100);
			this.PanelLinks.Name = "PanelLinks";
			this.PanelLinks.Size = new System.Drawing.Size(248, 64);
			this.PanelLinks.AutoScroll = true;
			this.PanelLinks.TabIndex = 2;
			// PushOK
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(168, 172);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 3;
			this.PushOK.Text = "OK";
			// FormAbout
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushOK;
			this.ClientSize = new System.Drawing.Size(400, 204);
			this.Controls.Add(this.PictureAbout);
			this.Controls.Add(this.LabelDetails);
			this.Controls.Add(this.PanelLinks);
			this.Controls.Add(this.PushOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormAbout";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About";
			this.ResumeLayout(false);
		}

		private void LinkCompany_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The address opens as the system opens any link: a page in the browser, a mailto:
			// address in the mail program.
			LinkLabel my_label = (LinkLabel)sender;
			try
			{
				Process.Start((string)my_label.Tag);
				my_label.LinkVisited = true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
	}
}
