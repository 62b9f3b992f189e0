namespace Library
{
	/// <summary>
	/// Event for Boxes grid selection change
	/// </summary>
	public delegate void EventLedgerSelectChange();

}
