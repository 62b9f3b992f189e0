using System.Windows.Forms;

namespace Library
{
	public enum DataModeAccess
	{
		Read,
		ReadWrite,
		Exclusive,
	};

	/// <summary>
	/// Chooses which copy wins when the local and server copies conflict.
	/// </summary>
	/// <remarks>
	/// The conflict classes name the same two choices after their use: keeping my copy replaces
	/// the other (Replace, IndicateThis); keeping the other merges into it (Merge, IndicateThat).
	/// Saved markup holds the value (0 or 1).
	/// </remarks>
	public enum CrashModeResolve
	{
		KeepMy,
		KeepOther,
		Replace = KeepMy,
		Merge = KeepOther,
		IndicateThis = KeepMy,
		IndicateThat = KeepOther,
	};
}
