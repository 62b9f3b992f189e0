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
	public enum CrashModeResolve
	{
		KeepMy,
		KeepOther,
	};
}
