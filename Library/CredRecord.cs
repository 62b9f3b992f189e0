/*
 * Holds one activation record: a GUID, an activation code, activation and expiration dates, and a
 * list of named string fields. Parse builds the field list from text such as "name=value|name".
 * That list then decides which values RegistryGet, MarkupIn and MarkupOut handle. FindIt matches
 * names case-insensitively, and GetData and SetData never add fields.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using System.Xml;
using System.Windows.Forms;

namespace Library
{

public class CredData
{
	// ========================================================================

	public string			name;
	public string			data;

	public CredData()
	{
		name = System.String.Empty;
		data = System.String.Empty;
	}

	public CredData(string name)
	{
		this.name = name;
		data = System.String.Empty;
	}

	public CredData(string name, string data)
	{
		this.name = name;
		this.data = data;
	}

};

// ============================================================================

public class CredRecord
{
	// ========================================================================

	public string			guid;
	public string			code;
	public string			date_on;
	public string			date_off;
	/// <summary>
	/// Holds CredData entries. Only Parse adds entries, so this list defines which fields the
	/// record carries.
	/// </summary>
	public ArrayList		data;

	public CredRecord()
	{
		data = new ArrayList();
		this.Clear();
	}

	public CredRecord(string field)
	{
		data = new ArrayList();
		this.Clear();
		this.Parse(field);
	}

	/// <summary>
	/// Also empties the field list, so Parse must run again before any field lookup can succeed.
	/// </summary>
	public void Clear()
	{
		guid     = System.String.Empty;
		code     = System.String.Empty;
		date_on  = System.String.Empty;
		date_off = System.String.Empty;
		data.Clear();
	}

	/// <summary>
	/// For "A=1| B = x |C" this yields A="1", B="x" and C="". It splits on the first '=' only and
	/// trims both sides. An empty name, as in "A=1||C" or "=5", throws. Repeated calls append, so a
	/// duplicate name can appear, and FindIt then returns the first one.
	/// </summary>
	public void Parse(string field)
	{
		if (field.Length > 0)
		{
			string[] array1;
			string name, data;
			int i;

			array1 = field.Split(new char[] {'|'});
			foreach (string s in array1)
			{
				name = System.String.Empty;
				data = System.String.Empty;
				i = s.IndexOf("=");
				if (i == -1)
				{
					name = s.Trim();
				}
				else
				{
					name = s.Substring(0, i).Trim();
					data = s.Substring(i+1).Trim();
				}
				if (name.Length > 0)
				{
					this.data.Add(new CredData(name, data));
				}
				else
				{
					throw new System.Exception("Library.CredRecord - Cannot parse field list");
				}
			}
		}
	}

	/// <summary>
	/// Starts a fresh activation with a new hyphenated GUID and empty code and dates. The field
	/// list and its values are kept for MarkupOut.
	/// </summary>
	public void New()
	{
		guid     = Guid.NewGuid().ToString("D");
		code     = System.String.Empty;
		date_on  = System.String.Empty;
		date_off = System.String.Empty;
	}

	public bool HasData(string name)
	{
		bool ss;

		if (FindIt(name) == -1)
		{
			ss = false;
		}
		else
		{
			ss = true;
		}
		return ss;
	}

	public string GetData(string name)
	{
		int i;

		i = FindIt(name);
		if (i == -1)
		{
			throw new System.Exception("Library.CredRecord - Data \"" + name + "\" not found");
		}
		return ((CredData) data[i]).data;
	}

	public void SetData(string name, string d)
	{
		int i;

		i = FindIt(name);
		if (i == -1)
		{
			throw new System.Exception("Library.CredRecord - Data \"" + name + "\" not found");
		}
		((CredData) data[i]).data = d;
	}

	public string this[string name]
	{
		get
		{
			return GetData(name);
		}
		set
		{
			SetData(name, value);
		}
	}

	/// <summary>
	/// Returns the earlier of d_update and date_off. If date_off is empty or won't parse in the
	/// current culture, d_update comes back unchanged.
	/// </summary>
	public DateTime Expiration(DateTime d_update)
	{
		if (date_off.Length > 0)
		{
			try
			{
				DateTime d_off;

				d_off = Convert.ToDateTime(date_off);
				if (d_update > d_off)
				{
					d_update = d_off;
				}
			}
			catch
			{
			}
		}
		return d_update;
	}

	public void RegistryGet(RegistryKey k)
	{
		// The key's default value holds the GUID. A blank or missing value throws with "Invalid
		// identification", which CredRegErr.Message looks for.
		guid = k.GetValue(System.String.Empty, System.String.Empty).ToString().Trim();
		if (guid.Length == 0)
		{
			throw new System.Exception("Library.CredRecord - Invalid identification");
		}
		code     = k.GetValue("ActivationCode", System.String.Empty).ToString().Trim();
		date_on  = k.GetValue("ActivationDate", System.String.Empty).ToString().Trim();
		date_off = k.GetValue("ExpirationDate", System.String.Empty).ToString().Trim();
		// Only fields already in the list are read; a field missing from the key becomes empty.
		foreach (CredData cd in data)
		{
			cd.data = k.GetValue(cd.name, System.String.Empty).ToString().Trim();
		}
	}

	public void RegistryPut(RegistryKey k)
	{
		string[] names;

		// All existing values are deleted first, so values of fields no longer in the list do not
		// survive the write.
		names = k.GetValueNames();
		foreach (string n in names)
		{
			k.DeleteValue(n);
		}
		k.SetValue(System.String.Empty, guid);
		k.SetValue("ActivationCode", code);
		k.SetValue("ActivationDate", date_on);
		k.SetValue("ExpirationDate", date_off);
		foreach (CredData cd in data)
		{
			k.SetValue(cd.name, cd.data);
		}
	}

	/// <summary>
	/// Emits bare elements, one MyGuid plus one per field, with no enclosing element.
	/// Credential.Register wraps them in a Table element.
	/// </summary>
	public string MarkupOut()
	{
		string t;

		t = System.String.Empty;
		t = t + "<MyGuid Data=\"" + guid + "\" />\r\n";
		foreach (CredData cd in data)
		{
			t = t + "<" + cd.name + " Data=\"" + cd.data + "\" />\r\n";
		}
		return t;
	}

	/// <summary>
	/// Expects the Table element from the service reply. Returns true when any stored value
	/// differs, which Register uses to decide whether to rewrite the registry. An empty string
	/// returns false; any failure is rethrown with the table prefix.
	/// </summary>
	public bool MarkupIn(string t)
	{
		bool changed;

		changed = false;
		if (t.Length > 0)
		{
			try
			{
				XmlDocument		xd;

				xd = new XmlDocument();
				xd.LoadXml(t);
				{
					string act_code, act_date, exp_date;
					XmlElement xe1;

					act_code = System.String.Empty;
					{
						int serial;

						try
						{
							xe1 = (XmlElement) xd["Table"]["Serial"];
							// A Serial of 25 gives code "10025". A missing or non-numeric Serial
							// throws.
							serial = 10000 + Convert.ToInt32(xe1.GetAttribute("Data"));
							act_code = serial.ToString();
						}
						catch
						{
							throw new System.Exception("Cannot read activation code");
						}
					}
					if (code != act_code)
					{
						code = act_code;
						changed = true;
					}
					act_date = System.String.Empty;
					try
					{
						// The first Log Entry whose Action is Insert, compared case-insensitively,
						// gives the activation date, cut to its day. If there is no such entry the
						// date becomes "Unknown".
						foreach (XmlNode xn1 in xd["Table"]["TheLogbook"]["Log"].ChildNodes)
						{
							if ((xn1.NodeType == XmlNodeType.Element) && (System.String.Compare(xn1.Name, "Entry", true) == 0))
							{
								XmlElement	xe2;

								xe2 = (XmlElement) xn1;
								if (System.String.Compare(xe2.GetAttribute("Action"), "Insert", true) == 0)
								{
									DateTime dt;

									dt = Convert.ToDateTime(xe2.GetAttribute("Date"));
									dt = dt.Date;
									act_date = dt.ToString("M/d/yyyy");
									break;
								}
							}
						}
					}
					catch
					{
						throw new System.Exception("Cannot read activation date");
					}
					if (act_date.Length == 0)
					{
						act_date = "Unknown";
					}
					if (date_on != act_date)
					{
						date_on = act_date;
						changed = true;
					}
					exp_date = System.String.Empty;
					// A missing DateDisabled clears date_off instead of keeping the old value.
					xe1 = (XmlElement) xd["Table"]["DateDisabled"];
					if (xe1 != null && xe1.HasAttribute("Data"))
					{
						DateTime dt;

						dt = Convert.ToDateTime(xe1.GetAttribute("Data"));
						dt = dt.Date;
						exp_date = dt.ToString("M/d/yyyy");
					}
					if (date_off != exp_date)
					{
						date_off = exp_date;
						changed = true;
					}
					foreach (CredData cd in data)
					{
						string cd_data;

						cd_data = System.String.Empty;
						// Each listed field takes the Data attribute of the child of Table with
						// the same name, or empty if that child is absent.
						xe1 = (XmlElement) xd["Table"][cd.name];
						if ((xe1 != null) && xe1.HasAttribute("Data"))
						{
							cd_data = xe1.GetAttribute("Data");
						}
						if (cd.data != cd_data)
						{
							cd.data = cd_data;
							changed = true;
						}
					}
				}
			}
			catch (System.Exception e)
			{
				throw new System.Exception("Library.CredRecord - Cannot load database table {" + e.Message + "}");
			}
		}
		return changed;
	}

	/// <summary>
	/// Linear case-insensitive search; returns the index of the first matching name, or -1.
	/// </summary>
	private int FindIt(string name)
	{
		int dex;

		dex = -1;
		for (int i=0, j=data.Count; i<j; i++)
		{
			if (System.String.Compare(name, ((CredData) data[i]).name, true) == 0)
			{
				dex = i;
				break;
			}
		}
		return dex;
	}
};

}; // namespace Library
