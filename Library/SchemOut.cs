using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// Selects whether data is kept in the local database or on the server.
	/// </summary>
	public enum DataModeStore
	{
		Local,
		Server,
	};

	/// <summary>
	/// Data marks up a record with its values, Schema a table's field definitions. The record
	/// classes name the same two modes after their use: a stored (Physical), saved, compact or
	/// batch record is Data; an archived field list is Schema.
	/// </summary>
	public enum TableModeMarkup
	{
		Data,
		Schema,
		Physical = Data,
		Saved = Data,
		Compact = Data,
		Batch = Data,
		Archive = Schema,
	}
}
