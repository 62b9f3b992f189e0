// Stand-in for the CDO interop assembly (Collaboration Data Objects for Windows 2000, cdosys.dll,
// a COM library that is not on this machine): the message and configuration members that SMTP
// calls. The message is sent through System.Net.Mail, with the server, port, account and
// addresses that the configuration fields name, as CDO sends with cdoSendUsingPort.
using System;
using System.Collections;
using System.Net;
using System.Net.Mail;

namespace CDO
{
	public enum CdoSendUsing
	{
		cdoSendUsingPickup = 1,
		cdoSendUsingPort = 2
	}

	public enum CdoProtocolsAuthentication
	{
		cdoAnonymous = 0,
		cdoBasic = 1
	}

	public interface Configuration
	{
		ADODB.Fields Fields { get; }
	}

	public class ConfigurationClass : Configuration
	{
		private ADODB.Fields fields = new ADODB.Fields();

		public ADODB.Fields Fields
		{
			get { return fields; }
		}
	}

	public class MessageClass
	{
		public string To = string.Empty;
		public string From = string.Empty;
		public string Subject = string.Empty;
		public string HTMLBody = string.Empty;
		public string ReplyTo = string.Empty;
		public Configuration Configuration;

		private ArrayList attachments = new ArrayList();

		// The attachment is a file; user name and password are for a web address, not used here.
		public void AddAttachment(string URL, string UserName, string Password)
		{
			attachments.Add(URL);
		}

		public void Send()
		{
			if (Configuration == null)
				throw new Exception("CDO.Message - No configuration");
			ADODB.Fields f = Configuration.Fields;
			string schema = "http://schemas.microsoft.com/cdo/configuration/";
			object using_ = f.Committed(schema + "sendusing");
			if (using_ == null || Convert.ToInt32(using_) != (int)CdoSendUsing.cdoSendUsingPort)
				throw new Exception("CDO.Message - Only sending to an SMTP port is supported");
			string server = Text(f.Committed(schema + "smtpserver"));
			int port = Convert.ToInt32(f.Committed(schema + "smtpserverport") ?? 0);
			if (port == 0)
				port = 25;
			string user = Text(f.Committed(schema + "sendusername"));
			if (user.Length == 0)
				user = Text(f.Committed(schema + "smtpaccountname"));
			string password = Text(f.Committed(schema + "sendpassword"));
			object auth = f.Committed(schema + "smtpauthenticate");
			bool basic = auth != null && Convert.ToInt32(auth) == (int)CdoProtocolsAuthentication.cdoBasic;
			object ssl = f.Committed(schema + "smtpusessl");
			string from = From;
			if (from.Length == 0)
				from = Text(f.Committed(schema + "sendemailaddress"));

			MailMessage m = new MailMessage();
			m.From = new MailAddress(from);
			// CDO takes several addresses separated by commas or semicolons.
			foreach (string a in To.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
				m.To.Add(a.Trim());
			if (ReplyTo.Length > 0)
				m.ReplyToList.Add(ReplyTo);
			m.Subject = Subject;
			m.Body = HTMLBody;
			m.IsBodyHtml = true;
			foreach (string a in attachments)
				m.Attachments.Add(new Attachment(a));

			SmtpClient c = new SmtpClient(server, port);
			c.DeliveryMethod = SmtpDeliveryMethod.Network;
			c.EnableSsl = ssl != null && Convert.ToBoolean(ssl);
			if (basic && user.Length > 0)
				c.Credentials = new NetworkCredential(user, password);
			try
			{
				c.Send(m);
			}
			finally
			{
				m.Dispose();
			}
		}

		private static string Text(object o)
		{
			return o == null ? string.Empty : o.ToString();
		}
	}
}
