using System;

namespace Library
{
	/// <summary>
	/// Cell alignment values for CtrlLedger.CellAlignX/CellAlignY, which take 0, 1 or 2.
	/// </summary>
	public static class Align
	{
		/// <summary>Left (or top, on the y axis): 0, the ledger's first alignment.</summary>
		public const int Left = 0;
	}
}
