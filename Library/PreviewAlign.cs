/*
 * Defines three alignment values; Left is zero, so it is the default.
 */
namespace Library
{
	public enum PreviewAlign
	{
		Left,
		Center,
		Right
	}
}
