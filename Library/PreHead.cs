/*
 * Passes the fixed header arguments "Present", 1 and 0 to FileHead.
 */
namespace Library
{
	public class PreHead : FileHead
	{
		public PreHead() : base("Present", 1, 0)
		{
		}
	}
}
