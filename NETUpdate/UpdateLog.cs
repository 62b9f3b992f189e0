using System;
using System.IO;
using System.Text;
using System.Xml;

namespace NETUpdate
{
	/// <summary>
	/// NETUpdate.XML in the program's folder: how this update was started (Parameter: the five
	/// arguments, tab-separated, in Base64) and whether it was fully successful (ErrorLog: files
	/// that could not be replaced or deleted; ErrorFatal: the update stopped). The launcher reads
	/// it at start and offers to try again when either error is there.
	/// </summary>
	public class UpdateLog
	{
		public static void Write(string buildpath, FormMain update, string errorlog, string errorfatal)
		{
			try
			{
				string param = update.Timeout.ToString() + "\t" + update.URL + "\t" + update.TheGate + "\t" + update.TheKey + "\t" + update.BuildName;
				XmlDocument xmldoc = new XmlDocument();
				XmlElement root = xmldoc.CreateElement("NETUpdate");
				xmldoc.AppendChild(root);
				root.AppendChild(xmldoc.CreateElement("Parameter")).InnerText = Convert.ToBase64String(new UTF8Encoding().GetBytes(param));
				if(errorlog != null && errorlog.Length > 0)
				{
					root.AppendChild(xmldoc.CreateElement("ErrorLog")).InnerText = errorlog;
				}
				if(errorfatal != null && errorfatal.Length > 0)
				{
					root.AppendChild(xmldoc.CreateElement("ErrorFatal")).InnerText = errorfatal;
				}
				byte [] data = new UTF8Encoding(false).GetBytes(xmldoc.OuterXml);
				FileStream F1 = new FileStream(buildpath + "NETUpdate.XML", FileMode.Create, FileAccess.Write);
				F1.Write(data, 0, data.Length);
				F1.Close();
			}
			catch
			{
			}
		}
	}
}
