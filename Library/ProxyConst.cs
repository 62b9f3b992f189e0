namespace Library
{
	// ==================================================
	// PROXY PROCESSING METHOD
	// ==================================================

	public enum ProxyMode
	{
		UseLocal,
		UseService,

		// The same two values under the names the callers use: work done here (Disabled, None)
		// or through the web service (Enabled, Service, Server, and Module, which the form's
		// ModeModule setting selects).
		Disabled = UseLocal,
		None = UseLocal,
		Enabled = UseService,
		Service = UseService,
		Server = UseService,
		Module = UseService
	}

	// ===========================================
	// PROXY ACTION CONTROL
	// ===========================================

	public enum ProxyAction
	{
		/// <summary>
		/// Wait is the start value; Retry and Fail are set only by the popup's timeout events.
		/// </summary>
		Wait,
		Retry,
		Fail,

		// No action chosen yet: the same value as Wait.
		NoAct = Wait
	}

	// ==================================================
	// DELEGATES
	// ==================================================

	public delegate void EventProxyTimeoutRetry();
	public delegate void EventProxyTimeoutFail();

} // Namespace
