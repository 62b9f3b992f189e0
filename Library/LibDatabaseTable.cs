/*
 * Declares two callback delegates: one takes a TableBasic, one takes a percent and returns bool.
 */
using System.Windows.Forms;

namespace Library {
	public delegate void TableBasicEventRead(TableBasic t);

	public delegate bool TreeQueryProgress(int Percent);

}
