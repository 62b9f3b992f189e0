// Stands in for the maker's web service, ".../Service/Service.asmx", which can't be had here: SOAP
// 1.1, document/literal, one operation Service(Data, Key) returning a string, as ManagerSoap
// calls it (the launcher's crash report and update, AppUpdate, NETUpdate, Credential). Not part of
// the product; it listens on 127.0.0.1 only.
//
//   mono Service.exe [--port 8080] [--key SSL] [--root DIR] [--program NETUpdate.exe]
//   mono Service.exe pack FOLDER PACKAGE.NETRes [SCRIPT-FILE]
//
// DIR (default ./service) holds Reports/ (one readable text file per crash report received) and
// Packages/GROUP/BUILD.NETRes, the update packages in the project's own format (BuildPackage:
// a resource file of files named by CRC32, "$Build_1.0_Mode_n$" payloads, and Index.XML). A folder
// Packages/GROUP/BUILD/ with no package beside it is packed at start (with BUILD.Script, if there,
// as the script text that follows the FileUpdate lines). The licence checks (Update/Credential,
// Database/RecordRead, Database/RecordInsert) are always refused: no credential is issued here.

using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Library;

namespace ServiceStandIn
{
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length > 0 && args[0] == "pack")
			{
				if (args.Length < 3)
				{
					Console.Error.WriteLine("usage: Service pack FOLDER PACKAGE.NETRes [SCRIPT-FILE]");
					return 2;
				}
				Service.Pack(args[1], args[2], args.Length > 3 ? File.ReadAllText(args[3]) : string.Empty);
				Console.WriteLine("packed " + args[2]);
				return 0;
			}

			Service service = new Service();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": service.Port = Convert.ToInt32(args[i + 1]); break;
					case "--key": service.Key = args[i + 1]; break;
					case "--root": service.Root = Path.GetFullPath(args[i + 1]); break;
					case "--program": service.ProgramFile = Path.GetFullPath(args[i + 1]); break;
					default:
						Console.Error.WriteLine("unknown option " + args[i]);
						return 2;
				}
			}
			service.Run();
			return 0;
		}
	}

	public class Service
	{
		public int Port = 8080;
		public string Key = "SSL";
		public string Root = Path.GetFullPath("service");
		public string ProgramFile = Path.GetFullPath("NETUpdate.exe");

		public void Run()
		{
			Directory.CreateDirectory(Path.Combine(Root, "Reports"));
			Directory.CreateDirectory(Path.Combine(Root, "Packages"));
			PackFolders();

			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
			listener.Start();
			Console.WriteLine("service stand-in on http://127.0.0.1:" + Port + "/Service/Service.asmx, data in " + Root);
			for (;;)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					Console.WriteLine("request failed: " + e.Message);
					try
					{
						context.Response.StatusCode = 500;
						context.Response.Close();
					}
					catch
					{
					}
				}
			}
		}

		private void Handle(HttpListenerContext context)
		{
			string reply;
			if (context.Request.HttpMethod != "POST")
			{
				reply = "Service stand-in: POST a SOAP Service(Data, Key) request.\n";
				Send(context, "text/plain; charset=utf-8", reply);
				return;
			}

			string body;
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			XmlDocument request = new XmlDocument();
			request.XmlResolver = null;
			request.LoadXml(body);
			XmlNode call = request.SelectSingleNode("//*[local-name()='Body']/*[local-name()='Service']");
			XmlNode data = call == null ? null : call.SelectSingleNode("*[local-name()='Data']");
			XmlNode key = call == null ? null : call.SelectSingleNode("*[local-name()='Key']");
			if (data == null || key == null)
			{
				context.Response.StatusCode = 400;
				Send(context, "text/plain; charset=utf-8", "Not a Service(Data, Key) request.\n");
				return;
			}

			reply = Answer(data.InnerText, key.InnerText);

			XmlDocument response = new XmlDocument();
			string soap = "http://schemas.xmlsoap.org/soap/envelope/";
			string ns = "http://www.telnovio.example/Service/";
			XmlElement envelope = response.CreateElement("soap", "Envelope", soap);
			response.AppendChild(envelope);
			XmlElement soapbody = response.CreateElement("soap", "Body", soap);
			envelope.AppendChild(soapbody);
			XmlElement result = response.CreateElement("ServiceResponse", ns);
			soapbody.AppendChild(result);
			result.AppendChild(response.CreateElement("ServiceResult", ns)).InnerText = reply;
			Send(context, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + response.OuterXml);
		}

		private static void Send(HttpListenerContext context, string type, string text)
		{
			byte[] bytes = new UTF8Encoding(false).GetBytes(text);
			context.Response.ContentType = type;
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		/// <summary>
		/// The reply to one request: the Data packet signed with the shared key as the clients sign
		/// it, Base64(MD5(UTF8(Data + key))).
		/// </summary>
		public string Answer(string data, string key)
		{
			string expect = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(new UTF8Encoding().GetBytes(data + Key)));
			string command = "?";
			string reply;
			try
			{
				if (key != expect)
				{
					throw new Exception("Invalid request signature");
				}
				XmlDocument packet = new XmlDocument();
				packet.XmlResolver = null;
				packet.LoadXml(data);
				XmlElement root = packet["Data"];
				if (root == null || root["Service"] == null || root["Command"] == null)
				{
					throw new Exception("Invalid request");
				}
				XmlElement param = root["Parameter"];
				if (param == null)
				{
					param = packet.CreateElement("Parameter");
				}
				string gate = root["Gate"] == null ? string.Empty : root["Gate"].GetAttribute("Data");
				command = root["Service"].GetAttribute("Data") + "/" + root["Command"].GetAttribute("Data");
				switch (command)
				{
					case "Critical/Report":
						reply = Report(gate, param);
						break;
					case "Update/ProgramData":
						reply = ProgramData();
						break;
					case "Update/GetProgram":
						reply = GetProgram();
						break;
					case "Update/GetScript":
						reply = GetScript(param);
						break;
					case "Update/GetUpdate":
						reply = GetUpdate(param);
						break;
					case "Update/Credential":
						// the licence check: always refused
						throw new Exception("Credential \"" + Attribute(param["Credential"]) + "\" not found");
					case "Database/RecordRead":
					case "Database/RecordInsert":
						// the activation record: never read nor made here
						XmlNode guid = param.SelectSingleNode("Record/Table/MyGuid");
						throw new Exception("Credential \"" + Attribute(guid as XmlElement) + "\" not found");
					default:
						throw new Exception("Command \"" + command + "\" not available");
				}
			}
			catch (Exception e)
			{
				reply = Error(e.Message);
			}
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + command + " -> " + (reply.Length > 120 ? reply.Substring(0, 120) + "..." : reply));
			return reply;
		}

		private static string Attribute(XmlElement element)
		{
			return element == null ? string.Empty : element.GetAttribute("Data");
		}

		private static string Error(string message)
		{
			return "<Data><Error Data=\"" + Escape(message) + "\" /></Data>";
		}

		private static string Escape(string text)
		{
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		private static string Element(string name, string text)
		{
			return "<Data><" + name + ">" + Escape(text) + "</" + name + "></Data>";
		}

		// ====================================================================
		// Critical/Report: kept as a text file a person can read.

		private string Report(string gate, XmlElement param)
		{
			string description = string.Empty;
			if (param["Description"] != null)
			{
				description = new UTF8Encoding().GetString(Convert.FromBase64String(param["Description"].InnerText));
			}
			DateTime now = DateTime.Now;
			string text =
				"Critical error report, received " + now.ToString("yyyy-MM-dd HH:mm:ss") + "\n" +
				"Gate:     " + gate + "\n" +
				"Program:  " + Attribute(param["Program"]) + "\n" +
				"Update:   " + Attribute(param["Update"]) + "\n" +
				"User:     " + Attribute(param["User"]) + "\n" +
				"\n" + description.Replace("\r\n", "\n") + "\n";
			string folder = Path.Combine(Root, "Reports");
			Directory.CreateDirectory(folder);
			string name = Path.Combine(folder, now.ToString("yyyyMMdd-HHmmss-fff") + ".txt");
			File.WriteAllText(name, text, new UTF8Encoding(false));
			Console.WriteLine("report kept in " + name);
			return "<Data />";
		}

		// ====================================================================
		// Update/ProgramData, Update/GetProgram: the update program, NETUpdate.exe.

		private byte[] ProgramBytes()
		{
			if (!File.Exists(ProgramFile))
			{
				throw new Exception("Program not found");
			}
			return File.ReadAllBytes(ProgramFile);
		}

		private string ProgramData()
		{
			byte[] bytes = ProgramBytes();
			CRC32 crc = new CRC32();
			crc.Start();
			crc.DoData(bytes, bytes.Length);
			crc.Stop();
			return "<Data><Program Date=\"" + Escape(File.GetLastWriteTime(ProgramFile).ToString("G")) + "\" Size=\"" + bytes.Length + "\" CRC=\"" + crc.CRC + "\" /></Data>";
		}

		private string GetProgram()
		{
			byte[] payload = new BuildFile().Compile(ProgramBytes());
			return Element("Program", new UTF8Encoding().GetString(payload));
		}

		// ====================================================================
		// Update/GetScript, Update/GetUpdate: a package made by BuildPackage.

		private string PackageFile(string package)
		{
			string[] parts = package.Split('\\');
			foreach (string part in parts)
			{
				if (part.Length == 0 || part == "." || part == ".." || part.IndexOf('/') != -1)
				{
					throw new Exception("Package \"" + package + "\" not found");
				}
			}
			string file = Path.Combine(Root, "Packages", string.Join(Path.DirectorySeparatorChar.ToString(), parts)) + ".NETRes";
			if (!File.Exists(file))
			{
				throw new Exception("Package \"" + package + "\" not found");
			}
			return file;
		}

		private string GetScript(XmlElement param)
		{
			string file = PackageFile(Attribute(param["Package"]));
			ArrayList installed = new ArrayList();
			foreach (XmlNode node in param.SelectNodes("File"))
			{
				XmlElement item = (XmlElement)node;
				BuildData data = new BuildData();
				data.Name = item.GetAttribute("Name");
				data.Size = Convert.ToInt32(item.GetAttribute("Size"));
				data.CRC = Convert.ToInt64(item.GetAttribute("CRC"));
				installed.Add(data);
			}
			string script = new BuildPackage().GetScript(file, installed);
			return Element("Script", script);
		}

		private string GetUpdate(XmlElement param)
		{
			string file = PackageFile(Attribute(param["Package"]));
			string tag = Attribute(param["Tag"]);
			ResLoad load = new ResLoad();
			if (tag.Length == 0 || !load.Exists(file + "|" + tag))
			{
				throw new Exception("File \"" + Attribute(param["File"]) + "\" not found");
			}
			return Element("Update", load.LoadString(file + "|" + tag));
		}

		/// <summary>
		/// Packs each folder Packages/GROUP/BUILD/ that has no package beside it yet.
		/// </summary>
		private void PackFolders()
		{
			string packages = Path.Combine(Root, "Packages");
			foreach (string group in Directory.GetDirectories(packages))
			{
				foreach (string build in Directory.GetDirectories(group))
				{
					if (!File.Exists(build + ".NETRes"))
					{
						string script = File.Exists(build + ".Script") ? File.ReadAllText(build + ".Script") : string.Empty;
						Pack(build, build + ".NETRes", script);
						Console.WriteLine("packed " + build + ".NETRes");
					}
				}
			}
		}

		/// <summary>
		/// Makes the package of a folder the way the maker's build tool does (BuildPackage): one BuildFile per
		/// file, its Target the path below the folder with '\' between the names, as the clients list
		/// their files.
		/// </summary>
		public static void Pack(string folder, string file, string script)
		{
			BuildPackage package = new BuildPackage();
			AddFolder(package.Registry, Path.GetFullPath(folder), string.Empty);
			package.Registry.Validate();
			package.Registry.Script.Text = script;
			package.PackBuild(Path.GetFullPath(file));
		}

		private static void AddFolder(BuildRegistry registry, string folder, string target)
		{
			string[] files = Directory.GetFiles(folder);
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string name in files)
			{
				BuildFile item = new BuildFile();
				item.Target = target + Path.GetFileName(name);
				item.Source = name;
				registry.Files.Add(item);
			}
			string[] folders = Directory.GetDirectories(folder);
			Array.Sort(folders, StringComparer.Ordinal);
			foreach (string sub in folders)
			{
				AddFolder(registry, sub, target + Path.GetFileName(sub) + "\\");
			}
		}
	}
}
