/*
 * Describes which tables to load as a tree and runs that description against a Database. Each
 * BasicNodeSchema names a table template with an optional filter, sort order and self-recursion
 * flag; MarkupIn builds these nodes from XML by matching names against a list of known tables, and
 * MarkupOut writes them back. Query walks the schema, fetching rows whose ParentGuid is the parent
 * row's GUID, and returns a BasicTreeData, using the optional tree_crc to mark rows unchanged
 * since that snapshot. Parse turns XML written by BasicTreeData.MarkupOut back into data, using
 * the schema's tables as templates.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections;
using System.Text;

using Library;

namespace Library
{
	public class BasicNodeSchema
	{
		public TableBasic my_table;
		/// <summary>
		/// SQL condition that Query wraps in parentheses and joins to the ParentGuid filter; empty
		/// means none.
		/// </summary>
		public String where;
		/// <summary>
		/// Passed unchanged to Database.Query as the sort order.
		/// </summary>
		public String order;
		/// <summary>
		/// When set, Query also looks for rows of this same table beneath each row, to any depth,
		/// through QueryRecurse.
		/// </summary>
		public bool recurse;
		public ArrayList my_child; // of BasicNodeSchema

		public BasicNodeSchema()
		{
			my_table = null;
			where = String.Empty;
			order = String.Empty;
			recurse = false;
			my_child = new ArrayList();
		}

		public BasicNodeSchema(TableBasic my_table, String where, String order)
		{
			this.my_table = my_table;
			this.where = where;
			this.order = order;
			recurse = false;
			my_child = new ArrayList();
		}

		public BasicNodeSchema(TableBasic my_table, String where, String order, bool recurse)
		{
			this.my_table = my_table;
			this.where = where;
			this.order = order;
			this.recurse = recurse;
			my_child = new ArrayList();
		}

		public int Count
		{
			get { return my_child.Count; }
		}

		/// <summary>
		/// Counts this schema node and every node below it; QueryChild uses this as each subtree's
		/// weight when it splits the progress range.
		/// </summary>
		public int Depth
		{
			get
			{
				int depth = 0;
				depth++;
				foreach (BasicNodeSchema node in my_child)
				{
					depth += node.Depth;
				}

				return depth;
			}
		}

		public BasicNodeSchema this [ int i ]
		{
			get { return (BasicNodeSchema)my_child[i]; }
		}

		/// <summary>
		/// Fills h with table name to template; the first node seen with a name wins, and later
		/// ones with the same name are ignored.
		/// </summary>
		public void GetMaster(Hashtable h)
		{
			if (!h.Contains(my_table.MyName))
				h.Add(my_table.MyName, my_table);
			foreach (BasicNodeSchema child in my_child)
			{
				child.GetMaster(h);
			}
		}

		public String MarkupOut()
		{
			String s = String.Empty;
			s += "<Node>\r\n";
			String w = String.Empty;
			if (where.Length > 0)
				w += " Where=\"" + MyXMLEscape.Out(where) + "\"";
			if (order.Length > 0)
				w += " Order=\"" + MyXMLEscape.Out(order) + "\"";
			// Recurse is only written when true, since reading treats a missing attribute as
			// false.
			if (recurse)
				w += " Recurse=\"" + recurse.ToString() + "\"";
			s +=
				"\t"+ "<" + Table.MarkupRoot +
				" Name=\"" + my_table.MyName + "\" " +
				w + " />\r\n";
			int i_limit = my_child.Count;
			if (i_limit > 0)
			{
				s += "\t"+ "<Child>\r\n";
				for (int i = 0; i < i_limit; i++)
				{
					s += ((BasicNodeSchema)my_child[i]).MarkupOut();
				}
				s += "\t"+ "</Child>\r\n";
			}
			s += "</Node>\r\n";
			return s;
		}
	}

	public class BasicTreeSchema
	{
		public ArrayList my_child; // of BasicNodeSchema
		/// <summary>
		/// CRC snapshot of an earlier result; when set, Query marks rows whose GUID and CRC still
		/// match as cached.
		/// </summary>
		public BasicTreeCRC tree_crc;

		public BasicTreeSchema()
		{
			my_child = new ArrayList();
			tree_crc = null;
		}

		public int Count
		{
			get { return my_child.Count; }
		}

		public int Depth
		{
			get
			{
				int depth = 0;
				foreach (BasicNodeSchema node in my_child)
				{
					depth += node.Depth;
				}

				return depth;
			}
		}

		/// <summary>
		/// Built anew on each read by walking all nodes; Parse uses it to find a template by table
		/// name. Hashtable keys compare case-sensitively, unlike the name matching elsewhere in
		/// this class.
		/// </summary>
		public Hashtable Master
		{
			get
			{
				Hashtable ret = new Hashtable();
				foreach (BasicNodeSchema node in my_child)
				{
					node.GetMaster(ret);
				}
				return ret;
			}
		}

		public BasicNodeSchema this [ int i ]
		{
			get { return (BasicNodeSchema)my_child[i]; }
		}

		public void MarkupIn(String t, ArrayList list_table)
		{
			// Both fields are reset before parsing, so a failed load leaves an empty schema with
			// no cache.
			my_child = new ArrayList();
			tree_crc = null;

			XmlDocument x = new XmlDocument();
			try
			{
				x.LoadXml(t);
			}
			catch (Exception e)
			{
				throw new Exception("Cannot parse document {" + e.Message + "}");
			}
			XmlElement xmlTree = x["Tree"];
			if (xmlTree == null)
			{
				throw new Exception("Element \"Tree\" not found");
			}

			// The Cache attribute holds the CRC tree's XML as UTF-8 bytes in Base64, the form
			// MarkupOut writes; bad Base64 or bad CRC markup throws out of this method.
			if (xmlTree.HasAttribute("Cache"))
			{
				BasicTreeCRC crc = new BasicTreeCRC();
				crc.MarkupIn((new UTF8Encoding()).GetString(Convert.FromBase64String(xmlTree.GetAttribute("Cache"))));
				tree_crc = crc;
			}

			my_child = MarkupNode(xmlTree, list_table);
		}

		public String MarkupOut()
		{
			String s = String.Empty;
			String t = String.Empty;
			if (tree_crc != null)
			{
				t += " Cache=\"" + Convert.ToBase64String((new UTF8Encoding()).GetBytes(MyXMLText.Collapse(tree_crc.MarkupOut()))) + "\"";
			}
			s += "<Tree " + t + " >\r\n";
			int i_limit = my_child.Count;
			for (int i = 0; i < i_limit; i++)
			{
				s += ((BasicNodeSchema)my_child[i]).MarkupOut();
			}
			s += "</Tree>\r\n";
			return s;
		}

		public BasicTreeData Query(String parent_guid, Database d)
		{
			return Query(parent_guid, d, null);
		}

		/// <summary>
		/// Progress runs from 0 to 100: 0 is reported first, QueryChild reports values in between,
		/// and 100 last. The top level of the CRC tree serves as the cache for the top-level rows.
		/// </summary>
		public BasicTreeData Query(String parent_guid, Database d, TreeQueryProgress progress)
		{
			BasicTreeData ret = new BasicTreeData();
			decimal p_from = 0;
			decimal p_to = 100;
			if (progress != null)
				progress(0);
			ArrayList list_cache = null;
			if (tree_crc != null)
				list_cache = tree_crc.my_child;
			ret.my_child = QueryChild(my_child, parent_guid, list_cache, d, progress, p_from, p_to);
			if (progress != null)
				progress(100);
			return ret;
		}

		public BasicTreeData Parse(string t)
		{
			BasicTreeData ret = new BasicTreeData();

			XmlDocument x = new XmlDocument();
			try
			{
				x.LoadXml(t);
			}
			catch (Exception e)
			{
				throw new Exception("Cannot parse document {" + e.Message + "}");
			}
			XmlElement xmlTree = x["Tree"];
			if (xmlTree == null)
			{
				throw new Exception("Element \"Tree\" not found");
			}

			// Master is built from the schema here, so the schema must be loaded before Parse is
			// called.
			ret.my_child = ParseChild(Master, xmlTree);

			return ret;
		}

		/// <summary>
		/// Node elements naming a table not in list_table are skipped without error; a Node with no
		/// Table element, or a Table with no Name, throws. Each match gets its own clone of the
		/// template, so schema nodes do not share table objects.
		/// </summary>
		public ArrayList MarkupNode(XmlElement xmlNode, ArrayList list_table)
		{
			ArrayList list_child = new ArrayList();
			XmlNodeList node_list = xmlNode.ChildNodes;
			int count = node_list.Count;
			for (int i = 0; i < count; i++)
			{
				if ((node_list[i].NodeType == XmlNodeType.Element) && (String.Compare(node_list[i].Name, "Node", true) == 0))
				{
					XmlElement e_child = (XmlElement)node_list[i];
					XmlElement xmlTable = e_child["Table"];
					if (xmlTable != null)
					{
						if (xmlTable.HasAttribute("Name"))
						{
							String table_name = xmlTable.GetAttribute("Name");
							foreach (TableBasic the_table in list_table)
							{
								if (String.Compare(table_name, the_table.MyName, true) == 0)
								{
									TableBasic t = (TableBasic)the_table.Clone(false);

									String where = String.Empty;
									if (xmlTable.HasAttribute("Where"))
										where = xmlTable.GetAttribute("Where");

									String order = String.Empty;
									if (xmlTable.HasAttribute("Order"))
										order = xmlTable.GetAttribute("Order");

									bool recurse = false;
									if (xmlTable.HasAttribute("Recurse"))
									{
										try
										{
											// A Recurse value that Convert.ToBoolean rejects is
											// ignored and leaves recursion off.
											recurse = Convert.ToBoolean(xmlTable.GetAttribute("Recurse"));
										}
										catch
										{
										}
									}

									BasicNodeSchema ns = new BasicNodeSchema(t, where, order, recurse);

									XmlElement e_grand_child = e_child["Child"];
									if (e_grand_child != null)
									{
										ns.my_child = MarkupNode(e_grand_child, list_table);
									}

									list_child.Add(ns);
									// Only the first table in list_table with this name is used.
									break;
								}
							}
						}
						else
						{
							throw new Exception("Attribute \"Name\" not found in element \"Table\"");
						}
					}
					else
					{
						throw new Exception("Element \"Table\" not found");
					}
				}
			}
			return list_child;
		}

		private static String QuoteValue(String s)
		{
			// Doubles single quotes so the GUID can sit inside a quoted SQL literal, and returns
			// null unchanged; ab'c becomes ab''c.
			return (s == null) ? s : s.Replace("'", "''");
		}

		/// <summary>
		/// Runs one query per schema node for the rows under parent_guid and builds a data node for
		/// each row, then descends into the schema node's children. The range p_from to p_to is
		/// split among the schema nodes by their Depth, then evenly among the rows each query
		/// returns. list_cache holds the CRC nodes at the same level as these rows, or null when
		/// nothing is cached there.
		/// </summary>
		private ArrayList QueryChild(ArrayList list_schema, String parent_guid, ArrayList list_cache, Database d, TreeQueryProgress progress, decimal p_from, decimal p_to)
		{
			ArrayList list_child = new ArrayList();

			int i_limit = list_schema.Count;
			int i;
			int d_accu = 0;
			int d_base = 0;

			int[] main_depth = new int[i_limit];
			for (i = 0; i < i_limit; i++)
			{
				BasicNodeSchema n = (BasicNodeSchema)list_schema[i];

				main_depth[i] = n.Depth;
				d_base += main_depth[i];
			}

			for (i = 0; i < i_limit; i++)
			{
				BasicNodeSchema n = (BasicNodeSchema)list_schema[i];

				// Example: for schema nodes of Depth 1 and 3 in a range of 0 to 100, d_base is 4,
				// so the first gets 0 to 25 and the second 25 to 100. Depth is at least 1 per
				// node, so d_base is never 0 inside this loop.
				decimal p_redux_1 = p_from + (p_to - p_from) * d_accu / d_base;
				decimal p_redux_2 = p_from + (p_to - p_from) * (d_accu + main_depth[i]) / d_base;

				if (progress != null)
					progress((int)p_redux_1);

				String where;
				// The schema's own condition is wrapped in parentheses so an OR inside it cannot
				// bypass the ParentGuid filter.
				if (n.where.Length > 0)
					where = "(" + n.where + ") AND ParentGuid = '" + QuoteValue(parent_guid) + "'";
				else
					where = "ParentGuid = '" + QuoteValue(parent_guid) + "'";
				ArrayList list_query = d.Query((Table)n.my_table, where, n.order);

				int j = 0;
				int j_limit = list_query.Count;

				foreach (TableBasic t in list_query)
				{
					// Each of the j_limit rows gets an equal slice; with 4 rows in 25 to 100, the
					// second row gets 43.75 to 62.5, with midpoint 53.125. The loop body only runs
					// when rows exist, so j_limit is not 0 here.
					decimal p_subtask_1 = p_redux_1 + (p_redux_2 - p_redux_1) * j / j_limit;
					decimal p_subtask_2 = p_redux_1 + (p_redux_2 - p_redux_1) * (j + 1) / j_limit;
					decimal p_subtask_3 = (p_subtask_1 + p_subtask_2) / 2;

					if (progress != null)
						progress((int)p_subtask_1);

					ArrayList list_child2 = null;

					// A row counts as cached when a CRC node at this level has its GUID and the
					// same CRC; that node's children become the cache for the row's own children.
					// Without a match, nothing below this row is marked cached.
					if (list_cache != null)
					{
						foreach (BasicNodeCRC node_crc in list_cache)
						{
							if (node_crc.IsMatch(t))
							{
								list_child2 = node_crc.my_child;
								break;
							}
						}
					}

					BasicNodeData new_child = new BasicNodeData(t, (list_child2 != null));

					// With recursion, the first half of the row's slice goes to the schema
					// children and the second half to rows of the same table beneath this one; in
					// my_child the schema children come first, then the recursive rows.
					if (n.recurse)
					{
						ArrayList data_child = QueryChild(n.my_child, t.MyGuid, list_child2, d, progress, p_subtask_1, p_subtask_3);
						int k_limit = data_child.Count;
						for (int k = 0; k < k_limit; k++)
						{
							new_child.my_child.Add(data_child[k]);
						}
						ArrayList data_recurse = QueryRecurse(n, t.MyGuid, list_child2, d, progress, p_subtask_3, p_subtask_2);
						k_limit = data_recurse.Count;
						for (int k = 0; k < k_limit; k++)
						{
							new_child.my_child.Add(data_recurse[k]);
						}
					}
					else
					{
						new_child.my_child = QueryChild(n.my_child, t.MyGuid, list_child2, d, progress, p_subtask_1, p_subtask_2);
					}

					list_child.Add(new_child);

					j++;
				}

				d_accu += main_depth[i];
			}

			return list_child;
		}

		/// <summary>
		/// Fetches the rows of n's own table under parent_guid and, for each row, does what
		/// QueryChild does for a recursing node: schema children first, then another level of the
		/// same table. Recursion stops when a query returns no rows. The range n_from to n_to is
		/// split evenly among the rows.
		/// </summary>
		private ArrayList QueryRecurse(BasicNodeSchema n, String parent_guid, ArrayList list_cache, Database d, TreeQueryProgress progress, decimal n_from, decimal n_to)
		{
			ArrayList list_child = new ArrayList();

			String where;
			if (n.where.Length > 0)
				where = "(" + n.where + ") AND ParentGuid = '" + QuoteValue(parent_guid) + "'";
			else
				where = "ParentGuid = '" + QuoteValue(parent_guid) + "'";
			ArrayList list_query = d.Query((Table)n.my_table, where, n.order);

			int j = 0;
			int j_limit = list_query.Count;

			foreach (TableBasic t in list_query)
			{
				decimal p_subtask_1 = n_from + (n_to - n_from) * j / j_limit;
				decimal p_subtask_2 = n_from + (n_to - n_from) * (j + 1) / j_limit;
				decimal p_subtask_3 = (p_subtask_1 + p_subtask_2) / 2;

				if (progress != null)
					progress((int)p_subtask_1);

				ArrayList list_child2 = null;

				if (list_cache != null)
				{
					foreach (BasicNodeCRC node_crc in list_cache)
					{
						if (node_crc.IsMatch(t))
						{
							list_child2 = node_crc.my_child;
							break;
						}
					}
				}

				BasicNodeData new_child = new BasicNodeData(t, (list_child2 != null));

				ArrayList data_child = QueryChild(n.my_child, t.MyGuid, list_child2, d, progress, p_subtask_1, p_subtask_3);
				int k_limit = data_child.Count;
				for (int k = 0; k < k_limit; k++)
				{
					new_child.my_child.Add(data_child[k]);
				}
				ArrayList data_recurse = QueryRecurse(n, t.MyGuid, list_child2, d, progress, p_subtask_3, p_subtask_2);
				k_limit = data_recurse.Count;
				for (int k = 0; k < k_limit; k++)
				{
					new_child.my_child.Add(data_recurse[k]);
				}

				list_child.Add(new_child);

				j++;
			}

			return list_child;
		}

		/// <summary>
		/// Builds data nodes from Node elements, cloning the template named in each Table element;
		/// names not in h are skipped, while a missing Table element or Name attribute throws.
		/// </summary>
		private ArrayList ParseChild(Hashtable h, XmlElement xmlNode)
		{
			ArrayList list_child = new ArrayList();
			XmlNodeList node_list = xmlNode.ChildNodes;
			int count = node_list.Count;
			for (int i = 0; i < count; i++)
			{
				if ((node_list[i].NodeType == XmlNodeType.Element) && (String.Compare(node_list[i].Name, "Node", true) == 0))
				{
					XmlElement e_child = (XmlElement)node_list[i];
					XmlElement xmlTable = e_child["Table"];
					if (xmlTable != null)
					{
						if (xmlTable.HasAttribute("Name"))
						{
							String table_name = xmlTable.GetAttribute("Name");
							if (h.Contains(table_name))
							{
								TableBasic t = (TableBasic)((TableBasic)h[table_name]).Clone(false);

								bool in_cache = false; // we know GUID, so the table is just a name-stub
								// A Guid attribute marks a stub written for a cached node, so only
								// the GUID is set; otherwise the element's full table markup is
								// loaded into the clone.
								if (xmlTable.HasAttribute("Guid"))
								{
									t.MyGuid = xmlTable.GetAttribute("Guid");
									in_cache = true;
								}
								else
								{
									t.MarkupIn(0, xmlTable.OuterXml);
								}

								BasicNodeData new_child = new BasicNodeData(t, in_cache);
								XmlElement xmlGrandChild = e_child["Child"];
								if (xmlGrandChild != null)
								{
									new_child.my_child = ParseChild(h, xmlGrandChild);
								}

								list_child.Add(new_child);
							}
						}
						else
						{
							throw new Exception("Attribute \"Name\" not found in element \"Table\"");
						}
					}
					else
					{
						throw new Exception("Element \"Table\" not found");
					}
				}
			}
			return list_child;
		}
	}
}
