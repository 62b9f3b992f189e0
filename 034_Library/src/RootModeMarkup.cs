using System.Windows.Forms;
using LibInit;
using LibMyXML;
using LibProxy;
using LibDatabase;

namespace Library {
/// <summary>
/// Chooses between marking up parameters or data.
/// </summary>
public enum RootModeMarkup {
	Parameters,
	Data
}

}
