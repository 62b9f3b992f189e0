/*
 * Holds the result of a tree query: each BasicNodeData wraps one table row and its child rows, and
 * BasicTreeData holds the top-level nodes. Nodes flagged in_cache carry only a name and GUID. The
 * classes offer pre-order search and flattening, lookups of a child by table name, reduction to a
 * BasicTreeCRC through CRC() for later cache checks, and XML output whose stub-or-full choice
 * BasicTreeSchema.Parse reads back.
 */
using System;
using System.Data;
using System.Collections;

namespace Library
{
	public class BasicNodeData
	{
		public TableBasic my_table;
		public bool in_cache; // we know GUID, so my_table is just a name-stub
		public ArrayList my_child; // of BasicNodeData

		public BasicNodeData()
		{
			my_table = null;
			in_cache = false;
			my_child = new ArrayList();
		}

		public BasicNodeData(TableBasic my_table)
		{
			this.my_table = my_table;
			in_cache = false;
			my_child = new ArrayList();
		}

		public BasicNodeData(TableBasic my_table, bool in_cache)
		{
			this.my_table = my_table;
			this.in_cache = in_cache;
			my_child = new ArrayList();
		}

		public int Count
		{
			get { return my_child.Count; }
		}

		/// <summary>
		/// Returns the number of nodes in this subtree, this node plus all its descendants, not the
		/// length of the longest path: a leaf gives 1, a node with two leaf children gives 3.
		/// </summary>
		public int Depth
		{
			get
			{
				int depth = 0;
				depth++;
				foreach (BasicNodeData node in my_child)
				{
					depth += node.Depth;
				}

				return depth;
			}
		}

		/// <summary>
		/// Counts the nodes in this subtree whose in_cache flag is set.
		/// </summary>
		public int Cached
		{
			get
			{
				int cached = 0;
				if (in_cache)
					cached++;
				foreach (BasicNodeData node in my_child)
				{
					cached += node.Cached;
				}

				return cached;
			}
		}

		public BasicNodeData this [ int i ]
		{
			get { return (BasicNodeData)my_child[i]; }
		}

		/// <summary>
		/// Appends nodes in pre-order: this node first, then each child subtree in list order.
		/// </summary>
		public void GetNodeList(ArrayList list_nodes)
		{
			list_nodes.Add(this);
			int i_limit = my_child.Count;
			for (int i = 0; i < i_limit; i++)
			{
				((BasicNodeData)my_child[i]).GetNodeList(list_nodes);
			}
		}

		public BasicNodeData FindNode(String my_guid)
		{
			BasicNodeData node = null;
			// GUIDs compare case-insensitively; the search is depth-first and returns the first
			// match in pre-order, or null. Every visited node needs my_table set.
			if (String.Compare(my_guid, my_table.MyGuid, true) == 0)
			{
				node = this;
			}
			else
			{
				int i_limit = my_child.Count;
				for (int i = 0; i < i_limit; i++)
				{
					node = ((BasicNodeData)my_child[i]).FindNode(my_guid);
					if (node != null)
						break;
				}
			}
			return node;
		}

		/// <summary>
		/// Looks only at direct children, matching the table name case-insensitively, and returns
		/// null when none matches.
		/// </summary>
		public BasicNodeData ChildFirst(String table_name)
		{
			BasicNodeData ret = null;
			int i_limit = my_child.Count;
			for (int i = 0; i < i_limit; i++)
			{
				BasicNodeData child = (BasicNodeData)my_child[i];
				if (String.Compare(table_name, child.my_table.MyName, true) == 0)
				{
					ret = child;
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Scans the direct children from the end, so the last child with a matching table name is
		/// returned.
		/// </summary>
		public BasicNodeData ChildLast(String table_name)
		{
			BasicNodeData ret = null;
			int count = my_child.Count;
			for (int i = count; i > 0; i--) // count, count - 1, ..., 1
			{
				int j = i - 1;
				BasicNodeData child = (BasicNodeData)my_child[j];
				if (String.Compare(table_name, child.my_table.MyName, true) == 0)
				{
					ret = child;
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns the first matching child whose IsPrimary field is true; if none is, the first
		/// child with the name, and null if no child has it. For children A, B (primary) and C all
		/// named X, B is returned.
		/// </summary>
		public BasicNodeData ChildPrimary(String table_name)
		{
			BasicNodeData ret = null;
			int i_limit = my_child.Count;
			for (int i = 0; i < i_limit; i++)
			{
				BasicNodeData child = (BasicNodeData)my_child[i];
				if (String.Compare(table_name, child.my_table.MyName, true) == 0)
				{
					if (ret == null)
						ret = child;
					if (child.my_table.FieldGet("IsPrimary").GetBoolean())
					{
						ret = child;
						break;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Builds a BasicNodeCRC tree of the same shape, taking each node's name, GUID and logbook
		/// CRC from its table.
		/// </summary>
		public BasicNodeCRC CRC()
		{
			BasicNodeCRC ret = new BasicNodeCRC(my_table);
			int i_limit = my_child.Count;
			for (int i = 0; i < i_limit; i++)
			{
				ret.my_child.Add(((BasicNodeData)my_child[i]).CRC());
			}
			return ret;
		}

		public String MarkupOut()
		{
			String s = String.Empty;
			s += "<Node>\r\n";
			// A cached node is written as a bare table element with only Name and Guid;
			// BasicTreeSchema.Parse sees the Guid attribute and rebuilds it as a stub, so the flag
			// survives the round trip.
			if (in_cache)
			{
				s +=
					"\t"+ "<" + Table.MarkupRoot +
					" Name=\"" + my_table.MyName + "\" Guid=\"" + my_table.MyGuid + "\" />\r\n";
			}
			else
			{
				// A full node writes the table's complete markup.
				s += my_table.MarkupOut(0);
			}
			int i_limit = my_child.Count;
			if (i_limit > 0)
			{
				s += "\t"+ "<Child>\r\n";
				for (int i = 0; i < i_limit; i++)
				{
					s += ((BasicNodeData)my_child[i]).MarkupOut();
				}
				s += "\t"+ "</Child>\r\n";
			}
			s += "</Node>\r\n";
			return s;
		}
	}

	public class BasicTreeData
	{
		public ArrayList my_child; // of BasicNodeData

		public BasicTreeData()
		{
			my_child = new ArrayList();
		}

		public int Count
		{
			get { return my_child.Count; }
		}

		/// <summary>
		/// Sums the node counts of all top-level nodes, so an empty tree gives 0.
		/// </summary>
		public int Depth
		{
			get
			{
				int depth = 0;
				foreach (BasicNodeData node in my_child)
				{
					depth += node.Depth;
				}

				return depth;
			}
		}

		public int Cached
		{
			get
			{
				int cached = 0;
				foreach (BasicNodeData node in my_child)
				{
					cached += node.Cached;
				}

				return cached;
			}
		}

		public BasicNodeData this [ int i ]
		{
			get { return (BasicNodeData)my_child[i]; }
		}

		/// <summary>
		/// Returns every node of the tree as one flat list in pre-order, top-level subtrees in
		/// order.
		/// </summary>
		public ArrayList GetNodeList()
		{
			ArrayList list_nodes = new ArrayList();
			int i_limit = my_child.Count;
			for (int i = 0; i < i_limit; i++)
			{
				((BasicNodeData)my_child[i]).GetNodeList(list_nodes);
			}
			return list_nodes;
		}

		/// <summary>
		/// Searches the top-level subtrees in order and stops at the first one that holds the GUID.
		/// </summary>
		public BasicNodeData FindNode(String my_guid)
		{
			BasicNodeData node = null;
			int i_limit = my_child.Count;
			for (int i = 0; i < i_limit; i++)
			{
				node = ((BasicNodeData)my_child[i]).FindNode(my_guid);
				if (node != null)
					break;
			}
			return node;
		}

		/// <summary>
		/// This lookup and the two after it work as in BasicNodeData but look only at the top-level
		/// nodes.
		/// </summary>
		public BasicNodeData ChildFirst(String table_name)
		{
			BasicNodeData ret = null;
			int i_limit = my_child.Count;
			for (int i = 0; i < i_limit; i++)
			{
				BasicNodeData child = (BasicNodeData)my_child[i];
				if (String.Compare(table_name, child.my_table.MyName, true) == 0)
				{
					ret = child;
					break;
				}
			}
			return ret;
		}

		public BasicNodeData ChildLast(String table_name)
		{
			BasicNodeData ret = null;
			int count = my_child.Count;
			for (int i = count; i > 0; i--) // count, count - 1, ..., 1
			{
				int j = i - 1;
				BasicNodeData child = (BasicNodeData)my_child[j];
				if (String.Compare(table_name, child.my_table.MyName, true) == 0)
				{
					ret = child;
					break;
				}
			}
			return ret;
		}

		public BasicNodeData ChildPrimary(String table_name)
		{
			BasicNodeData ret = null;
			int i_limit = my_child.Count;
			for (int i = 0; i < i_limit; i++)
			{
				BasicNodeData child = (BasicNodeData)my_child[i];
				if (String.Compare(table_name, child.my_table.MyName, true) == 0)
				{
					if (ret == null)
						ret = child;
					if (child.my_table.FieldGet("IsPrimary").GetBoolean())
					{
						ret = child;
						break;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Produces the CRC tree that a BasicTreeSchema can keep as tree_crc so the next Query can
		/// mark unchanged rows.
		/// </summary>
		public BasicTreeCRC CRC()
		{
			BasicTreeCRC ret = new BasicTreeCRC();
			int i_limit = my_child.Count;
			for (int i = 0; i < i_limit; i++)
			{
				ret.my_child.Add(((BasicNodeData)my_child[i]).CRC());
			}
			return ret;
		}

		public String MarkupOut()
		{
			String s = String.Empty;
			s += "<Tree>\r\n";
			int i_limit = my_child.Count;
			for (int i = 0; i < i_limit; i++)
			{
				s += ((BasicNodeData)my_child[i]).MarkupOut();
			}
			s += "</Tree>\r\n";
			return s;
		}
	}
}
