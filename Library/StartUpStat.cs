/*
 * Holds first-run time, last-run time and run count, and copies them to and from a registry key,
 * defaulting to now, now and zero.
 */
using Microsoft.Win32;

namespace Library
{
  public class StartUpStat
  {
    public System.DateTime RunFirst;
    public System.DateTime RunLast;
    public int RunCount;
    public StartUpStat()
    {
      RunFirst = System.DateTime.Now;
      RunLast = System.DateTime.Now;
      RunCount = 0;
    }

    public void RegistryGet(RegistryKey k)
    {
      // Each value is read separately, so a bad entry keeps its current field. A missing RunCount
      // becomes 0, since Convert.ToInt32(null) returns 0.
      try {
        RunFirst = System.Convert.ToDateTime(k.GetValue("RunFirst", RunFirst));
      }
      catch { }
      try {
        RunLast = System.Convert.ToDateTime(k.GetValue("RunLast", RunLast));
      }
      catch { }
      try {
        RunCount = System.Convert.ToInt32(k.GetValue("RunCount"));
      }
      catch { }

    }

    public void RegistryPut(RegistryKey k)
    {
      string[] vnames = k.GetValueNames();
      foreach (string vname in vnames) {
        k.DeleteValue(vname);
      }
      // The DateTime values are stored as strings and parsed back by Convert.ToDateTime.
      k.SetValue("RunFirst", RunFirst);
      k.SetValue("RunLast", RunLast);
      k.SetValue("RunCount", RunCount);
    }
  } // StartUpStat class
}
