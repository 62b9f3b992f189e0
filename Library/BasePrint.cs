/*
 * Abstract base for print plug-ins; BasePrintLoad.Invoke sets RPath, calls DoPrint, and puts
 * Comment and VNum into its error text.
 */
namespace Library
{
 public abstract class BasePrint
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

  public BasePrint()
  {
   // Subclasses may replace these defaults, but the loader overwrites RPath before DoPrint runs.
   VNum      = string.Empty;
   Comment   = string.Empty;
   RPath     = string.Empty;
  }

  //  ........................................  ........................................

  public virtual void DoPrint( Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Canvas TheCanvas )
  {
  }
 }
}
