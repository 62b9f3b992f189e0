/*
 * Shows a fixed-size Yes/No print prompt with four radio buttons that choose 1, 2, 4 or 8 slides
 * per page, each button carrying its number as a string tag. PerPage converts between the checked
 * button's tag and an integer. On Load the form is sized from the grow rate, its window state is
 * restored from the init file named by IName, and a saved PerPage is applied if one exists. On
 * Closing the current PerPage and window state are written back to that file.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Library
{
	public class FormOutputAsk : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button PushNo;
		private System.Windows.Forms.Button PushYes;
		private System.Windows.Forms.Label LabelMessage;
		private System.Windows.Forms.PictureBox PictureIcon;
		private System.Windows.Forms.RadioButton Radio2PP;
		private System.Windows.Forms.RadioButton Radio1PP;
		private System.Windows.Forms.RadioButton Radio4PP;
		private System.Windows.Forms.RadioButton Radio8PP;

		private string IName; 
		public InitFile Init;
		private Sizer TheSizer;
		private float GrowRate;

		private System.ComponentModel.Container components = null;

		// Constructor/Destructor -----------------------------------------------
		public FormOutputAsk(float grow_rate)
		{
			InitializeComponent();

			IName = "LibFormOutputAsk.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
			GrowRate = grow_rate;

			// Default choice; Load replaces it only when the init file holds a PerPage token.
			PerPage = 8;
			PictureIcon.Image = System.Drawing.SystemIcons.Question.ToBitmap();
		}

		// Accessors ------------------------------------------------------------
		public int PerPage
		{
			get
			{
				ArrayList list = ControlList();
				// Stays -1 when no button is checked, and that -1 is what the getter returns.
				int perpage = -1;
				for ( int loop = 0; loop < list.Count; loop++ )
				{
					RadioButton radio = (RadioButton)list[loop];
					if ( radio.Checked )
					{
						// Tags are strings such as "4", so Convert.ToInt32 turns them into 4.
						perpage = Convert.ToInt32(radio.Tag);
						break;
					}
				}
				return perpage;
			}
			set
			{
				// A value that matches no tag, such as 3 or -1, leaves the current selection as it
				// is.
				ArrayList list = ControlList();
				for ( int loop = 0; loop < list.Count; loop++ )
				{
					RadioButton radio = (RadioButton)list[loop];
					if ( Convert.ToInt32(radio.Tag) == value )
					{
						radio.Checked = true;
						break;
					}
				}
			}
		}

		// Dispose --------------------------------------------------------------
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( ( components != null ) )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		// Layout ---------------------------------------------------------------
		private void InitializeComponent()
		{
			this.PushNo = new System.Windows.Forms.Button();
			this.PushYes = new System.Windows.Forms.Button();
			this.LabelMessage = new System.Windows.Forms.Label();
			this.PictureIcon = new System.Windows.Forms.PictureBox();
			this.Radio2PP = new System.Windows.Forms.RadioButton();
			this.Radio1PP = new System.Windows.Forms.RadioButton();
			this.Radio4PP = new System.Windows.Forms.RadioButton();
			this.Radio8PP = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// PushNo
			// 
			this.PushNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.PushNo.Location = new System.Drawing.Point(136, 136);
			this.PushNo.Name = "PushNo";
			this.PushNo.Size = new System.Drawing.Size(64, 24);
			this.PushNo.TabIndex = 6;
			this.PushNo.Text = "No";
			// 
			// PushYes
			// 
			this.PushYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.PushYes.Location = new System.Drawing.Point(64, 136);
			this.PushYes.Name = "PushYes";
			this.PushYes.Size = new System.Drawing.Size(64, 24);
			this.PushYes.TabIndex = 5;
			this.PushYes.Text = "Yes";
			// 
			// LabelMessage
			// 
			this.LabelMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.LabelMessage.Location = new System.Drawing.Point(44, 12);
			this.LabelMessage.Name = "LabelMessage";
			this.LabelMessage.Size = new System.Drawing.Size(216, 24);
			this.LabelMessage.TabIndex = 0;
			this.LabelMessage.Text = "Print the presentation?";
			this.LabelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// PictureIcon
			// 
			this.PictureIcon.Location = new System.Drawing.Point(8, 8);
			this.PictureIcon.Name = "PictureIcon";
			this.PictureIcon.Size = new System.Drawing.Size(32, 32);
			this.PictureIcon.TabIndex = 14;
			this.PictureIcon.TabStop = false;
			// 
			// Radio2PP
			// 
			this.Radio2PP.Location = new System.Drawing.Point(68, 64);
			this.Radio2PP.Name = "Radio2PP";
			this.Radio2PP.Size = new System.Drawing.Size(120, 20);
			this.Radio2PP.TabIndex = 2;
			this.Radio2PP.Tag = "2";
			this.Radio2PP.Text = "2 Slides Per Page";
			// 
			// Radio1PP
			// 
			this.Radio1PP.Location = new System.Drawing.Point(68, 44);
			this.Radio1PP.Name = "Radio1PP";
			this.Radio1PP.Size = new System.Drawing.Size(120, 20);
			this.Radio1PP.TabIndex = 1;
			this.Radio1PP.Tag = "1";
			this.Radio1PP.Text = "1 Slide Per Page";
			// 
			// Radio4PP
			// 
			this.Radio4PP.Location = new System.Drawing.Point(68, 84);
			this.Radio4PP.Name = "Radio4PP";
			this.Radio4PP.Size = new System.Drawing.Size(120, 20);
			this.Radio4PP.TabIndex = 3;
			this.Radio4PP.Tag = "4";
			this.Radio4PP.Text = "4 Slides Per Page";
			// 
			// Radio8PP
			// 
			this.Radio8PP.Location = new System.Drawing.Point(68, 104);
			this.Radio8PP.Name = "Radio8PP";
			this.Radio8PP.Size = new System.Drawing.Size(120, 20);
			this.Radio8PP.TabIndex = 4;
			this.Radio8PP.Tag = "8";
			this.Radio8PP.Text = "8 Slides Per Page";
			// 
			// FormOutputAsk
			// 
			this.AcceptButton = this.PushYes;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushNo;
			this.ClientSize = new System.Drawing.Size(266, 164);
			this.ControlBox = false;
			this.Controls.Add(this.Radio8PP);
			this.Controls.Add(this.Radio4PP);
			this.Controls.Add(this.Radio2PP);
			this.Controls.Add(this.Radio1PP);
			this.Controls.Add(this.LabelMessage);
			this.Controls.Add(this.PictureIcon);
			this.Controls.Add(this.PushNo);
			this.Controls.Add(this.PushYes);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormOutputAsk";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Print";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormOutputAsk_Closing);
			this.Load += new System.EventHandler(this.FormOutputAsk_Load);
			this.ResumeLayout(false);

		}

		// Events ---------------------------------------------------------------
		private void FormOutputAsk_Load(object sender, System.EventArgs e)
		{
			TheSizer.Update(GrowRate);
			TheSizer.FormSize(GrowRate);

			// retrieve from INI file
			Init.FileLoad(IName);
			Init.FormLoad(this);

			if ( Init.Exists("PerPage") )
				PerPage = Init.GetInt32("PerPage");
		}

		private void FormOutputAsk_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// save to INI
			Init.TokenSet("PerPage",PerPage);
			Init.FormSave(this);
			Init.FileSave(IName);
		}

		// Private Methods ------------------------------------------------------
		private System.Collections.ArrayList ControlList()
		{
			// The list order 1, 2, 4, 8 decides which checked button the getter reports first.
			ArrayList list = new ArrayList();
			list.Add(Radio1PP);
			list.Add(Radio2PP);
			list.Add(Radio4PP);
			list.Add(Radio8PP);
			return list;
		}
	}
}
