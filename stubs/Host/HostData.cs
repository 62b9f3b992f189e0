// Stands in for the record-keeping host program (the RaldeVo host), which is not in the tree: its
// records, kept here in memory. Not part of the product.

using System;
using System.Collections;
using Library;
using RaldeVo;

namespace StretchHost
{
	/// <summary>
	/// One record of the host: a TableBasic named after the module's table, its fields the
	/// module's ListData (or the host's own Person fields), Extension set to the module's.
	/// </summary>
	public class HostData : ModuleData
	{
		public HostData(string table, string extension, ArrayList data_list)
		{
			the_table = new TableBasic(table);
			DataList(data_list);
			the_table["Extension"].MyData = extension;
			the_table.New();
		}
	}
}
