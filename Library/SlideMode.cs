/*
 * Names two values, MakePreview as 0 and MakeTemplate as 1.
 */
namespace Library
{
	public enum SlideMode : int
	{
		MakePreview = 0,
		MakeTemplate = 1,
	}
}
