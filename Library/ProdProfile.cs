/*
 * Holds a hierarchical product profile as a flat, ordered list of entries. Each entry's dotted
 * path, such as Product(1).Item(2).Name, names a field inside nested indexed records, and a
 * case-insensitive hash maps each path to its list position. Entries come from the tables of a Jet
 * database, from XML markup (read from a file or returned by a signed service request) or from
 * another profile, and a compact binary file can overlay their values. Root holds the current
 * record path, and most accessors, listings and drops join it with a relative name, so callers
 * move through the tree by setting Root. Each entry stores its value converted to its type name,
 * and the tree can be written back as markup or as binary values.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Library;

namespace Library
{
	public class ProdProfile
	{
		/// <summary>
		/// Entries in insertion order. h_bank stores positions in this list, so every removal must
		/// be followed by Hash to keep the two in step.
		/// </summary>
		public ArrayList l_bank;
		
		/// <summary>
		/// Maps the upper-cased path to its position in l_bank, which makes every lookup through
		/// Find case-insensitive.
		/// </summary>
		private Hashtable h_bank;
		
		/// <summary>
		/// Current record path used as the prefix for relative names; empty means names are
		/// resolved from the top.
		/// </summary>
		public string Root;
		
		public ProdProfile ()
		{
			this.l_bank = new ArrayList ();
			this.h_bank = new Hashtable ();
			this.Root = string.Empty;
		}
		
		/// <summary>
		/// Paths take the shape Name(Index).Name(Index).Field. MarkupDraw and the suffix tests in
		/// ProfileOut and TestProdIndex use a literal dot, so these separators must stay in step
		/// with them.
		/// </summary>
		public string Delimeter {get{ return "."; }}
		public string IndexOpen {get{ return "("; }}
		public string IndexClose {get{ return ")"; }}
		
		/// <summary>
		/// Consulted by TestProdIndex only when no top-level Index field matches; the handler's
		/// return value becomes the result.
		/// </summary>
		public event EventProfileLoadProdIndex LoadProdIndex;
		
		/// <summary>
		/// Appends at the end, so the recorded position is the old Count. The hash keeps the last
		/// position written for a path, which is why the merging callers call Find first and update
		/// an existing entry instead of adding it.
		/// </summary>
		private void Add (ProdProfileEntry e)
		{
			this.h_bank [e.Path.ToUpper ()] = this.l_bank.Count;
			this.l_bank.Add (e);
		}
		
		/// <summary>
		/// Returns -1 for an absent path, so callers test for -1 rather than null.
		/// </summary>
		private int Find (string path)
		{
			object obj = this.h_bank [path.ToUpper ()];
			if (obj == null) obj = -1;
			return (int) obj;
		}
		
		/// <summary>
		/// Rebuilds the path-to-position map from scratch after RemoveAt has shifted later
		/// positions down.
		/// </summary>
		private void Hash ()
		{
			this.h_bank.Clear ();
			int count = this.l_bank.Count;
			for (int i = 0; i < count; i++)
			{
				ProdProfileEntry e = (ProdProfileEntry) this.l_bank [i];
				this.h_bank [e.Path.ToUpper ()] = i;
			}
		}
		
		public void Reset ()
		{
			this.l_bank.Clear ();
			this.h_bank.Clear ();
			this.Root = string.Empty;
		}
		
		public void Import (ProdProfile p)
		{
			this.Import (p, true);
		}
		
		/// <summary>
		/// With an empty profile every entry is copied without lookups. Otherwise each path is
		/// matched case-insensitively, new paths are appended, and existing ones are overwritten
		/// only when replace is true. Type is assigned before Set so the incoming value is
		/// converted to the incoming type.
		/// </summary>
		public void Import (ProdProfile p, bool replace)
		{
			if (this.l_bank.Count == 0)
			{
				int count = p.l_bank.Count;
				for (int i = 0; i < count; i++)
				{
					this.Add (new ProdProfileEntry ((ProdProfileEntry) p.l_bank [i]));
				}
				return;
			}
			int count2 = p.l_bank.Count;
			for (int i = 0; i < count2; i++)
			{
				ProdProfileEntry m = (ProdProfileEntry) p.l_bank [i];
				int num = this.Find (m.Path);
				if (num == -1)
				{
					ProdProfileEntry e = new ProdProfileEntry (m);
					this.Add (e);
				}
				else
				if (replace)
				{
					ProdProfileEntry q = (ProdProfileEntry) this.l_bank [num];
					q.Type = m.Type;
					q.Set (m.Data);
					q.Schema = m.Schema;
				}
			}
		}
		
		public void ImportRecord (string Path, ProdProfile p)
		{
			this.ImportRecord (Path, p, true);
		}
		
		/// <summary>
		/// Copies every entry lying beneath p.Root joined with Path, nested records included, and
		/// throws when p has none there. The prefix comes from the source profile's Root, not this
		/// one's.
		/// </summary>
		public void ImportRecord (string Path, ProdProfile p, bool replace)
		{
			string text = p.Root;
			if (text.Length != 0 && Path.Length != 0)
			{
				text += this.Delimeter;
			}
			text += Path;
			// The trailing dot limits matches to entries strictly beneath the record. For example,
			// p.Root Product(1) and Path Item(2) give the prefix Product(1).Item(2). of length 19,
			// which matches Product(1).Item(2).Name. With both parts empty, the prefix is empty
			// and every entry of p is taken.
			string text2 = text;
			if (text2.Length != 0)
			{
				text2 += this.Delimeter;
			}
			int length2 = text2.Length;
			bool flag = true;
			int count = p.l_bank.Count;
			for (int i = 0; i < count; i++)
			{
				ProdProfileEntry q = (ProdProfileEntry) p.l_bank [i];
				// The length test keeps Substring in range before the case-insensitive prefix
				// comparison.
				if (length2 < q.PLen && string.Compare (q.Path.Substring (0, length2), text2, true) == 0)
				{
					flag = false;
					int value = this.Find (q.Path);
					if (value == -1)
					{
						ProdProfileEntry e = new ProdProfileEntry (q);
						this.Add (e);
					}
					else
					if (replace)
					{
						ProdProfileEntry entry = (ProdProfileEntry) this.l_bank [value];
						entry.Type = q.Type;
						entry.Set (q.Data);
						entry.Schema = q.Schema;
					}
				}
			}
			if (flag)
			{
				throw new Exception ("Library.ProdProfile - Path \"" + text + "\" not found");
			}
		}
		
		/// <summary>
		/// Throws when the file is missing; otherwise the database rows are merged into the current
		/// contents, overwriting existing paths.
		/// </summary>
		public void LoadDatabase (string fname)
		{
			if (File.Exists (fname))
			{
				this.DoDatabase (fname);
				return;
			}
			throw new Exception ("Library.ProdProfile - File \"" + fname + "\" not found");
		}
		
		/// <summary>
		/// The whole file is decoded as UTF-8 and handed to MarkupIn, which takes entries only
		/// inside an element named root.
		/// </summary>
		public void LoadMarkup (string fname, string root)
		{
			if (File.Exists (fname))
			{
				FileStream fileStream = new FileStream (fname, FileMode.Open, FileAccess.Read);
				int num = (int) fileStream.Length;
				byte[] array = new byte[num];
				fileStream.Read (array, 0, num);
				fileStream.Close ();
				UTF8Encoding uTF8Encoding = new UTF8Encoding ();
				string text = uTF8Encoding.GetString (array, 0, num);
				this.MarkupIn (text, root);
				return;
			}
			throw new Exception ("Library.ProdProfile - File \"" + fname + "\" not found");
		}
		
		/// <summary>
		/// Requests every product from the service and loads the Profile element of the reply as
		/// markup. Any failure, including an Error element in the reply, is rethrown with the class
		/// prefix, keeping only the message.
		/// </summary>
		public void LoadService (Form Parent, ProxySetup proxy_setup, string the_url, int the_timeout, string the_gate, string the_key)
		{
			try
			{
				string the_service = "Product";
				string the_command = "GetProductAll";
				string text;
				// The request is a small XML document naming gate, service and command with an
				// empty parameter list.
				text = string.Concat (new string[]
				{
					"<Data>\r\n\t<Gate Data=\"",
					the_gate,
					"\" />\r\n\t<Service Data=\"",
					the_service,
					"\" />\r\n\t<Command Data=\"",
					the_command,
					"\" />\r\n\t<Parameter>\r\n\t</Parameter>\r\n</Data>\r\n"
				});
				// The signature is Base64 of the MD5 hash of the UTF-8 bytes of the request text
				// plus the key. It is computed over the collapsed text, the same text that is
				// sent, so collapsing must come first.
				text = MyXMLText.Collapse (text);
				string text2 = Convert.ToBase64String (new MD5CryptoServiceProvider ().ComputeHash (new UTF8Encoding ().GetBytes (text + the_key)));
				XmlDocument xmlDocument = new XmlDocument ();
				ManagerObj managerObj = proxy_setup.GetManager ();
				managerObj.Parent = Parent;
				managerObj.Url = the_url;
				managerObj.Timeout = the_timeout;
				xmlDocument.LoadXml (managerObj.Service (text, text2));
				// A reply carrying Data/Error aborts, with that element's Data attribute as the
				// message.
				if (xmlDocument["Data"] ["Error"] != null)
				{
					throw new Exception (xmlDocument["Data"] ["Error"] .GetAttribute ("Data"));
				}
				// Only the Profile element is parsed, with Profile as the root, so its children
				// become the top-level records.
				this.MarkupIn (xmlDocument["Data"] ["Profile"] .OuterXml, "Profile");
			}
			catch (Exception ex)
			{
				throw new Exception ("Library.ProdProfile - " + ex.Message);
			}
		}
		
		/// <summary>
		/// With no Root, each top-level record is drawn in turn by pointing Root at it, and Root is
		/// restored afterwards. Otherwise only the current record and its descendants are drawn.
		/// has_type forces Type attributes on every field.
		/// </summary>
		public string MarkupOut (bool has_type)
		{
			string text = string.Empty;
			string root = this.Root;
			if (root.Length == 0)
			{
				string[] array = this.ListRecord (string.Empty);
				int num = array.GetLength (0);
				for (int i = 0; i < num; i++)
				{
					this.Root = array [i];
					text += this.MarkupDraw (has_type, 1);
				}
				this.Root = root;
			}
			else
			{
				text = this.MarkupDraw (has_type, 1);
			}
			return text;
		}
		
		/// <summary>
		/// MarkupItem receives each parsed item together with a fresh MarkupState, and entries
		/// merge into whatever is already loaded.
		/// </summary>
		public void MarkupIn (string text, string root)
		{
			MyXML myXML = new MyXML ();
			myXML.FileText (text);
			myXML.Parse (new EventMyXMLItem (this.MarkupItem), new ProdProfile.MarkupState (root));
		}
		
		/// <summary>
		/// Overlays values onto entries that already exist, so the profile must be loaded first.
		/// Paths in the file that are not present are skipped, and a missing file leaves everything
		/// unchanged.
		/// </summary>
		public void ProfileIn (string fname)
		{
			if (File.Exists (fname))
			{
				FileStream fileStream = new FileStream (fname, FileMode.Open, FileAccess.Read);
				ProdProfileHead prodProfileHead = new ProdProfileHead ();
				// The header check leaves the stream just after the header, so the remaining
				// length is the record data.
				prodProfileHead.Test (fileStream);
				int num = (int) (fileStream.Length - fileStream.Position);
				if (num > 0)
				{
					byte[] array = new byte[num];
					fileStream.Read (array, 0, num);
					int num2 = 0;
					// Each record is a 16-bit length and path string, then a 16-bit length and a
					// value string whose bytes are absent when the length is zero; this is the
					// layout ProfileOut writes.
					while (num2 < num)
					{
						int num3 = ByteStream.GetInt16 (array, ref num2);
						string text = ByteStream.GetString (array, ref num2, num3);
						int num4 = ByteStream.GetInt16 (array, ref num2);
						string text2 = string.Empty;
						if (num4 > 0)
						{
							text2 = ByteStream.GetString (array, ref num2, num4);
						}
						int num5 = this.Find (text);
						if (num5 != -1)
						{
							ProdProfileEntry entry = (ProdProfileEntry) this.l_bank [num5];
							// Set converts the stored text back to the entry's own type.
							entry.Set (text2);
						}
					}
				}
				fileStream.Close ();
			}
		}
		
		/// <summary>
		/// Writes the direct fields of the record at Root joined with Path to a stream from
		/// ProfileMake, skipping fields whose names end in Root, Index or Profile. It throws when
		/// the record has no fields. Nested records are not written, so callers call it once per
		/// record.
		/// </summary>
		public void ProfileOut (FileStream f, string Path)
		{
			string text = this.Root;
			if (text.Length != 0 && Path.Length != 0)
			{
				text += this.Delimeter;
			}
			text += Path;
			int hLen = text.Length;
			bool flag = true;
			int count = this.l_bank.Count;
			for (int i = 0; i < count; i++)
			{
				ProdProfileEntry q = (ProdProfileEntry) this.l_bank [i];
				// An equal HLen plus a matching prefix selects only the fields that belong
				// directly to this record.
				if (hLen == q.HLen && string.Compare (q.Path.Substring (0, hLen), text, true) == 0)
				{
					flag = false;
					string text2 = q.Path.ToUpper ();
					if (!text2.EndsWith (".ROOT") && !text2.EndsWith (".INDEX") && !text2.EndsWith (".PROFILE"))
					{
						string text3 = q.Path;
						int num = ByteStream.Measure (text3);
						// Lengths are cast to short, so a path or value must measure within Int16
						// range for ProfileIn to read it back.
						ByteStream.PutInt16 (f, (short)num);
						ByteStream.PutString (f, num, text3);
						string text4 = string.Empty;
						// A null value is written as a zero length with no bytes, which ProfileIn
						// reads back as an empty string.
						if (q.Data != null)
						{
							text4 = q.Data.ToString ();
						}
						int num2 = ByteStream.Measure (text4);
						ByteStream.PutInt16 (f, (short)num2);
						if (num2 > 0)
						{
							ByteStream.PutString (f, num2, text4);
						}
					}
				}
			}
			if (flag)
			{
				throw new Exception ("Library.ProdProfile - Path \"" + text + "\" not found");
			}
		}
		
		/// <summary>
		/// Creates or truncates the file and writes the header. The caller keeps the returned
		/// stream for ProfileOut calls and must close it.
		/// </summary>
		public FileStream ProfileMake (string fname)
		{
			FileStream fileStream = new FileStream (fname, FileMode.Create, FileAccess.Write);
			ProdProfileHead prodProfileHead = new ProdProfileHead ();
			prodProfileHead.Write (fileStream);
			return fileStream;
		}
		
		/// <summary>
		/// Looks for a top-level entry (RLen 0) ending in Index whose value equals Index, ignoring
		/// case; if none matches, it falls back to LoadProdIndex when a handler is attached.
		/// </summary>
		public bool TestProdIndex (string Index)
		{
			bool flag = false;
			int count = this.l_bank.Count;
			for (int i = 0; i < count; i++)
			{
				ProdProfileEntry m = (ProdProfileEntry) this.l_bank [i];
				if (m.RLen == 0)
				{
					string text = m.Path.ToUpper ();
					if (text.EndsWith (".INDEX") && string.Compare (m.Data.ToString (), Index, true) == 0)
					{
						flag = true;
						break;
					}
				}
			}
			if (!flag && this.LoadProdIndex != null && this.LoadProdIndex (Index))
			{
				flag = true;
			}
			return flag;
		}
		
		/// <summary>
		/// Resolves Name against Root and reports whether that path is present.
		/// </summary>
		public bool Exists (string Name)
		{
			bool flag = false;
			string text = this.Root;
			if (text.Length != 0 && Name.Length != 0)
			{
				text += this.Delimeter;
			}
			text += Name;
			int value = this.Find (text);
			if (value == -1)
			{
				flag = true;
			}
			return !flag;
		}
		
		/// <summary>
		/// GetType, GetSchema and GetData resolve Name against Root the same way and throw when the
		/// path is absent. For example, Root Product(1) with Name Item(2).Name looks up
		/// Product(1).Item(2).Name.
		/// </summary>
		public string GetType (string Name)
		{
			string text = this.Root;
			if (text.Length != 0 && Name.Length != 0)
			{
				text += this.Delimeter;
			}
			text += Name;
			int value = this.Find (text);
			if (value == -1)
			{
				throw new Exception ("Library.ProdProfile - Name \"" + text + "\" not found");
			}
			return ((ProdProfileEntry)this.l_bank [value]).Type;
		}
		
		public string GetSchema (string Name)
		{
			string text = this.Root;
			if (text.Length != 0 && Name.Length != 0)
			{
				text += this.Delimeter;
			}
			text += Name;
			int value = this.Find (text);
			if (value == -1)
			{
				throw new Exception ("Library.ProdProfile - Name \"" + text + "\" not found");
			}
			return ((ProdProfileEntry)this.l_bank [value]).Schema;
		}
		
		public object GetData (string Name)
		{
			string text = this.Root;
			if (text.Length != 0 && Name.Length != 0)
			{
				text += this.Delimeter;
			}
			text += Name;
			int value = this.Find (text);
			if (value == -1)
			{
				throw new Exception ("Library.ProdProfile - Name \"" + text + "\" not found");
			}
			return ((ProdProfileEntry)this.l_bank [value]).Data;
		}
		
		/// <summary>
		/// The typed getters swallow every exception, including an absent name from GetData, and
		/// return the type's zero value instead. For example, GetInt32 on a missing path, or on
		/// text that does not parse, returns 0.
		/// </summary>
		public string GetString (string Name)
		{
			string result = string.Empty;
			try
			{
				result = Convert.ToString (this.GetData (Name));
			}
			catch (Exception)
			{
			}
			return result;
		}
		
		public long GetInt64 (string Name)
		{
			long result = 0L;
			try
			{
				result = Convert.ToInt64 (this.GetData (Name));
			}
			catch (Exception)
			{
			}
			return result;
		}
		
		public int GetInt32 (string Name)
		{
			int result = 0;
			try
			{
				result = Convert.ToInt32 (this.GetData (Name));
			}
			catch (Exception)
			{
			}
			return result;
		}
		
		public short GetInt16 (string Name)
		{
			short result = 0;
			try
			{
				result = Convert.ToInt16 (this.GetData (Name));
			}
			catch (Exception)
			{
			}
			return result;
		}
		
		public decimal GetDecimal (string Name)
		{
			decimal result = new Decimal (0);
			try
			{
				result = Convert.ToDecimal (this.GetData (Name));
			}
			catch (Exception)
			{
			}
			return result;
		}
		
		public double GetDouble (string Name)
		{
			double result = 0.0;
			try
			{
				result = Convert.ToDouble (this.GetData (Name));
			}
			catch (Exception)
			{
			}
			return result;
		}
		
		public float GetSingle (string Name)
		{
			float result = 0f;
			try
			{
				result = Convert.ToSingle (this.GetData (Name));
			}
			catch (Exception)
			{
			}
			return result;
		}
		
		public bool GetBoolean (string Name)
		{
			bool result = false;
			try
			{
				result = Convert.ToBoolean (this.GetData (Name));
			}
			catch (Exception)
			{
			}
			return result;
		}
		
		public DateTime GetDateTime (string Name)
		{
			DateTime result = new DateTime (0L);
			try
			{
				result = Convert.ToDateTime (this.GetData (Name));
			}
			catch (Exception)
			{
			}
			return result;
		}
		
		/// <summary>
		/// Set converts Data to the entry's existing type; an unconvertible value becomes that
		/// type's zero value rather than raising.
		/// </summary>
		public void SetData (string Name, object Data)
		{
			string text = this.Root;
			if (text.Length != 0 && Name.Length != 0)
			{
				text += this.Delimeter;
			}
			text += Name;
			int value = this.Find (text);
			if (value == -1)
			{
				throw new Exception ("Library.ProdProfile - Name \"" + text + "\" not found");
			}
			ProdProfileEntry entry = (ProdProfileEntry)this.l_bank [value];
			entry.Set (Data);
		}
		
		public object this [string name]
		{
			get
			{
				return this.GetData (name);
			}
			
			set
			{
				this.SetData (name, value);
			}
		}
		
		/// <summary>
		/// Lists the distinct child records of the record at Root joined with Path, taking the path
		/// segment after the prefix up to the next dot. Returns an empty array when there are none.
		/// </summary>
		public string[] ListRecord (string Path)
		{
			string text = this.Root;
			if (text.Length != 0 && Path.Length != 0)
			{
				text += this.Delimeter;
			}
			text += Path;
			int num = text.Length;
			int num2 = num;
			if (num2 != 0)
			{
				num2 += this.Delimeter.Length;
			}
			bool flag = true;
			if (num == 0)
			{
				flag = false;
			}
			string text2 = "\t";
			int count = this.l_bank.Count;
			for (int i = 0; i < count; i++)
			{
				ProdProfileEntry q = (ProdProfileEntry) this.l_bank [i];
				// Children of this record have an RLen equal to the record path length. For
				// example, Root Product(1) gives num 10 and num2 11, so Product(1).Item(2).Name
				// yields Item(2).
				if (num == q.RLen && string.Compare (q.Path.Substring (0, num), text, true) == 0)
				{
					flag = false;
					string text3 = q.Path.Substring (num2, q.Path.IndexOf (this.Delimeter, num2) - num2);
					// The tab-delimited string doubles as a set, so each child appears once
					// however many fields it has; this check is case-sensitive.
					if (text2.IndexOf ("\t" + text3 + "\t") == -1)
					{
						text2 = text2 + text3 + "\t";
					}
				}
			}
			string[] result = new string[0];
			text2 = text2.Trim ();
			if (text2.Length != 0)
			{
				result = text2.Split (new char[]
				{
					'\t'
				});
			}
			return result;
		}
		
		/// <summary>
		/// Lists the field names of the record at Root joined with Path, in list order, and throws
		/// when it has none. The exception is an empty combined path: then fields stored at the
		/// very top (HLen 0, as markup gives leaf tags directly under the root element) are listed
		/// instead.
		/// </summary>
		public string[] ListEntry (string Path)
		{
			string text = this.Root;
			if (text.Length != 0 && Path.Length != 0)
			{
				text += this.Delimeter;
			}
			text += Path;
			int num = text.Length;
			int num2 = num;
			if (num2 != 0)
			{
				num2 += this.Delimeter.Length;
			}
			bool flag = true;
			if (num == 0)
			{
				flag = false;
			}
			string text2 = "\t";
			int count = this.l_bank.Count;
			for (int i = 0; i < count; i++)
			{
				ProdProfileEntry q = (ProdProfileEntry) this.l_bank [i];
				// For example, Root Product(1).Item(2) gives num 18 and num2 19, so
				// Product(1).Item(2).Name matches and yields Name.
				if (num == q.HLen && string.Compare (q.Path.Substring (0, num), text, true) == 0)
				{
					flag = false;
					string text3 = q.Path.Substring (num2, q.Path.Length - num2);
					text2 = text2 + text3 + "\t";
				}
			}
			if (flag)
			{
				throw new Exception ("Library.ProdProfile - Path \"" + text + "\" not found");
			}
			string[] result = new string[0];
			text2 = text2.Trim ();
			if (text2.Length != 0)
			{
				result = text2.Split (new char[]
				{
					'\t'
				});
			}
			return result;
		}
		
		/// <summary>
		/// Removes every entry under the record, nested records included, and throws when there is
		/// none.
		/// </summary>
		public void DropRecord (string Path)
		{
			string text = this.Root;
			if (text.Length != 0 && Path.Length != 0)
			{
				text += this.Delimeter;
			}
			text += Path;
			string text2 = text;
			if (text2.Length != 0)
			{
				text2 += this.Delimeter;
			}
			int length2 = text2.Length;
			bool flag = true;
			int count = this.l_bank.Count;
			// Walking backwards lets RemoveAt run without shifting entries not yet visited; the
			// hash is rebuilt once at the end.
			for (int i = count; i > 0; i--)
			{
				ProdProfileEntry q = (ProdProfileEntry) this.l_bank [i - 1];
				if (length2 < q.PLen && string.Compare (q.Path.Substring (0, length2), text2, true) == 0)
				{
					flag = false;
					this.l_bank.RemoveAt (i - 1);
				}
			}
			if (flag)
			{
				throw new Exception ("Library.ProdProfile - Path \"" + text + "\" not found");
			}
			this.Hash ();
		}
		
		/// <summary>
		/// Removes the single entry at Root joined with Name, then rebuilds the hash since later
		/// positions move down.
		/// </summary>
		public void DropEntry (string Name)
		{
			string text = this.Root;
			if (text.Length != 0 && Name.Length != 0)
			{
				text += this.Delimeter;
			}
			text += Name;
			int value = this.Find (text);
			if (value == -1)
			{
				throw new Exception ("Library.ProdProfile - Name \"" + text + "\" not found");
			}
			this.l_bank.RemoveAt (value);
			this.Hash ();
		}
		
		/// <summary>
		/// Opens the Jet database, gathers the names of its user tables, sorts them and loads each
		/// one through GetAll on a second connection while this one stays open.
		/// </summary>
		private void DoDatabase (string f)
		{
			OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder ();
			builder.Provider = "Microsoft.Jet.OLEDB.4.0";
			builder.DataSource = f;
			string text = builder.ConnectionString;
			OleDbConnection oleDbConnection = new OleDbConnection (text);
			oleDbConnection.Open ();
			try
			{
				DataTable oleDbSchemaTable = oleDbConnection.GetOleDbSchemaTable (OleDbSchemaGuid.Tables, new object[]
				{
					null,
					null,
					null,
					"TABLE"
				});
				ArrayList arrayList = new ArrayList ();
				int type_column = 0;
				int name_column = 0;
				// Schema columns are found by name; if one is absent, its index stays 0.
				for (int i = 0; i < oleDbSchemaTable.Columns.Count; i++)
				{
					 switch (oleDbSchemaTable.Columns [i] .ColumnName)
					 {
					case "TABLE_TYPE":
						type_column = i;
						break;
					case "TABLE_NAME":
						name_column = i;
						break;
					}
				}
				for (int i = 0; i < oleDbSchemaTable.Rows.Count; i++)
				{
					if (oleDbSchemaTable.Rows [i] .ItemArray [type_column] .ToString () == "TABLE")
					{
						arrayList.Add (oleDbSchemaTable.Rows [i] .ItemArray [name_column] .ToString ());
					}
				}
				// Sorting fixes the order in which tables, and so their entries, are appended.
				arrayList.Sort ();
				this.GetAll (text, arrayList);
			}
			finally
			{
				oleDbConnection.Close ();
			}
		}
		
		/// <summary>
		/// Each table row becomes one record named Table(Index) under the record given by its Root
		/// column, and each column becomes a field of that record. Rows arrive ordered by Root and
		/// Index.
		/// </summary>
		private void GetAll (string connection_string, ArrayList list)
		{
			OleDbConnection oleDbConnection = new OleDbConnection (connection_string);
			oleDbConnection.Open ();
			try
			{
				int count = list.Count;
				for (int i = 0; i < count; i++)
				{
					string cmdText = "SELECT * FROM [" + (string)list [i] + "] ORDER BY ROOT, INDEX";
					OleDbCommand oleDbCommand = new OleDbCommand (cmdText, oleDbConnection);
					OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader ();
					try
					{
						ArrayList arrayList = new ArrayList ();
						ArrayList arrayList2 = new ArrayList ();
						bool flag = true;
						while (oleDbDataReader.Read ())
						{
							string text5;
							// Type names and schema strings are built once per table, from the
							// reader's schema on the first row, and indexed by column ordinal;
							// tables without rows add nothing.
							if (flag)
							{
								flag = false;
								DataTable schemaTable = oleDbDataReader.GetSchemaTable ();
								int type_column = 0;
								int size_column = 0;
								for (int index5 = 0; index5 < schemaTable.Columns.Count; index5++)
								{
									switch (schemaTable.Columns [index5] .ColumnName)
									{
									case "DataType":
										type_column = index5;
										break;
									case "ColumnSize":
										size_column = index5;
										break;
									}
								}
								for (int j = 0; j < schemaTable.Rows.Count; j++)
								{
									string text = string.Empty;
									string text2 = string.Empty;
									text5 = schemaTable.Rows [j] .ItemArray [type_column] .ToString ();
									 // Types outside this list get empty strings, so Set stores
									 // their values as text.
									 switch (text5)
									 {
									case "System.String":
										text = "String";
										text2 = "TEXT(" + schemaTable.Rows [j] .ItemArray [size_column] .ToString () + ")";
										break;
									case "System.Int16":
										text = "Int16";
										text2 = "SHORT";
										break;
									case "System.Int32":
										text = "Int32";
										text2 = "LONG";
										break;
									case "System.Int64":
										text = "Int64";
										text2 = "LONG";
										break;
									case "System.Single":
										text = "Single";
										text2 = "SINGLE";
										break;
									case "System.Double":
										text = "Double";
										text2 = "DOUBLE";
										break;
									case "System.Decimal":
										text = "Decimal";
										text2 = "DECIMAL";
										break;
									case "System.Boolean":
										text = "Boolean";
										text2 = "BIT";
										break;
									case "System.DateTime":
										text = "DateTime";
										text2 = "DATETIME";
										break;
									}
									arrayList.Add (text);
									arrayList2.Add (text2);
								}
							}
							// A missing Root or Index column raises on lookup and is treated as
							// empty.
							string text3 = string.Empty;
							try
							{
								text3 = Convert.ToString (oleDbDataReader ["Root"]);
								// A Root that AutoType classifies as an integer is treated as no
								// parent, so the row becomes a top-level record.
								if (AutoType.Test (text3) .StartsWith ("Int"))
								{
									text3 = string.Empty;
								}
							}
							catch
							{
							}
							// For example, Root Product(1), table Item and Index 2 give the record
							// Product(1).Item(2) with RLen 10 and HLen 18, and column Name gives a
							// PLen of 23.
							int length = text3.Length;
							string text4 = string.Empty;
							try
							{
								text4 = Convert.ToString (oleDbDataReader ["Index"]);
							}
							catch
							{
							}
							text5 = text3;
							if (text5.Length != 0)
							{
								text5 += this.Delimeter;
							}
							text5 = string.Concat (new string[]
							{
								text5,
								(string)list [i],
								this.IndexOpen,
								text4,
								this.IndexClose
							});
							int hLen = text5.Length;
							int fieldCount = oleDbDataReader.FieldCount;
							for (int num3 = 0; num3 < fieldCount; num3++)
							{
								string text6 = text5 + this.Delimeter + oleDbDataReader.GetName (num3);
								object value = oleDbDataReader.GetValue (num3);
								int num4 = this.Find (text6);
								if (num4 == -1)
								{
									ProdProfileEntry e = new ProdProfileEntry ();
									e.RLen = length;
									e.HLen = hLen;
									e.PLen = text6.Length;
									e.Path = text6;
									// Type is set before Set so the value is converted to the
									// column's type.
									e.Type = (string)arrayList [num3];
									e.Set (value);
									e.Schema = (string)arrayList2 [num3];
									this.Add (e);
								}
								else
								{
									ProdProfileEntry entry = (ProdProfileEntry)this.l_bank [num4];
									entry.Type = (string)arrayList [num3];
									entry.Set (value);
									entry.Schema = (string)arrayList2 [num3];
								}
							}
						}
					}
					finally
					{
						oleDbDataReader.Close ();
					}
				}
			}
			finally
			{
				oleDbConnection.Close ();
			}
			// Prunes entries whose parent record was not loaded. Every record path is gathered
			// first, then each entry with a non-empty parent path missing from that set is
			// removed. Because the set is built before removal, a record dropped here still counts
			// as a parent for its own children.
			int count2 = this.l_bank.Count;
			Hashtable hashtable = new Hashtable ();
			for (int i = count2; i > 0; i--)
			{
				ProdProfileEntry q = (ProdProfileEntry) this.l_bank [i - 1];
				hashtable [q.Path.Substring (0, q.HLen)] = null;
			}
			for (int i = count2; i > 0; i--)
			{
				ProdProfileEntry q2 = (ProdProfileEntry) this.l_bank [i - 1];
				if (q2.RLen != 0 && !hashtable.Contains (q2.Path.Substring (0, q2.RLen)))
				{
					this.l_bank.RemoveAt (i - 1);
				}
			}
			// Positions changed, so the hash is rebuilt.
			this.Hash ();
		}
		
		/// <summary>
		/// Handles one parsed item. Items are ignored until a start tag named like the root
		/// (ignoring case) opens capture. After that, start tags push Name(Index) onto the path,
		/// empty tags become fields of the current record, and a stop tag pops one segment or, with
		/// nothing left, closes capture.
		/// </summary>
		private void MarkupItem (object user, object item)
		{
			MarkupState prodProfileMarkupState = (MarkupState)user;
			if (prodProfileMarkupState.open)
			{
				if (item is MyXMLTagStart)
				{
					MyXMLTagStart myXMLTagStart = (MyXMLTagStart)item;
					string text = prodProfileMarkupState.path;
					if (text.Length != 0)
					{
						text += this.Delimeter;
					}
					string text2 = text;
					text = string.Concat (new string[]
					{
						text2,
						myXMLTagStart.name,
						this.IndexOpen,
						myXMLTagStart.list.Get ("Index", string.Empty, string.Empty) .GetString (),
						this.IndexClose
					});
					prodProfileMarkupState.path = text;
					return;
				}
				if (item is MyXMLTagEmpty)
				{
					MyXMLTagEmpty myXMLTagEmpty = (MyXMLTagEmpty)item;
					// The text before the last dot is the parent record, so its length becomes
					// RLen. For example, path Product(1).Item(2) gives RLen 10 and HLen 18, and a
					// tag Name gives Product(1).Item(2).Name with PLen 23.
					int value = prodProfileMarkupState.path.LastIndexOf (this.Delimeter);
					if (value == -1)
					{
						value = 0;
					}
					int hLen = prodProfileMarkupState.path.Length;
					string text = prodProfileMarkupState.path;
					if (text.Length != 0)
					{
						text += this.Delimeter;
					}
					text += myXMLTagEmpty.name;
					int length = text.Length;
					// An explicit Type attribute wins; otherwise the type the parser assigned to
					// the Data attribute is used. A tag without Data stores null.
					string tag_type = myXMLTagEmpty.list.Get ("Type", string.Empty, string.Empty) .GetString ();
					object data_out = null;
					MyXMLAtt myXMLAtt = myXMLTagEmpty.list.Find ("Data");
					if (myXMLAtt != null)
					{
						data_out = myXMLAtt.data;
						if (tag_type.Length == 0)
						{
							tag_type = myXMLAtt.type;
						}
					}
					int value2 = this.Find (text);
					if (value2 == -1)
					{
						ProdProfileEntry e = new ProdProfileEntry ();
						e.RLen = value;
						e.HLen = hLen;
						e.PLen = length;
						e.Path = text;
						e.Type = tag_type;
						e.Set (data_out);
						this.Add (e);
						return;
					}
					// An existing path keeps its Schema and takes the new type and value.
					ProdProfileEntry entry = (ProdProfileEntry)this.l_bank [value2];
					entry.Type = tag_type;
					entry.Set (data_out);
					return;
				}
				else
				{
					if (item is MyXMLTagStop)
					{
						// An empty path means this stop closes the root element itself.
						if (prodProfileMarkupState.path.Length == 0)
						{
							prodProfileMarkupState.open = false;
							return;
						}
						int num = prodProfileMarkupState.path.LastIndexOf (this.Delimeter);
						if (num == -1)
						{
							prodProfileMarkupState.path = string.Empty;
							return;
						}
						prodProfileMarkupState.path = prodProfileMarkupState.path.Substring (0, num);
						return;
					}
				}
			}
			else
			if (item is MyXMLTagStart)
			{
				MyXMLTagStart myXMLTagStart = (MyXMLTagStart)item;
				if (string.Compare (myXMLTagStart.name, prodProfileMarkupState.root, true) == 0)
				{
					prodProfileMarkupState.open = true;
				}
			}
		}
		
		/// <summary>
		/// Renders the record at Root as an element named by the segment between the last dot and
		/// the last open parenthesis, with an Index attribute taken from its Index field. Each
		/// field becomes an empty element, then each child record is drawn recursively one tab
		/// deeper, with Root moved to the child and restored afterwards.
		/// </summary>
		private string MarkupDraw (bool has_type, int indent)
		{
			string text = string.Empty;
			string root = this.Root;
			int num = root.LastIndexOf (".");
			int num2 = root.LastIndexOf (IndexOpen);
			string text2 = root.Substring (num + 1, num2 - num - 1);
			string @string = this.GetString ("Index");
			if (@string.Length == 0)
			{
				string text3 = text;
				text = string.Concat (new string[]
				{
					text3,
					new string ('\t', indent),
					"<",
					text2,
					">\r\n"
				});
			}
			else
			{
				text = text + new string ('\t', indent) + "<" + text2 + " " + "Index" + "=\"" + @string + "\">\r\n";
			}
			// ListEntry throws if the record has no direct fields.
			string[] array = this.ListEntry (string.Empty);
			int num3 = array.GetLength (0);
			for (int i = 0; i < num3; i++)
			{
				string text5 = this.GetType (array [i]);
				if (text5.Length == 0)
				{
					text5 = "String";
				}
				object data = this.GetData (array [i]);
				if (data == null)
				{
					// A null value keeps only a Type attribute, which is omitted for strings
					// unless has_type is set.
					if (has_type || text5 != "String")
					{
						text = string.Concat (new string[]
						{
							text,
							new string ('\t', indent + 1),
							"<",
							array [i],
							" ",
							"Type",
							"=\"",
							text5,
							"\"/>\r\n"
						});
					}
					else
					{
						text = text + new string ('\t', indent + 1) + "<" + array [i] + "/>\r\n";
					}
				}
				else
				{
					string text4 = data.ToString ();
					string text3 = text5;
					if (text3 != null)
					{
						 // Floating values without a decimal point get .0 appended, so 5 becomes
						 // 5.0.
						 if ((text3 == "Single" || text3 == "Double" || text3 == "Decimal") && text4.IndexOf ('.') == -1)
						 {
							 text4 += ".0";
						 }
					}
					text4 = MyXMLEscape.Out (text4);
					// Without has_type, a Type attribute is written only for strings whose text
					// AutoType would classify otherwise, since MarkupItem falls back to the
					// parser's type when none is given.
					if (has_type || (text5 == "String" && AutoType.Test (text4) != "String"))
					{
						text = string.Concat (new string[]
						{
							text,
							new string ('\t', indent + 1),
							"<",
							array [i],
							" ",
							"Type",
							"=\"",
							text5,
							"\" ",
							"Data",
							"=\"",
							text4,
							"\"/>\r\n"
						});
					}
					else
					{
						text = string.Concat (new string[]
						{
							text,
							new string ('\t', indent + 1),
							"<",
							array [i],
							" ",
							"Data",
							"=\"",
							text4,
							"\"/>\r\n"
						});
					}
				}
			}
			string[] array2 = this.ListRecord (string.Empty);
			num3 = array2.GetLength (0);
			for (int i = 0; i < num3; i++)
			{
				this.Root = root + "." + array2 [i];
				text += this.MarkupDraw (has_type, indent + 1);
			}
			this.Root = root;
			text = text + new string ('\t', indent) + "</" + text2 + ">\r\n";
			return text;
		}
		
		/// <summary>
		/// One field of the profile. RLen is the length of the parent record's path (0 at the top),
		/// HLen the length of the owning record's path and PLen the full path length, so
		/// Path.Substring(0, HLen) is the record and Path.Substring(0, RLen) its parent. Schema is
		/// filled by database loads and carried by imports; markup leaves it empty.
		/// </summary>
		public class ProdProfileEntry
		{
			public int RLen;
			
			public int HLen;
			
			public int PLen;
			
			public string Path;
			
			public string Type;
			
			public object Data;
			
			public string Schema;
			
			public ProdProfileEntry ()
			{
				this.RLen = 0;
				this.HLen = 0;
				this.PLen = 0;
				this.Path = string.Empty;
				this.Type = string.Empty;
				this.Data = null;
				this.Schema = string.Empty;
			}
			
			/// <summary>
			/// Copies every field; Data goes through Set using the already copied Type.
			/// </summary>
			public ProdProfileEntry (ProdProfileEntry e)
			{
				this.RLen = e.RLen;
				this.HLen = e.HLen;
				this.PLen = e.PLen;
				this.Path = e.Path;
				this.Type = e.Type;
				this.Set (e.Data);
				this.Schema = e.Schema;
			}
			
			/// <summary>
			/// Stores null for null or DBNull and otherwise converts d to the type named by Type. A
			/// failed conversion stores that type's zero value, and an empty or unknown Type stores
			/// text.
			/// </summary>
			public void Set (object d)
			{
				if (d == null || d is DBNull)
				{
					this.Data = null;
					return;
				}
				switch (this.Type)
				{
				case "String":
					try
					{
						this.Data = Convert.ToString (d);
					}
					catch (Exception)
					{
						this.Data = string.Empty;
					}
					return;
				case "Int64":
					try
					{
						this.Data = Convert.ToInt64 (d);
					}
					catch (Exception)
					{
						this.Data = 0L;
					}
					return;
				case "Int32":
					try
					{
						this.Data = Convert.ToInt32 (d);
					}
					catch (Exception)
					{
						this.Data = 0;
					}
					return;
				case "Int16":
					try
					{
						this.Data = Convert.ToInt16 (d);
					}
					catch (Exception)
					{
						this.Data = (short) 0;
					}
					return;
				case "Decimal":
					try
					{
						this.Data = Convert.ToDecimal (d);
					}
					catch (Exception)
					{
						this.Data = new Decimal (0);
					}
					return;
				case "Double":
					try
					{
						this.Data = Convert.ToDouble (d);
					}
					catch (Exception)
					{
						this.Data = 0.0;
					}
					return;
				case "Single":
					try
					{
						this.Data = Convert.ToSingle (d);
					}
					catch (Exception)
					{
						this.Data = 0f;
					}
					return;
				case "Boolean":
					try
					{
						this.Data = Convert.ToBoolean (d);
					}
					catch (Exception)
					{
						this.Data = false;
					}
					return;
				case "DateTime":
					try
					{
						this.Data = Convert.ToDateTime (d);
					}
					catch (Exception)
					{
						this.Data = new DateTime (0L);
					}
					return;
				}
				try
				{
					this.Data = Convert.ToString (d);
				}
				catch (Exception)
				{
					this.Data = string.Empty;
				}
			}
		}
		
		/// <summary>
		/// ProfileMake writes this header and ProfileIn tests it, so both ends of the binary format
		/// use the same arguments.
		/// </summary>
		protected class ProdProfileHead : FileHead
		{
			public ProdProfileHead () : base ("Profile", 1, 0)
			{
			}
		}
		
		/// <summary>
		/// Parse state for MarkupItem: the root element name to wait for, whether capture is open,
		/// and the dotted path of the current record.
		/// </summary>
		protected class MarkupState
		{
			public string root;
			
			public bool open;
			
			public string path;
			
			public MarkupState (string r)
			{
				this.root = r;
				this.open = false;
				this.path = string.Empty;
			}
		}
	}
}
