/*
 * Describes database queries and serializes them as XML text. QueryItem, ListItem and CountItem
 * hold a table with where, order and column parts; the query items build their SQL through
 * SQLSelect in a local and a server form, and two of them write themselves as one XML element.
 * TableLimit holds row-count bounds, a query and a CRC field and value. It writes these as nested
 * XML and reads them back through MyXML, whose callbacks share a MarkupState that tracks whether
 * the root element is open. ListOut and ListIn wrap several limits in a LimitList element.
 */
using System;
using System.Data.SqlClient;

namespace Library
{
	public class QueryItem
	{
		// PUBLIC
		// CONSTRUCT
		public QueryItem(Table t)
		{
			this.t = t;
			this.where = String.Empty;
			this.order = String.Empty;
			// An empty exclude array lets MarkupOut and Trim read Length without a null check.
			this.exclude = new string[0];
		}

		public QueryItem(Table t, string where)
		{
			this.t = t;
			this.where = where;
			this.order = String.Empty;
			this.exclude = new string[0];
		}

		public QueryItem(Table t, string where, string order)
		{
			this.t = t;
			this.where = where;
			this.order = order;
			this.exclude = new string[0];
		}

		public QueryItem(Table t, string where, string[] exclude)
		{
			this.t = t;
			this.where = where;
			this.order = String.Empty;
			this.exclude = exclude;
		}

		public QueryItem(Table t, string where, string order, string[] exclude)
		{
			this.t = t;
			this.where = where;
			this.order = order;
			this.exclude = exclude;
		}

		// the_item
		public Table t;
		public string where;
		public string order;
		public string[] exclude;

		// shared by local and server
		public string local { get { return SQLSelect.Local(t.MyName, "*", where, order); } }
		public string server { get { return SQLSelect.Server(t.MyName, "*", where, order); } }

		/// <summary>
		/// Builds one self-closing element; only Where and Order pass through MyXMLEscape.Out, and
		/// exclude names are joined with "|", so {"Notes","Body!"} becomes Exclude="Notes|Body!".
		/// </summary>
		public string MarkupOut()
		{
			string b = String.Empty;
			b += "<QueryItem";
			b = b + " Table=\"" + t.MyName + "\"";
			// Empty parts produce no attribute at all, so an empty where leaves Where out.
			if (where.Length > 0)
			{
				b = b + " Where=\"" + MyXMLEscape.Out(where) + "\"";
			}
			if (order.Length > 0)
			{
				b = b + " Order=\"" + MyXMLEscape.Out(order) + "\"";
			}
			if (exclude.Length > 0)
			{
				b = b + " Exclude=\"" + String.Join("|", exclude) + "\"";
			}
			b += " />";
			return b;
		}

		/// <summary>
		/// Walks the exclude names against the table passed in, which hides the t field; a name
		/// ending in "!" (such as "Body!") has the marker cut off and field Body's XML run through
		/// IFormsDoc.DumpContent, while a plain name such as "Notes" has its data set to null.
		/// </summary>
		public void Trim(Table t)
		{
			string marker = "!";
			int n = this.exclude.Length;
			for (int i = 0; i < n; ++i)
			{
				string s = this.exclude[i];
				bool forms = false;
				if (s.EndsWith(marker) == true)
				{
					s = s.Substring(0, s.Length - marker.Length);
					forms = true;
				}
				Field f = t[s];
				if (forms == true)
				{
					string text = f.GetString();
					// An empty field is left untouched rather than parsed.
					if (text.Length > 0)
					{
						// Text that is not well-formed XML makes LoadXml throw; the empty catch
						// then leaves the field's data as it was.
						try
						{
							System.Xml.XmlDocument d = new System.Xml.XmlDocument();
							d.LoadXml(text);
							System.Xml.XmlElement e = d.DocumentElement;
							if (e != null)
							{
								IFormsDoc.DumpContent(e);
								text = d.OuterXml;
								// The field takes the document as re-serialized after DumpContent
								// has changed it.
								f.MyData = text;
							}
						}
						catch
						{
						}
					}
				}
				else
				{
					f.MyData = null;
				}
			}
		}
	}

	public class ListItem
	{
		// PUBLIC
		// CONSTRUCT
		public ListItem()
		{
			this.table_name = String.Empty;
			this.key_field = String.Empty;
			this.field_name = new string[0];
			this.where = String.Empty;
			this.order = String.Empty;
		}

		public ListItem(string table_name, string key_field, string[] field_name, string where, string order)
		{
			this.table_name = table_name;
			this.key_field = key_field;
			this.field_name = field_name;
			this.where = where;
			this.order = order;
		}

		// the_item
		public string table_name;
		public string key_field;		// The item key
		public string[] field_name;
		public string where;
		public string order;

		/// <summary>
		/// Table and Key are always written, even when empty; field names are joined with "|" and
		/// only Where and Order are escaped.
		/// </summary>
		public string MarkupOut()
		{
			string b = String.Empty;
			b += "<ListItem";
			b = b + " Table=\"" + table_name + "\"";
			b = b + " Key=\"" + key_field + "\"";
			if (field_name.Length > 0)
			{
				b = b + " Field=\"" + String.Join("|", field_name) + "\"";
			}
			if (where.Length > 0)
			{
				b = b + " Where=\"" + MyXMLEscape.Out(where) + "\"";
			}
			if (order.Length > 0)
			{
				b = b + " Order=\"" + MyXMLEscape.Out(order) + "\"";
			}
			b += " />";
			return b;
		}
	}

	public class CountItem
	{
		// PUBLIC
		// CONSTRUCT
		public CountItem(string table_name, string key_field)
		{
			this.table_name = table_name;
			this.key_field = key_field;
			this.where = String.Empty;
			// Count starts at -1, a value no row count can take; nothing in this class sets it
			// later.
			this.count = -1;
		}

		public CountItem(string table_name, string key_field, string where)
		{
			this.table_name = table_name;
			this.key_field = key_field;
			this.where = where;
			this.count = -1;
		}

		// the_item
		public string table_name;
		public string key_field;
		public string where;
		public int count;

		// shared by local and server
		public string local { get { return SQLSelect.Local(table_name, key_field, where); } }
		public string server { get { return SQLSelect.Server(table_name, key_field, where); } }
	}

	public class TableLimit
	{
		// PUBLIC
		// CONSTRUCT
		public TableLimit()
		{
			this.min_count = 0;
			this.max_count = 0;
			this.the_query = String.Empty;
			this.crc_field = String.Empty;
			this.crc_value = 0;
		}

		public TableLimit(int min_count, int max_count, string the_query)
		{
			this.min_count = min_count;
			this.max_count = max_count;
			this.the_query = the_query;
			this.crc_field = String.Empty;
			this.crc_value = 0;
		}

		public TableLimit(int min_count, int max_count, string the_query, string crc_field, long crc_value)
		{
			this.min_count = min_count;
			this.max_count = max_count;
			this.the_query = the_query;
			this.crc_field = crc_field;
			this.crc_value = crc_value;
		}

		// the_item
		public int min_count;
		public int max_count;
		public string the_query;
		public string crc_field;
		public long crc_value;

		/// <summary>
		/// Carried through every parser callback so MarkupItem knows the expected root name and
		/// whether that root has been opened.
		/// </summary>
		protected class MarkupState
		{
			public MarkupState(string r)
			{
				this.root = r;
				this.open = false;
			}

			public string root;
			public bool open;
		}

		// new Markup operations

		// QUERY item name
		public static string MarkupRoot { get { return "LimitItem"; } }

		/// <summary>
		/// String.Copy gives the clone its own string instances; the counts and the CRC value are
		/// copied as values.
		/// </summary>
		public TableLimit Clone()
		{
			TableLimit t = new TableLimit(this.min_count, this.max_count, String.Copy(this.the_query), String.Copy(this.crc_field), this.crc_value);
			return t;
		}

		/// <summary>
		/// Writes each field as an empty child element with its value in a Data attribute, using
		/// tab indentation and CRLF line ends; MarkupItem reads back the same element names.
		/// </summary>
		public string MarkupOut()
		{
			string b = String.Empty;
			b = b + "<" + MarkupRoot + ">" + "\r\n";
			b = b + "\t" + "<MinCount Data=\"" + this.min_count.ToString() + "\"/>" + "\r\n";
			b = b + "\t" + "<MaxCount Data=\"" + this.max_count.ToString() + "\"/>" + "\r\n";
			b = b + "\t" + "<TheQuery Data=\"" + MyXMLEscape.Out(this.the_query) + "\"/>" + "\r\n";
			b = b + "\t" + "<CRCField Data=\"" + MyXMLEscape.Out(this.crc_field) + "\"/>" + "\r\n";
			b = b + "\t" + "<CRCValue Data=\"" + this.crc_value.ToString() + "\"/>" + "\r\n";
			b = b + "</" + MarkupRoot + ">" + "\r\n";
			return b;
		}

		/// <summary>
		/// A fresh MarkupState for each call; fields whose elements are absent keep their current
		/// values.
		/// </summary>
		public void MarkupIn(string t)
		{
			MyXML a = new MyXML();
			a.FileText(t);
			a.Parse(new EventMyXMLItem(this.MarkupItem), new MarkupState(TableLimit.MarkupRoot));
		}

		/// <summary>
		/// True only when crc_field is set and some row's CRC32 of that column's text differs from
		/// crc_value; with three rows where the second differs, the loop stops at the second row
		/// and returns true. An empty crc_field or an empty table gives false.
		/// </summary>
		public bool TestCRC(System.Data.DataTable table)
		{
			bool rc = false;
			if (this.crc_field.Length > 0)
			{
				int n = table.Rows.Count;
				if (n > 0)
				{
					for (int i = 0; i < n; ++i)
					{
						if (this.crc_value != Table.GetCRC32(Field.ObjectText(Field.ObjectIn(table.Rows[i][this.crc_field]))))
						{
							rc = true;
							break;
						}
					}
				}
			}
			return rc;
		}

		/// <summary>
		/// An empty list yields "&lt;LimitList/&gt;"; each entry is cast to TableLimit, so any
		/// other type throws InvalidCastException.
		/// </summary>
		public static string ListOut(System.Collections.ArrayList limit_list)
		{
			string b = String.Empty;
			int n = limit_list.Count;
			if (n > 0)
			{
				b += "<LimitList>" + "\r\n";
				for (int i = 0; i < n; ++i)
				{
					b += ((TableLimit)limit_list[i]).MarkupOut();
				}
				b += "</LimitList>" + "\r\n";
			}
			else
			{
				b += "<LimitList/>" + "\r\n";
			}
			return b;
		}

		/// <summary>
		/// Empty text gives an empty list, and malformed XML makes LoadXml throw. Only element
		/// children of LimitList named LimitItem (any case) are read; each is turned back into text
		/// and parsed by MarkupIn.
		/// </summary>
		public static System.Collections.ArrayList ListIn(string t)
		{
			System.Collections.ArrayList a = new System.Collections.ArrayList();
			if (t.Length > 0)
			{
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				doc.LoadXml(t);
				System.Xml.XmlElement xml = doc["LimitList"];
				if (xml != null)
				{
					foreach (System.Xml.XmlNode node in xml.ChildNodes)
					{
						if (node.NodeType == System.Xml.XmlNodeType.Element && String.Compare(node.Name, TableLimit.MarkupRoot, true) == 0)
						{
							System.Xml.XmlElement e = (System.Xml.XmlElement)node;
							TableLimit u = new TableLimit();
							u.MarkupIn(e.OuterXml);
							a.Add(u);
						}
					}
				}
			}
			return a;
		}

		/// <summary>
		/// Runs as a two-state machine. Before the root opens, only a start tag is checked: it must
		/// match the root name, ignoring case, or an exception is thrown, and other items are
		/// skipped. Once the root is open, a nested start tag or text content throws, empty tags
		/// set fields, and the stop tag closes the root.
		/// </summary>
		private void MarkupItem(object user, object item)
		{
			TableLimit.MarkupState s = (TableLimit.MarkupState)user;
			if (s.open == true)
			{
				if (item is MyXMLTagStart)
				{
					MyXMLTagStart o = (MyXMLTagStart)item;
					string name = o.name;
					throw new Exception("Library.TableLimit - Markup error {Unexpected element \"" + name + "\"}");
				}
				else
				{
					if (item is MyXMLTagEmpty)
					{
						MyXMLTagEmpty o = (MyXMLTagEmpty)item;
						string name = o.name;
						// This switch is case-sensitive, unlike the root check, and unknown names
						// are skipped; a tag without Data falls back to "0" or "".
						switch (name)
						{
							case "MinCount":
								this.min_count = o.list.Get("Data", "0", "Int32").GetInt32();
								break;
							case "MaxCount":
								this.max_count = o.list.Get("Data", "0", "Int32").GetInt32();
								break;
							case "TheQuery":
								this.the_query = o.list.Get("Data", "", "String").GetString();
								break;
							case "CRCField":
								this.crc_field = o.list.Get("Data", "", "String").GetString();
								break;
							case "CRCValue":
								this.crc_value = o.list.Get("Data", "0", "Int64").GetInt64();
								break;
						}
					}
					else
					{
						if (item is MyXMLContent)
						{
							throw new Exception("Library.TableLimit - Markup error {Unexpected content}");
						}
						else
						{
							if (item is MyXMLTagStop)
							{
								s.open = false;
							}
						}
					}
				}
			}
			else
			{
				// open == false, !open
				if (item is MyXMLTagStart)
				{
					MyXMLTagStart o = (MyXMLTagStart)item;
					string name = o.name;
					if (String.Compare(name, s.root, true) == 0)
					{
						s.open = true;
					}
					else
					{
						throw new Exception("Library.TableLimit - Markup error {Invalid root \"" + name + "\" (expected \"" + s.root + "\")}");
					}
				}
			}
		}

		// shared by local and server
		public string local { get { return this.the_query; } }
		public string server { get { return SQLSelect.Convert(this.the_query); } }
	}
}
