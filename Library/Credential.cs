/*
 * Runs software activation against a remote record service and the local machine registry.
 * Register first reads the stored record from an Activate subkey. If a record exists, it can ask
 * the service for the current copy, reject a disabled credential, and rewrite the registry only
 * when the reply changed something. If none exists, it shows an activation form, and on OK inserts
 * a new record with a fresh GUID, merges the reply and stores it. Each request is signed with an
 * MD5 hash of the request text plus a shared key; Unregister, RegistryPut and MoveRecord work on
 * the same subkey.
 */
using System;
using System.Xml;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Library;

namespace Library
{

public class Credential
{
	public static DialogResult Register(string the_url, int the_timeout, string the_gate, string the_key, string the_build, string my_database, string my_table, bool validate, string a_dir, string a_name, Form the_parent, CredRecord record, int trial, InitFile init_parent, ProxySetup proxy_setup, StateList the_states)
	{
		return Register(the_url, the_timeout, the_gate, the_key, the_build, my_database, my_table, validate, a_dir, a_name, the_parent, record, trial, init_parent, proxy_setup, the_states, null);
	}

	public static DialogResult Register(string the_url, int the_timeout, string the_gate, string the_key, string the_build, string my_database, string my_table, bool validate, string a_dir, string a_name, Form the_parent, CredRecord record, int trial, InitFile init_parent, ProxySetup proxy_setup, StateList the_states, CallbackCredFormAction f_action)
	{
		DialogResult dr;
		bool ok;

		// Stays OK when a record already exists, so the caller gets OK after a validation that
		// passed or was skipped.
		dr = DialogResult.OK;
		// ====================================================================
		ok = false;
		try
		{
			// False means the key or Activate subkey was not found. An exception, such as the
			// blank-GUID one from CredRecord.RegistryGet, is rewrapped in text that CredRegErr
			// recognises.
			ok = RegistryGet(the_gate, the_build, record);
		}
		catch (System.Exception e)
		{
			throw new System.Exception("The credential record could not be loaded {" + e.Message + "}");
		}
		// ====================================================================
		if (ok)
		{
			if (validate)
			{
				Library.ManagerObj	sr;
				XmlDocument			xd;
				string				sdb;
				string				sgs;
				string				sdt;
				string				est;
				bool				chg;

				sr = proxy_setup.GetManager();
				sr.Parent = the_parent;
				sr.Url     = the_url;
				sr.Timeout = the_timeout;
				xd = new XmlDocument();
				sdb = "Database";
				sgs = "RecordRead";
				est = "<Data>\r\n\t<Gate Data=\"" + the_gate + "\" />\r\n\t<Service Data=\"" + sdb + "\" />\r\n\t<Command Data=\"" + sgs + "\" />\r\n\t<Parameter>\r\n\t\t<Database Name=\"" + my_database + "\" />\r\n\t\t<Record>\r\n\t\t\t<Table Name=\"" + my_table + "\">\r\n\t\t\t\t<MyGuid Data=\"" + record.guid + "\" />\r\n\t\t\t</Table>\r\n\t\t</Record>\r\n\t</Parameter>\r\n</Data>\r\n";
				// Line breaks and tabs are removed before hashing so the signed text is exactly
				// the text that is sent.
				est = est.Replace("\r\n", System.String.Empty);
				est = est.Replace("\t", System.String.Empty);
				// The signature is the Base64 form of the MD5 hash of the UTF-8 bytes of the
				// request followed by the_key.
				sdt = Convert.ToBase64String((new MD5CryptoServiceProvider()).ComputeHash((new System.Text.UTF8Encoding()).GetBytes(est + the_key)));
				try
				{
					xd.LoadXml(sr.Service(est, sdt));
					// An error can come at the Data level or inside the record; either one becomes
					// the validation failure message.
					if (xd["Data"]["Error"] != null)
					{
						throw new Exception(xd["Data"]["Error"].GetAttribute("Data"));
					}
					if (xd["Data"]["Record"]["Error"] != null)
					{
						throw new Exception(xd["Data"]["Record"]["Error"]["Text"].GetAttribute("Data"));
					}
					// ========================================================
					try
					{
						XmlElement xe;

						// IsDisabled takes priority: when it is present, DateDisabled is not
						// consulted. A value that doesn't parse as a boolean counts as not
						// disabled.
						xe = (XmlElement) xd["Data"]["Record"]["Table"]["IsDisabled"];
						if (xe != null)
						{
							if (xe.HasAttribute("Data"))
							{
								bool bb;

								bb = false;
								try
								{
									bb = Convert.ToBoolean(xe.GetAttribute("Data"));
								}
								catch
								{
								}
								if (bb)
								{
									throw new System.Exception("Disabled");
								}
							}
						}
						else
						{
							xe = (XmlElement) xd["Data"]["Record"]["Table"]["DateDisabled"];
							if (xe != null)
							{
								if (xe.HasAttribute("Data"))
								{
									DateTime dt_now;
									DateTime dt_off;

									dt_now = DateTime.Now;
									// If the date doesn't parse, dt_off stays equal to now and the
									// check passes, so only a readable past date disables.
									dt_off = dt_now;
									try
									{
										dt_off = Convert.ToDateTime(xe.GetAttribute("Data"));
									}
									catch
									{
									}
									if (dt_off < dt_now)
									{
										throw new System.Exception("Disabled");
									}
								}
							}
							else
							{
								// A table with neither indicator is treated as inactive.
								throw new System.Exception("No indicator found");
							}
						}
					}
					catch (System.Exception e1)
					{
						// The "not active" wording is what CredRegErr.Message uses to show the
						// disabled notice.
						throw new System.Exception("Credential \"" + record.guid + "\" not active {" + e1.Message + "}");
					}
				}
				catch (System.Exception e)
				{
					throw new System.Exception("The software could not be validated {" + e.Message + "}");
				}
				// ========================================================
				chg = false;
				try
				{
					// The registry is rewritten only when MarkupIn reports a change.
					chg = record.MarkupIn(xd["Data"]["Record"]["Table"].OuterXml);
				}
				catch (System.Exception e)
				{
					throw new System.Exception("The credential record could not be updated {" + e.Message + "}");
				}
				if (chg)
				{
					RegistryPut(the_gate, the_build, record);
				}
			}
		}
		else
		{
			// A non-empty a_name selects a plug-in form loaded from a_dir; otherwise the built-in
			// default form is shown. Any result other than OK returns without activating.
			if (a_name.Length > 0)
			{
				dr = CredFormLoad.Invoke(a_dir, a_name, the_parent, CredFormMode.CredentialAdd, record, trial, init_parent, proxy_setup, the_states, f_action);
			}
			else
			{
				FormCredDefault	fcd;
				
				fcd = new FormCredDefault(proxy_setup);
				dr = fcd.ShowDialog(the_parent);
			}
			if (dr == DialogResult.OK)
			{
				// Gives the record a new GUID and clears code and dates. Field values already in
				// record.data are kept and sent by MarkupOut.
				record.New();
				// ========================================================
				Library.ManagerObj	sr;
				XmlDocument			xd;
				string				sdb;
				string				sgs;
				string				sdt;
				string				est;

				sr = proxy_setup.GetManager();
				sr.Parent = the_parent;
				sr.Url     = the_url;
				sr.Timeout = the_timeout;
				xd = new XmlDocument();
				sdb = "Database";
				sgs = "RecordInsert";
				est = record.MarkupOut();
				if (trial > 0)
				{
					// For trial 30, a disable date 30 days after today is added, written in the
					// DateTime's default current-culture text.
					est = est + "<DateDisabled Data=\"" + System.DateTime.Today.AddDays(trial) + "\" />\r\n";
				}
				est = "<Data>\r\n\t<Gate Data=\"" + the_gate + "\" />\r\n\t<Service Data=\"" + sdb + "\" />\r\n\t<Command Data=\"" + sgs + "\" />\r\n\t<Parameter>\r\n\t\t<Database Name=\"" + my_database + "\" />\r\n\t\t<Log>\r\n\t\t\t<Security Data=\"0\" />\r\n\t\t\t<Signature Data=\"Credential.Register\" />\r\n\t\t\t<Reason Data=\"Software Activation\" />\r\n\t\t</Log>\r\n\t\t<Record>\r\n\t\t\t<Table Name=\"" + my_table + "\">\r\n" + est + "\t\t\t</Table>\r\n\t\t</Record>\r\n\t</Parameter>\r\n</Data>\r\n";
				est = est.Replace("\r\n", System.String.Empty);
				est = est.Replace("\t", System.String.Empty);
				sdt = Convert.ToBase64String((new MD5CryptoServiceProvider()).ComputeHash((new System.Text.UTF8Encoding()).GetBytes(est + the_key)));
				try
				{
					xd.LoadXml(sr.Service(est, sdt));
					if (xd["Data"]["Error"] != null)
					{
						throw new Exception(xd["Data"]["Error"].GetAttribute("Data"));
					}
					if (xd["Data"]["Record"]["Error"] != null)
					{
						throw new Exception(xd["Data"]["Record"]["Error"]["Text"].GetAttribute("Data"));
					}
				}
				catch (System.Exception e)
				{
					throw new System.Exception("The software could not be activated {" + e.Message + "}");
				}
				// ========================================================
				try
				{
					// The change flag is ignored here because the new record is always written
					// below.
					record.MarkupIn(xd["Data"]["Record"]["Table"].OuterXml);
				}
				catch (System.Exception e)
				{
					throw new System.Exception("The credential record could not be updated {" + e.Message + "}");
				}
				// ========================================================
				bool ok2;

				ok2 = false;
				WorkRegKey	wk = new WorkRegKey(WorkRegType.LocalMachine, WorkRegMode.WriteOnly);
				// If the key can't be built or the Activate subkey can't be entered, activation
				// fails even though the service accepted the insert.
				if (WorkReg.KeyBuild(wk, the_gate, the_build))
				{
					if (wk.StepIn("Activate"))
					{
						record.RegistryPut(wk.Key);
						ok2 = true;
					}
					wk.Close();
				}
				if (!ok2)
				{
					throw new System.Exception("The credential record could not be created");
				}
			}
		}
		return dr;
	}

	/// <summary>
	/// Clears the values under the Activate subkey for this gate and build.
	/// </summary>
	public static void Unregister(string the_gate, string the_build)
	{
		WorkRegKey	wk = new WorkRegKey(WorkRegType.LocalMachine, WorkRegMode.Write);
		if (WorkReg.KeyBuild(wk, the_gate, the_build))
		{
			if (wk.StepIn("Activate"))
			{
				RegKeyUtil.ValueClear(wk.Key);
			}
			wk.Close(true);
		}
	}

	/// <summary>
	/// Returns false when the key or subkey does not exist. Values are read into record only when
	/// both open.
	/// </summary>
	public static bool RegistryGet(string the_gate, string the_build, Library.CredRecord record)
	{
		bool			bool_ok;
		WorkRegKey	wk = new WorkRegKey(WorkRegType.LocalMachine, WorkRegMode.ReadOnly);

		bool_ok = false;
		if (WorkReg.KeyBuild(wk, the_gate, the_build))
		{
			if (wk.StepIn("Activate"))
			{
				record.RegistryGet(wk.Key);
				bool_ok = true;
			}
			wk.Close();
		}
		return bool_ok;
	}

	public static bool RegistryPut(string the_gate, string the_build, Library.CredRecord record)
	{
		bool			bool_ok;
		WorkRegKey	wk = new WorkRegKey(WorkRegType.LocalMachine, WorkRegMode.Write);

		bool_ok = false;
		if (WorkReg.KeyBuild(wk, the_gate, the_build))
		{
			if (wk.StepIn("Activate"))
			{
				record.RegistryPut(wk.Key);
				bool_ok = true;
			}
			wk.Close();
		}
		return bool_ok;
	}

	/// <summary>
	/// Copies the values from the key at the_path into the Activate subkey, then clears the values
	/// at the source.
	/// </summary>
	public static void MoveRecord(WorkRegType the_type, string the_path, string the_gate, string the_build)
	{
		WorkRegKey	wc = new WorkRegKey(the_type, WorkRegMode.Write);
		if (WorkReg.KeyPath(wc, the_path))
		{
			WorkRegKey	wk = new WorkRegKey(WorkRegType.LocalMachine, WorkRegMode.WriteOnly);
			if (WorkReg.KeyBuild(wk, the_gate, the_build))
			{
				if (wk.StepIn("Activate"))
				{
					RegKeyUtil.ValueCopy(wc.Key, wk.Key, false);
					wk.Close();
				}
			}
			RegKeyUtil.ValueClear(wc.Key);
			wc.Close(true);
		}
	}
}

}; // namespace Library
