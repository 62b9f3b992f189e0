// Callback type for form actions.

namespace Library
{
	/// <summary>
	/// Takes a command string and returns an object whose meaning the caller decides.
	/// </summary>
	public delegate object
	CallbackCredFormAction (string Command);
}
