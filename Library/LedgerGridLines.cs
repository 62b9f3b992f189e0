using System;

namespace Library
{
	/// <summary>
	/// Which grid lines to show
	/// </summary>
	[Flags]
	public enum LedgerGridLines
	{
		None = 0,
		Y = 1,
		X = 2,
		/// <summary>
		/// Both is Y | X (3); None (0) shows no lines.
		/// </summary>
		Both = 3,
		/// <summary>
		/// The lines between columns (X); the name the file list uses.
		/// </summary>
		Vertical = X
	}

}
