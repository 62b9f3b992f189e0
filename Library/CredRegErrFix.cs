// Enumerated constants for error processing.


namespace Library
{
	///////////////////////////////////////////////////
	// Class CredRegErrFix
	///////////////////////////////////////////////////
	// Class CredRegErrFix enumerates fixes for reg-
	// istration errors.
	public enum CredRegErrFix
	{
		/// <summary>
		/// Ignore is zero, so an unset value means the error is ignored.
		/// </summary>
		Ignore = 0,
		Unregister,
		Update,
		// The same fix under the caller's name: drop the activation record and start again.
		Replace = Unregister
	}
}
