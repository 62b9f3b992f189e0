/*
 * Base type for calculation classes that ProdCalcLoad.Invoke loads by name; it sets RPath, calls
 * DoCalc, and reads VNum and Comment for error messages.
 */
using System;
using Library;

namespace Library
{
  public abstract class ProdCalc
  {
    public string VNum;
    public string Comment;
    public string RPath;

    public ProdCalc()
    {
      VNum = string.Empty;
      Comment = string.Empty;
      RPath = string.Empty;
    }

    public virtual void DoCalc(
      ProdProfile Profile
      , Packet DataPerson
      , Packet DataIn
      , Packet DataOut
      , string Action
    )
    {

    }
  }
}
