namespace Library
{
	/// <summary>
	/// Event for Cell over event
	/// </summary>
	public delegate void EventLedgerCellOver(int x, int y);

}
