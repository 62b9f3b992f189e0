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
		Both = 3
	}
}
