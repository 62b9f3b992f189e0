using System.Windows.Forms;
using LibInit;
using LibIForms;
using LibMyXML;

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
