/*
 * Builds a plain error window with a "Please call ..." line made from the contact name, phone and
 * mail, and the error text below it, one shortened line at a time. ExtractLine splits the text,
 * and ReplaceStr strips tabs, using EmbeddedTest to spot certain markup tags.
 */
namespace LaunchCritical
{
	using LaunchCritical.Properties;

	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for FormFatal.
	/// </summary>
	public class FormFatal : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label TextMain;
		private System.Windows.Forms.Label Error;
		private System.ComponentModel.Container components = null;
	
		public FormFatal(	string the_name,
								string the_phone,
								string the_mail,
								string the_program,
								string the_error	)
		{
			InitializeComponent();
			System.Drawing.Point	the_offset;
			string	s;
			string	s1;
			string	the_prev;
			string	the_line;

			// icon.

			Icon = (System.Drawing.Icon)Resources.GetObject("MyIcon");

			// text message.

			s      = TextMain.Text;
			s1     = string.Empty;
			s1 = the_name;
			s1 = s1.Length == 0 ? the_phone : s1 + ((the_phone.Length > 0) ? " (" + the_phone + ")" : string.Empty);
			// Example: name "N", phone "P" and an empty mail give "N (P)". With the name empty,
			// the phone starts the text and the mail is added in brackets.
			s1 = s1.Length == 0 ? the_mail  : s1 + ((the_mail.Length  > 0) ? " [" + the_mail  + "]" : string.Empty);

			if ( s1.Length > 0 )
			{
				// When nothing was added to the name, the text reads "Please call contact N.";
				// otherwise it reads "Please call contact the N (P).". With all three empty, only
				// "Please call " remains.
				s = s1.Equals(the_name) ? string.Concat(s,"contact ",s1,".") : string.Concat(s,"contact the ",s1,".");
			}

			TextMain.Text = s;

			TextMain.Visible = true;

			// text offset.

			the_offset = NetRuntimeSystem.GetOffsetSize();
			TextMain.Location = new System.Drawing.Point(TextMain.Location.X + the_offset.X,TextMain.Location.Y + the_offset.Y);
			// Error sits under TextMain: its designer Y of 32, plus the offset, TextMain's
			// 24-pixel height and a 4-pixel gap, gives 60 plus the offset Y.
			Error.Location    = new System.Drawing.Point(Error.Location.X    + the_offset.X,Error.Location.Y    + the_offset.Y + TextMain.Height + 4);

			// text error.

			the_prev = the_error.Length > 1000 ? the_error.Substring(0, 1000) + "[...]" : the_error;
			// The error is first cut to 1000 characters plus "[...]". Each line over 50 characters
			// then becomes its first 47 plus "...", exactly 50.
			for (;;)
			{
				the_line = ExtractLine(ref the_prev);
				if ( the_line == null )
				{
					break;
				}
				if ( the_line.Length > 50 )
				{
					the_line = the_line.Substring(0,47) + "...";
				}
				the_line = ReplaceStr(the_line, '\t', "");
				Error.Text = Error.Text + the_line + "\r\n";
			}

			Error.Visible = true;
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.TextMain = new System.Windows.Forms.Label();
			this.Error = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// TextMain
			// 
			this.TextMain.BackColor = System.Drawing.Color.Transparent;
			this.TextMain.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			this.TextMain.Location = new System.Drawing.Point(8, 8);
			this.TextMain.Name = "TextMain";
			this.TextMain.Size = new System.Drawing.Size(560, 24);
			this.TextMain.TabIndex = 0;
			this.TextMain.Text = "Please call ";
			this.TextMain.Visible = false;
			// 
			// Error
			// 
			this.Error.BackColor = System.Drawing.Color.Transparent;
			this.Error.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			this.Error.Location = new System.Drawing.Point(8, 32);
			this.Error.Name = "Error";
			this.Error.Size = new System.Drawing.Size(560, 180);
			this.Error.TabIndex = 1;
			this.Error.Visible = false;
			// 
			// FormFatal
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(578, 214);
			this.ControlBox = false;
			this.Controls.Add(this.Error);
			this.Controls.Add(this.TextMain);
			this.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Bold);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormFatal";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Runtime Program Error";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Returns true when test_string appears in text starting at pos, false when it would run
		/// past the end, and true for an empty test_string.
		/// </summary>
		bool	EmbeddedTest(string text, int pos, string test_string)
		{
			char tmp_1;
			char tmp_2;
			int  i;
			int  n;

			n = test_string.Length;
			if ( pos + n > text.Length )
			{
				return false;
			}
			for ( i = 0 ; i < n ; i++ )
			{
				tmp_1 = test_string[i];
				tmp_2 = text[pos + i];
				if ( tmp_1 != tmp_2 )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Splits only on CR LF and advances the_prev past each one. Example: "a", CR LF, CR LF,
		/// "b" yields "a", "", "b", then null, which ends the caller's loop; a trailing CR LF adds
		/// no empty line.
		/// </summary>
		string	ExtractLine(ref string the_prev)
		{
			string	the_next;
			int		i;

			i = the_prev.IndexOf("\r\n");
			if ( i >=0 )
			{
				the_next = the_prev.Substring(0, i);
				the_prev = the_prev.Substring(i + 2);
			}
			else
			{
				if ( the_prev.Length > 0 )
				{
					the_next = the_prev;
					the_prev = string.Empty;
				}
				else
				{
					the_next = null;
				}
			}
			return the_next;
		}

		/// <summary>
		/// Copies text, dropping every tmp character, trimming spaces and tabs just before it, and
		/// inserting repl when that is not empty. Example: "ab " then a tab then "c", with tmp a
		/// tab and repl empty, gives "abc".
		/// </summary>
		string	ReplaceStr(string text, char tmp, string repl)
		{
			char extra, escape;
			int  i;
			int  j;
			int  n;
			bool test;
			string str;

			str = string.Empty;

			extra  = (char)0;
			escape = (char)0;
			n = text.Length;

			for ( i = 0 ; i < n ; i++ )
			{
				if ( extra == (char)0 )
				{
					test = true;
					// Outside double quotes, only the listed FONT and PARA tags start a skip;
					// inside quotes, any '<' or '&' does. Characters after the start, up to and
					// including the closing '>' or ';', are dropped.
					if ( escape == (char)0 )
					{
						test = false;
						test = test ? true : EmbeddedTest(text, i, "<FONT COLOR=\"" ) == true;
						test = test ? true : EmbeddedTest(text, i, "</FONT>"        ) == true;
						test = test ? true : EmbeddedTest(text, i, "<FONT NAME=\"" ) == true;
						test = test ? true : EmbeddedTest(text, i, "<PARA>"        ) == true;
						test = test ? true : EmbeddedTest(text, i, "<PARA "        ) == true;
						test = test ? true : EmbeddedTest(text, i, "</PARA>"       ) == true;
					}
					if ( test && (text[i] == '&' || text[i] == '<') )
					{
						extra = text[i];
					}
					if ( text[i] == '\"' )
					{
						if ( escape== (char)0 )
						{
							escape = text[i];
						} 
						else if ( text[i] == escape )
						{
							escape = (char)0;
						}
					}
					if ( EmbeddedTest(text, i, tmp.ToString()) == true )
					{
						j = str.Length - 1;
						while ( j >= 0 && (str[j] == ' ' || str[j] == '\t') )
						{
							j--;
						}
						str = str.Substring(0,j + 1);
						if ( repl.Length > 0 )
						{
							str = str + repl;
						}
					}
					else
					{
						str = str + text[i];
					}
				}
				else if ( extra == '&' )
				{
					if ( text[i] == ';' )
					{
						extra = (char)0;
					}
				}
				else if ( extra == '<' )
				{
					if ( text[i] == '>' )
					{
						extra = (char)0;
					}
				}
			}
			return str;
		}
	}
}
