/*
 * Shows a dialog for an internet update failure and tells the caller whether to unregister.
 * Message tests the failure text for fixed substrings in order, and the first match picks the
 * dialog. Only the reactivation prompt can return Unregister; every other path returns Ignore.
 */
using System;
using System.Windows.Forms;

namespace Library
{
	public class AppUpdateErr
	{
		/// <summary>
		/// These three fields change only the "not active" dialog, and an empty value keeps the
		/// built-in text.
		/// </summary>
		public string DisabledHead;
		public string DisabledBody;
		public string DisabledCode;

		public AppUpdateErr()
		{
			DisabledHead = string.Empty;
			DisabledBody = string.Empty;
			DisabledCode = string.Empty;
		}

		/// <summary>
		/// Values must not be null, because Message reads their Length.
		/// </summary>
		public AppUpdateErr(string DisabledHead, string DisabledBody, string DisabledCode)
		{
			this.DisabledHead = DisabledHead;
			this.DisabledBody = DisabledBody;
			this.DisabledCode = DisabledCode;
		}

		/// <summary>
		/// m must not be null. The IndexOf checks are case-sensitive, so "credential required"
		/// falls through to the generic dialog.
		/// </summary>
		public AppUpdateErrFix Message(Form Parent, string m)
		{
			AppUpdateErrFix err = AppUpdateErrFix.Ignore;

			// Order matters: "Credential required, not found" matches this branch, not the
			// reactivation one.
			if (m.IndexOf("Credential") != -1 &&
				m.IndexOf("required") != -1)
			{
				string head = "Error";
				string body = "This software requires activation.\r\n\r\nPlease uninstall it, then contact\r\nyour provider for a new version.";

				MessageBox.Show(Parent,
					body,
					head,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
			else if (m.IndexOf("Credential") != -1 &&
				m.IndexOf("not found") != -1)
			{
				string head = "Error";
				string body = "Your activation was not recognized by the server.\r\n\r\nClick OK to reactivate or Cancel to exit.";

				if (MessageBox.Show(Parent,
					body,
					head,
					MessageBoxButtons.OKCancel,
					MessageBoxIcon.Error) == DialogResult.OK)
				{
					// Cancel or closing the dialog leaves Ignore.
					err = AppUpdateErrFix.Unregister;
				}
			}
			else if (m.IndexOf("Credential") != -1 &&
				m.IndexOf("not active") != -1)
			{
				string head = "Error";
				string body = "Your software has been disabled.\r\n\r\nPlease contact your provider.";

				if (DisabledHead.Length > 0)
				{
					head = DisabledHead;
				}

				if (DisabledBody.Length > 0)
				{
					body = DisabledBody;
				}

				// The code is appended to the custom body or the default body alike.
				if (DisabledCode.Length > 0)
				{
					body += "\r\n\r\nActivation Code:  " + DisabledCode;
				}

				MessageBox.Show(Parent,
					body,
					head,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
			else if (m.IndexOf("Package") != -1 &&
				m.IndexOf("not found") != -1)
			{
				string head = "Error";
				string body = "This software has been retired.\r\n\r\nPlease uninstall it, then contact\r\nyour provider for a new version.";

				MessageBox.Show(Parent,
					body,
					head,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
			else
			{
				string head = "Error";
				string body = "The internet update could not be completed.  Try again, and if the problem persists, contact your provider.";

				// Unmatched text is shown as-is alongside the generic explanation.
				FormUpdateErrMessage dlg = new FormUpdateErrMessage(head, body, m);

				dlg.ShowDialog(Parent);
			}

			return err;
		}
	}
}
