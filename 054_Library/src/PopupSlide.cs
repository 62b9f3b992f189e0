namespace Library
{
	/// <summary>
	/// The direction the moving edge travels, both sliding in and out.
	/// </summary>
	public enum PopupSlide {
		Left,
		Up,
		Right,
		Down
	}
}
