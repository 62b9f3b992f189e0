/*
 * Turns an error message into a dialog and a suggested next action. Message looks in the text for
 * fixed groups of words that match the messages built by Credential.Register and CredRecord, then
 * shows the matching dialog. It returns Ignore unless the user presses OK on a repairable case.
 * The three Disabled strings let a caller replace the text shown when the software is disabled.
 */
using System;
using System.Windows.Forms;
using Library;

namespace Library
{

public class CredRegErr
{
	public string DisabledHead;
	public string DisabledBody;
	public string DisabledCode;

	public CredRegErr()
	{
		DisabledHead = System.String.Empty;
		DisabledBody = System.String.Empty;
		DisabledCode = System.String.Empty;
	}

	public CredRegErr(string DisabledHead, string DisabledBody, string DisabledCode)
	{
		this.DisabledHead = DisabledHead;
		this.DisabledBody = DisabledBody;
		this.DisabledCode = DisabledCode;
	}

	public CredRegErrFix Message(Form Parent, string m)
	{
		CredRegErrFix fix;

		fix = CredRegErrFix.Ignore;
		// Every check is case-sensitive. "The credential record could not be loaded {...}" lands
		// here, but a message with only the capitalised "Credential" does not.
		if ((m.IndexOf("credential") != -1) && (m.IndexOf("not") != -1) && (m.IndexOf("loaded") != -1))
		{
			// A blank stored GUID leads to Unregister; any other load failure leads to Update.
			if (m.IndexOf("Invalid identification") != -1)
			{
				string	tmp_label1;
				string	tmp_label2;

				tmp_label1 = "Error";
				tmp_label2 = "Your activation record has been damaged." + "\r\n\r\n" + "Click OK to reactivate or Cancel to exit.";
				if (MessageBox.Show(Parent, tmp_label2, tmp_label1, MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
				{
					fix = CredRegErrFix.Unregister;
				}
			}
			else
			{
				string	tmp_label1;
				string	tmp_label2;

				tmp_label1 = "Error";
				tmp_label2 = "Your activation record has been damaged." + "\r\n\r\n" + "Click OK to repair it using internet update" + "\r\n" + "or Cancel to exit.";
				if (MessageBox.Show(Parent, tmp_label2, tmp_label1, MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
				{
					fix = CredRegErrFix.Update;
				}
			}
		}
		else if ((m.IndexOf("software") != -1) && (m.IndexOf("not") != -1) && (m.IndexOf("activated") != -1))
		{
			string	tmp_label1;
			string	tmp_label2;

			tmp_label1 = "Error";
			tmp_label2 = "Software activation could not be completed.  Try again, and if the problem persists, contact your provider.";

			FormCredErrMessage	fcem;

			fcem = new FormCredErrMessage(tmp_label1, tmp_label2, m);
			fcem.ShowDialog(Parent);
		}
		else if ((m.IndexOf("software") != -1) && (m.IndexOf("not") != -1) && (m.IndexOf("validated") != -1))
		{
			// Matches the "Credential ... not active" text that Register nests inside its
			// validation failure, that is, a record that is disabled or past its disable date.
			if ((m.IndexOf("Credential") != -1) && (m.IndexOf("not active") != -1))
			{
				string	tmp_label1;
				string	tmp_label2;

				tmp_label1 = "Error";
				tmp_label2 = "Your software has been disabled." + "\r\n\r\n" + "Please contact your provider.";
				if (this.DisabledHead.Length > 0)
				{
					tmp_label1 = this.DisabledHead;
				}
				if (this.DisabledBody.Length > 0)
				{
					tmp_label2 = this.DisabledBody;
				}
				if (this.DisabledCode.Length > 0)
				{
					// When DisabledCode is set, it is appended to either the default body or the
					// custom one.
					tmp_label2 = tmp_label2 + "\r\n\r\n" + "Activation Code:  " + this.DisabledCode;
				}
				MessageBox.Show(Parent, tmp_label2, tmp_label1, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			else
			{
				string	tmp_label1;
				string	tmp_label2;

				tmp_label1 = "Error";
				tmp_label2 = "Software activation could not be validated.  Try again, and if the problem persists, contact your provider.";

				FormCredErrMessage	fcem;

				fcem = new FormCredErrMessage(tmp_label1, tmp_label2, m);
				fcem.ShowDialog(Parent);
			}
		}
		else
		{
			// Messages that fit no group, such as a failed record update, are rethrown wrapped
			// instead of shown.
			throw new System.Exception("Credential.Register failure {" + m + "}");
		}
		return fix;
	}
};

}; // namespace Library
