namespace Library
{
 /// <summary>
 /// Base of a graph plug-in ("X.DLL" holding class "X.X"), loaded by BaseGraphLoad: DoGraph fills
 /// the Graph handed over from the person, in and out packets of a calculation and the options.
 /// </summary>
 public abstract class BaseGraph
 {
  public string          VNum;
  public string          Comment;
  public string          RPath;

  //  ........................................  ........................................
  //
  //    Constructor Functions
  //
  //  ........................................  ........................................

  //  ........................................  ........................................

  public BaseGraph()
  {
   VNum      = string.Empty;
   Comment   = string.Empty;
   RPath     = string.Empty;
  }

  //  ........................................  ........................................

  public virtual void DoGraph( Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph TheGraph )
  {
  }
 }
}
