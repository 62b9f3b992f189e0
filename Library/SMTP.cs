/*
 * Sends one HTML email through CDO's COM message and configuration objects, using the server,
 * port, credentials and sender address held in public fields. Each Send call builds a fresh
 * message and configuration from those fields, so they can be changed between sends.
 */
using System;
using CDO;
using ADODB;
using System.Collections;

namespace Library
{
	public class SMTP
	{
		public string the_server;
		public Int32 the_port;
		public string the_user;
		public string the_password;

		public string address_from;

		/// <summary>
		/// Leaves every setting empty or zero, so the fields must be assigned before Send.
		/// </summary>
		public SMTP()
		{
			the_server		= string.Empty;
			the_port		= 0;
			the_user		= string.Empty;
			the_password	= string.Empty;
			address_from	= string.Empty;
		}

		public SMTP(string the_server, Int32 the_port, string the_user, string the_password, string address_from)
		{
			this.the_server	    = the_server;
			this.the_port		= the_port;
			this.the_user		= the_user;
			this.the_password	= the_password;
			this.address_from	= address_from;
		}

		/// <summary>
		/// attachments and address_reply must not be null; an empty reply address leaves ReplyTo
		/// unset.
		/// </summary>
		public void Send(string address_to, string the_subject, string the_body, ArrayList attachments, string address_reply)
		{
			MessageClass		oMSG = new MessageClass();
			ConfigurationClass	oCFG = new ConfigurationClass();

			oMSG.To			= address_to;
			oMSG.From		= address_from;
			oMSG.Subject	= the_subject;
			oMSG.HTMLBody	= the_body;
			if (address_reply.Length > 0) oMSG.ReplyTo	= address_reply;

			for(Int32 i = 0, n=attachments.Count; i< n; i++)
			{
				// Each entry's ToString text is passed to AddAttachment.
				oMSG.AddAttachment(attachments[i].ToString(), string.Empty, string.Empty);
			}

			oCFG.Fields[@"http://schemas.microsoft.com/cdo/configuration/smtpserver"].Value			= the_server;
			oCFG.Fields[@"http://schemas.microsoft.com/cdo/configuration/smtpserverport"].Value		= the_port;
			oCFG.Fields[@"http://schemas.microsoft.com/cdo/configuration/sendusing"].Value			= CdoSendUsing.cdoSendUsingPort;
			oCFG.Fields[@"http://schemas.microsoft.com/cdo/configuration/smtpaccountname"].Value	= the_user;
			// Basic authentication is requested even when the_user is empty.
			oCFG.Fields[@"http://schemas.microsoft.com/cdo/configuration/smtpauthenticate"].Value	= CdoProtocolsAuthentication.cdoBasic;
			// SSL is switched on only when a user name is set, so an empty user gives false.
			oCFG.Fields[@"http://schemas.microsoft.com/cdo/configuration/smtpusessl"].Value			= the_user.Length > 0;
			oCFG.Fields[@"http://schemas.microsoft.com/cdo/configuration/sendemailaddress"].Value	= address_from;
			oCFG.Fields[@"http://schemas.microsoft.com/cdo/configuration/sendusername"].Value		= the_user;
			oCFG.Fields[@"http://schemas.microsoft.com/cdo/configuration/sendpassword"].Value		= the_password;

			// Commits the field values so the configuration applies them.
			oCFG.Fields.Update();

			// Set the IMessage.Configuration property
			oMSG.Configuration = (Configuration)oCFG;
			oMSG.Send();
		}
	}
}
