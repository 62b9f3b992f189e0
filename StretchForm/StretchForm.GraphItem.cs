using System;
using System.Diagnostics;
using System.Timers;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Microsoft.Win32;

using Library;


namespace StretchForm
{
	public partial class StretchForm: BaseForm
	{
		/// <summary>
		/// List entry whose ToString gives text, so a list control shows text while name keeps the
		/// key.
		/// </summary>
		protected class GraphItem
		{
			public GraphItem()
			{
				name = String.Empty;
				text = String.Empty;
				track = false;
			}

			/// <summary>
			/// The shown text defaults to the name.
			/// </summary>
			public GraphItem(string name)
			{
				this.name = name;
				this.text = name;
				this.track = false;
			}

			public GraphItem(string name, string text)
			{
				this.name = name;
				this.text = text;
				this.track = false;
			}

			public GraphItem(string name, string text, bool track)
			{
				this.name = name;
				this.text = text;
				this.track = track;
			}

			public override string ToString()
			{
				return this.text;
			}

			public string name; public string text; public bool track;
		}

		void SetClipRate(string name, decimal p)
		{
			// Clipping is keyed by the upper-cased name, while the init token keeps the name as
			// given, so lookups in Clipping must upper-case too.
			Clipping[name.ToUpper()] = p;
			Init.TokenSet("Clip" + name, p);
		}

		DialogResult DoPresentation(string name, Packet data_bank)
		{
			DialogResult rc = DialogResult.None;

			FormShow f = new FormShow();
			f.Init.Parent = Init;
			f.RPath = RPath;

			// RPath is joined by plain concatenation, so it must end with its own separator.
			f.TheShow.FileIn(RPath + name + ".NETPresent");

			f.DataBank.Import(data_bank);

			// Only on OK is the output applied and data_bank emptied and refilled from the form;
			// on any other result the caller's packet is left as it was.
			if ((rc = f.DoShow(this)) == DialogResult.OK)
			{
				f.Output(this, Init, GetFontFactor(GetFontSize()));

				data_bank.Reset();
				data_bank.Import(f.DataBank);
			}
			
			return rc;
		}

		DialogResult DoCredential(Form the_parent)
		{
			DialogResult rc = DialogResult.None;
			// Cleared first so that a load or registration that fails leaves no stale record.
			CRecord.Clear();

			string ini_text = String.Empty;
			bool loaded = false;
			ResLoad rl = new ResLoad();
			InitFile ini = new InitFile();

			try
			{
				ini_text = rl.LoadString(RName + @"|Credential.Init");
				ini.FileText(ini_text);

				loaded = true;
			}
			catch
			{}

			// If the resource cannot be loaded or parsed, no registration is tried and None is
			// returned.
			if (loaded)
			{
				// Let the person connecting with data base know things
				string name_base = ini.GetString(ini.TokenAssert("NameDatabase"));
				string name_table = ini.GetString(ini.TokenAssert("NameTable"));
				string name_field = ini.GetString("NameField");
				CRecord.Parse(name_field);
				int trial = ini.GetInt32("Trial");
				bool is_validate = ini.GetBoolean("Validate");
				string form_name = ini.GetString("FormName");

				string help = ini.GetString("Help");
				// An empty Help entry falls back to the built-in text.
				if (help.Length > 0)
					CHelp = help;
				else
					CHelp = "To change the information in any of the above disabled fields call:\r\n" +
							"    Contoso Labs Ltd.\r\n" +
							"    (555) 010-0199\r\n" +
							"\r\nSelect the Help|About... menu for additional information.";


				try
				{
					rc = Credential.Register
					(
						//
						// Registration Service Host
						//
						ServiceURL,
						ServiceTimeout,
						ServiceGate,
						ServiceKey,

						//
						// Database/Host Information
						//
						UpdateBuild,
						name_base,
						name_table,
						is_validate,
						RPath,

						//
						// Dialog Appearance
						//
						form_name,
						the_parent,

						//
						// Operational information
						//
						CRecord,
						trial,
						Init,
						p_setup,
						s_list,

						//
						// Callback Immplementation
						//
						new CallbackCredFormAction(SubCredFormAction)
					);

			 		if (rc == DialogResult.OK)
					{
						// update the update checker
                        try
                        {
                            // A date_off that does not convert leaves UpdateLapse unchanged.
                            this.UpdateLapse = Convert.ToDateTime(CRecord.date_off).Ticks;
                        }
                        catch
                        {
                        }
					}
				}
				catch (Exception e)
				{
						CredRegErr err = new CredRegErr
						(
							DisabledHead,
							DisabledBody,
							this.CRecord.code
						);

						switch (err.Message(the_parent, e.Message))
					{
						// Unregisters and starts a new instance; this one still returns Abort.
						case CredRegErrFix.Replace:

							Credential.Unregister(ServiceGate, UpdateBuild);
							Process.Start(Application.ExecutablePath);

							break;

						case CredRegErrFix.Update:

							if (this.DoInternetUpdate(the_parent))
							{
								// The update time is stored only when the update reports success.
								this.UpdateLast = DateTime.Now.Ticks;
								AppUpdate.LastSet(ServiceGate, UpdateBuild, this.UpdateLast);
							}
							break;
					}

			    	// Every registration exception ends in Abort, whichever fix was chosen.
			    	rc = DialogResult.Abort;
                }
			
			}

			return rc;
		}

		bool DoInternetUpdate(Form the_parent)
		{
			bool allgood = false;

			try
			{
				    string payload = AppUpdate.Invoke(the_parent, p_setup, ServiceURL, ServiceTimeout, ServiceGate, ServiceKey, UpdateBuild, RPath ,this.CRecord.guid);
				// A payload that fails to parse or store is ignored, and allgood still becomes
				// true because Invoke returned.
				try 
				{
					if (this.CRecord.MarkupIn(payload))
					{
						Credential.RegistryPut(ServiceGate, UpdateBuild, this.CRecord);
					}
				}
				catch
				{
				}

				allgood = true;
			}

            catch (Exception e)
			{
				AppUpdateErr err = new AppUpdateErr
				(
					DisabledHead, 
					DisabledBody, 
					this.CRecord.code
				);

				// On Replace, unregisters and starts a new instance; the method still returns
				// false.
				if (err.Message(the_parent, e.Message) == AppUpdateErrFix.Replace)
				{
					Credential.Unregister(ServiceGate, UpdateBuild);
					Process.Start(Application.ExecutablePath);
				}
			}
			return allgood;
		}
	}
}
