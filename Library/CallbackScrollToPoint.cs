/*
 * Callback signature the smooth scrollers call with each new scroll position.
 */
using System.Drawing;


namespace Library
{
    public delegate void CallbackScrollToPoint(Point TPos);
}
