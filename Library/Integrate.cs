using System;
using System.IO;
using System.Collections;
using Microsoft.Win32;

namespace Library
{
	/// <summary>
	/// Integration tools
	/// </summary>
	public class Integrate
	{
		/// <summary>
		/// All systems excluding services
		/// </summary>
		/// <returns>List of SysItem objects</returns>
		public static ArrayList GetSystems()
		{
			// An empty filter lets every type pass.
			return GetSystems(string.Empty);
		}

		/// <summary>
		/// All systems with optional service type filter (assumes all types - comma delimited)
		/// </summary>
		/// <param name="filter_type">Service type filter</param>
		/// <returns>List of SysItem objects</returns>
		public static ArrayList GetSystems(string filter_type)
		{
			ArrayList FIA = new ArrayList();

			//Type filter.
			string[] type_list = new string[0]; //if none, assume all
			// Types are not trimmed, and they are compared to FormType ignoring case.
			if (filter_type.Length > 0) type_list = filter_type.Split(',');

			//Get registry list.
			WorkRegKey wrk = new WorkRegKey(WorkRegType.Machine, WorkRegMode.Read);
			// Walks root\<name>\<build>\Install. The build key name becomes UpdateBuild.
			if (WorkReg.KeyRoot(wrk))
			{
				RegistryKey rk = wrk.Key;
				string[] rka = rk.GetSubKeyNames();
				foreach (string rks in rka)
				{
					RegistryKey rk2 = rk.OpenSubKey(rks, false);
					if (rk2 != null)
					{
						string[] rk2a = rk2.GetSubKeyNames();
						foreach (string rk2s in rk2a)
						{
							RegistryKey rk3 = rk2.OpenSubKey(rk2s, false);
							if (rk3 != null)
							{
								RegistryKey rk4 = rk3.OpenSubKey("Install", false);
								if (rk4 != null)
								{
									// A missing Runtime value counts as "1.1". Only 1.1 entries
									// are listed.
									string runtime = rk4.GetValue("Runtime", "1.1").ToString();
									if (String.Compare(runtime, "1.1", true) == 0)
									{
										//Get values.
										string install_default = rk4.GetValue(string.Empty, string.Empty).ToString();
										if (install_default.Length > 0 && File.Exists(install_default))
										{
											SysItem init_data = new SysItem();
											init_data.EName = install_default;
											init_data.RPath = install_default.Substring(0, install_default.LastIndexOf('\\') + 1);

											//Optional values stored in seperate bag.
											string[] vna = rk4.GetValueNames();
											foreach (string vns in vna)
											{
												// The unnamed default value is skipped here because
												// it was already read as the path.
												if (vns.Length > 0)
												{
													object val = rk4.GetValue(vns);
													// FormName and FormType are matched after trim and
													// ignoring case. Any other value goes into Info
													// under its original name.
													switch (vns.Trim().ToUpper())
													{
														case ("FORMNAME"): init_data.FormName = val.ToString();
															break;
														case ("FORMTYPE"): init_data.FormType = val.ToString();
															break;
														default: init_data.Info[vns] = val;
															break;
													}
												}
											}

											init_data.UpdateBuild = rk2s;

											//Add system.
											bool pass = true;
											if (init_data.IsType(type_list) == false) pass = false;
											if (pass) FIA.Add(init_data);
										}
									}

									rk4.Close();
								}

								rk3.Close();
							}
						}

						rk2.Close();
					}
				}

				wrk.Close();
			}

			return FIA;
		}
	}
}
