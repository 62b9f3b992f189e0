namespace Library
{
	/// <summary>
	/// A window handle as the native declarations take it (HWND is a pointer to this opaque
	/// structure); only pointers to it are ever used.
	/// </summary>
	internal struct HWND__
	{
		public int unused;
	}
}
