namespace Library
{
	/// <summary>
	/// Event for Boxes grid checkbox change
	/// </summary>
	public delegate void EventLedgerCheckChange(int x, int y);

}
