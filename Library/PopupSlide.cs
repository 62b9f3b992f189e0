namespace Library
{
	/// <summary>
	/// The direction the moving edge travels, both sliding in and out.
	/// </summary>
	public enum PopupSlide {
		Left,
		Up,
		Right,
		Down,
		// The names the calendar pop-up uses: its edge runs up as it slides in, down as it goes.
		BottomToTop = Up,
		TopToBottom = Down
	}
}
