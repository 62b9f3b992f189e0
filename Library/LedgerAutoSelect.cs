using System;

namespace Library
{
	/// <summary>
	/// Flags enum; Both equals Y | X, so test axes with HasFlag.
	/// </summary>
	[Flags]
	public enum LedgerAutoSelect
	{
		None = 0,
		Y = 1,
		X = 2,
		Both = 3,
		// Names the callers use for the same values: no selection, a row (Y), a cell (X and Y).
		Off = None,
		Row = Y,
		Lines = Y,
		Up = Y,
		Cell = Both
	}
}
