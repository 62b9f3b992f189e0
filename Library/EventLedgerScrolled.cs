namespace Library
{
	/// <summary>
	/// Event for Boxes grid scrolled event
	/// </summary>
	public delegate void EventLedgerScrolled();

}
