/*
 * Declares a two-value choice with the same members as ChainModeMarkup.
 */
using System.Windows.Forms;

namespace Library {
public enum RootModeMarkup {
	Parameters,
	Data
}

}
