namespace Library
{
/// <summary>
/// Small helpers of the outlay editor.
/// </summary>
public class Utility
    {
    /// <summary>
    /// Exchanges two values, so a range given backwards can be put in order.
    /// </summary>
    public static void Swap (ref int a, ref int b)
        {
        int t = a;
        a = b;
        b = t;
        }
    }
}
