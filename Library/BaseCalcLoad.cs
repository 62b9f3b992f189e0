/*
 * Runs a calculation either locally or remotely. Invoke loads a plug-in assembly from a directory
 * and calls its DoCalc through reflection. Service sends the person and input packets as XML to a
 * service and loads the reply into the output packet. Invoke registers an assembly-resolve handler
 * for the directory before loading and removes it afterwards. It gathers any failure into one
 * message that is thrown only after the handler is gone. Service signs the request with a Base64
 * MD5 digest of the collapsed XML plus a key, and rethrows any error with its own prefix.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;

namespace Library {
	public class BaseCalcLoad {
		public static void Invoke(string a_dir, string a_name,
								Packet DataPerson, Packet DataIn, Packet DataOut, string Action) {

			string the_error = string.Empty;
			// a_dir is joined directly, so it needs a trailing separator; for example "C:\Calc\"
			// and "Tax" give "C:\Calc\Tax.DLL" and class "Tax.Tax".
			string the_dll = a_dir + a_name + ".DLL";
			string the_class = a_name + "." + a_name;

			AssemblyResolve the_resolve = new AssemblyResolve(a_dir);
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(the_resolve.EventHandler);

			try {
				Assembly the_assembly = AssemblyUtility.Get(the_dll);
				Type the_type = the_assembly.GetType(the_class);

				if (the_type == null) {
					the_error = "Cannot find class \"" + a_name + "\" in file \"" + the_dll + "\"";
				} else {

					// Only direct subclasses pass, so a class deriving from another BaseCalc
					// subclass is rejected.
					if (the_type.BaseType.FullName == "Library.BaseCalc") {

						FieldInfo the_VNum = the_type.GetField("VNum");
						FieldInfo the_Comment = the_type.GetField("Comment");
						FieldInfo the_RPath = the_type.GetField("RPath");
						MethodInfo the_method = the_type.GetMethod("DoCalc");

						try {
							object the_object = Activator.CreateInstance(the_type);
							// The plug-in learns its own directory through RPath before DoCalc
							// runs.
							the_RPath.SetValue(the_object, a_dir);

							try {
								object[] the_objects = new object[] { DataPerson, DataIn, DataOut, Action };
								the_method.Invoke(the_object, the_objects);
							} catch (Exception the_exception) {
								the_error = "Error in class \"" + a_name + "\" (" +
									the_Comment.GetValue(the_object).ToString() + " Version " +
									the_VNum.GetValue(the_object).ToString() + ") {" +
									the_exception.GetBaseException().Message + "}";
							}

						} catch (Exception the_exception) {
							the_error = "Cannot make class \"" + a_name + "\" {" + 
								the_exception.GetBaseException().Message + "}";
						}

					} else {
						the_error = "Class \"" + a_name + "\" was not derived from Library.BaseCalc";
					}

				}

			} catch (Exception the_exception) {
				the_error = "Cannot load file \"" + the_dll + "\" {" + the_exception.Message + "}";
			}

			// Every error above is caught, so this removal runs on each path.
			AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(the_resolve.EventHandler);

			if (the_error.Length > 0) {
				throw new Exception("BaseCalcLoad.Invoke - " + the_error);
			}

		}

		public static void Service(Form Parent, ProxySetup proxy_setup, 
									string the_url, int the_timeout, string the_gate, string the_key, string the_tool,
									Packet DataPerson, Packet DataIn, Packet DataOut, string Action) {
			try {
				string Service = "Base";
				string Command = the_tool + " Calculate " + Action;

				string the_in = 
					"<Data>\r\n" 
						+ "\t<Gate Data=\"" + the_gate + "\" />\r\n" 
						+ "\t<Service Data=\"" + Service + "\" />\r\n" 
						+ "\t<Command Data=\"" + Command + "\" />\r\n" 
						+ "\t<Parameter>\r\n" 
							+ "\t\t<Personal>\r\n" 
								+  DataPerson.MarkupOut(false)
							+ "\t\t</Personal>\r\n" 
							+ "\t\t<In>\r\n" 
								+  DataIn.MarkupOut(false)
							+ "\t\t</In>\r\n" 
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

				// An Error element in the reply becomes an exception carrying its Data attribute.
				if (the_xml["Data"]["Error"] != null) {
					throw new Exception(the_xml["Data"]["Error"].GetAttribute("Data"));
				}

				// DataOut is cleared only after a reply without an error, then filled from the Out
				// element.
				DataOut.Reset();
				DataOut.MarkupIn(the_xml["Data"]["Out"].OuterXml, "Out");

			} catch (Exception the_exception) {
				throw new Exception("BaseCalcLoad.Service - " + the_exception.Message);
			}
		}

	}
}
