/*
 * Runs a list of table queries and keeps each returned record that is the root or descends from it
 * through ParentTable and ParentGuid. Each kept record is tagged with its path of ancestor steps.
 * MarkupIn reads root_guid and keep_deleted, plus either the query list or a saved record set.
 * GetResult fills and prunes result, and MarkupOut writes either state back. Saved records are
 * only recognised when they match items already placed in q_list by Parameters input.
 */
using System;
using System.Collections;
using System.Xml;

namespace Library
{
	/// <summary>
	/// Query root class.
	/// Call MarkupIn to set the query.
	/// Call GetResult to populate the query result.
	/// Call MarkupOut to get the full state of the query.
	/// </summary>
	public class BasicRootQuery: BasicRoot
	{
		/// <summary>
		/// Query items built from QueryList markup and passed to Database.Query by GetResult.
		/// </summary>
		public ArrayList q_list;

		public BasicRootQuery()
		{
			q_list = new ArrayList();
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
									{
										XmlElement e_ql = e_root["QueryList"];
										if (e_ql == null) throw new Exception("Element \"QueryList\" not found");

										// The tables already queried stand as the templates of the items read back;
										// a table not among them is read as a bare record.
										ArrayList q_tables = new ArrayList();
										foreach(QueryItem qi in q_list) q_tables.Add(qi.t);
										q_list.Clear();
										// Table, Where, Order and Exclude each default to empty.
										// Exclude is split on '|', and an empty Exclude gives an
										// empty array.
										int nl = e_ql.ChildNodes.Count;
										for(int n=0; n<nl; n++)
										{
											XmlNode e_n = e_ql.ChildNodes[n];
											if (e_n.NodeType == XmlNodeType.Element)
											{
												if (string.Compare(e_n.Name, "QueryItem", true) == 0)
												{
													XmlElement e_qi = (XmlElement)e_n;
													// table
													string item_table = string.Empty;
													if (e_qi.HasAttribute("Table") == true) item_table = e_qi.GetAttribute("Table");
													// where
													string item_where = string.Empty;
													if (e_qi.HasAttribute("Where") == true) item_where = e_qi.GetAttribute("Where");
													// order
													string item_order = string.Empty;
													if (e_qi.HasAttribute("Order") == true) item_order = e_qi.GetAttribute("Order");
													// exclude
													string item_exclude = string.Empty;
													if (e_qi.HasAttribute("Exclude") == true) item_exclude = e_qi.GetAttribute("Exclude");
													// add to list
													Table item_t = null;
													// When several earlier tables share the name, the
													// last one is used.
													foreach(Table qt in q_tables) if (string.Compare(qt.MyName, item_table, true) == 0) item_t = qt;
													if (item_t == null) item_t = new TableBasic(item_table);
													q_list.Add(new QueryItem(item_t, item_where, item_order, item_exclude.Length > 0 ? item_exclude.Split('|') : new string[0]));
												}
											}
										}
										break;
									}

						// Record children whose Name matches no query item are skipped, and the
						// first matching item is used. Each match becomes a clone filled from its
						// own XML.
						case RootModeMarkup.Data:
										result.Clear();
										XmlElement e_r = e_root["Record"];
										if (e_r != null)
										{
											XmlNodeList nl = e_r.ChildNodes;
											int nl_n = nl.Count;
											for(int n=0; n<nl_n; n++)
											{
												if (nl[n].NodeType == XmlNodeType.Element)
												{
													if (string.Compare(nl[n].Name, "Table", true) == 0)
													{
														XmlElement et = (XmlElement)nl[n];
														if (et.HasAttribute("Name") == true)
														{
															string z = et.GetAttribute("Name");
															foreach(QueryItem qi in q_list)
															{
																if (string.Compare(z, qi.t.MyName, true) == 0)
																{
																	TableBasic rt = (TableBasic)qi.t.Clone(false);
																	rt.MarkupIn(TableModeMarkup.Saved, nl[n].OuterXml);
																	result.Add(rt);
																	break;
																}
															}
														}
													}
												}
											}
										}
										break;
					}	// switch
				}
				catch(Exception ex)
				{
					throw new Exception("Library.BasicRootQuery - "+ex.Message);
				}
			}
		}

		public override string MarkupOut(RootModeMarkup m)
		{
			string t = string.Empty;

			// Root attributes appear in both modes, which matches the Guid check in MarkupIn.
			t += "<Root Guid=\""+root_guid+"\" KeepDeleted=\""+keep_deleted.ToString()+"\" >\r\n";

			switch(m)
			{
				case RootModeMarkup.Parameters:
										t += "\t<QueryList>\r\n";
										foreach(QueryItem qi in q_list)
										{
											t += "\t\t"+qi.MarkupOut()+"\r\n";
										}
										t += "\t</QueryList>\r\n";
										break;

				case RootModeMarkup.Data:
										t += "\t<Record>\r\n";
										int nr = result.Count;
										for(int r=0; r<nr; r++)
										{
											t += ((TableBasic)result[r]).MarkupOut(TableModeMarkup.Saved);
										}
										t += "\t</Record>\r\n";
										break;
			}	// switch
			t += "</Root>\r\n";

			return t;
		}

		public override void GetResult(Database d)
		{
			// Result records are table objects, so each record's own name, guid, parent link and
			// deleted flag come from the object, not from row columns. Ancestors are still looked
			// up through Database.List.
			result = d.Query(q_list);

			try
			{
				string[] field_list = {"ParentTable", "ParentGuid", "IsDeleted"};
				Hashtable exists = new Hashtable();
				// former maps each visited key to the key of the next step up. This lets a kept
				// record's ancestor path be rebuilt even when its walk stopped at a cached key.
				Hashtable former = new Hashtable();

				int nr = result.Count;
				// Records are walked from the end, so removals never shift records not yet
				// visited.
				for(int r=nr; r>0; r--)
				{
					int rx = r-1;
					TableBasic rt = (TableBasic)result[rx];

					bool keep = false;

					ArrayList check = new ArrayList();
					string ct = rt.MyName;
					string cg = rt.MyGuid;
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

							ct = rt.ParentTable;
							cg = rt.ParentGuid;
							bool cd = rt.IsDeleted;
							// Uses the same walk and stop rules as BasicRootList.GetResult: a
							// deleted step without keep_deleted, or an empty parent guid, drops
							// the record, while root_guid or a cached verdict decides it.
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

								ArrayList arl = d.List(ct, "MyGuid", field_list, "MyGuid = '"+cg.Replace("'", "''")+"'", string.Empty);
								switch(arl.Count)
								{
									case 0:
											throw new Exception("Missing link {"+ct+"="+cg+"}");
									case 1:
											string[] aras = ((string)arl[0]).Split('\t');
											ct = aras[1];
											cg = aras[2];
											cd = Convert.ToInt32(aras[3]) == 0 ? false : true;;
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
						// The last visited key points to the step where the walk stopped, built
						// from the final ct and cg.
						if (cx == check.Count-1)
						{
							former.Add(check[cx], NextStep(ct, cg));
						}
						else
						{
							former.Add(check[cx], check[cx+1]);
						}
					}
					if (keep == false)
					{
						result.RemoveAt(rx);
					}
					else
					{
						// Follows former from the record's own key, appending each next key until
						// no entry exists. Example: for record A whose parent B has the root R as
						// parent, former holds A→B and B→R, so Tag becomes the NextStep keys of B
						// and R joined by a tab. A record that is the root itself gets an empty
						// Tag.
						string ns = NextStep(rt.MyName, rt.MyGuid);
						string link = string.Empty;
						while(true)
						{
							object ox = former[ns];
							if (ox is string == false) break;
							ns = (string)ox;
							if (link.Length > 0) link += "\t";
							link += ns;
						}
						rt.Tag = link;
					}
				}	// for
			}
			catch(Exception ex)
			{
				throw new Exception("Library.BasicRootQuery - "+ex.Message);
			}
		}
	}
}
