namespace Library
{
	// ==================================================
	// PROXY PROCESSING METHOD
	// ==================================================

	public enum ProxyMode
	{
		UseLocal,
		UseService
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
		Fail
	}

	// ==================================================
	// DELEGATES
	// ==================================================

	public delegate void EventProxyTimeoutRetry();
	public delegate void EventProxyTimeoutFail();

} // Namespace
