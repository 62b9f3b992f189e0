/*
 * Represents a tree of table rows reduced to name, GUID and CRC, and converts it to and from XML.
 * BasicTreeCRC.MarkupIn parses a Tree element through the recursive MarkupNode into lists of
 * BasicNodeCRC, and MarkupOut writes the same Node/Child nesting back. BasicNodeCRC.IsMatch
 * compares a stored node with a live TableBasic so a caller can tell whether that row is
 * unchanged.
 */
using System;
using System.Xml;
using System.Collections;

namespace Library
{
	public class BasicNodeCRC
	{
		public String my_name;
		public String my_guid;
		public long my_crc;
		public ArrayList my_child; // of BasicNodeCRC

		public BasicNodeCRC()
		{
			my_name = String.Empty;
			my_guid = String.Empty;
			my_crc = 0;
			my_child = new ArrayList();
		}

		public BasicNodeCRC(String my_name, String my_guid, long my_crc)
		{
			this.my_name = my_name;
			this.my_guid = my_guid;
			this.my_crc = my_crc;
			my_child = new ArrayList();
		}

		/// <summary>
		/// Takes the CRC from the table's logbook DataCRC, the same value IsMatch later compares
		/// against.
		/// </summary>
		public BasicNodeCRC(TableBasic my_table)
		{
			my_name = my_table.MyName;
			my_guid = my_table.MyGuid;
			my_crc = my_table.TheLogbook.DataCRC;
			my_child = new ArrayList();
		}

		public int Count
		{
			get { return my_child.Count; }
		}

		public BasicNodeCRC this [ int i ]
		{
			get { return (BasicNodeCRC)my_child[i]; }
		}

		public String MarkupOut()
		{
			String s = String.Empty;
			String t = String.Empty;
			// An empty name, an empty GUID and a zero CRC are left out, and MarkupNode then keeps
			// its defaults, so these values survive a round trip. Only the name is escaped.
			if (my_name.Length > 0)
				t += " Name=\"" + MyXMLEscape.Out(my_name) + "\"";
			if (my_guid.Length > 0)
				t += " Guid=\"" + my_guid + "\"";
			if (my_crc != 0)
				t += " CRC=\"" + Convert.ToString(my_crc) + "\"";
			s += "<Node " + t + " >\r\n";
			int i_limit = my_child.Count;
			if (i_limit > 0)
			{
				s += "\t"+ "<Child>\r\n";
				for (int i = 0; i < i_limit; i++)
				{
					s += ((BasicNodeCRC)my_child[i]).MarkupOut();
				}
				s += "\t"+ "</Child>\r\n";
			}
			s += "</Node>\r\n";
			return s;
		}

		public bool IsMatch(TableBasic my_table)
		{
			bool ret = false;
			// GUIDs compare case-insensitively and CRCs exactly, so a row whose CRC has changed is
			// no match.
			if (String.Compare(my_guid, my_table.MyGuid, true) == 0 && my_crc == my_table.TheLogbook.DataCRC)
			{
				ret = true;
			}
			return ret;
		}
	}

	public class BasicTreeCRC
	{
		public ArrayList my_child; // of BasicNodeCRC

		public BasicTreeCRC()
		{
			my_child = new ArrayList();
		}

		public int Count
		{
			get { return my_child.Count; }
		}

		public BasicNodeCRC this [ int i ]
		{
			get { return (BasicNodeCRC)my_child[i]; }
		}

		public void MarkupIn(String t)
		{
			// The list is cleared first, so if parsing throws, the tree is left empty rather than
			// keeping its old nodes.
			my_child = new ArrayList();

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

			// Top-level Node elements sit directly under Tree; deeper ones sit under each node's
			// Child element.
			my_child = MarkupNode(xmlTree);
		}

		public String MarkupOut()
		{
			String s = String.Empty;
			s += "<Tree>\r\n";
			int i_limit = my_child.Count;
			for (int i = 0; i < i_limit; i++)
			{
				s += ((BasicNodeCRC)my_child[i]).MarkupOut();
			}
			s += "</Tree>\r\n";
			return s;
		}

		public ArrayList MarkupNode(XmlElement xmlNode)
		{
			ArrayList list_child = new ArrayList();
			XmlNodeList node_list = xmlNode.ChildNodes;
			int count = node_list.Count;
			for (int i = 0; i < count; i++)
			{
				// Only elements named Node, in any case, are read; text, comments and other
				// elements are skipped.
				if ((node_list[i].NodeType == XmlNodeType.Element) && (String.Compare(node_list[i].Name, "Node", true) == 0))
				{
					XmlElement e_child = (XmlElement)node_list[i];
			
					BasicNodeCRC my_crc = new BasicNodeCRC();
					if (e_child.HasAttribute("Name"))
						my_crc.my_name = e_child.GetAttribute("Name");
					if (e_child.HasAttribute("Guid"))
						my_crc.my_guid = e_child.GetAttribute("Guid");
					if (e_child.HasAttribute("CRC"))
						my_crc.my_crc = Convert.ToInt64(e_child.GetAttribute("CRC"));

					XmlElement e_grand_child = e_child["Child"];
					if (e_grand_child != null)
					{
						my_crc.my_child = MarkupNode(e_grand_child);
					}

					list_child.Add(my_crc);
				}
			}
			return list_child;
		}
	}
}
