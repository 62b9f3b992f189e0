/*
 * Wraps a SOAP service call so a Windows Forms parent stays responsive while the call runs, and
 * loads and stores the proxy and popup settings that shape that call in the registry. ManagerObj
 * starts the call asynchronously and pumps window messages itself until a completion callback sets
 * a shared flag or the ProxyPopup reports an action. Timeout is checked against the wrapped
 * client's Timeout value, and the user can retry or fail through the popup. ProxyParamUser and
 * ProxyParamBuild read and write their values under a "Proxy" subkey. ProxyParamUser.Setup applies
 * the proxy values to the client before it is used.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Net;
using System.Xml;
using System.Web.Services.Protocols;

namespace Library
{
	public class ManagerObj
	{
		private System.Windows.Forms.Timer	TheTimer = null;
		private ManagerSoap					Soap;
		private bool						UsePopup;
		public System.Windows.Forms.Form	Parent = null;

		/// <summary>
		/// Shared between Service and ServiceCallback; Done is the only signal the message loop
		/// uses to learn that the asynchronous call finished.
		/// </summary>
		private class AsyncState
		{
			public bool	Done;
			public AsyncState()
			{
				Done = false;
			}
		}
		public ManagerObj(ManagerSoap Soap, bool UsePopup)
		{
			TheTimer = new System.Windows.Forms.Timer();
			TheTimer.Interval = 100;
			TheTimer.Tick += new System.EventHandler(TheTimer_Tick);

			this.Soap = Soap;
			this.UsePopup = UsePopup;
		}
		public string Url
		{
			get
			{
				return Soap.Url;
			}
			set
			{
				Soap.Url = value;
			}
		}
		public int Timeout
		{
			get
			{
				return Soap.Timeout;
			}
			set
			{
				Soap.Timeout = value;
			}
		}
		/// <summary>
		/// With a Parent, runs the call through the message-pumping loop with a wait cursor;
		/// without one, calls the service synchronously and blocks. Returns the service's string,
		/// or throws when the popup ends with Fail.
		/// </summary>
		public string Service(string Data, string Key)
		{
			string Result = string.Empty;
			if (Parent != null)
			{
				// The centre of the parent's client area in screen coordinates, used to place the
				// popup each time it is shown.
				Point				Position = Parent.PointToScreen(new Point(Parent.ClientSize.Width / 2, Parent.ClientSize.Height / 2));
				Cursor				ParentCursor = Parent.Cursor;
				Parent.Cursor = Cursors.WaitCursor;

				TheTimer.Enabled = true;

				try
				{
				bool	Retry = false;
				// Each pass builds a fresh popup and starts a new asynchronous call, so a Retry
				// resends the same Data and Key from the start.
				do
				{
					Retry = false;
					ProxyPopup	ThePopup = new ProxyPopup();
					try
					{
						if (UsePopup)
						{
							ThePopup.DisplayOn(true, Parent, Position);
						}
						AsyncState			AsyncStateObj = new AsyncState();
						IAsyncResult		AsyncResult = Soap.BeginService(Data, Key, new AsyncCallback(ServiceCallback), AsyncStateObj);
						// The loop ends either by break once the call is done, or when the popup's
						// Action leaves NoAct.
						while (ThePopup.Action == ProxyAction.NoAct)
						{
							WinMSG		TheMSG = new WinMSG();
							WinAPI._GetMessage(TheMSG, IntPtr.Zero, 0, 0);
							bool		Dispatch = true;							
							// Messages in the three listed ranges are dropped when aimed at the
							// parent or any of its child windows, but still go to the popup. Every
							// other message is dispatched, so the parent keeps repainting while it
							// cannot be used.
							if (TheMSG.hwnd != ThePopup.Handle)
							{
								if (TheMSG.hwnd == Parent.Handle || WinAPI.IsChild(Parent.Handle, TheMSG.hwnd))
								{
									if ((TheMSG.message >= 0xA0 && TheMSG.message <= 0xA9)		||
										(TheMSG.message >= 0x100 && TheMSG.message <= 0x108)	||
										(TheMSG.message >= 0x200 && TheMSG.message <= 0x208))
									{
										Dispatch = false;
									}
								}
							}
							if (Dispatch)
							{
								WinAPI._DispatchMessage(TheMSG);
							}
							if (AsyncStateObj.Done)
							{
								Result = Soap.EndService(AsyncResult);
								break;
							}
							// Elapsed time is only recomputed when the clock value changes. For
							// example, with Timeout 30000 and a start at 10:00:00.000, the first
							// check after 10:00:30.000 marks the popup as timed out, and it is
							// shown then if it was not visible yet.
							DateTime	DateNow = DateTime.Now;
							if (ThePopup.DateNow != DateNow)
							{
								ThePopup.DateNow = DateNow;
								if (!ThePopup.Timeout)
								{
									int	Elapsed = (int)(ThePopup.DateNow - ThePopup.DateStart).TotalMilliseconds;
									if (Elapsed > Timeout)
									{
										ThePopup.Timeout = true;
										if (!ThePopup.State)
										{
											ThePopup.DisplayOn(false, Parent, Position);
										}
									}
								}
							}
						}
					}
					catch
					{
						throw;
					}
					finally
					{
						// Runs on success, on failure and on a rethrown exception. A visible popup
						// is closed, and the close reports failure if the timeout was reached.
						if (ThePopup.State)
						{
							bool	Success = true;
							if (ThePopup.Timeout)
							{
								Success = false;
							}
							ThePopup.DisplayOff(Success);
						}
					}
					if (ThePopup.Action == ProxyAction.Fail)
					{
						// Adds a short description of the request to the error text. Any parse
						// failure, or a missing Gate, Service or Command element, is swallowed and
						// leaves the text empty. For example, a Data root with Gate Data="g" gives
						// {Gate="g" Service="…" Command="…"}.
						string		RequestText = string.Empty;
						try
						{
							XmlDocument		RequestXML = new XmlDocument();
							RequestXML.LoadXml(Data);
							if (RequestXML["Ping"] != null)
							{
								RequestText = " {\"Ping\" request}";
							}
							else
							if (RequestXML["Log"] != null)
							{
								RequestText = " {\"Log\" request}";
							}
							else
							if (RequestXML["Data"] != null)
							{
								string		Gate_Data = RequestXML["Data"]["Gate"].GetAttribute("Data");
								string		Service_Data = RequestXML["Data"]["Service"].GetAttribute("Data");
								string		Command_Data = RequestXML["Data"]["Command"].GetAttribute("Data");
								RequestText = " {Gate=\"" + Gate_Data + "\" Service=\"" + Service_Data + "\" Command=\"" + Command_Data + "\"}";
							}
						}
						catch
						{
						}
						throw new System.Exception("Web service timed out" + RequestText);
					}
					if (ThePopup.Action == ProxyAction.Retry)
					{
						Retry = true;
					}
				} while (Retry);
				}
				finally
				{
				// Restores the cursor that was saved before the loop, even when an exception
				// leaves Service.
				TheTimer.Enabled = false;

				Parent.Cursor = ParentCursor;
				}
			}
			else
			{
				Result = Soap.Service(Data, Key);
			}
			return Result;
		}
		/// <summary>
		/// Can run on a thread other than the UI thread. It only sets the flag; EndService is
		/// called later from the loop.
		/// </summary>
		private void ServiceCallback(IAsyncResult asyncResult)
		{
			AsyncState	AsyncStateObj = (AsyncState)asyncResult.AsyncState;
			AsyncStateObj.Done = true;
		}
		private void TheTimer_Tick(object sender, EventArgs e)
		{
		}
	}
	public class ProxyParamMachine
	{
		public ProxyParamMachine()
		{
			Reset();
		}
		public void Reset()
		{
		}
		public void Read()
		{
		}
		public void Write()
		{
		}
		public void Setup(ManagerSoap Soap)
		{
		}
	}
	/// <summary>
	/// Proxy settings read from and written to the registry, then applied to a client through
	/// Setup.
	/// </summary>
	public class ProxyParamUser
	{
		public bool		UseProxy;
		public string	ProxyHost;
		public int		ProxyPort;
		public bool		UseCredential;
		public string	CredUser;
		public string	CredPass;
		public bool		UseDomain;
		public string	DomainName;
		
		public ProxyParamUser()
		{
			Reset();
		}
		public void Reset()
		{
			UseProxy = false;
			ProxyHost = string.Empty;
			ProxyPort = 0;
			UseCredential = false;
			CredUser = string.Empty;
			CredPass = string.Empty;
			UseDomain = false;
			DomainName = string.Empty;
		}
		/// <summary>
		/// Reset runs first, so any value that is missing or fails to convert keeps its default.
		/// Nested values are read only when their enabling flag is true.
		/// </summary>
		public void Read()
		{
			Reset();
			
			WorkRegKey	TheReg = new WorkRegKey(WorkRegType.CodeName, WorkRegMode.ReadOnly);
			
			if (WorkReg.KeyRoot(TheReg))
			{
				if (TheReg.StepIn("Proxy"))
				{
					try
					{
						UseProxy = Convert.ToBoolean(TheReg.Key.GetValue("UseProxy"));
					}
					catch
					{
					}
					if (UseProxy)
					{
						try
						{
							ProxyHost = Convert.ToString(TheReg.Key.GetValue("ProxyHost"));
						}
						catch
						{
						}
						try
						{
							ProxyPort = Convert.ToInt32(TheReg.Key.GetValue("ProxyPort"));
						}
						catch
						{
						}
						try
						{
							UseCredential = Convert.ToBoolean(TheReg.Key.GetValue("UseCredential"));
						}
						catch
						{
						}
						if (UseCredential)
						{
							try
							{
								CredUser = Convert.ToString(TheReg.Key.GetValue("CredUser"));
							}
							catch
							{
							}
							try
							{
								CredPass = Convert.ToString(TheReg.Key.GetValue("CredPass"));
							}
							catch
							{
							}
							try
							{
								UseDomain = Convert.ToBoolean(TheReg.Key.GetValue("UseDomain"));
							}
							catch
							{
							}
							if (UseDomain)
							{
								try
								{
									DomainName = Convert.ToString(TheReg.Key.GetValue("DomainName"));
								}
								catch
								{
								}
							}
						}
					}
				}
				TheReg.Close();
			}
		}
		/// <summary>
		/// Clears every value under the subkey before writing, so values under a disabled flag are
		/// removed. This matches the nesting that Read expects.
		/// </summary>
		public void Write()
		{
			WorkRegKey	TheReg = new WorkRegKey(WorkRegType.CodeName, WorkRegMode.WriteOnly);

			if (WorkReg.KeyRoot(TheReg))
			{
				if (TheReg.StepIn("Proxy"))
				{
					RegKeyUtil.ValueClear(TheReg.Key);
					TheReg.Key.SetValue("UseProxy", UseProxy);
					if (UseProxy)
					{
						TheReg.Key.SetValue("ProxyHost", ProxyHost);
						TheReg.Key.SetValue("ProxyPort", ProxyPort);
						TheReg.Key.SetValue("UseCredential", UseCredential);
						if (UseCredential)
						{
							TheReg.Key.SetValue("CredUser", CredUser);
							TheReg.Key.SetValue("CredPass", CredPass);
							TheReg.Key.SetValue("UseDomain", UseDomain);
							if (UseDomain)
							{
								TheReg.Key.SetValue("DomainName", DomainName);
							}
						}
					}
				}
				TheReg.Close();
			}
		}
		/// <summary>
		/// When UseProxy is false, the client's Proxy is left as it was. When UseDomain is true,
		/// the domain is added to the credentials.
		/// </summary>
		public void Setup(ManagerSoap Soap)
		{
			if (UseProxy)
			{
				IWebProxy		Proxy = new WebProxy(ProxyHost, ProxyPort);
				if (UseCredential)
				{
					ICredentials	Credentials = null;
					if (UseDomain)
					{
						Credentials = new NetworkCredential(CredUser, CredPass, DomainName);
					}
					else
					{
						Credentials = new NetworkCredential(CredUser, CredPass);
					}
					Proxy.Credentials = Credentials;
				}
				Soap.Proxy = Proxy;
			}
		}
	}
	/// <summary>
	/// Per-gate and per-build setting that decides whether ManagerObj shows its popup. It defaults
	/// to true when the key or value is missing.
	/// </summary>
	public class ProxyParamBuild
	{
		public bool		UsePopup;
		
		public ProxyParamBuild()
		{
			Reset();
		}
		public void Reset()
		{
			UsePopup = true;
		}
		public void Read(string the_gate, string the_build)
		{
			Reset();
			
			WorkRegKey	TheReg = new WorkRegKey(WorkRegType.CodeName, WorkRegMode.ReadOnly);

			if (WorkReg.KeyBuild(TheReg, the_gate, the_build))
			{
				if (TheReg.StepIn("Proxy"))
				{
					try
					{
						UsePopup = Convert.ToBoolean(TheReg.Key.GetValue("UsePopup"));
					}
					catch
					{
					}
				}
				TheReg.Close();
			}
		}
		/// <summary>
		/// Clears the build's "Proxy" subkey and then writes UsePopup as its only value.
		/// </summary>
		public void Write(string the_gate, string the_build)
		{
			WorkRegKey	TheReg = new WorkRegKey(WorkRegType.CodeName, WorkRegMode.WriteOnly);
			
			if (WorkReg.KeyBuild(TheReg, the_gate, the_build))
			{
				if (TheReg.StepIn("Proxy"))
				{
					RegKeyUtil.ValueClear(TheReg.Key);
					TheReg.Key.SetValue("UsePopup",	UsePopup);
				}
				TheReg.Close();
			}
		}
	}
}
