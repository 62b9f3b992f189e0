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

	public enum TableModeMarkup
	{
		Data,
		Schema,
	}
}
