using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace Library
{
	/// <summary>
	/// Loads an external module "a_name.DLL" from a_dir and runs its class "a_name.a_name", which
	/// must derive from Library.External, on the data bank; or has the service run it.
	/// </summary>
#if LIBEXTERNAL
	// The copy in LibExternal.DLL, which NETUpdate loads by file name and calls by reflection,
	// stays internal: what references Library sees only Library's own.
	internal class ExternalLoad
#else
	public class ExternalLoad
#endif
	{
		public ExternalLoad()
		{
		}

		public static void Invoke(string a_dir, string a_name, Packet DataBank, string Action)
		{
			string the_error = string.Empty;
			string the_dll = a_dir + a_name + ".DLL";
			string the_class = a_name + "." + a_name;

			AssemblyResolve the_resolve = new AssemblyResolve(a_dir);
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(the_resolve.EventHandler);

			try
			{
				Assembly the_assembly = AssemblyUtility.Get(the_dll);
				Type the_type = the_assembly.GetType(the_class);

				if (the_type == null)
				{
					the_error = "Cannot find class \"" + a_name + "\" in file \"" + the_dll + "\"";
				}
				else if (the_type.BaseType.FullName != "Library.External")
				{
					the_error = "Class \"" + a_name + "\" was not derived from Library.External";
				}
				else
				{
					FieldInfo the_VNum = the_type.GetField("VNum");
					FieldInfo the_Comment = the_type.GetField("Comment");
					FieldInfo the_RPath = the_type.GetField("RPath");
					MethodInfo the_method = the_type.GetMethod("DoModule");

					try
					{
						object the_object = Activator.CreateInstance(the_type);
						// The module reads its own resources under RPath, so it is pointed at the
						// folder it was loaded from.
						the_RPath.SetValue(the_object, a_dir);

						try
						{
							the_method.Invoke(the_object, new object[] { DataBank, Action });
						}
						catch (Exception the_exception)
						{
							the_error = "Error in class \"" + a_name + "\" (" +
								the_Comment.GetValue(the_object).ToString() + " Version " +
								the_VNum.GetValue(the_object).ToString() + ") {" +
								the_exception.GetBaseException().Message + "}";
						}
					}
					catch (Exception the_exception)
					{
						the_error = "Cannot make class \"" + a_name + "\" {" +
							the_exception.GetBaseException().Message + "}";
					}
				}
			}
			catch (Exception the_exception)
			{
				the_error = "Cannot load file \"" + the_dll + "\" {" + the_exception.Message + "}";
			}

			AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(the_resolve.EventHandler);

			if (the_error.Length > 0)
			{
				throw new Exception("ExternalLoad.Invoke - " + the_error);
			}
		}

		/// <summary>
		/// The form NETUpdate calls by reflection from LibExternal.DLL: the data bank comes as the
		/// markup of a packet's items, and goes back the same way with the module's changes.
		/// </summary>
		public static string Invoke(string a_dir, string a_name, string DataMarkup, string Action)
		{
			Packet the_bank = new Packet();
			the_bank.MarkupIn("<Packet>" + DataMarkup + "</Packet>", "Packet");
			Invoke(a_dir, a_name, the_bank, Action);
			return the_bank.MarkupOut(false);
		}

		public static void Service(Form Parent, ProxySetup proxy_setup,
									string the_url, int the_timeout, string the_gate, string the_key, string the_tool,
									Packet DataBank, string Action)
		{
			try
			{
				string Service = "Base";
				string Command = the_tool + " External " + Action;

				string the_in =
					"<Data>\r\n"
						+ "\t<Gate Data=\"" + the_gate + "\" />\r\n"
						+ "\t<Service Data=\"" + Service + "\" />\r\n"
						+ "\t<Command Data=\"" + Command + "\" />\r\n"
						+ "\t<Parameter>\r\n"
							+ "\t\t<Bank>\r\n"
								+ DataBank.MarkupOut(false)
							+ "\t\t</Bank>\r\n"
						+ "\t</Parameter>\r\n"
					+ "</Data>\r\n";
				the_in = MyXMLText.Collapse(the_in);

				string the_dg = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(the_in + the_key)));

				XmlDocument the_xml = new XmlDocument();
				ManagerObj the_manager = proxy_setup.GetManager();
				the_manager.Parent = Parent;
				the_manager.Url = the_url;
				the_manager.Timeout = the_timeout;
				the_xml.LoadXml(the_manager.Service(the_in, the_dg));

				if (the_xml["Data"]["Error"] != null)
				{
					throw new Exception(the_xml["Data"]["Error"].GetAttribute("Data"));
				}

				// The module's changes come back as the whole bank.
				DataBank.Reset();
				DataBank.MarkupIn(the_xml["Data"]["Bank"].OuterXml, "Bank");
			}
			catch (Exception the_exception)
			{
				throw new Exception("ExternalLoad.Service - " + the_exception.Message);
			}
		}
	}
}
