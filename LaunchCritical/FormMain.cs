/*
 * Launcher entry point. Main runs this invisible form, and exceptions from the message loop,
 * including ones escaping Application.Run, reach UnhandledThreadException. Load reads settings
 * from the Launch.Init entry of the executable's .NETRes file and an optional splash bitmap;
 * TimerMain fades the splash in, holds it, then calls Invoke. Invoke either retries a failed
 * update recorded in NETUpdate.XML or loads one of three library DLLs by reflection, stores its
 * info in Info, records it in the registry and hands control to the library's form. On a crash,
 * FormCritical offers DoReport and DoUpdate, which both reach the service through DoService.
 */
namespace LaunchCritical
{
	using LaunchCritical.Properties;

	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Reflection;
	using System.Collections;
	using System.Windows.Forms;
	using System.ComponentModel;
	using System.Security.Cryptography;

	using Library;
	/// <summary>
	/// Summary description for FormMain.
	/// </summary>
	public class FormMain : System.Windows.Forms.Form
	{
		/// <summary>
		/// Starts with a 1 ms interval. TimerMain_Tick uses the Interval value itself as its state,
		/// so interval values set anywhere must stay in step with it.
		/// </summary>
		private System.Windows.Forms.Timer TimerMain;
		private System.ComponentModel.IContainer components;

	
		private string				EName;
		private string				RPath;
		private string				RName;
		private System.Drawing.Bitmap Splash; 

		private bool	Border;
		private bool	Fade;
		
		private string	ContactName;
		private string	ContactPhone;
		private string	ContactMail;
		private string  Program;

		private string	Runtime;
		private string	FormPath;
		private string	FormName;
		private string	FormType;

		private string	ServiceURL;
		private int		ServiceTimeout;
		private string	ServiceGate;
		private string	ServiceKey;

		private string	UpdateGroup;
		private string	UpdateBuild;
		private string	UpdateURL;
		private int		UpdateTimeout;
		private string	UpdateGate;
		private string	UpdateKey;

		private bool	StoreLocal;

		/// <summary>
		/// Filled by Invoke from the loaded library's info XML; RegistryUpdate and
		/// UnhandledThreadException read it.
		/// </summary>
		private Packet	Info;

		/// <summary>
		/// Hold time in milliseconds once the splash is fully opaque. It also marks the final timer
		/// phase, so it must differ from 1 and 50, the other intervals the timer uses.
		/// </summary>
		private int		time_delay;

		public FormMain()
		{
			InitializeComponent();

			// path.

			EName					= System.Windows.Forms.Application.ExecutablePath;
			// Directory with its trailing backslash: C:\App\Launch.exe gives C:\App\. A path
			// without a backslash gives an empty string.
			RPath					= EName.Substring(0,EName.LastIndexOf('\\') + 1);
			// Everything up to the last dot plus "NETRes": C:\App\Launch.exe gives
			// C:\App\Launch.NETRes, the resource file that Load requires.
			RName					= EName.Substring(0,EName.LastIndexOf('.') + 1) + "NETRes";

			// splash.

			Splash					= null;
			Border					= true;
			Fade					= true;

			// values.

			ContactName				= "TelnoVio, Inc.";
			ContactPhone			= "(555) 010-0100";
			ContactMail				= "support@telnovio.example";
			Program					= Path.GetFileName(System.Windows.Forms.Application.ExecutablePath);
			
			// Used as the update group in UnhandledThreadException when Info carries update data,
			// and written to the registry.
			Runtime					= "1.1";
			FormPath				= RPath;
			FormName				= string.Empty;
			FormType				= string.Empty;

			ServiceURL				= "https://telnovio.example/Service/Service.asmx";
			ServiceTimeout			= 30000;
			ServiceGate				= "SSL";
			ServiceKey				= "SSL";

			// The Update values stay empty unless Invoke reads them from NETUpdate.XML.
			UpdateGroup				= string.Empty;
			UpdateBuild				= string.Empty;
			UpdateURL				= string.Empty;
			UpdateTimeout			= 0;
			UpdateGate				= string.Empty;
			UpdateKey				= string.Empty;

			StoreLocal				= true;

			Info					= new Packet();

			time_delay				= 1000;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormMain));
			this.TimerMain = new System.Windows.Forms.Timer(this.components);
			// 
			// TimerMain
			// 
			this.TimerMain.Interval = 1;
			this.TimerMain.Tick += new System.EventHandler(this.TimerMain_Tick);
			// 
			// FormMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(160, 120);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormMain";
			this.Opacity = 0;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Load += new System.EventHandler(this.FormMain_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormMain_Paint);

		}
		#endregion

		[STAThread]
		static void Main() 
		{
			FormMain	pMain;

			pMain		= new FormMain();
			Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(pMain.UnhandledThreadException);

			// Mono does not raise ThreadException for an error of a timer's tick: it leaves Run.

			try
			{
				Application.Run(pMain);
			}
			catch ( Exception error )
			{
				// Sends an exception that left Application.Run to the same handler as
				// ThreadException, which ends the process itself unless a form cancels the exit.
				pMain.UnhandledThreadException(pMain,new System.Threading.ThreadExceptionEventArgs(error));
			}
		}

		/// <summary>
		/// Any failure while reading settings shows FormFatal with the message and stack trace,
		/// then closes this form, which ends Application.Run before a library loads.
		/// </summary>
		private void FormMain_Load(object sender, System.EventArgs e)
		{
			ResLoad				pRes;

			string				s_contact_name;
			string				s_contact_phone;
			string				s_contact_mail;
			string				s_form_name;
			string				s_form_type;
			string				s_service_url;
			int					s_service_timeout;
			string				s_service_gate;
			string				s_service_key;
			bool				s_store_local;
			InitFile			pCom;

			try
			{
				// resource file.

				if ( File.Exists(RName) == false )
				{
					throw new Exception("File \"" + RName + "\" is missing");
				}

				// resources.

				pRes	= new ResLoad();

				// launch.com {

				pCom	= new InitFile();
				// Resource lookups use "file|entry"; here the entry is Launch.Init inside the file
				// at RName.
				pCom.FileText(pRes.LoadString(RName + "|" + "Launch.Init"));

				// launch.com {contact-name}

				if ( pCom.Exists("ContactName") == true )
				{
					s_contact_name	= pCom.GetString("ContactName");

					ContactName	= s_contact_name;
				}

				// launch.com {contact-phone}

				if ( pCom.Exists("ContactPhone") == true )
				{
					s_contact_phone	= pCom.GetString("ContactPhone");

					ContactPhone	= s_contact_phone;
				}

				// launch.com {contact-mail}

				if ( pCom.Exists("ContactMail") == true )
				{
					s_contact_mail	= pCom.GetString("ContactMail");

					ContactMail	= s_contact_mail;
				}

				// launch.com {form-name}

				s_form_name	= pCom.GetString(pCom.TokenAssert("FormName"));
				// FormName and FormType are read through TokenAssert, not behind an Exists check
				// like the optional keys around them, which keep the constructor defaults when
				// absent.
				FormName		= s_form_name;

				// launch.com {form-type}

				s_form_type = pCom.GetString(pCom.TokenAssert("FormType"));
				FormType		= s_form_type;

				// launch.com {service-url}

				if ( pCom.Exists("ServiceURL") == true )
				{
					s_service_url	= pCom.GetString("ServiceURL");

					ServiceURL	= s_service_url;
				}

				// launch.com {service-timeout}

				if ( pCom.Exists("ServiceTimeout") == true )
				{
					s_service_timeout	= pCom.GetInt32("ServiceTimeout");

					ServiceTimeout	= s_service_timeout;
				}

				// launch.com {service-gate}

				if ( pCom.Exists("ServiceGate") == true )
				{
					s_service_gate	= pCom.GetString("ServiceGate");

					ServiceGate	= s_service_gate;
				}

				// launch.com {service-key}

				if ( pCom.Exists("ServiceKey") == true )
				{
					s_service_key	= pCom.GetString("ServiceKey");

					ServiceKey	= s_service_key;
				}

				// launch.com {store-local}

				if ( pCom.Exists("StoreLocal") == true )
				{
					s_store_local	= pCom.GetBoolean("StoreLocal");

					StoreLocal		= s_store_local;
				}

				// splash.

				Tag	= "Splash";

				// Failures while loading or applying the splash are swallowed, so launch goes on.
				// If Splash stays null, the first timer tick starts the library at once while the
				// form is still at opacity 0.
				try
				{
					Splash				= pRes.LoadImage(RName + "|" + "Splash.bmp");

					// The form takes the bitmap's size, and CenterToScreen follows because
					// StartPosition centred it at the designer size.
					Size				= new System.Drawing.Size(Splash.Width,Splash.Height);

					CenterToScreen();

					// Without fading, the splash is shown fully opaque at once; the first tick
					// then sees opacity 1.0 and moves straight to the hold phase.
					if ( Fade == false )
					{
						Opacity		= 1.0;
						AllowTransparency	= false;
					}
				}
				catch
				{
				}

				// launch form.

				TimerMain.Enabled = true;
			}
			catch ( Exception error )
			{
				string		the_error;
				FormFatal	pFatal;

				the_error	= error.Message + "\r\n\r\n" + error.StackTrace;

				pFatal		= new FormFatal(ContactName,ContactPhone,ContactMail,Program,the_error);
				pFatal.ShowDialog();

				Close();
			}
		}

		/// <summary>
		/// Composes the splash and optional border into an off-screen bitmap and draws that in one
		/// call. The border uses width-1 and height-1 because DrawRectangle covers one pixel more
		/// than its size.
		/// </summary>
		private void FormMain_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			int s_width;
			int s_height;

			System.Drawing.Bitmap p_bitmap;
			System.Drawing.Graphics p_graphic;

			if ( Splash != null )
			{
				s_width		= ClientSize.Width;
				s_height	= ClientSize.Height;

				p_bitmap	= new	System.Drawing.Bitmap(s_width,s_height);

				p_graphic	= System.Drawing.Graphics.FromImage(p_bitmap);

				p_graphic.SmoothingMode			= System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				p_graphic.InterpolationMode		= System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				p_graphic.TextRenderingHint		= System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

				p_graphic.DrawImage(Splash,0,0);

				if ( Border == true )
				{
					p_graphic.DrawRectangle(System.Drawing.Pens.Black,0,0,s_width - 1,s_height - 1);
				}

				p_graphic.Dispose();

				e.Graphics.DrawImage(p_bitmap,0,0);

				p_bitmap.Dispose();
			}
		}

		/// <summary>
		/// Fade, hold, launch. With the default values, ticks 50 ms apart raise opacity to 0.25,
		/// 0.5, 0.75 and 1.0. The next tick sets the interval to time_delay, and the tick after
		/// that, 1000 ms later, finds Interval equal to time_delay, stops the timer and launches.
		/// </summary>
		private void TimerMain_Tick(object sender, System.EventArgs e)
		{
			double	the_opacity;

			if ( Splash != null )
			{
				if ( TimerMain.Interval == time_delay )
				{
					TimerMain.Enabled = false;
				}
				else
				{
					if ( Opacity == 1.0 )
					{
						TimerMain.Interval	= time_delay;
					}
					else
					{
						// Example: from 0.75 the step gives 1.0, so transparency is switched off
						// and the next tick enters the hold phase.
						the_opacity			= Math.Min(1.0,Math.Max(0.0,Opacity + 0.25));
						Opacity				= the_opacity;
						if ( the_opacity == 1.0 )
						{
							AllowTransparency	= false;
						}
						TimerMain.Interval	= 50;
					}
				}
			}
			else
			{
				// Without a splash there is no fade or hold, so the first tick launches.
				TimerMain.Enabled = false;
			}

			// loader.

			if ( TimerMain.Enabled == false )
			{
				// Invoke runs the library's form inside this tick handler, and only after it
				// returns does Close end Application.Run. Exceptions from Invoke leave through the
				// handler to ThreadException or to the catch in Main.
				Invoke();
				Close();
			}
		}

		/// <summary>
		/// Collects what the crash dialog needs: the error text, the update target, and the user's
		/// name and serial from the registry. It then shows FormCritical modally and ends the
		/// process.
		/// </summary>
		private void UnhandledThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			string	the_error;
			string	the_group;
			string	the_build;
			string	the_url;
			int		the_timeout;
			string	the_gate;
			string	the_key;
			string	the_name;
			string	the_serial;

			ResLoad				pRes;
			bool				go;
			InitFile			pCom;
			WorkRegKey			pRootKey;
			Microsoft.Win32.RegistryKey		pKey;
			string				_name_first;
			string				_name_middle;
			string				_name_last;
			string				_activation_code;
			FormCritical		pChild;
			System.ComponentModel.CancelEventArgs	the_exit;

			the_error			= e.Exception.Message + "\r\n\r\n" + e.Exception.StackTrace;
		
			the_group			= UpdateGroup;
			the_build			= UpdateBuild;
			the_url				= UpdateURL;
			the_timeout			= UpdateTimeout;
			the_gate			= UpdateGate;
			the_key				= UpdateKey;

			the_name			= string.Empty;
			the_serial			= string.Empty;

			// Only when Info holds all five values does the update target switch to the loaded
			// library's data, with Runtime as the group. Otherwise the values from NETUpdate.XML,
			// possibly empty, are kept.
			if ( Info.TestValue("UpdateBuild") == true && Info.TestValue("ServiceURL") == true && Info.TestValue("ServiceTimeout") == true && Info.TestValue("ServiceGate") == true && Info.TestValue("ServiceKey") == true )
			{
				the_group			= Runtime;
				the_build			= Info.GetString("UpdateBuild");
				the_url				= Info.GetString("ServiceURL");
				the_timeout			= Info.GetInt32("ServiceTimeout");
				the_gate			= Info.GetString("ServiceGate");
				the_key				= Info.GetString("ServiceKey");
			}

			// resources.

			pRes				= new ResLoad();

			go					= false;

			// project.com {}

			pCom		= new InitFile();

			try
			{
				// The credential resource sits in FormPath + FormName + ".NETRes". If it cannot be
				// loaded, go stays false and the name and serial remain empty.
				pCom.FileText(pRes.LoadString(FormPath + FormName + ".NETRes" + "|" + "Credential.Init"));
				go	= true;
			}
			catch
			{
			}

			// !project.com {}

			if ( go == true )
			{
				pCom.GetString("NameDatabase");
				pCom.GetString("NameTable");

				// registry.

				pRootKey			= new WorkRegKey(WorkRegType.User,WorkRegMode.ReadOnly);

				// Opens the current user's key for the chosen gate and build read-only; if that
				// fails, name and serial stay empty.
				if ( WorkReg.KeyBuild(pRootKey,the_gate,the_build) == true )
				{
					// activate.

					if ( pRootKey.StepIn("Activate") == true )
					{
						// The Activate key's default value becomes the user name sent with
						// reports, and its name and ActivationCode values form the serial text.
						pKey			= pRootKey.Key;

						// value.

						the_name		= pKey.GetValue(string.Empty,string.Empty).ToString();

						// name.

						_name_first		= pKey.GetValue("NameFirst",string.Empty).ToString();
						_name_middle	= pKey.GetValue("NameMiddle",string.Empty).ToString();
						_name_last		= pKey.GetValue("NameLast",string.Empty).ToString();
						if ( _name_first.Length > 0 || _name_middle.Length > 0 || _name_last.Length > 0 )
						{
							// Example: a name and ActivationCode 123 give "<full name> (Serial
							// Number 123)"; a code alone gives "(Serial Number 123)".
							the_serial	= PersonName.NameFullReverse(_name_first,_name_middle,_name_last);
						}

						// serial.

						_activation_code	= pKey.GetValue("ActivationCode",string.Empty).ToString();
						if ( _activation_code.Length > 0 )
						{
							if ( the_serial.Length > 0 )
							{
								the_serial	= the_serial + " ";
							}
							the_serial	= the_serial + "(Serial Number " + _activation_code + ")";	
						}
					}

					// house keeping.

					pRootKey.Close();
				}
			}

			// form.

			pChild			= new FormCritical(ContactName,ContactPhone,ContactMail,Program,the_error,FormPath,ServiceURL,ServiceTimeout,ServiceGate,ServiceKey,the_group,the_build,the_url,the_timeout,the_gate,the_key,the_name,the_serial);
			// The callbacks are set before ShowDialog because the dialog's buttons call them
			// directly.
			pChild.DoReport	= new CallbackDoReport(DoReport);
			pChild.DoUpdate	= new CallbackDoUpdate(DoUpdate);
			pChild.ShowDialog();

			// exit. Under Mono, Application.Exit posts a single quit, which the innermost message loop
			// takes (StretchForm's, inside TimerMain_Tick); Application.Run never gets one, as this
			// form is disposed by then. So the process ends here, unless a form refused to close.

			the_exit		= new System.ComponentModel.CancelEventArgs();
			Application.Exit(the_exit);
			if ( the_exit.Cancel == false )
			{
				Environment.Exit(0);
			}
		}

		/// <summary>
		/// loader.
		/// </summary>

		private void Invoke()
		{
			// Set when a retried update was started. The library form is then not loaded, and the
			// tick handler closes this form.
			bool				in_loop;

			string				my_file;

			string				form_path;

			Type				my_type;
			object				my_object;
			MethodInfo			get_info_xml;
			// parms3A holds the two arguments for GetInfoXML. parms3B is the signature (string,
			// string, Form, bool) used to pick the Invoke overload, and parms4A holds its four
			// arguments.
			object[]			parms3A = new Object[2];
			Type[]				parms3B = new Type[4];
			MethodInfo			form_invoke;
			object[]			parms4A = new Object[4];		
	
			string				xml_data;

		
			in_loop	= false;

			// {update.xml}

			my_file		= RPath + "NETUpdate.XML";
			if ( File.Exists(my_file) == true )
			{
				// Any failure while reading or parsing NETUpdate.XML, or during the retry, is
				// swallowed and launch proceeds. Update values set before the failure stay set.
				try
				{
					// read file.

					FileStream	pFile;
					int			text_cxx;
					byte[]		text_ptr;
					Encoding	the_coder;
					string		fileData;
					XmlDocument	pXml;

					pFile = new FileStream(my_file,FileMode.Open,FileAccess.Read);
					text_cxx = (int)pFile.Length;
					text_ptr = new byte[text_cxx];
					pFile.Read(text_ptr,0,text_cxx);
					pFile.Close();
					the_coder = new UTF8Encoding();
					fileData = the_coder.GetString(text_ptr,0,text_cxx);

					pXml = new XmlDocument();
					// With no resolver, external DTDs and entities are not fetched while parsing.
					pXml.XmlResolver = null;
					pXml.LoadXml(fileData);
					XmlElement _netupdate = pXml["NETUpdate"];
					if ( _netupdate != null )
					{
						XmlElement _param = _netupdate["Parameter"];
						if ( _param != null )
						{
							xml_data = string.Empty;
							// The first text node under Parameter is the payload, and other child
							// nodes are ignored.
							foreach ( XmlNode node in _param.ChildNodes )
							{
								if ( node.NodeType == XmlNodeType.Text )
								{
									xml_data = node.Value;
									break;
								}
							}

							// data.

							if ( xml_data.Length > 0 )
							{
								// my_xml.

								string[] my_xml = the_coder.GetString(Convert.FromBase64String(xml_data)).Split('\t');
								// The payload is Base64 of UTF-8 text with tab-separated fields:
								// timeout, URL, gate, key, then group\build. Fewer than five
								// fields skips everything, and a non-numeric timeout throws into
								// the catch above.
								if ( my_xml.Length >= 5 )
								{
									UpdateTimeout	= Convert.ToInt32(my_xml[0]);
									UpdateURL		= my_xml[1];
									UpdateGate		= my_xml[2];
									UpdateKey		= my_xml[3];
									// Example: "2.0\B7" gives group "2.0" and build "B7". A value
									// without a backslash is all build, with group "1.1".
									int x			= my_xml[4].IndexOf("\\");
									if (x < 0)
									{
										UpdateGroup = "1.1";
										UpdateBuild = my_xml[4];
									}
									else
									{
										UpdateGroup = my_xml[4].Substring(0,x);
										UpdateBuild = my_xml[4].Substring(x + 1);
									}
							
									// prompt.

									if ( _netupdate["ErrorLog"] != null || _netupdate["ErrorFatal"] != null )
									{
										// Reached only when NETUpdate.XML also has an ErrorLog or
										// ErrorFatal element; the retry runs only if the user
										// answers Yes.
										string	the_title;
										string	the_prompt;
										string	the_guid;
										FormConnect		pChild;
						
										the_title	= "Internet Update";
										the_prompt	= "Your last internet update" + "\r\n";
										the_prompt	= the_prompt + "was not fully successful." + "\r\n";
										the_prompt	= the_prompt + "\r\n";
										the_prompt	= the_prompt + "Would you like to try again?";

										if ( MessageBox.Show
											(
											this, 
											the_prompt,
											the_title,
											MessageBoxButtons.YesNo,
											MessageBoxIcon.Question
											) == DialogResult.Yes
											)
										{
											the_guid		= string.Empty;
											pChild			= new FormConnect();
											pChild.Owner	= this;
											pChild.Show();
											pChild.Activate();
											pChild.Owner.Enabled = false;
											Application.DoEvents();

											ProxyParamMachine p_machine = new ProxyParamMachine();
											// Proxy settings are loaded with Read before they are
											// passed to the service call.
											p_machine.Read();

											ProxyParamUser p_user = new ProxyParamUser();
											p_user.Read();

											// DoUpdate catches its own failures and shows a
											// message, so the owner is re-enabled and the connect
											// box closed afterwards.
											DoUpdate(this,p_machine,p_user,UpdateURL,UpdateTimeout,UpdateGate,UpdateKey,UpdateGroup,UpdateBuild,the_guid);
											pChild.Owner.Enabled = true;
											pChild.Close();
											Application.DoEvents();

											// With this set, no library form is loaded, and the
											// tick handler closes this form, ending the run.
											in_loop	= true;

										}
									}
								}
							}
						}
					}
				}
				catch
				{
				}
			}

			// The form type is compared after trimming and upper-casing, so " libProdForm "
			// selects the first case; any other value throws.
			if ( in_loop == false )
			{
				// testing.

				switch ( FormType.Trim().ToUpper() )
				{
				// prod-form.

				case "LIBPRODFORM":
			
					// load.

					form_path	= RPath + "LibProdForm.DLL";
					if ( File.Exists(form_path) == true )
					{
						my_type			= Assembly.LoadFrom(form_path).GetType("Library.ProdFormLoad");
						my_object		= Activator.CreateInstance(my_type);
						get_info_xml	= my_type.GetMethod("GetInfoXML");
						parms3A[0]		= FormPath;
						parms3A[1]		= FormName;
						try
						{
							// The library's info string is wrapped in a Packet root before
							// parsing, so it may be a run of sibling elements. Info must be filled
							// before RegistryUpdate runs and before any later crash dialog reads
							// it.
							Info.MarkupIn("<Packet>" + (string)get_info_xml.Invoke(my_object,parms3A) + "</Packet>","Packet");
						}
						catch ( Exception error )
						{
							// Reflection wraps the library's exception. Only the innermost message
							// is kept, so the crash dialog shows that message with this method's
							// stack trace.
							throw new Exception(error.GetBaseException().Message);
						}

						// registry.

						RegistryUpdate();

						parms3B[0]		= typeof(string);
						parms3B[1]		= typeof(string);
						parms3B[2]		= typeof(Form);
						parms3B[3]		= typeof(bool);
						form_invoke		= my_type.GetMethod("Invoke",parms3B);
						parms4A[0]		= FormPath;
						parms4A[1]		= FormName;
						parms4A[2]		= this;
						parms4A[3]		= StoreLocal;
						try
						{
							// The library's Invoke receives this form and StoreLocal, and this
							// call returns only when it does, still inside TimerMain_Tick.
							form_invoke.Invoke(my_object,parms4A);
						}
						catch ( Exception error )
						{
							throw new Exception(error.GetBaseException().Message);
						}

						break;
					}
					else
					{
						throw new Exception("File \"" + form_path + "\" not found");
					}

				// base-form.

				case "LIBBASEFORM":
			
					// load.

					form_path	= RPath + "LibBaseForm.DLL";
					if ( File.Exists(form_path) == true )
					{
						// Same steps as the LIBPRODFORM case, with LibBaseForm.DLL and
						// Library.BaseFormLoad. The three cases are copies, so a change to one
						// usually belongs in all of them.
						my_type			= Assembly.LoadFrom(form_path).GetType("Library.BaseFormLoad");
						my_object		= Activator.CreateInstance(my_type);
						get_info_xml	= my_type.GetMethod("GetInfoXML");
						parms3A[0]		= FormPath;
						parms3A[1]		= FormName;
						try
						{
							Info.MarkupIn("<Packet>" + (string)get_info_xml.Invoke(my_object,parms3A) + "</Packet>","Packet");
						}
						catch ( Exception error )
						{
							throw new Exception(error.GetBaseException().Message);
						}

						// registry.

						RegistryUpdate();

						parms3B[0]		= typeof(string);
						parms3B[1]		= typeof(string);
						parms3B[2]		= typeof(Form);
						parms3B[3]		= typeof(bool);
						form_invoke		= my_type.GetMethod("Invoke",parms3B);
						parms4A[0]		= FormPath;
						parms4A[1]		= FormName;
						parms4A[2]		= this;
						parms4A[3]		= StoreLocal;
						try
						{
							form_invoke.Invoke(my_object,parms4A);
						}
						catch ( Exception error )
						{
							throw new Exception(error.GetBaseException().Message);
						}

						break;
					}
					else
					{
						throw new Exception("File \"" + form_path + "\" not found");
					}

				// tool-form.

				case "LIBTOOLFORM":
			
					// load.

					form_path	= RPath + "LibToolForm.DLL";
					if ( File.Exists(form_path) == true )
					{
						my_type			= Assembly.LoadFrom(form_path).GetType("Library.ToolFormLoad");
						my_object		= Activator.CreateInstance(my_type);
						get_info_xml	= my_type.GetMethod("GetInfoXML");
						parms3A[0]		= FormPath;
						parms3A[1]		= FormName;
						try
						{
							Info.MarkupIn("<Packet>" + (string)get_info_xml.Invoke(my_object,parms3A) + "</Packet>","Packet");
						}
						catch ( Exception error )
						{
							throw new Exception(error.GetBaseException().Message);
						}

						// registry.

						RegistryUpdate();

						parms3B[0]		= typeof(string);
						parms3B[1]		= typeof(string);
						parms3B[2]		= typeof(Form);
						parms3B[3]		= typeof(bool);
						form_invoke		= my_type.GetMethod("Invoke",parms3B);
						parms4A[0]		= FormPath;
						parms4A[1]		= FormName;
						parms4A[2]		= this;
						parms4A[3]		= StoreLocal;
						try
						{
							form_invoke.Invoke(my_object,parms4A);
						}
						catch ( Exception error )
						{
							throw new Exception(error.GetBaseException().Message);
						}

						break;
					}
					else
					{
						throw new Exception("File \"" + form_path + "\" not found");
					}

				// unknown.

				default:
					throw new Exception("Unknown form type \"" + FormType + "\"");
				}
			}
		}

		/// <summary>
		/// Records the launched form under the current user's Install key for the library's
		/// ServiceGate and UpdateBuild, after clearing the matching machine-wide values. Both
		/// values must be in Info, and every registry error is swallowed so that launch goes on.
		/// </summary>
		private void RegistryUpdate()
		{
			string s_update_build;
			string s_service_gate;

			string	the_data;

			try
			{
				// values.

				s_update_build	= string.Empty;
				s_service_gate	= string.Empty;

				if ( Info.TestValue("UpdateBuild") == true )
				{
					s_update_build	= Info.GetString("UpdateBuild");
					if ( Info.TestValue("ServiceGate") == true )
					{
						s_service_gate	= Info.GetString("ServiceGate");

						// install.

						the_data	= "TelnoVio\\" + s_service_gate + "\\" + "Install" + "\\" + s_update_build;
						RegistryDelete(WorkRegType.Machine,the_data);
						WorkRegKey	pKey;
						pKey		= new WorkRegKey(WorkRegType.User,WorkRegMode.WriteCreate);
						if ( WorkReg.KeyBuild(pKey,s_service_gate,s_update_build) == true )
						{
							if ( pKey.StepIn("Install") == true )
							{
								RegistryWrite(pKey.Key);
							}
							pKey.Close();
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Deletes every existing value first so nothing from an earlier launch lingers. It then
		/// writes the executable path as the default value and copies the optional Info values that
		/// are present; Profiles, ProductClass and ProductType are written only for LIBPRODFORM.
		/// </summary>
		private void RegistryWrite(Microsoft.Win32.RegistryKey k)
		{
			string[] v;

			// clear.

			v			= k.GetValueNames();
			foreach ( string m in v )
			{
				k.DeleteValue(m);
			}

			//write.

			k.SetValue(string.Empty,EName);
			k.SetValue("Runtime",Runtime);
			k.SetValue("FormName",FormName);
			k.SetValue("FormType",FormType);
			if ( Info.TestValue("NameCompany") == true )
			{
				k.SetValue("NameCompany",Info.GetString("NameCompany"));
			}
			if ( Info.TestValue("NameProduct") == true )
			{
				k.SetValue("NameProduct",Info.GetString("NameProduct"));
			}

			// type-in.

			switch ( FormType.Trim().ToUpper() )
			{
				// prod-form.

				case "LIBPRODFORM":
					if ( Info.TestValue("Profiles") == true )
					{
						k.SetValue("Profiles",Info.GetString("Profiles"));
					}
					if ( Info.TestValue("ProductClass") == true )
					{
						k.SetValue("ProductClass",Info.GetString("ProductClass"));
					}
					if ( Info.TestValue("ProductType") == true )
					{
						k.SetValue("ProductType",Info.GetString("ProductType"));
					}
					break;
			}

			// resource.

			if ( Info.TestValue("ResourceFile") == true )
			{
				k.SetValue("ResourceFile",Info.GetString("ResourceFile"));
			}

			if ( Info.TestValue("About") == true )
			{
				k.SetValue("About",Info.GetString("About"));
			}
		}

		private void RegistryDelete(WorkRegType the_type,string the_path)
		{
			WorkRegKey pKey;		
			// Opens the path for writing; if it exists, its values are cleared before the key is
			// closed.
			pKey	= new WorkRegKey(the_type,WorkRegMode.Write);
			if ( WorkReg.KeyPath(pKey,the_path) == true )
			{
				RegKeyUtil.ValueClear(pKey.Key);
				pKey.Close(true);
			}
		}

		/// <summary>
		/// utility.
		/// </summary>

		private void DoReport(Form parent_form,ProxyParamMachine p_machine,ProxyParamUser p_user,
			string service_url,int service_timeout,string service_gate,string service_key,
			string the_program,string the_update,string description,string the_user)
		{
			// The description is sent as Base64 of its UTF-8 bytes, so line breaks and markup in
			// the error text survive the XML, and an empty build or user becomes "Unknown". Any
			// failure, including Abort in the retry dialog, ends in a message box instead of an
			// exception.
			try
			{
				string _service	= "Critical";
				string _command	= "Report";

				string _parameters = 
					"<Program Data=\"" + MyXMLEscape.Out(the_program) 
					+ "\" /><Update  Data=\"" + MyXMLEscape.Out(the_update.Length > 0 ? the_update : "Unknown") 
					+ "\" /><Description>" + Convert.ToBase64String((new UTF8Encoding()).GetBytes(description))
					+ "</Description><User    Data=\"" + MyXMLEscape.Out(the_user.Length > 0 ? the_user : "Unknown") 
					+ "\" />";

				// do-service.

				DoService(parent_form,p_machine,p_user,service_url,service_timeout,service_gate,service_key,_service,_command,_parameters);
			}
			catch
			{
				// message.

				System.Windows.Forms.MessageBox.Show(parent_form,"Could not complete the error report.","Error",System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Refreshes and starts the updater. The CRC of the local NETUpdate.exe is compared with
		/// the CRC the service reports, and the program is downloaded only when they differ. The
		/// download is checked against that CRC, written over the old file with the service's date,
		/// and then started.
		/// </summary>
		private void DoUpdate(Form parent_form,ProxyParamMachine p_machine,ProxyParamUser p_user,
			string service_url,int service_timeout,string service_gate,string service_key,
			string update_group,string update_build,string the_guid)
		{
			try
			{
				// program.

				long		c_proc	= 0;

				// A missing NETUpdate.exe keeps c_proc at 0, so it is downloaded unless the
				// service reports a CRC of 0.
				string		f_main	= FormPath + "NETUpdate.exe";

				if ( File.Exists(f_main) == true )
				{
					// open-file.

					FileStream	pFile;
					int			text_cxx;
					byte[]		text_ptr;

					pFile		= new FileStream(f_main,FileMode.Open,FileAccess.Read);
					text_cxx	= (int)pFile.Length;
					text_ptr	= new byte[text_cxx];
					pFile.Read(text_ptr,0,text_cxx);
					pFile.Close();

					// calculate.

					CRC32	pCRC;

					pCRC	= new CRC32();
					pCRC.Start();
					pCRC.DoData(text_ptr,text_cxx);
					pCRC.Stop();

					c_proc		= pCRC.CRC;
				}

				// credential

				string _service0A	= "Update";
				string _command0A	= "ProgramData";
				string _parameters0A	= "";

				XmlDocument _pRetData0A;
				_pRetData0A = DoService(parent_form,p_machine,p_user,service_url,service_timeout,service_gate,service_key,_service0A,_command0A,_parameters0A);
				DateTime r_date	= Convert.ToDateTime(_pRetData0A["Data"]["Program"].GetAttribute("Date"));
				int		 r_size	= Convert.ToInt32(_pRetData0A["Data"]["Program"].GetAttribute("Size"));
				long	 r_crc	= Convert.ToInt64(_pRetData0A["Data"]["Program"].GetAttribute("CRC"));

				// test.

				if ( c_proc != r_crc )
				{
					string _service0B	= "Update";
					string _command0B	= "GetProgram";
					string _parameters0B	= "";

					XmlDocument _pRetData0B;

					_pRetData0B = DoService(parent_form,p_machine,p_user,service_url,service_timeout,service_gate,service_key,_service0B,_command0B,_parameters0B);

					// extract.

					string		the_file	= string.Empty;
					XmlNodeList	the_list	= _pRetData0B["Data"]["Program"].ChildNodes;
					int			n_node		= the_list.Count;
					for ( int i = 0 ; i < n_node ; i++ )
					{
						if ( the_list[i].NodeType == XmlNodeType.Text )
						{
							the_file = the_list[i].Value;
							break;
						}
					}

					// denote.

					ArrayList	buff_type	= new ArrayList();
					buff_type.Add("$Build_1.0_Mode_0$");
					buff_type.Add("$Build_1.0_Mode_1$");
					// The payload must start with one of the markers: index 0 means plain Base64,
					// and index 1 means Base64 of LZW-compressed data. The marker is removed
					// before decoding, and anything else throws.
					int def	= -1;
					for (int i = 0; i < buff_type.Count; i++ )
					{
						string test = (string)buff_type[i];
						if ( the_file.StartsWith(test) == true )
						{
							the_file	= the_file.Substring(test.Length);
							def			= i;
							break;
						}
					}

					// decode 

					byte[] buff_data;				

					switch ( def )
					{
						case 0:
							buff_data		= Convert.FromBase64String(the_file);
							break;
						case 1:	
							buff_data		= CompLZW.CompOut(Convert.FromBase64String(the_file)); 
							break;
						default:
							throw new Exception("Cannot decode file {Unknown header}");
					}
					int buff_cxx	= buff_data.Length;

					// check.

					CRC32	pCRC;

					pCRC	= new CRC32();
					pCRC.Start();
					pCRC.DoData(buff_data,buff_cxx);
					pCRC.Stop();
					
					// The decoded bytes are verified before the old file is touched, so a bad
					// download leaves it in place.
					if ( pCRC.CRC != r_crc )
					{
						throw new Exception("Cannot decode file {CRC mismatch}");
					}

					// delete-file.

					if ( File.Exists(f_main) == true )
					{
						// Read-only is cleared so FileMode.Create can overwrite the file.
						if ( ((int)File.GetAttributes(f_main) & (int)FileAttributes.ReadOnly ) == (int)FileAttributes.ReadOnly )
						{
							File.SetAttributes(f_main,File.GetAttributes(f_main) & (~FileAttributes.ReadOnly));
						}
					}

					// create-file.

					FileStream pFile;

					pFile	= new FileStream(f_main,FileMode.Create,FileAccess.Write);
					pFile.Write(buff_data,0,buff_cxx);
					pFile.Close();

					// time-stamps.

					File.SetCreationTime(f_main,r_date);
					File.SetLastWriteTime(f_main,r_date);
					File.SetLastAccessTime(f_main,r_date);
				}

				// Arguments are timeout, URL, gate, key, then "group\build" in quotes, e.g. 30000
				// <url> SSL SSL "1.1\B7". Only the last is quoted, so the others must contain no
				// spaces.
				System.Diagnostics.Process.Start(f_main,
					service_timeout.ToString() + " " +
					service_url                + " " +
					service_gate               + " " +
					service_key                + " " +
					"\"" + update_group       + @"\" +
					update_build               + "\""
					);
			}
			catch
			{
				// message.

				System.Windows.Forms.MessageBox.Show(parent_form,"Could not complete the update.","Error",System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Wraps gate, service, command and the caller's parameters in a Data packet, signs it with
		/// a Base64 MD5 of packet plus key, and sends it until it succeeds or the user aborts.
		/// Parameters are inserted as they are, so callers must escape them, as DoReport does.
		/// </summary>
		private XmlDocument DoService(Form parent_form,ProxyParamMachine p_machine,ProxyParamUser p_user,
			string service_url,int service_timeout,string service_gate,string service_key,
			string the_service,string the_command,string parameters)
		{
			string			_send_data	= "<Data>"																	+ "\r\n"
				+ "\t"		+ "<Gate Data=\""		+	service_gate	+ "\" />"	+ "\r\n"
				+ "\t"		+ "<Service Data=\""	+	the_service	+ "\" />"	+ "\r\n"
				+ "\t"		+ "<Command Data=\""	+	the_command	+ "\" />"	+ "\r\n"
				+ "\t"		+ "<Parameter>"															+ "\r\n"
				+ parameters
				+ "\t"		+ "</Parameter>"														+ "\r\n"
				+ "</Data>"																		+ "\r\n";

			_send_data	= MyXMLText.Collapse(_send_data);

			// The hash covers the collapsed text plus service_key, which is not sent itself. It
			// must be computed after Collapse, over the exact text that is sent.
			string	_send_hash			= Convert.ToBase64String((new MD5CryptoServiceProvider()).ComputeHash((new UTF8Encoding()).GetBytes(_send_data + service_key)));

			XmlDocument _result_packet	= new XmlDocument();
			_result_packet.XmlResolver	= null;

			// service.

			ManagerSoap m_service	= new ManagerSoap();
			m_service.Url			= service_url;
			m_service.Timeout		= service_timeout;

			// proxy.

			p_machine.Setup(m_service);
			p_user.Setup(m_service);

			// invoke.

			bool	the_done = false;

			while ( the_done == false )
			{
				// Clears the previous attempt's reply before the next one is loaded.
				_result_packet.RemoveAll();

				// try.

				try
				{
					_result_packet.LoadXml(m_service.Service(_send_data,_send_hash));

					// A reply holding Data/Error counts as a failure and goes through the same
					// retry prompt as a network error.
					if ( _result_packet["Data"]["Error"] != null )
					{
						throw new Exception(_result_packet["Data"]["Error"].GetAttribute("Data"));
					}

					the_done	= true;
				}
				catch
				{
					FormRetryFail	pFail;
					pFail	= new FormRetryFail();
					// Abort rethrows the original exception to the caller; any other result tries
					// again with the same packet and hash.
					if ( pFail.ShowDialog(parent_form) == DialogResult.Abort )
					{
						throw;
					}
				}
				System.Windows.Forms.Application.DoEvents();
			}

			// complete.

			return _result_packet;
		}
	}
}
