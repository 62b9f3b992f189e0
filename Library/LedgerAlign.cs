namespace Library
{
	// Names for the ledger's int cell alignment (CellAlignX, CellAlignY): 0 is left or top, 1 is
	// centered and 2 is right or bottom. Each caller's names stand for the same three values.

	public static class JustifyX
	{
		public const int Left = 0;
		public const int Center = 1;
		public const int Right = 2;
	}

	public static class JustifyY
	{
		public const int Top = 0;
	}

	public static class LedgerAlignX
	{
		public const int Left = 0;
		public const int Right = 2;
	}

	public static class LedgerAlignY
	{
		public const int Upper = 0;
	}
}
