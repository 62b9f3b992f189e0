/*
 * Loads the rows of one table with a chosen field list, filter and order, and keeps only rows that
 * are the root record or descend from it through ParentTable and ParentGuid links. MarkupIn sets
 * root_guid and keep_deleted in both modes. In Parameters mode it also sets the table and query
 * settings; in Data mode it loads a saved result. GetResult then queries the database and prunes
 * result, and MarkupOut writes either state back in the same shape.
 */
using System;
using System.Collections;
using System.Xml;

namespace Library
{
	/// <summary>
	/// List root class.
	/// Call MarkupIn to set the list.
	/// Call GetResult to generate the list.
	/// Call MarkupOut to get the full state of the list.
	/// </summary>
	public class BasicRootList: BasicRoot
	{
		public string	table_name;
		public string[]	field_name;
		public string	where;
		public string	order;

		public BasicRootList()
		{
			table_name	= string.Empty;
			field_name	= new string[0];
			where		= string.Empty;
			order		= string.Empty;
		}

		public override void MarkupIn(RootModeMarkup m, string t)
		{
			if (t.Trim().Length > 0)
			{
				try
				{
					XmlDocument xd = new XmlDocument();
					try
					{
						xd.LoadXml(t);
					}
					catch(Exception ex)
					{
						throw new Exception("Cannot parse document {"+ex.Message+"}");
					}

					XmlElement e_root = xd["Root"];
					if (e_root == null) throw new Exception("Element \"Root\" not found");

					// Guid is required in both modes. KeepDeleted is optional and keeps its
					// current value when absent, but a value Convert.ToBoolean cannot parse fails
					// the load.
					if (e_root.HasAttribute("Guid") == true)
					{
						root_guid = e_root.GetAttribute("Guid");
					}
					else
					{
						throw new Exception("Attribute \"Guid\" not found in element \"Root\"");
					}

					if (e_root.HasAttribute("KeepDeleted") == true)
					{
						keep_deleted = Convert.ToBoolean(e_root.GetAttribute("KeepDeleted"));
					}

					switch(m)
					{
						case RootModeMarkup.Parameters:
										table_name	= Parameter(e_root, "Table", "Name");
										field_name	= new string[0];
										XmlElement e_list = e_root["List"];
										if (e_list != null)
										{
											string z = string.Empty;
											XmlNodeList nl = e_list.ChildNodes;
											int nl_n = nl.Count;
											for(int n=0; n<nl_n; n++)
											{
												if (nl[n].NodeType == XmlNodeType.Element)
												{
													if (string.Compare(nl[n].Name, "Field", true) == 0)
													{
														XmlElement e_field = (XmlElement)nl[n];
														if (e_field.HasAttribute("Name") == true)
														{
															if (z.Length > 0) z += '\t';
															z += e_field.GetAttribute("Name");
														}
													}
												}
											}
											// Names are joined with tabs and split, which keeps
											// document order and skips Field elements without
											// Name.
											if (z.Length > 0) field_name = z.Split('\t');
										}
										where		= Parameter(e_root, "Where", "Data");
										order		= Parameter(e_root, "Order", "Data");
										break;

						case RootModeMarkup.Data:
									{
										// Data mode reloads result as the Data strings of the Item
										// children, in document order.
										result.Clear();
										XmlNodeList nl = e_root.ChildNodes;
										int nl_n = nl.Count;
										for(int n=0; n<nl_n; n++)
										{
											if (nl[n].NodeType == XmlNodeType.Element)
											{
												if (string.Compare(nl[n].Name, "Item", true) == 0)
												{
													XmlElement e_item = (XmlElement)nl[n];
													if (e_item.HasAttribute("Data") == true) result.Add(e_item.GetAttribute("Data"));
												}
											}
										}
										break;
									}
					}	// switch
				}
				catch(Exception ex)
				{
					throw new Exception("Library.BasicRootList  - "+ex.Message);
				}
			}
		}

		public override string MarkupOut(RootModeMarkup m)
		{
			string t = string.Empty;
			// Root attributes are written in both modes, so the output of either mode passes the
			// Guid check in MarkupIn.
			t += "<Root Guid=\""+root_guid+"\" KeepDeleted=\""+keep_deleted.ToString()+"\" >\r\n";
			switch(m)
			{
				case RootModeMarkup.Parameters:
										t += "\t<Table Name=\""+table_name+"\" />\r\n";
										t += "\t<List>\r\n";
										int nf = field_name.Length;
										for(int f=0; f<nf; f++)
										{
											t += "\t\t<Field Name=\""+MyXMLEscape.Out(field_name[f])+"\" />\r\n";
										}
										t += "\t</List>\r\n";
										t += "\t<Where Data=\""+MyXMLEscape.Out(where)+"\" />\r\n";
										t += "\t<Order Data=\""+MyXMLEscape.Out(order)+"\" />\r\n";
										break;

				case RootModeMarkup.Data:
										int nr = result.Count;
										for(int r=0; r<nr; r++)
										{
											t += "\t<Item Data=\""+MyXMLEscape.Out((string)result[r])+"\" />\r\n";
										}
										break;
			}	// switch
			t += "</Root>\r\n";
			return t;
		}

		/// <summary>
		/// ParentTable, ParentGuid and IsDeleted must all be in field_name, found without case.
		/// Their positions locate those columns in each result row.
		/// </summary>
		public override void GetResult(Database d)
		{
			int f_pt = -1;
			for(int f=0; f<field_name.Length; f++)
			{
				if (string.Compare(field_name[f], "ParentTable", true) == 0)
				{
					f_pt = f;
					break;
				}
			}
			if (f_pt == -1) throw new Exception("\"ParentTable\" not found in field list");

			int f_pg = -1;
			for(int f=0; f<field_name.Length; f++)
			{
				if (string.Compare(field_name[f], "ParentGuid", true) == 0)
				{
					f_pg = f;
					break;
				}
			}
			if (f_pg == -1) throw new Exception("\"ParentGuid\" not found in field list");

			int f_dl = -1;
			for(int f=0; f<field_name.Length; f++)
			{
				if (string.Compare(field_name[f], "IsDeleted", true) == 0)
				{
					f_dl = f;
					break;
				}
			}
			if (f_dl == -1) throw new Exception("\"IsDeleted\" not found in field list");

			// Each row holds the key value and then the field_name values in order, hence the +1
			// offsets below.
			result = d.List(table_name, "MyGuid", field_name, where, order);

			try
			{
				string[] field_list = {"ParentTable", "ParentGuid", "IsDeleted"};
				Hashtable exists = new Hashtable();

				int nr = result.Count;
				// Rows are walked from the end, so RemoveAt never shifts a row not yet visited.
				for(int r=nr; r>0; r--)
				{
					int rx = r-1;
					string[] rc = ((string)result[rx]).Split('\t');

					bool keep = false;

					// check collects the keys visited for this row. Once the verdict is known,
					// each key gets it in exists, so later rows that share an ancestor stop there
					// instead of querying again.
					ArrayList check = new ArrayList();
					string ct = table_name;
					string cg = rc[0];
					if (string.Compare(cg, root_guid, true) == 0)
					{
						keep = true;
					}
					else
					{
						string ns = NextStep(ct, cg);
						object ov = exists[ns];
						if (ov == null)
						{
							check.Add(ns);

							ct = rc[f_pt+1];
							cg = rc[f_pg+1];
							// The row's own IsDeleted is tested first, so a deleted row is dropped
							// unless keep_deleted is set. Each ancestor is then tested the same
							// way.
							bool cd = Convert.ToInt32(rc[f_dl+1]) == 0 ? false : true;
							// Ends with keep false on a deleted step or an empty parent guid, true
							// on reaching root_guid, or with the cached verdict of a visited key.
							// Example: for row X whose parent P has the root as parent, the keys
							// of X and P are cached as true, and a later row under P stops at P's
							// key.
							while(true)
							{
								if (cd == true && keep_deleted == false) break;
								if (cg.Length == 0) break;
								if (string.Compare(cg, root_guid, true) == 0)
								{
									keep = true;
									break;
								}

								ns = NextStep(ct, cg);
								ov = exists[ns];
								if (ov != null)
								{
									keep = (bool)ov;
									break;
								}
								check.Add(ns);

								// Each uncached ancestor costs one lookup by MyGuid that returns
								// its parent link and deleted flag. No match or several matches
								// fail the whole call.
								ArrayList arl = d.List(ct, "MyGuid", field_list, "MyGuid = '"+cg.Replace("'", "''")+"'", string.Empty);
								switch(arl.Count)
								{
									case 0:
											throw new Exception("Missing link {"+ct+"="+cg+"}");
									case 1:
											string[] aras = ((string)arl[0]).Split('\t');
											ct = aras[1];
											cg = aras[2];
											cd = Convert.ToInt32(aras[3]) == 0 ? false : true;
											break;
									default:
											throw new Exception("Multiple links {"+ct+"="+cg+"}");
								}	// switch
							}	// while
						}
						else
						{
							keep = (bool)ov;
						}
					}
					for(int cx=0; cx<check.Count; cx++)
					{
						exists.Add(check[cx], keep);
					}
					if (keep == false)
					{
						result.RemoveAt(rx);
					}
				}	// for
			}
			catch(Exception ex)
			{
				throw new Exception("Library.BasicRootList  - "+ex.Message);
			}
		}

		/// <summary>
		/// Returns the attribute of the named child element, or an empty string when either is
		/// absent.
		/// </summary>
		protected string Parameter(XmlElement e_root, string e_name, string a_name)
		{
			string s = string.Empty;
			XmlElement e_p = e_root[e_name];
			if (e_p != null)
			{
				if (e_p.HasAttribute(a_name) == true) s = e_p.GetAttribute(a_name);
			}
			return s;
		}
	}
}
