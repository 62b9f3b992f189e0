/*
 * Holds script text that GetScript appends after its FileUpdate lines.
 */
using System;
using Library;

namespace Library
{
  public class BuildScript
  {
    public string Text;
    
    public BuildScript()
    { Text=String.Empty;
    }
  }
}
