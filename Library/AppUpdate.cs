/*
 * Runs an update handshake with a remote service and decides when such an update is due. Invoke
 * sends up to three XML requests through the manager from ProxySetup, each signed with a Base64
 * MD5 of the request text plus a key. The first checks the credential. The second reads the
 * program's date, size and CRC. The third runs only when the local NETUpdate.exe CRC differs: it
 * downloads the program, decodes it, checks its CRC and writes it over the local file. The file is
 * then started with the connection details. UpdateTest turns a schedule string and the last-update
 * ticks into an UpdateAction. LastGet, LastSet and LastMove keep those ticks under an "Update"
 * registry key.
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;
using System.Xml;
using System.Collections;

#endregion

namespace Library
{
	public class AppUpdate
	{
		public static string Invoke 
			( 
			Form				Parent,
			ProxySetup			proxy_setup,
			string				the_url,
			int					the_timeout,
			string				the_gate, 
			string				the_key, 
			string				BuildName,
			string				BuildPath
			)
		{
			// Passes an empty credential, so the Credential attribute is sent as Data="".
			return Invoke(Parent, proxy_setup, the_url, the_timeout, the_gate, the_key, BuildName, BuildPath, String.Empty);
		}

		public static string Invoke 
			( 
			Form				Parent,
			ProxySetup			proxy_setup,
			string				the_url,
			int					the_timeout,
			string				the_gate, 
			string				the_key, 
			string				BuildName,
			string				BuildPath,
			string				Credential
			)
		{
			// Holds the Table element's outer XML from the credential reply, and is the method's
			// return value. It stays empty when the reply has no Table.
			string			Error = String.Empty;

			try
			{
				// Sent as the Group value. It also prefixes the build name on the updater's
				// command line.
				string			BuilVers	= "1.1";

				ManagerObj					Manager;
				XmlDocument					Doc;
				string						TheCom, TheSum, TheMsg;
				long						file_size;
				string						file_name;
				FileStream					fs;
				int							len;
				byte[]						data;
				CRC32						crc32;
				System.DateTime				TheDate;
				long						file_crc;
				string						data_text;
				XmlNodeList					nodeList;
				int							count1, count2;
				ArrayList					TheList;
				int							index, count3;
				string						value_0;
				byte[]						data_byte;
				int							data_len;
				CRC32						crc3;
				FileStream					fs1;
			
				Manager						= proxy_setup.GetManager();
				Manager.Parent				= Parent;
				Manager.Url					= the_url;
				Manager.Timeout				= the_timeout;

				Doc							= new XmlDocument();
				// With no resolver, parsing a reply does not fetch external DTDs or entities.
				Doc.XmlResolver				= null;

				TheMsg				= "Update";
				TheCom				= "Credential";
				// The line breaks and tabs only lay the text out. They are stripped next, so the
				// signed text is the single-line form that is sent.
				TheMsg				= "<Data>" + 
					"\r\n\t" + "<Gate Data=\"" + the_gate + "\" />" +
					"\r\n\t" + "<Service Data=\"" + TheMsg + "\" />" +
					"\r\n\t" + "<Command Data=\"" + TheCom + "\" />" +
					"\r\n\t" + "<Parameter>" +
					"\r\n\t\t" + "<Group Data=\"" + BuilVers + "\" />" +
					"\r\n\t\t" + "<Package Data=\"" + BuildName + "\" />" +
					"\r\n\t\t" + "<Credential Data=\"" + Credential + "\" />" +
					"\r\n\t" + "</Parameter>" +
					"\r\n" + "</Data>" +
					"\r\n";
				TheMsg				= TheMsg.Replace("\r\n", String.Empty);
				TheMsg				= TheMsg.Replace("\t", String.Empty);
				// The key is not part of the message text. It only enters the hash, which is
				// computed over the UTF-8 bytes of message + key.
				TheSum				= Convert.ToBase64String(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(new System.Text.UTF8Encoding().GetBytes(TheMsg + the_key)));

				// Every reply must have a Data root. An Error child becomes an exception carrying
				// its Data attribute, which the outer catch rewraps.
				Doc.LoadXml(Manager.Service(TheMsg, TheSum));
				if (Doc["Data"]["Error"] != null)
				{
					throw new Exception(Doc["Data"]["Error"].GetAttribute("Data"));
				}
				if (Doc["Data"]["Table"] != null)
				{
					Error = Doc["Data"]["Table"].OuterXml;
				}

				// Despite its name, this holds the local updater's CRC, or 0 when the file is
				// missing. A missing file therefore forces a download unless the server reports
				// CRC 0.
				file_size			= 0;
				file_name			= BuildPath + "NETUpdate.exe";
				if (File.Exists(file_name) == true)
				{
					fs					= new FileStream(file_name, FileMode.Open, FileAccess.Read);
					len					= (int) fs.Length;
					data				= new byte [len];
					fs.Read(data, 0, len);
					fs.Close();

					crc32					=  new CRC32();
					crc32.Start();
					crc32.DoData(data, len);
					crc32.Stop();

					file_size			= crc32.CRC;
				}

				TheMsg				= "Update";
				TheCom				= "ProgramData";
				TheMsg				= "<Data>" + 
					"\r\n\t" + "<Gate Data=\"" + the_gate + "\" />" +
					"\r\n\t" + "<Service Data=\"" + TheMsg + "\" />" +
					"\r\n\t" + "<Command Data=\"" + TheCom + "\" />" +
					"\r\n\t" + "<Parameter>" +
					"\r\n\t" + "</Parameter>" +
					"\r\n" + "</Data>" +
					"\r\n";
				TheMsg				= TheMsg.Replace("\r\n", String.Empty);
				TheMsg				= TheMsg.Replace("\t", String.Empty);
				TheSum				= Convert.ToBase64String(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(new System.Text.UTF8Encoding().GetBytes(TheMsg + the_key)));

				Doc.LoadXml(Manager.Service(TheMsg, TheSum));
				if (Doc["Data"]["Error"] != null)
				{
					throw new Exception(Doc["Data"]["Error"].GetAttribute("Data"));
				}

				// Convert throws on a missing or malformed attribute, which aborts the whole
				// update.
				TheDate				= Convert.ToDateTime(Doc["Data"]["Program"].GetAttribute("Date"));
				len					= Convert.ToInt32(Doc["Data"]["Program"].GetAttribute("Size"));
				file_crc			= Convert.ToInt64(Doc["Data"]["Program"].GetAttribute("CRC"));

				// When the CRCs match, nothing is downloaded and the existing file is started as
				// it is.
				if (file_size != file_crc)
				{
					TheMsg				= "Update";
					TheCom				= "GetProgram";
					TheMsg				= "<Data>" + 
						"\r\n\t" + "<Gate Data=\"" + the_gate + "\" />" +
						"\r\n\t" + "<Service Data=\"" + TheMsg + "\" />" +
						"\r\n\t" + "<Command Data=\"" + TheCom + "\" />" +
						"\r\n\t" + "<Parameter>" +
						"\r\n\t" + "</Parameter>" +
						"\r\n" + "</Data>" +
						"\r\n";
					TheMsg				= TheMsg.Replace("\r\n", String.Empty);
					TheMsg				= TheMsg.Replace("\t", String.Empty);
					TheSum				= Convert.ToBase64String(new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(new System.Text.UTF8Encoding().GetBytes(TheMsg + the_key)));

					Doc.LoadXml(Manager.Service(TheMsg, TheSum));
					if (Doc["Data"]["Error"] != null)
					{
						throw new Exception(Doc["Data"]["Error"].GetAttribute("Data"));
					}

					data_text				= String.Empty;
					// The payload is the first text child of Program. With none, data_text stays
					// empty and fails the header check below.
					nodeList				= Doc["Data"]["Program"].ChildNodes;
					count1					= nodeList.Count;

					for (count2 = 0; count2 < count1; count2 ++)
					{
						if (nodeList[count2].NodeType == XmlNodeType.Text)
						{
							data_text			=  nodeList[count2].Value;
							break;
						}
					}

					// The payload begins with a marker that selects the decoding: index 0 means
					// plain Base64, index 1 means Base64 then CompLZW.CompOut. count3 stays -1
					// when no marker matches.
					TheList					= new ArrayList();
					TheList.Add("$Build_1.0_Mode_0$");
					TheList.Add("$Build_1.0_Mode_1$");

					count3					= -1;
					for (index = 0; index < TheList.Count; index ++)
					{
						value_0					= (string) TheList[index];
						if (data_text.StartsWith(value_0) == true)
						{
							// Strips the marker so that only the Base64 text remains.
							data_text				= data_text.Substring(value_0.Length);
							count3					= index;
							break;
						}
					}

					switch (count3)
					{
						case 0:
							data_byte				= Convert.FromBase64String(data_text);
							break;
						case 1:
							data_byte				= CompLZW.CompOut(Convert.FromBase64String(data_text));
							break;
						default:
							throw new Exception("Cannot decode file {Unknown header}");
					}

					data_len				= data_byte.Length;

					crc3					= new CRC32();
					crc3.Start();
					crc3.DoData(data_byte, data_len);
					crc3.Stop();

					// The decoded bytes must match the CRC from the ProgramData reply. On a
					// mismatch the method aborts before the local file is touched.
					if (crc3.CRC != file_crc)
					{
						throw new Exception("Cannot decode file {CRC mismatch}");
					}

					if 
						(
						File.Exists(file_name) == true && 
						((File.GetAttributes(file_name) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
						)
					{
						// Clears only the read-only flag so that FileMode.Create can overwrite the
						// file.
						File.SetAttributes(file_name, File.GetAttributes(file_name) & (~FileAttributes.ReadOnly));
					}

					fs1						= new FileStream(file_name, FileMode.Create, FileAccess.Write);
					fs1.Write(data_byte, 0, data_len);
					fs1.Close();

					// All three timestamps take the server's Date, not the time of writing.
					File.SetCreationTime(file_name, TheDate);
					File.SetLastWriteTime(file_name, TheDate);
					File.SetLastAccessTime(file_name, TheDate);
				}

				string				ExeName;
				// This is the last argument passed to the updater. It is the literal "Null" by
				// default, empty for a SPLASH or UTILITY tag, and the quoted current executable
				// path for HUB. The tag is trimmed and upper-cased first, so " hub" also matches.
				ExeName				= "Null";
				if (Parent.Tag is string)
				{
					switch (((string) Parent.Tag).Trim().ToUpper())
					{
						case "SPLASH":
						case "UTILITY":

							ExeName				= String.Empty;
							break;

						case "HUB":

							ExeName				= @"""" + Application.ExecutablePath + @"""";
							break;
					}
				}

				// The arguments are timeout, url, gate, key, the quoted "1.1\BuildName", then
				// ExeName. For example, timeout 30 and build "App" give: 30 url gate key "1.1\App"
				// Null.
				System.Diagnostics.Process.Start(file_name, the_timeout.ToString() + @" " + the_url + @" " + the_gate + @" " + the_key + @" " + @"""" + BuilVers + @"\" + BuildName + @"""" + " " + ExeName);

			}
			catch (Exception e )
			{
				// Every failure is rethrown as a plain Exception whose message is prefixed with
				// the method name; the original exception type is not kept.
				throw new Exception(@"AppUpdate.Invoke {" + e.Message + @"}");
			}

			return Error;


		}

		public static UpdateAction UpdateTest(string update_delay, long update_last, ref string update_next)
		{
			// A lapse of 0 turns off the deadline override at the end.
			return UpdateTest(update_delay, update_last, ref update_next, 0);
		}

		/// <summary>
		/// update_last chooses the path. A negative value leaves Ignore, 0 (never updated) gives
		/// Invoke, and positive ticks are checked against the schedule text. update_next is always
		/// reset, then gets a message about the next due date when one is computed.
		/// </summary>
		public static UpdateAction UpdateTest(string update_delay, long update_last, ref string update_next, long update_lapse)
		{
			UpdateAction	action_wanted;
			long			nextval;

			action_wanted				= UpdateAction.Ignore;
			nextval						= 0;

			update_next					= String.Empty;

			if (update_last < 0)
			{
			}
			else if (update_last == 0)
			{
				action_wanted				= UpdateAction.Invoke;
			}
			else
			{
				System.DateTime download_moment	= new System.DateTime(update_last);

				try
				{
					string				the_delay;
					int					the_ivalue;
					bool				found;

					the_delay			= String.Empty;
					the_ivalue			= 0;

					// An empty value or "Ignore" keeps Ignore, and "Disable" gives Disable. Both
					// comparisons ignore case.
					the_delay			= update_delay.Trim();

					if (the_delay == String.Empty)
					{
					}
					else if (string.Compare(the_delay, "Ignore", true) == 0)
					{
					}
					else if (string.Compare(the_delay, "Disable", true) == 0)
					{
						action_wanted		= UpdateAction.Disable;
					}
					else
					{
						// found becomes true at the first non-digit, which sends the text to the
						// Name=Number parser. An all-digit value counts days from the date of the
						// last update, and 0 leaves Ignore. For example, with a last update on the
						// 1st and "10", the update is due at midnight on the 11th. A value too
						// large for Int32 throws and is rewrapped below.
						found					= false;
						foreach (char chr in the_delay)
						{
							if (Char.IsDigit(chr) == false)
							{
								found				= true;
								break;
							}
						}

						if (found == false)
						{
							the_ivalue			= Convert.ToInt32(the_delay);

							if (the_ivalue != 0)
							{
								System.DateTime a		= download_moment.Date + new System.TimeSpan(the_ivalue, 0, 0, 0);

								if (a < System.DateTime.Now)
								{
									action_wanted			= UpdateAction.Invoke;
								}
								else
								{
									nextval					= a.Ticks;

									update_next				= "Next internet update required within " + (a - System.DateTime.Today).Days.ToString() + " days";
								}
							}
						}
						else
						{
							int					exist;
							string				type;
							string				data_after;

							type				= String.Empty;
							the_ivalue			= 0;

							// Searches the untrimmed text, but both halves are trimmed afterwards,
							// so "DayCount = 5" parses.
							exist				= update_delay.IndexOf(@"=");
							if (exist == -1)
							{
								throw new Exception(@"Unknown command");
							}

							type				= update_delay.Substring(0, exist).Trim();
							data_after			= update_delay.Substring(exist + 1).Trim();

							try
							{
								the_ivalue			= Convert.ToInt32(data_after);
							}
							catch
							{
								throw new Exception(@"Cannot convert number");
							}

							// Each named form computes a target date. It gives Invoke when the
							// target falls after the last update's date and before now. Otherwise
							// the target moves to its next occurrence and its ticks go into
							// nextval.
							if (string.Compare(type, "DayOfYear", true) == 0)
							{
								if (the_ivalue < 1 || the_ivalue > 365)
								{
									throw new Exception(@"Invalid number");
								}

								int					day;
								int					year;
								int					index;
								System.DateTime		class_work;
								// Uses fixed non-leap month lengths. For example, 60 loses 31 for
								// January, leaving 29, and then 28 for February, leaving 1, which
								// gives March 1 in any year. 365 ends on December 31.
								int					[] month_values	= new int [] {31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31};

								day					= the_ivalue;
								class_work			= System.DateTime.Today;
								year				= class_work.Year;
								for (index = 1; day > month_values[index -1]; index ++)
								{
									day					= day - month_values[index - 1];
								}

								class_work			= new System.DateTime(year, index, day);
								if (download_moment.Date < class_work && class_work < System.DateTime.Now)
								{
									action_wanted		= UpdateAction.Invoke;
								}
								else
								{
									if (class_work < System.DateTime.Now)
									{
										// The day of year has already passed, so the target moves
										// to the same month and day next year.
										class_work			= class_work.AddYears(1);
									}

									nextval				= class_work.Ticks;

									update_next			= "Next internet update required on " + class_work.ToString("MM/dd/yyyy");

								}

							}
							else if (string.Compare(type, "DayOfMonth", true) == 0)
							{
								if (the_ivalue < 1 || the_ivalue > 31)
								{
									throw new Exception(@"Invalid number");
								}

								int					year;
								int					month;
								int					day;
								System.DateTime		class_work;

								year				= System.DateTime.Today.Year;
								month				= System.DateTime.Today.Month;

								// Clamps to the month's length, so 31 in April gives the 30th. The
								// same clamp applies after rolling into the next month, where
								// December wraps to January of the next year.
								day					= Math.Min(the_ivalue, System.DateTime.DaysInMonth(year, month));
								class_work			= new System.DateTime(year, month, day);

								if (download_moment.Date < class_work && class_work < System.DateTime.Now)
								{
									action_wanted		= UpdateAction.Invoke;
								}
								else
								{
									if (class_work < System.DateTime.Now)
									{
										month				= month + 1;
										if (month > 12)
										{
											month				= month - 12;
											year				= year + 1;
										}

										day					= Math.Min(the_ivalue, System.DateTime.DaysInMonth(year, month));
										class_work			= new System.DateTime(year, month, day);
									}

									int			count_days		= (class_work - System.DateTime.Today).Days;

									nextval				= class_work.Ticks;

									update_next			= "Next internet update required on " + class_work.ToString("MM/dd/yyyy") + " (" + count_days.ToString() + " days" + ")";
								}
							}
							else if (string.Compare(type, "DayOfWeek", true) == 0)
							{
								if (the_ivalue < 1 || the_ivalue > 7)
								{
									throw new Exception(@"Invalid number");
								}

								System.DateTime class_work;

								// The values 1 to 7 map to DayOfWeek 0 to 6, so 1 is Sunday. For
								// example, on a Wednesday (3) the value 2 adds 2-1-3 = -2 days,
								// giving this week's Monday.
								class_work			= System.DateTime.Today.AddDays(the_ivalue - 1 - (int) System.DateTime.Today.DayOfWeek);
								if (download_moment.Date < class_work && class_work < System.DateTime.Now)
								{
									action_wanted		= UpdateAction.Invoke;
								}
								else
								{
									if (class_work < System.DateTime.Now)
									{
										// A target of today counts as past, because midnight is
										// before now. It moves 7 days ahead, and count_days of 7
										// produces the "next" wording.
										class_work			= class_work.AddDays(7.0);
									}

									int		count_days		= (class_work - System.DateTime.Today).Days;
									nextval					= class_work.Ticks;
									if (count_days == 7)
									{
										update_next			= "Next internet update required next " + class_work.DayOfWeek.ToString() + " (" + count_days.ToString() + " days" + ")";
									}
									else
									{
										update_next			= "Next internet update required on " + class_work.DayOfWeek.ToString() + " (" + count_days.ToString() + " days" + ")";
									}
								}
							}
							else if (string.Compare(type, "DayCount", true) == 0)
							{
								if (the_ivalue < 1)
								{
									throw new Exception(@"Invalid number");
								}

								System.DateTime		class_work;

								// Same rule as the all-digit form, except that zero is rejected
								// instead of ignored.
								class_work			= download_moment.Date + new System.TimeSpan(the_ivalue, 0, 0, 0);

								if (class_work < System.DateTime.Now)
								{
									action_wanted		= UpdateAction.Invoke;
								}
								else
								{
									nextval				= class_work.Ticks;

									update_next			= "Next internet update required within " + (class_work - System.DateTime.Today).Days.ToString() + " days";
								}
							}
							else
							{
								throw new Exception(@"Unknown command");
							}
						}
					}

				}
				catch (Exception e1)
				{
					// Any parse or range error is rewrapped together with the original command
					// text.
					throw new Exception(@"Library.AppUpdate.UpdateTest - Cannot parse command """ + update_delay + @""" {" + e1.Message + "}");
				}
			}

			// update_lapse holds the ticks of a deadline. When it is positive and no schedule date
			// was computed, or the computed one is later, the deadline replaces the message. It
			// gives Invoke once the deadline's date has passed, even over Disable. When the
			// deadline is still ahead, an earlier Invoke is kept.
			if (update_lapse > 0)
			{
				if (nextval == 0 || nextval > update_lapse)
				{
					update_next			= String.Empty;

					System.DateTime		class_work1			= new System.DateTime(update_lapse);
					System.DateTime		class_work2			= class_work1.Date;
					if (class_work2 < System.DateTime.Now)
					{
						action_wanted		= UpdateAction.Invoke;
					}
					else
					{
						update_next			= "Next internet update required on " + class_work2.ToString("MM/dd/yyyy");
					}
				}
			}

			return action_wanted;
		}

		/// <summary>
		/// Shows the dialog modally over form_parent. The Yes and No buttons supply the result.
		/// </summary>
		public static DialogResult UpdateAsk(Form form_parent, float grow_rate, ProxySetup proxy_setup, bool required)
		{
			FormUpdateAsk			form			= new FormUpdateAsk(grow_rate, proxy_setup, required);
			return form.ShowDialog(form_parent);
		}

		/// <summary>
		/// Returns the stored ticks. It returns 0 when the key cannot be built, the subkey or value
		/// is missing, or conversion fails, and 0 makes UpdateTest ask for Invoke.
		/// </summary>
		public static long LastGet(string the_gate, string the_build)
		{
			long			result;

			result				= 0;

			WorkRegKey		work			= new WorkRegKey(WorkRegType.Hard, WorkRegMode.Read);
			if (WorkReg.KeyBuild(work, the_gate, the_build) == true)
			{
				if (work.StepIn("Update"))
				{
					try
					{
						result				= Convert.ToInt64(work.Key.GetValue("UpdateLast", 0));
					}
					catch
					{
					}
				}

				// Closed only when KeyBuild succeeded.
				work.Close();
			}

			return result;
		}

		public static void LastSet(string the_gate, string the_build, long update_last)
		{
			WorkRegKey		work			= new WorkRegKey(WorkRegType.Hard, WorkRegMode.Write);
			if (WorkReg.KeyBuild(work, the_gate, the_build) == true)
			{
				if (work.StepIn("Update"))
				{
					try
					{
						// Write failures are swallowed, so the caller gets no sign that the value
						// was not stored.
						work.Key.SetValue("UpdateLast", update_last);
					}
					catch
					{
					}
				}

				work.Close();
			}
		}

		/// <summary>
		/// Copies UpdateLast from the init file into the registry only when the registry has no
		/// value yet, so an existing registry value wins.
		/// </summary>
		public static void LastMove(string the_gate, string the_build, InitFile init_file)
		{
			if (init_file.Exists("UpdateLast"))
			{
				long			value;

				value				= init_file.GetInt64("UpdateLast");

				WorkRegKey		work			= new WorkRegKey(WorkRegType.Hard, WorkRegMode.Write);
				if (WorkReg.KeyBuild(work, the_gate, the_build)== true)
				{
					if (work.StepIn("Update"))
					{
						try
						{
							if (work.Key.GetValue("UpdateLast") == null)
							{
								work.Key.SetValue("UpdateLast", value);
							}
						}
						catch
						{
						}
					}

					work.Close();
				}

				// Clears the token even when the registry key could not be opened, so the move is
				// tried only once.
				init_file.TokenClear("UpdateLast");
			}
		}
	}
}
