/*
 * Runs an update session for the installed program in its own folder. It is started with a
 * timeout, service URL, gate, key and build name, and it lists the files under the folder with
 * date, size and CRC. It sends that list to a remote service, which answers with a script. A
 * ScriptEngine runs the script through five registered commands: they delete files, fetch and
 * write updated files, read and write init-file tokens, and call an external library, all sharing
 * one Packet whose ErrorLog entry collects failures that do not stop the run. Every service call
 * goes through DoService, which signs the message, and a string returned by the script is started
 * as a program inside the build folder.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Library;
using Manager = Library.ManagerObj;

namespace NETUpdate
{
	public class FormMain : Form
	{
		private PictureBox PictureLogo;
		private Label LabelStatus;
		private Timer TimerMain;

		/// <summary>
		/// Folder of the running assembly with a trailing separator; it becomes the default
		/// BuildPath.
		/// </summary>
		private string RPath;
		private IContainer components = null;

		/// <summary>
		/// Passed to the service manager on every call; Main uses 10000 when the first parameter
		/// does not parse.
		/// </summary>
		public int Timeout;
		public string URL;
		public string TheGate;
		public string TheKey;
		public string BuildName;
		public string BuildPath;
		public ProxySetup PSetup;

		public FormMain()
		{
			// Required for Windows Form Designer support
			InitializeComponent();

			// CodeBase is a file URI, and LocalPath turns it into a file path, e.g.
			// C:\App\Update.exe; the next line keeps it up to and including the last separator,
			// giving C:\App\.
			RPath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
			RPath = RPath.Substring(0, RPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
			Timeout = 0;
			URL = string.Empty;
			TheGate = string.Empty;
			TheKey = string.Empty;
			BuildName = string.Empty;
			BuildPath = RPath;
			PSetup = null;
		}

		/// <summary>Clean up any resources being used</summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ResourceManager resources = new System.Resources.ResourceManager(typeof(FormMain));
			this.PictureLogo = new System.Windows.Forms.PictureBox();
			this.LabelStatus = new System.Windows.Forms.Label();
			this.TimerMain = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// PictureLogo
			// 
			this.PictureLogo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.PictureLogo.Image = ((System.Drawing.Image)(resources.GetObject("PictureLogo.Image")));
			this.PictureLogo.Location = new System.Drawing.Point(4, 4);
			this.PictureLogo.Name = "PictureLogo";
			this.PictureLogo.Size = new System.Drawing.Size(400, 144);
			this.PictureLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.PictureLogo.TabIndex = 0;
			this.PictureLogo.TabStop = false;
			// 
			// LabelStatus
			// 
			this.LabelStatus.Location = new System.Drawing.Point(4, 152);
			this.LabelStatus.Name = "LabelStatus";
			this.LabelStatus.Size = new System.Drawing.Size(400, 20);
			this.LabelStatus.TabIndex = 1;
			// 
			// TimerMain
			// 
			this.TimerMain.Tick += new System.EventHandler(this.TimerMain_Tick);
			// 
			// FormMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(408, 174);
			this.Controls.Add(this.LabelStatus);
			this.Controls.Add(this.PictureLogo);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Internet Update";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormMain_Closing);
			this.Load += new System.EventHandler(this.FormMain_Load);
			this.ResumeLayout(false);
		}

		/// <summary>The main entry point for the application.</summary>
		[STAThread]
		static void Main(string[] parameters)
		{
			// Set for a wrong parameter count, so Application.Run is skipped and the process ends
			// without showing the form.
			bool skip_run = false;

			// Form
			FormMain MainForm = new FormMain();

			// Parameters
			switch(parameters.Length)
			{
				case 0:
					MessageBox.Show(
						"This program must be invoked\r\n" +
						"from another qualified program.",
						"Internet Update",
						MessageBoxButtons.OK,
						MessageBoxIcon.Error
						);
					skip_run = true;
					break;

				// Five and six parameters are parsed the same way; only the first five values are
				// read.
				case 5:
				case 6:		// AppUpdate adds the program it was started from ("Null" when none)
					// Kept as the default when Convert throws on a non-numeric first parameter.
					MainForm.Timeout = 10000;
					try
					{
						MainForm.Timeout = Convert.ToInt32(parameters[0]);
					}
					catch
					{}
					MainForm.URL = parameters[1];
					MainForm.TheGate = parameters[2];
					MainForm.TheKey = parameters[3];
					MainForm.BuildName = parameters[4];
					// PSetup is only created here, and DoService depends on it, so the form is
					// only run after this branch.
					MainForm.PSetup = new ProxySetup();
					break;

				default:
					MessageBox.Show(
						"Invalid number of parameters.",
						"Internet Update",
						MessageBoxButtons.OK,
						MessageBoxIcon.Error
						);
					skip_run = true;
					break;
			}

			// Main loop
			if(!skip_run)
			{
				Application.Run(MainForm);
			}
		}

		private void FormMain_Load(object sender, EventArgs e)
		{
			// Abort marks the session as unfinished, so FormMain_Closing asks before closing; the
			// timer sets OK when the work ends.
			DialogResult = DialogResult.Abort;
			TimerMain.Interval = 1000;
			TimerMain.Enabled = true;
			DoStatus("Initialize");
		}

		private void FormMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if(DialogResult == DialogResult.Abort)
			{
				// Only a No answer cancels the close, so the user can still quit mid-update.
				if(MessageBox.Show(
					this,
					"It is strongly recommended that you allow\r\n" +
					"this program to finish without interruption.\r\n\r\n" +
					"Are you sure you want to quit?",
					"Confirm",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Warning
					) == DialogResult.No)
				{
					e.Cancel = true;
				}
			}
		}

		private void TimerMain_Tick(object sender, System.EventArgs e)
		{
			// Disabling first makes the work run once, because DoStatus pumps messages with
			// DoEvents and further ticks could otherwise re-enter it.
			if(TimerMain.Enabled)
			{
				TimerMain.Enabled = false;
				try
				{
					// Logged before any work starts; a later write, after the script or in the
					// catch block, records the outcome.
					UpdateLog.Write(BuildPath, this, null, "Update not finished");
					// The Package element names the build, and the folder scan appends one File
					// element per file.
					string file_list = "<Package Data=\"" + BuildName + "\" />" + ReadFolder(BuildPath, BuildPath);
					DoStatus("Request script");
					XmlDocument xmldoc = DoService("Update", "GetScript", file_list);
					string script = string.Empty;
					// The script is the first text child of Data/Script and stays empty when there
					// is none; a missing element gives a null reference, which the catch below
					// reports.
					XmlNodeList xmllist = ((XmlNode)xmldoc["Data"]["Script"]).ChildNodes;
					int xmlmax = xmllist.Count;
					for(int i = 0; i < xmlmax; i++)
					{
						if(xmllist[i].NodeType == XmlNodeType.Text)
						{
							script = xmllist[i].Value;
							break;
						}
					}

					MyFileDelete fdelete = new MyFileDelete();
					fdelete.BuildPath = BuildPath;
					fdelete.DoStatus += new CallbackStatus(DoStatus);

					MyFileUpdate fupdate = new MyFileUpdate();
					fupdate.BuildName = BuildName;
					fupdate.BuildPath = BuildPath;
					fupdate.DoStatus += new CallbackStatus(DoStatus);
					fupdate.DoService += new CallbackService(DoService);

					InitTokenGet iget = new InitTokenGet();
					iget.BuildPath = BuildPath;

					InitTokenSet iset = new InitTokenSet();
					iset.BuildPath = BuildPath;

					MyExternal mexternal = new MyExternal();
					mexternal.BuildPath = BuildPath;

					ScriptEngine se = new ScriptEngine();
					se.Command(fdelete);
					se.Command(fupdate);
					se.Command(iget);
					se.Command(iset);
					se.Command(mexternal);
					Packet bank = new Packet();
					// ErrorLog starts empty; the commands append per-file failures to it instead
					// of throwing, so the script continues.
					bank["ErrorLog"] = string.Empty;
					// The result is used as a command line only when it is a string.
					object filename = se.Process(script, bank);
					string errorlog = bank.GetString("ErrorLog");
					UpdateLog.Write(BuildPath, this, errorlog, null);
					if(errorlog.Length > 0)
					{
						FormLog flog = new FormLog(errorlog);
						flog.ShowDialog(this);
					}
					if(filename is string)
					{
						string commandline = filename.ToString().Trim();
						string action = string.Empty;
						string thearguments = string.Empty;
						// The first space splits the program from its arguments: "Tool\App.exe /x"
						// runs BuildPath plus "Tool\App.exe" with arguments "/x"; the path must
						// resolve inside the build folder or PathInside throws.
						int idx = commandline.IndexOf(' ');
						if(idx == -1)
						{
							action = PathInside(BuildPath, BuildPath + commandline);
						}
						else
						{
							action = PathInside(BuildPath, BuildPath + commandline.Substring(0, idx).Trim());
							thearguments = commandline.Substring(idx + 1).Trim();
						}
						Process.Start(action, thearguments);
					}
				}
				catch(Exception ex)
				{
					UpdateLog.Write(BuildPath, this, null, ex.Message);
					string info = ex.Message;
					// A service message containing both "Package" and "not found" is replaced by
					// the retirement notice.
					if((info.IndexOf("Package") != -1) && (info.IndexOf("not found") != -1))
					{
						info = "This software has been retired.\r\n\r\nPlease uninstall it, then contact\r\nyour provider for a new version.";
					}
					MessageBox.Show(info, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				// Reached after both success and failure; setting OK before Close keeps the
				// closing prompt from appearing.
				DoStatus("Complete");
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void DoStatus(string text)
		{
			LabelStatus.Text = text;
			// The work runs on the UI thread, so DoEvents lets the label repaint between steps.
			Application.DoEvents();
		}

		private static string PathInside(string basepath, string path)
		{
			// Script paths are Windows paths ('\'): they become this system's paths here.
			char sep = Path.DirectorySeparatorChar;
			// The base is normalised and given exactly one trailing separator, so "C:\App" and
			// "C:\App\" both become "C:\App\"; an empty base means the current directory.
			string root = Path.GetFullPath(basepath.Length == 0 ? "." : basepath.Replace('\\', sep)).TrimEnd(sep) + sep;
			string full = Path.GetFullPath(path.Length == 0 ? "." : path.Replace('\\', sep));
			// Adding a separator to the full path lets the build folder itself match while
			// rejecting siblings: "C:\App" passes, "C:\AppX\f" fails; the comparison ignores case.
			if(!(full + sep).StartsWith(root, StringComparison.OrdinalIgnoreCase))
			{
				throw(new Exception("Path \"" + path + "\" is outside the build folder"));
			}
			return full;
		}

		private XmlDocument DoService(string the_service, string the_command, string parameters)
		{
			string message = 
				"<Data>\r\n" +
				"\t<Gate Data=\"" + TheGate + "\" />\r\n" +
				"\t<Service Data=\"" + the_service + "\" />\r\n" +
				"\t<Command Data=\"" + the_command + "\" />\r\n" +
				"\t<Parameter>\r\n" +
				parameters +
				"\t</Parameter>\r\n" +
				"</Data>\r\n";
			// Line breaks and tabs, including those inside the parameters, are removed, so the
			// hashed text is exactly the text sent.
			message = message.Replace("\r\n", string.Empty);
			message = message.Replace("\t", string.Empty);
			// The signature is the Base64 MD5 of the UTF-8 message followed by the key; the key
			// itself is not sent.
			string hash = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash((new UTF8Encoding()).GetBytes(message + TheKey)));
			XmlDocument xmldoc = new XmlDocument();
			// A null resolver keeps LoadXml from fetching external resources named in the
			// response.
			xmldoc.XmlResolver = null;
			Manager mg = PSetup.GetManager();
			mg.Timeout = Timeout;
			mg.Url = URL;
			xmldoc.LoadXml(mg.Service(message, hash));
			// An Error element under Data becomes an exception carrying its Data attribute, which
			// propagates out of the caller.
			if(xmldoc["Data"]["Error"] != null)
			{
				throw new Exception(xmldoc["Data"]["Error"].GetAttribute("Data"));
			}
			return xmldoc;
		}

		/// <summary>
		/// rpath stays the root through the recursion so names are relative to it; fpath must end
		/// with a separator.
		/// </summary>
		private string ReadFolder(string rpath, string fpath)
		{
			string list = string.Empty;
			string [] files = Directory.GetFiles(fpath, "*.*");
			foreach(string file in files)
			{
				bool include = true;
				// The running executable is left out of the list.
				if(file == Application.ExecutablePath)
				{
					include = false;
				}
				if(include)
				{
					// Relative name with '\' separators: root "/opt/app/" and file
					// "/opt/app/lib/a.dll" give "lib\a.dll".
					string filename = file.Substring(rpath.Length).Replace(Path.DirectorySeparatorChar, '\\');
					DoStatus("Read " + filename);
					DateTime d = File.GetLastWriteTime(file);
					FileStream F1 = new FileStream(file, FileMode.Open, FileAccess.Read);
					int size = (int)F1.Length;
					byte [] db1 = new byte[size];
					F1.Read(db1, 0, size);
					F1.Close();
					int usize = size;
					CRC32 T1 = new CRC32();
					T1.Start();
					T1.DoData(db1, size);
					T1.Stop();
					long crc = T1.CRC;
					// The date uses the "G" format of the current culture.
					list += "<File Name=\"" + filename + "\" Date=\"" + d.ToString("G") + "\" Size=\"" + usize.ToString() + "\" CRC=\"" + crc.ToString() + "\" />\r\n";
				}
			}
			string [] directories = Directory.GetDirectories(fpath, "*.*");
			foreach(string directory in directories)
			{
				// Subfolders get a trailing separator so that the Substring on rpath and the
				// recursion stay consistent.
				list += ReadFolder(rpath, directory + Path.DirectorySeparatorChar);
			}
			return list;
		}

		//
		// Modules
		//

		//
		// MyFileDelete
		//
		protected class MyFileDelete : ScriptCommand
		{
			public string BuildPath;
			public CallbackStatus DoStatus;

			public override string Keyword
			{
				get
				{
					return "FileDelete";
				}
			}

			/// <summary>
			/// Takes one word, a name or wildcard pattern relative to the build folder. It is split
			/// at the last '\' or system separator: "Logs\*.tmp" searches BuildPath plus "Logs\"
			/// for "*.tmp". With no separator, sp1 is -1 and the folder is BuildPath itself.
			/// </summary>
			public override object Process(Packet bank, ArrayList words)
			{
				if(words.Count == 1)
				{
					string filename = BuildPath + GetString((TextParseWord)words[0], bank);
					int sp1 = filename.LastIndexOfAny(new char[] {'\\', Path.DirectorySeparatorChar});
					string path1 = PathInside(BuildPath, filename.Substring(0, sp1 + 1));
					string file1 = filename.Substring(sp1 + 1);
					string [] files1 = Directory.GetFiles(path1, file1);
					foreach(string item1 in files1)
					{
						string msg1 = Path.GetFileName(item1);
						DoStatus("Delete " + msg1);
						try
						{
							if((File.GetAttributes(item1) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
							{
								File.SetAttributes(item1, File.GetAttributes(item1) & ~FileAttributes.ReadOnly);
							}
							File.Delete(item1);
						}
						catch(Exception e)
						{
							// A failed delete is logged and the loop continues with the next
							// match.
							bank["ErrorLog"] = bank.GetString("ErrorLog") + "Cannot delete file " + msg1 + " {" + e.Message + "}\r\n";
						}
					}
					DoStatus(string.Empty);
				}
				else
				{
					// A wrong word count throws and ends the whole script run.
					throw(new Exception("Wrong number of parameters"));
				}
				return null;
			}
		}

		//
		// MyFileUpdate
		//
		protected class MyFileUpdate : ScriptCommand
		{
			public string BuildName;
			public string BuildPath;
			public CallbackStatus DoStatus;
			public CallbackService DoService;

			public override string Keyword
			{
				get
				{
					return "FileUpdate";
				}
			}

			/// <summary>
			/// Expects five words: name, tag, date, size and CRC.
			/// </summary>
			public override object Process(Packet bank, ArrayList words)
			{
				if(words.Count == 5)
				{
					string name = GetString((TextParseWord)words[0], bank);
					string tag = GetString((TextParseWord)words[1], bank);
					DateTime d = GetDateTime((TextParseWord)words[2], bank);
					GetInt64((TextParseWord)words[3], bank);
					long crc = GetInt64((TextParseWord)words[4], bank);
					DoStatus("Request " + name);

					string message =
						"<Package Data=\"" + BuildName + "\" />" +
						"<File Data=\"" + name + "\" />" +
						"<Tag Data=\"" + tag + "\" />";
					// The reply's first text node under Data/Update holds the encoded file.
					XmlDocument xmldoc = DoService("Update", "GetUpdate", message);
					string input = string.Empty;
					XmlNodeList xmllist = ((XmlNode)xmldoc["Data"]["Update"]).ChildNodes;
					int xmlmax = xmllist.Count;
					for(int p = 0; p < xmlmax; p++)
					{
						if(xmllist[p].NodeType == XmlNodeType.Text)
						{
							input = xmllist[p].Value;
							break;
						}
					}

					DoStatus("Update " + name);
					ArrayList headers = new ArrayList();
					// The header prefix chooses the decoding: the first header means plain Base64
					// and the second means Base64 then CompLZW.CompOut; any other prefix throws.
					headers.Add("$Build_1.0_Mode_0$");
					headers.Add("$Build_1.0_Mode_1$");
					int mode = -1;
					for(int i = 0; i < headers.Count; i++)
					{
						string hdr = (string)headers[i];
						if(input.StartsWith(hdr))
						{
							input = input.Substring(hdr.Length);
							mode = i;
							break;
						}
					}
					byte [] final;
					switch(mode)
					{
						case 0:
							final = Convert.FromBase64String(input);
							break;

						case 1:
							final = CompLZW.CompOut(Convert.FromBase64String(input));
							break;

						default:
							throw(new Exception("Cannot decode file \"" + name + "\" {Unknown header}"));
					}
					int full = final.Length;
					CRC32 T1 = new CRC32();
					T1.Start();
					T1.DoData(final, full);
					T1.Stop();
					// A CRC mismatch throws before anything is written, which ends the run rather
					// than logging.
					if(T1.CRC != crc)
					{
						throw(new Exception("Cannot decode file \"" + name + "\" {CRC mismatch}"));
					}

					// Resolved outside the try block, so a path outside the build folder is fatal
					// rather than logged.
					string fname = PathInside(BuildPath, BuildPath + name);
					try
					{
						Directory.CreateDirectory(fname.Substring(0, fname.LastIndexOf(Path.DirectorySeparatorChar)));
						// The read-only flag is cleared so that FileMode.Create can overwrite the
						// file.
						if((File.Exists(fname)) && ((File.GetAttributes(fname) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
						{
							File.SetAttributes(fname, File.GetAttributes(fname) & ~FileAttributes.ReadOnly);
						}
						FileStream F1 = new FileStream(fname, FileMode.Create, FileAccess.Write);
						F1.Write(final, 0, full);
						F1.Close();
						// The file times are set to the script's date, so the next folder scan
						// reports that date.
						File.SetCreationTime(fname, d);
						File.SetLastWriteTime(fname, d);
						File.SetLastAccessTime(fname, d);
					}
					catch(Exception e)
					{
						// Write failures are appended to ErrorLog and the script continues.
						bank["ErrorLog"] = bank.GetString("ErrorLog") + "Cannot update file " + name + " {" + e.Message + "}\r\n";
					}
					DoStatus(string.Empty);
				}
				else
				{
					throw(new Exception("Wrong number of parameters"));
				}
				return null;
			}
		}

		//
		// InitTokenGet
		//
		protected class InitTokenGet : ScriptCommand
		{
			public string BuildPath;

			public override string Keyword
			{
				get
				{
					return "InitTokenGet";
				}
			}

			/// <summary>
			/// Words are file, tag and target variable; a missing file stores an empty string in
			/// the variable.
			/// </summary>
			public override object Process(Packet bank, ArrayList words)
			{
				if(words.Count == 3)
				{
					string fname = PathInside(BuildPath, BuildPath + GetString((TextParseWord)words[0], bank));
					string tag = GetString((TextParseWord)words[1], bank);
					string value = string.Empty;
					if(File.Exists(fname))
					{
						InitFile ifile = new InitFile();
						ifile.FileLoad(fname);
						value = ifile.GetString(tag);
					}
					SetVariable((TextParseWord)words[2], bank, value);
				}
				else
				{
					throw(new Exception("Wrong number of parameters"));
				}
				return null;
			}
		}

		//
		// InitTokenSet
		//
		protected class InitTokenSet : ScriptCommand
		{
			public string BuildPath;

			public override string Keyword
			{
				get
				{
					return "InitTokenSet";
				}
			}

			/// <summary>
			/// Words are file, tag and value; the file is created when missing, and the value is
			/// stored as its string form.
			/// </summary>
			public override object Process(Packet bank, ArrayList words)
			{
				if(words.Count == 3)
				{
					string fname = PathInside(BuildPath, BuildPath + GetString((TextParseWord)words[0], bank));
					string tag = GetString((TextParseWord)words[1], bank);
					object value = GetObject((TextParseWord)words[2], bank);
					InitFile ifile = new InitFile();
					if(File.Exists(fname))
					{
						ifile.FileLoad(fname);
					}
					ifile.TokenSet(tag, value.ToString());
					ifile.FileSave(fname);
				}
				else
				{
					throw(new Exception("Wrong number of parameters"));
				}
				return null;
			}
		}

		//
		// MyExternal
		//
		protected class MyExternal : ScriptCommand
		{
			public string BuildPath;

			public override string Keyword
			{
				get
				{
					return "External";
				}
			}

			/// <summary>
			/// Takes one string "module|message": "Tool | hi" gives module "Tool" and message "hi";
			/// with no '|', the whole string is the module and the message is empty.
			/// </summary>
			public override object Process(Packet bank, ArrayList words)
			{
				if(words.Count == 1)
				{
					object objparm = GetObject((TextParseWord)words[0], bank);
					if(objparm is string)
					{
						string parm = (string)objparm;
						string module = string.Empty;
						string msg = string.Empty;
						int idx = parm.IndexOf('|');
						if(idx == -1)
						{
							module = parm;
						}
						else
						{
							module = parm.Substring(0, idx).Trim();
							msg = parm.Substring(idx + 1).Trim();
						}
						// The whole bank is serialised and passed in; the markup returned replaces
						// its contents after Reset, so ErrorLog and the other variables become
						// whatever the library returns.
						string exemarkup = bank.MarkupOut(false);
						string filename = BuildPath + "LibExternal.DLL";
						if(File.Exists(filename))
						{
							string mclassname = "Library.ExternalLoad";
							// Loads LibExternal.DLL from the build folder and calls Invoke(string,
							// string, string, string) on a new Library.ExternalLoad.
							Type mtype = Assembly.LoadFrom(filename).GetType(mclassname);
							object mclass = Activator.CreateInstance(mtype);
							Type [] mtypes = {typeof(string), typeof(string), typeof(string), typeof(string)};
							MethodInfo mthd = mtype.GetMethod("Invoke", mtypes);
							Object [] mobjs = {BuildPath, module, exemarkup, msg};
							try
							{
								exemarkup = (string)mthd.Invoke(mclass, mobjs);
								bank.Reset();
								bank.MarkupIn("<Packet>" + exemarkup + "</Packet>", "Packet");
							}
							catch(Exception e)
							{
								// Reflection wraps the library's exception, and GetBaseException
								// recovers the innermost message.
								throw(new Exception(e.GetBaseException().Message));
							}
						}
						else
						{
							throw(new Exception("File \"" + filename + "\" not found"));
						}
					}
					else
					{
						throw(new Exception("External module - string expected"));
					}
				}
				else
				{
					throw(new Exception("Wrong number of parameters"));
				}
				return null;
			}
		}
	}
}
