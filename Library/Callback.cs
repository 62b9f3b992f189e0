/*
 * Declares a void delegate type that takes one anchor string.
 */
namespace Library
{
    public delegate void CallbackShowHelpFile(string anchor);
}
