/*
 * A dialog for entering the ultimate beneficiary's name, birthdate or age, sex, growth rate and
 * disbursal percentage, passed in and out as a Packet through the Data property. Setting Data
 * fills the controls and clamps values, and reading Data builds a new Packet from the current
 * control text. The birthdate checkbox picks the age source: when checked, the date picker is
 * enabled and ResolveAge computes the age from it; when unchecked, the age box is typed directly.
 * Enter and Leave handlers swap the percent boxes between a raw number for editing and a clamped,
 * formatted percent. Closing validates only on OK and saves form settings under IName unless the
 * close is cancelled.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using Library;

namespace StretchForm
{
	/// <summary>
	/// Enter Details of the Ultimate Beneficiary
	/// </summary>
	/// <remarks>
	/// Although Ultimate has a birthdate, we force the date to Month Day Year format 
	/// because we are starting at birth.
	/// </remarks>
	public class FormUltimate : Form
	{
		private System.Windows.Forms.Label LabelDisburse;
		private System.Windows.Forms.Label LabelGrowth;
		private System.Windows.Forms.RadioButton RadioUltSexFemale;
		private System.Windows.Forms.RadioButton RadioUltSexMale;
		private System.Windows.Forms.Label LabelUltSex;
		private System.Windows.Forms.TextBox TextUltAge;
		private System.Windows.Forms.Label LabelUltAge;
		private System.Windows.Forms.CheckBox CheckUltDOB;
		private Library.CtrlDate DateUltDOB;
		private System.Windows.Forms.Label LabelUltDOB;
		private System.Windows.Forms.TextBox TextUltNameLast;
		private System.Windows.Forms.TextBox TextUltNameMiddle;
		private System.Windows.Forms.TextBox TextUltNameFirst;
		private System.Windows.Forms.Label LabelUltName;
		private System.Windows.Forms.Label LabelUltNameLast;
		private System.Windows.Forms.Label LabelUltNameMiddle;
		private System.Windows.Forms.Label LabelUltNameFirst;
		private System.Windows.Forms.TextBox TextGrowth;
		private System.Windows.Forms.TextBox TextDisburse;
		internal System.Windows.Forms.Button PushHelp;
		internal System.Windows.Forms.Button PushCancel;
		internal System.Windows.Forms.Button PushOK;

		private string IName;
		public InitFile Init;
		private Sizer TheSizer;
        private float GrowRate;

        public CallbackShowHelpFile ShowHelpFile;

        private System.ComponentModel.Container components = null;

// constructor /////////////////////////////////////////////////////////////////

		public FormUltimate(float grow_rate)
		{
			// Runs first so the date limits set below override the picker's designer values.
			InitializeComponent();

			IName = "FormUltimate.Init";
			Init = new InitFile();
			TheSizer = new Sizer(this);
            GrowRate = grow_rate;

			// MaxDate of today keeps future birthdates out, so ResolveAge never yields a negative
			// age.
			DateUltDOB.MinDate = new DateTime(1900, 1, 1);
			DateUltDOB.MaxDate = DateTime.Today;

			DateUltDOB.Value = DateTime.Today;
		}

// public properties ///////////////////////////////////////////////////////////

		public Packet Data
		{
			get 
			{
				// A new Packet is built on every read, so later edits in the form do not change a
				// Packet already returned.
				Packet pkt = new Packet();

				string name_first = TextUltNameFirst.Text.Trim();
				string name_middle = TextUltNameMiddle.Text.Trim();
				string name_last = TextUltNameLast.Text.Trim();
				string name_full = PersonName.NameFull(name_first, name_middle, name_last);
				string name_reverse = PersonName.NameFullReverse(name_first, name_middle, name_last);

				pkt["NameFirst"]   = name_first;
				pkt["NameMiddle"]  = name_middle;
				pkt["NameLast"]    = name_last;
				pkt["Name"]        = name_full;
				pkt["NameReverse"] = name_reverse;

				// DOB is written only when the checkbox is ticked, and the setter uses its
				// presence to choose the mode.
				if(CheckUltDOB.Checked == true)
				{
					pkt["DOB"]     = DateUltDOB.Value;
				}

				// Age is always written; in birthdate mode it holds the value ResolveAge placed in
				// the box.
				pkt["Age"]         = TextForm.GetInt32(TextUltAge.Text);

				if(RadioUltSexMale.Checked == true)
				{
					// 0 means male; any other state, including neither button checked, is stored
					// as 1.
					pkt["Sex"] = 0;
				}
				else
				{
					pkt["Sex"] = 1;
				}

				pkt["Growth"]   = TextForm.GetDecimal(TextGrowth.Text);
				pkt["Disburse"] = TextForm.GetDecimal(TextDisburse.Text);

				return pkt;
			}
			set
			{
				// In birthdate mode the age box is not filled here, because ResolveDOB below calls
				// ResolveAge to compute it from the date.
				Packet pkt = value;

				TextUltNameFirst.Text  = pkt.GetString("NameFirst");
				TextUltNameMiddle.Text = pkt.GetString("NameMiddle");
				TextUltNameLast.Text   = pkt.GetString("NameLast");

				if(pkt.TestValue("DOB"))
				{
					DateUltDOB.Value = pkt.GetDateTime("DOB");
					CheckUltDOB.Checked = true;
				}
				else
				{
					// Only the upper bound is capped, so an incoming age of 120 shows as 99.
					int ageultimate = Math.Min(99, pkt.GetInt32("Age") );
					TextUltAge.Text = TextForm.SetInteger(ageultimate);

					DateUltDOB.Value = DateTime.Today;
					CheckUltDOB.Checked = false;
				}

				// Needed because assigning Checked its current value raises no CheckedChanged, so
				// the enabled states and age would otherwise stay out of sync.
				ResolveDOB();

				if(pkt.GetInt32("Sex") == 0)
				{
					RadioUltSexMale.Checked = true;
				}
				else
				{
					RadioUltSexFemale.Checked = true;
				}

				// Growth is held to 0 through 8 and Disburse below to 0 through 100, both shown
				// with two decimals, matching the Leave handlers.
				TextGrowth.Text = TextForm.SetPercent(
					Math.Max((decimal) 0.00, 
					Math.Min((decimal) 8.00, 
					pkt.GetDecimal("Growth"))), 2);

				TextDisburse.Text = TextForm.SetPercent(
					Math.Max((decimal) 0.00, 
					Math.Min((decimal) 100.00, 
					pkt.GetDecimal("Disburse"))), 2);
			}
		}

// component designer generated code ///////////////////////////////////////////

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.RadioUltSexFemale = new System.Windows.Forms.RadioButton();
			this.RadioUltSexMale = new System.Windows.Forms.RadioButton();
			this.LabelUltSex = new System.Windows.Forms.Label();
			this.TextUltAge = new System.Windows.Forms.TextBox();
			this.LabelUltAge = new System.Windows.Forms.Label();
			this.CheckUltDOB = new System.Windows.Forms.CheckBox();
			this.DateUltDOB = new Library.CtrlDate();
			this.LabelUltDOB = new System.Windows.Forms.Label();
			this.TextUltNameLast = new System.Windows.Forms.TextBox();
			this.TextUltNameMiddle = new System.Windows.Forms.TextBox();
			this.TextUltNameFirst = new System.Windows.Forms.TextBox();
			this.LabelUltName = new System.Windows.Forms.Label();
			this.LabelUltNameLast = new System.Windows.Forms.Label();
			this.LabelUltNameMiddle = new System.Windows.Forms.Label();
			this.LabelUltNameFirst = new System.Windows.Forms.Label();
			this.LabelDisburse = new System.Windows.Forms.Label();
			this.LabelGrowth = new System.Windows.Forms.Label();
			this.TextGrowth = new System.Windows.Forms.TextBox();
			this.TextDisburse = new System.Windows.Forms.TextBox();
			this.PushHelp = new System.Windows.Forms.Button();
			this.PushCancel = new System.Windows.Forms.Button();
			this.PushOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// RadioUltSexFemale
			// 
			this.RadioUltSexFemale.Location = new System.Drawing.Point(72, 88);
			this.RadioUltSexFemale.Name = "RadioUltSexFemale";
			this.RadioUltSexFemale.Size = new System.Drawing.Size(60, 16);
			this.RadioUltSexFemale.TabIndex = 14;
			this.RadioUltSexFemale.Text = "Female";
			// 
			// RadioUltSexMale
			// 
			this.RadioUltSexMale.Location = new System.Drawing.Point(72, 72);
			this.RadioUltSexMale.Name = "RadioUltSexMale";
			this.RadioUltSexMale.Size = new System.Drawing.Size(60, 16);
			this.RadioUltSexMale.TabIndex = 13;
			this.RadioUltSexMale.Text = "Male";
			// 
			// LabelUltSex
			// 
			this.LabelUltSex.Location = new System.Drawing.Point(8, 80);
			this.LabelUltSex.Name = "LabelUltSex";
			this.LabelUltSex.Size = new System.Drawing.Size(52, 16);
			this.LabelUltSex.TabIndex = 12;
			this.LabelUltSex.Text = "Sex";
			// 
			// TextUltAge
			// 
			this.TextUltAge.Location = new System.Drawing.Point(212, 48);
			this.TextUltAge.MaxLength = 3;
			this.TextUltAge.Name = "TextUltAge";
			this.TextUltAge.Size = new System.Drawing.Size(24, 20);
			this.TextUltAge.TabIndex = 11;
			this.TextUltAge.Text = "";
			this.TextUltAge.Leave += new System.EventHandler(this.TextUltAge_Leave);
			// 
			// LabelUltAge
			// 
			this.LabelUltAge.Location = new System.Drawing.Point(180, 52);
			this.LabelUltAge.Name = "LabelUltAge";
			this.LabelUltAge.Size = new System.Drawing.Size(28, 16);
			this.LabelUltAge.TabIndex = 10;
			this.LabelUltAge.Text = "Age";
			// 
			// CheckUltDOB
			// 
			this.CheckUltDOB.Location = new System.Drawing.Point(64, 52);
			this.CheckUltDOB.Name = "CheckUltDOB";
			this.CheckUltDOB.Size = new System.Drawing.Size(16, 16);
			this.CheckUltDOB.TabIndex = 8;
			this.CheckUltDOB.CheckedChanged += new System.EventHandler(this.CheckUltDOB_CheckedChanged);
			// 
			// DateUltDOB
			// 
			this.DateUltDOB.CustomFormat = "MM/dd/yyyy";
			this.DateUltDOB.Location = new System.Drawing.Point(84, 48);
			this.DateUltDOB.MaxDate = new System.DateTime(2007, 5, 16, 0, 0, 0, 0);
			this.DateUltDOB.MinDate = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
			this.DateUltDOB.Name = "DateUltDOB";
			this.DateUltDOB.Size = new System.Drawing.Size(88, 21);
			this.DateUltDOB.TabIndex = 9;
			this.DateUltDOB.TabStop = false;
			this.DateUltDOB.Value = new System.DateTime(2004, 1, 1, 0, 0, 0, 0);
			this.DateUltDOB.Leave += new System.EventHandler(this.DateUltDOB_Leave);
			// 
			// LabelUltDOB
			// 
			this.LabelUltDOB.Location = new System.Drawing.Point(8, 52);
			this.LabelUltDOB.Name = "LabelUltDOB";
			this.LabelUltDOB.Size = new System.Drawing.Size(52, 16);
			this.LabelUltDOB.TabIndex = 7;
			this.LabelUltDOB.Text = "Birthdate";
			// 
			// TextUltNameLast
			// 
			this.TextUltNameLast.Location = new System.Drawing.Point(288, 24);
			this.TextUltNameLast.Name = "TextUltNameLast";
			this.TextUltNameLast.Size = new System.Drawing.Size(108, 20);
			this.TextUltNameLast.TabIndex = 6;
			this.TextUltNameLast.Text = "";
			// 
			// TextUltNameMiddle
			// 
			this.TextUltNameMiddle.Location = new System.Drawing.Point(176, 24);
			this.TextUltNameMiddle.Name = "TextUltNameMiddle";
			this.TextUltNameMiddle.Size = new System.Drawing.Size(108, 20);
			this.TextUltNameMiddle.TabIndex = 5;
			this.TextUltNameMiddle.Text = "";
			// 
			// TextUltNameFirst
			// 
			this.TextUltNameFirst.Location = new System.Drawing.Point(64, 24);
			this.TextUltNameFirst.Name = "TextUltNameFirst";
			this.TextUltNameFirst.Size = new System.Drawing.Size(108, 20);
			this.TextUltNameFirst.TabIndex = 4;
			this.TextUltNameFirst.Text = "";
			// 
			// LabelUltName
			// 
			this.LabelUltName.Location = new System.Drawing.Point(8, 28);
			this.LabelUltName.Name = "LabelUltName";
			this.LabelUltName.Size = new System.Drawing.Size(52, 16);
			this.LabelUltName.TabIndex = 3;
			this.LabelUltName.Text = "Name";
			// 
			// LabelUltNameLast
			// 
			this.LabelUltNameLast.Location = new System.Drawing.Point(292, 8);
			this.LabelUltNameLast.Name = "LabelUltNameLast";
			this.LabelUltNameLast.Size = new System.Drawing.Size(44, 16);
			this.LabelUltNameLast.TabIndex = 2;
			this.LabelUltNameLast.Text = "Last";
			// 
			// LabelUltNameMiddle
			// 
			this.LabelUltNameMiddle.Location = new System.Drawing.Point(180, 8);
			this.LabelUltNameMiddle.Name = "LabelUltNameMiddle";
			this.LabelUltNameMiddle.Size = new System.Drawing.Size(44, 16);
			this.LabelUltNameMiddle.TabIndex = 1;
			this.LabelUltNameMiddle.Text = "Middle";
			// 
			// LabelUltNameFirst
			// 
			this.LabelUltNameFirst.Location = new System.Drawing.Point(68, 8);
			this.LabelUltNameFirst.Name = "LabelUltNameFirst";
			this.LabelUltNameFirst.Size = new System.Drawing.Size(44, 16);
			this.LabelUltNameFirst.TabIndex = 0;
			this.LabelUltNameFirst.Text = "First";
			// 
			// LabelDisburse
			// 
			this.LabelDisburse.Location = new System.Drawing.Point(8, 144);
			this.LabelDisburse.Name = "LabelDisburse";
			this.LabelDisburse.Size = new System.Drawing.Size(144, 16);
			this.LabelDisburse.TabIndex = 17;
			this.LabelDisburse.Text = "Disbursal Percentage";
			// 
			// LabelGrowth
			// 
			this.LabelGrowth.Location = new System.Drawing.Point(8, 116);
			this.LabelGrowth.Name = "LabelGrowth";
			this.LabelGrowth.Size = new System.Drawing.Size(144, 16);
			this.LabelGrowth.TabIndex = 15;
			this.LabelGrowth.Text = "Hypothetical Rate of Return";
			// 
			// TextGrowth
			// 
			this.TextGrowth.Location = new System.Drawing.Point(152, 112);
			this.TextGrowth.Name = "TextGrowth";
			this.TextGrowth.Size = new System.Drawing.Size(48, 20);
			this.TextGrowth.TabIndex = 16;
			this.TextGrowth.Text = "";
			this.TextGrowth.Leave += new System.EventHandler(this.TextGrowth_Leave);
			this.TextGrowth.Enter += new System.EventHandler(this.TextGrowth_Enter);
			// 
			// TextDisburse
			// 
			this.TextDisburse.Location = new System.Drawing.Point(152, 140);
			this.TextDisburse.Name = "TextDisburse";
			this.TextDisburse.Size = new System.Drawing.Size(48, 20);
			this.TextDisburse.TabIndex = 18;
			this.TextDisburse.Text = "";
			this.TextDisburse.Leave += new System.EventHandler(this.TextDisburse_Leave);
			this.TextDisburse.Enter += new System.EventHandler(this.TextDisburse_Enter);
			// 
			// PushHelp
			// 
			this.PushHelp.Location = new System.Drawing.Point(240, 168);
			this.PushHelp.Name = "PushHelp";
			this.PushHelp.Size = new System.Drawing.Size(64, 24);
			this.PushHelp.TabIndex = 21;
			this.PushHelp.Text = "Help";
			this.PushHelp.Click += new System.EventHandler(this.PushHelp_Click);
			// 
			// PushCancel
			// 
			this.PushCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.PushCancel.Location = new System.Drawing.Point(172, 168);
			this.PushCancel.Name = "PushCancel";
			this.PushCancel.Size = new System.Drawing.Size(64, 24);
			this.PushCancel.TabIndex = 20;
			this.PushCancel.Text = "Cancel";
			// 
			// PushOK
			// 
			this.PushOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.PushOK.Location = new System.Drawing.Point(104, 168);
			this.PushOK.Name = "PushOK";
			this.PushOK.Size = new System.Drawing.Size(64, 24);
			this.PushOK.TabIndex = 19;
			this.PushOK.Text = "OK";
			// 
			// FormUltimate
			// 
			this.AcceptButton = this.PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.PushCancel;
			this.ClientSize = new System.Drawing.Size(404, 198);
			this.ControlBox = false;
			this.Controls.Add(this.PushHelp);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.Controls.Add(this.TextDisburse);
			this.Controls.Add(this.TextGrowth);
			this.Controls.Add(this.TextUltAge);
			this.Controls.Add(this.TextUltNameLast);
			this.Controls.Add(this.TextUltNameMiddle);
			this.Controls.Add(this.TextUltNameFirst);
			this.Controls.Add(this.LabelGrowth);
			this.Controls.Add(this.LabelDisburse);
			this.Controls.Add(this.RadioUltSexFemale);
			this.Controls.Add(this.RadioUltSexMale);
			this.Controls.Add(this.LabelUltSex);
			this.Controls.Add(this.LabelUltAge);
			this.Controls.Add(this.CheckUltDOB);
			this.Controls.Add(this.DateUltDOB);
			this.Controls.Add(this.LabelUltDOB);
			this.Controls.Add(this.LabelUltName);
			this.Controls.Add(this.LabelUltNameLast);
			this.Controls.Add(this.LabelUltNameMiddle);
			this.Controls.Add(this.LabelUltNameFirst);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormUltimate";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Ultimate Beneficiary";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormUltimate_Closing);
			this.Load += new System.EventHandler(this.FormUltimate_Load);
			this.ResumeLayout(false);

		}
		#endregion

// handlers ////////////////////////////////////////////////////////////////////

		private void FormUltimate_Load(object sender, System.EventArgs e)
		{
			TheSizer.Update(GrowRate);
			TheSizer.FormSize(GrowRate);
			
			Init.FileLoad(IName);
			Init.FormLoad(this);
		}

		private void FormUltimate_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Checks run only for OK, so Cancel closes without validation.
			if(DialogResult == DialogResult.OK)
			{
				// At least one name part must be non-blank; whitespace-only parts count as empty.
				if (TextUltNameFirst.Text.Trim().Length == 0
                    &&
                    TextUltNameMiddle.Text.Trim().Length == 0
                    &&
                    TextUltNameLast.Text.Trim().Length == 0
                    )
				{
					MessageBox.Show(this, "Enter the name", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					TextUltNameFirst.Focus();
					e.Cancel = true;
				}
                else if (TextForm.GetDecimal(TextDisburse.Text)== (decimal) 0.00)
                {
                    MessageBox.Show(this,"Enter the disbursal percentage","Error",MessageBoxButtons.OK,MessageBoxIcon.Warning);
                    TextDisburse.Focus();
                    e.Cancel = true;
                }
			}

			// Window settings are saved only when the close goes ahead.
			if(e.Cancel == false)
			{
				Init.FormSave(this);
				Init.FileSave(IName);
			}
		}

        private void PushHelp_Click(object sender, System.EventArgs e)
        {
            if(ShowHelpFile != null)
            {
                ShowHelpFile("Ultimate");
            }
        }

		private void CheckUltDOB_CheckedChanged(object sender, System.EventArgs e)
		{
			ResolveDOB();
		}

		private void DateUltDOB_Leave(object sender, System.EventArgs e)
		{
			ResolveAge();
		}

		private void TextUltAge_Leave(object sender, System.EventArgs e)
		{
			// Parses and rewrites the age so the box always shows the formatted form of the parsed
			// value.
			int age = TextForm.GetInt32(TextUltAge.Text);
			TextUltAge.Text = TextForm.SetInteger(age); 
		}

		private void TextGrowth_Enter(object sender, System.EventArgs e)
		{
			// Replaces the formatted percent with a plain invariant-culture number so the user
			// edits the bare value.
			TextGrowth.Text = TextForm.GetDecimal(TextGrowth.Text).ToString(CultureInfo.InvariantCulture);
		}

		private void TextGrowth_Leave(object sender, System.EventArgs e)
		{
			// Example: typing 12 is clamped to 8 and shown as a percent with two decimals.
			TextGrowth.Text = TextForm.SetPercent(
				Math.Max((decimal) 0.00, 
				Math.Min((decimal) 8.00, 
				TextForm.GetDecimal(TextGrowth.Text))), 2);
		}

		private void TextDisburse_Enter(object sender, System.EventArgs e)
		{
			TextDisburse.Text = TextForm.GetDecimal(TextDisburse.Text).ToString(CultureInfo.InvariantCulture);
		}

		private void TextDisburse_Leave(object sender, System.EventArgs e)
		{
			TextDisburse.Text = TextForm.SetPercent(
				Math.Max((decimal) 0.00, 
				Math.Min((decimal) 100.00, 
				TextForm.GetDecimal(TextDisburse.Text))), 2);
		}

// private methods /////////////////////////////////////////////////////////////

		private void ResolveDOB()
		{
			if(CheckUltDOB.Checked == true)
			{
				TextUltAge.Enabled = false;
				DateUltDOB.Enabled = true;
				DateUltDOB.CustomFormat = "MM/dd/yyyy";
				// Turning birthdate mode on recomputes the age at once from the current picker
				// value.
				ResolveAge();
			}
			else
			{
				// A blank format hides the stale date while the picker is disabled in age mode.
				DateUltDOB.CustomFormat = "          ";
				DateUltDOB.Enabled = false;
				TextUltAge.Enabled = true;
			}
		}

		private void ResolveAge()
		{
			DateTime dtnow = DateTime.Today;
			DateTime dtbirthdate = DateUltDOB.Value;
			// Starts from the year difference and subtracts one if this year's birthday has not
			// yet come.
			int diff = dtnow.Year - dtbirthdate.Year;

			// Example: a year difference of 30 with a birth month of 6 and a current month of 3
			// gives 29; with the same month, a birth day of 15 and today the 10th also gives 29.
			if ((dtnow.Month < dtbirthdate.Month) 
				||
				((dtnow.Month == dtbirthdate.Month) && (dtnow.Date.Day < dtbirthdate.Date.Day)) 
				) 
				diff--;

			TextUltAge.Text = TextForm.SetInteger( diff );
		}
	}
}
