/*
 * Starts the service executable as a separate process for the tests in this class and drives
 * launcher, credential and update code against it. LauncherService is an xUnit class fixture, so
 * one process and one temporary root serve every test in LauncherTests. Dispose stops the process
 * and removes the root. The tests reach non-public members such as DoReport, DoService, ReadFolder
 * and the nested script commands through reflection. They check what the service left under its
 * root, the refusals it sends back, and the files a script rewrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Library;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The service stand-in (stubs/Service), started on a free loopback port for these tests, with
	/// one update package, "1.1\Test", that holds Hello.txt.
	/// </summary>
	public class LauncherService : IDisposable
	{
		/// <summary>
		/// Temporary folder, unique per fixture through a GUID. Packages are laid out under
		/// Root/Packages; the report test reads files from Root/Reports.
		/// </summary>
		public readonly string Root;
		public readonly string Url;
		private readonly Process service;

		public LauncherService()
		{
			Bin.Enter();
			Root = Path.Combine(Path.GetTempPath(), "LauncherTests-" + Guid.NewGuid().ToString("N"));
			string package = Path.Combine(Root, "Packages", "1.1", "Test");
			Directory.CreateDirectory(package);
			File.WriteAllText(Path.Combine(package, "Hello.txt"), "hello, version 2\n");

			// Port 0 makes the system pick a free port. The probe is stopped before the service
			// starts so that the service can bind the same number.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/Service/Service.asmx";

			// The ObjRoot environment variable overrides where the service executable lives;
			// without it the obj folder next to the parent of Bin.Dir is used.
			string obj = Environment.GetEnvironmentVariable("ObjRoot") ?? Path.Combine(Bin.Dir, "..", "obj");
			ProcessStartInfo start = new ProcessStartInfo("mono",
				"\"" + Path.Combine(obj, "stubs", "Service", "Service.exe") + "\" --port " + port +
				" --root \"" + Root + "\" --program \"" + Path.Combine(Bin.Dir, "NETUpdate.exe") + "\"");
			// Needed so that Process.Start runs mono directly instead of going through the shell.
			start.UseShellExecute = false;
			service = Process.Start(start);
			// Polls until the port accepts a connection, sleeping 200 ms after each failure. It
			// gives up once i passes 100 (about 20 seconds of waiting) or as soon as the process
			// has exited.
			for (int i = 0; ; i++)
			{
				try
				{
					new TcpClient("127.0.0.1", port).Close();
					break;
				}
				catch (SocketException)
				{
					if (i > 100 || service.HasExited)
						throw new Exception("the service stand-in did not start");
					Thread.Sleep(200);
				}
			}
		}

		/// <summary>
		/// Kills the process only if it is still running, then deletes Root recursively, packages
		/// and reports included.
		/// </summary>
		public void Dispose()
		{
			if (!service.HasExited)
				service.Kill();
			Directory.Delete(Root, true);
		}
	}

	/// <summary>
	/// xUnit builds one LauncherService and passes it to each LauncherTests instance, so all tests
	/// share one service and one Root.
	/// </summary>
	public class LauncherTests : IClassFixture<LauncherService>
	{
		private readonly LauncherService service;

		public LauncherTests(LauncherService service)
		{
			this.service = service;
			Bin.Enter();
		}

		// Job 14: FormCritical's "send" is the launcher's DoReport (Critical/Report).
		[Fact]
		public void CrashReportIsKeptByTheService()
		{
			LaunchCritical.FormMain launcher = new LaunchCritical.FormMain();
			// DoReport is non-public; the argument array must match its parameter order, including
			// the 10000 timeout.
			MethodInfo report = typeof(LaunchCritical.FormMain).GetMethod("DoReport", BindingFlags.NonPublic | BindingFlags.Instance);
			report.Invoke(launcher, new object[] { launcher, new ProxyParamMachine(), new ProxyParamUser(),
				service.Url, 10000, "SSL", "SSL", "LaunchCritical.exe", "1.1\\Test", "File \"LibBaseForm.DLL\" not found", "Unknown" });

			// Exactly one report is expected, so another test in this class that sends a report
			// through the shared fixture would change the count.
			string[] reports = Directory.GetFiles(Path.Combine(service.Root, "Reports"));
			Assert.Single(reports);
			string text = File.ReadAllText(reports[0]);
			Assert.Contains("File \"LibBaseForm.DLL\" not found", text);
			Assert.Contains("1.1\\Test", text);
		}

		// Job 12: the service's licence check (Database RecordRead) refuses a stored activation.
		[Fact]
		public void ActivationIsRefusedByTheService()
		{
			// A fresh record is stored under these registry names but is unknown to the service,
			// so Register must fail with that record's guid in the message. The finally block
			// removes it again.
			CredRecord record = new CredRecord();
			record.New();
			Credential.RegistryPut("LauncherTests", "Test", record);
			try
			{
				Exception e = Assert.ThrowsAny<Exception>(() => Credential.Register(service.Url, 10000, "LauncherTests", "SSL", "Test",
					"Credential", "Activate", true, Bin.Dir, "CredentialForm", null, new CredRecord(), 30, new InitFile(), new ProxySetup(), null));
				Assert.Contains("could not be validated", e.Message);
				Assert.Contains("Credential \"" + record.guid + "\" not found", e.Message);
			}
			finally
			{
				Credential.Unregister("LauncherTests", "Test");
			}
		}

		// Job 13: the update's own request (Update/Credential) is refused with the text AppUpdateErr
		// tells the user about ("not recognized by the server").
		[Fact]
		public void UpdateCredentialIsRefusedByTheService()
		{
			Exception e = Assert.ThrowsAny<Exception>(() => AppUpdate.Invoke(null, new ProxySetup(), service.Url, 10000, "SSL", "SSL", "Test", Bin.Dir, "no-such-credential"));
			Assert.Contains("Credential \"no-such-credential\" not found", e.Message);
		}

		// Job 13: NETUpdate lists its folder, fetches the script and runs FileUpdate: a changed file
		// is replaced from the package; a payload whose CRC does not match is refused.
		[Fact]
		public void UpdateScriptReplacesAFileAndRefusesABadCrc()
		{
			// The trailing separator matters because Hello.txt's path and BuildPath are built by
			// plain concatenation.
			string install = Path.Combine(Path.GetTempPath(), "LauncherTests-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(install);
			string hello = install + "Hello.txt";
			File.WriteAllText(hello, "hello, version 1\n");
			try
			{
				NETUpdate.FormMain update = new NETUpdate.FormMain();
				update.Timeout = 10000;
				update.URL = service.Url;
				update.TheGate = "SSL";
				update.TheKey = "SSL";
				update.BuildName = "1.1\\Test";
				update.BuildPath = install;
				update.PSetup = new ProxySetup();

				// First run: the local text differs from the package's, so the script replaces it.
				RunScript(update, install);
				Assert.Equal("hello, version 2\n", File.ReadAllText(hello));

				// the package's payload of Hello.txt is replaced by other bytes
				File.WriteAllText(hello, "hello, version 1\n");
				// The file is first put back to version 1 so that the second run has something to
				// update. After the refused run it must still hold version 1.
				CorruptPayload(Path.Combine(service.Root, "Packages", "1.1", "Test.NETRes"), "hello, version 2\n");
				Exception e = Assert.ThrowsAny<Exception>(() => RunScript(update, install));
				Assert.Contains("CRC mismatch", e.Message);
				Assert.Equal("hello, version 1\n", File.ReadAllText(hello));
			}
			finally
			{
				Directory.Delete(install, true);
			}
		}

		// Job 13: an update script's External runs a module on the script's bank, and the script
		// goes on with the module's answers.
		[Fact]
		public void UpdateScriptExternalModuleFillsTheBank()
		{
			// MyExternal is nested and non-public, so it is created through its non-public
			// constructor. An empty BuildPath is set before it is registered with the engine.
			Type type = typeof(NETUpdate.FormMain).GetNestedType("MyExternal", BindingFlags.NonPublic);
			ScriptCommand command = (ScriptCommand)Activator.CreateInstance(type, true);
			type.GetField("BuildPath").SetValue(command, string.Empty);
			ScriptEngine engine = new ScriptEngine();
			engine.Command(command);
			Packet bank = new Packet();
			bank["ClientName"] = "John Smith";
			bank["ClientAge"] = 65;
			bank["ClientSex"] = 0;
			engine.Process("External \"LifeExpQuiz|Enter\"\r\n", bank);
			Assert.Equal(85, bank.GetInt32("LifeExpCalcAge"));
		}

		/// <summary>
		/// Builds the folder list and asks the service for a script. MyFileUpdate is set up with
		/// the build name, the install path, a no-op status callback and a DoService delegate bound
		/// to this update, so the command talks to the same service. The script then runs on a bank
		/// whose ErrorLog must stay empty. Failures propagate out of Process, which the CRC test
		/// relies on.
		/// </summary>
		private static void RunScript(NETUpdate.FormMain update, string install)
		{
			Type main = typeof(NETUpdate.FormMain);
			MethodInfo doService = main.GetMethod("DoService", BindingFlags.NonPublic | BindingFlags.Instance);
			MethodInfo readFolder = main.GetMethod("ReadFolder", BindingFlags.NonPublic | BindingFlags.Instance);
			// The package element comes first, followed by what ReadFolder reports for the install
			// folder, which is passed as both arguments.
			string list = "<Package Data=\"1.1\\Test\" />" + (string)readFolder.Invoke(update, new object[] { install, install });
			XmlDocument answer = (XmlDocument)doService.Invoke(update, new object[] { "Update", "GetScript", list });
			string script = answer["Data"]["Script"].InnerText;

			Type type = main.GetNestedType("MyFileUpdate", BindingFlags.NonPublic);
			ScriptCommand command = (ScriptCommand)Activator.CreateInstance(type, true);
			type.GetField("BuildName").SetValue(command, update.BuildName);
			type.GetField("BuildPath").SetValue(command, install);
			type.GetField("DoStatus").SetValue(command, new NETUpdate.CallbackStatus(delegate(string text) { }));
			type.GetField("DoService").SetValue(command, Delegate.CreateDelegate(typeof(NETUpdate.CallbackService), update, doService));

			ScriptEngine engine = new ScriptEngine();
			engine.Command(command);
			Packet bank = new Packet();
			bank["ErrorLog"] = string.Empty;
			engine.Process(script, bank);
			Assert.Equal(string.Empty, bank.GetString("ErrorLog"));
		}

		/// <summary>
		/// Computes the CRC of content but compiles different bytes under it, so the entry's stored
		/// CRC no longer matches its payload. The entry, named by GetName, is written to a
		/// temporary folder and inserted into the package uncompressed. The folder is then removed.
		/// </summary>
		private static void CorruptPayload(string package, string content)
		{
			byte[] data = new UTF8Encoding().GetBytes(content);
			CRC32 crc = new CRC32();
			crc.Start();
			crc.DoData(data, data.Length);
			crc.Stop();
			BuildFile file = new BuildFile();
			file.CRC = crc.CRC;

			string folder = Path.Combine(Path.GetTempPath(), "LauncherTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string entry = Path.Combine(folder, file.GetName());
			File.WriteAllBytes(entry, file.Compile(new UTF8Encoding().GetBytes("tampered\n")));
			new ResFile().Insert(package, new string[] { entry }, ResCompress.None);
			Directory.Delete(folder, true);
		}
	}
}
