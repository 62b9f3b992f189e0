/*
 * Abstract base that loaded service classes derive from to answer XML commands.
 */
using System;
using System.Xml;

namespace Library
{
  public abstract class MyService
  {
    public String VNum,Comment,RPath;

    public MyService()
    {
      VNum   = String.Empty;
      Comment= String.Empty;
      RPath  = String.Empty;
    }

    /// <summary>
    /// Default returns null; subclasses override it to produce a result.
    /// </summary>
    public virtual XmlDocument Service(String Command,XmlElement TheData)
    {
      XmlDocument o_data= null;
      return(o_data);
    }
  }
}
