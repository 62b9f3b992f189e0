/*
 * Keeps the list of BuildFile entries for a bundle. The list is filled by walking a folder
 * (Automatic) or by parsing markup (MarkupIn), and MarkupOut writes it back as markup. Validate
 * rereads every entry from its source. Compile then writes each valid entry's packed bytes to a
 * file under tpath, so it needs Validate to have filled Master first. Restore loads entries back
 * through ResLoad and writes them below rpath. Each of the three loops reports percent through
 * Progress and wraps a cancel or any error in one exception with a "Break" message.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using Library;

namespace Library
{
  /// <summary>
  /// Takes a percent from 0 to 100; returning true cancels the run.
  /// </summary>
  public delegate bool AppBuildProgress(int Percent);

  public class BuildRegistry
  {
    public ArrayList Files;
    public BuildScript Script;
    /// <summary>
    /// These tag names are used both when writing in MarkupOut and when matching in MarkupItem, so
    /// changing one changes both the output and the accepted input.
    /// </summary>
    private string TagRegistry;
    private string TagFile;
    private string TagScript;
    public AppBuildProgress Progress;
    
    public BuildRegistry()
    { Files=new ArrayList();
      Script=new BuildScript();
      TagRegistry="Registry";
      TagFile="File";
      TagScript="Script";
    }
    
    /// <summary>
    /// Rebuilds the list from disk; Target is the path below rpath, so rpath should end with a
    /// separator.
    /// </summary>
    public void Automatic(string rpath)
    { Files.Clear();
      // Both arguments start as rpath because ReadFolder cuts rpath's length off every found path
      // to form Target.
      ReadFolder(rpath,rpath);
    }
    
    public string Compile(string tpath)
    { string list=String.Empty;
      try
      { int total=Files.Count;
        for (int loop=0;loop<total;loop++)
        { if (Progress!=null)
          { int percent=loop*100/total;
            if (Progress(percent))
            { throw new Exception("Cancel request");
            }
          }
          BuildFile file=(BuildFile)Files[loop];
          if (file.Valid==true)
          { string target=tpath+file.GetName();
            // Duplicate contents give the same target name, and the check stops a second write and
            // a second list entry.
            if (list.IndexOf(target)==-1)
            { if (list.Length>0)
              { list+="\t";
              }
              list+=target;
              byte[] comp=file.Compile(file.Master);
              // FileMode.Create overwrites a file of the same name left in tpath.
              FileStream save=new FileStream(target,FileMode.Create,FileAccess.ReadWrite);
              save.Write(comp,0,comp.Length);
              save.Close();
            }
          }
        }
        if (Progress!=null)
        { int percent=100;
          if (Progress(percent))
          { throw new Exception("Cancel request");
          }
        }
      }
      catch (Exception ex)
      { throw new Exception("Library.BuildRegistry - Break {"+ex.Message+"}");
      }
      // The tab-separated list of written temp files, which the caller packs and deletes.
      return list;
    }
    
    public void Restore(string rpath,string fname)
    { ResLoad load=new ResLoad();
      try
      { int total=Files.Count;
        for (int loop=0;loop<total;loop++)
        { if (Progress!=null)
          { int percent=loop*100/total;
            if (Progress(percent))
            { throw new Exception("Cancel request");
            }
          }
          BuildFile file=(BuildFile)Files[loop];
          if (file.Valid==true)
          { byte[] comp=load.LoadByte(fname+"|"+file.GetName());
            byte[] data=file.Restore(comp);
            int size=data.Length;
            // This is plain concatenation, so rpath needs a trailing separator, as with Automatic.
            string target=rpath+file.Target;
            // Stops a Target holding ".." or a rooted path from writing outside rpath.
            if (!InFolder(rpath,target))
            { throw new Exception("Invalid target {"+file.Target+"}");
            }
            string folder=Path.GetDirectoryName(target);
            // A Target with no folder part gives an empty or null folder, and then nothing is
            // created.
            if (!String.IsNullOrEmpty(folder))
            { Directory.CreateDirectory(folder);
            }
            // The target folder exists by this point, and any file already there is replaced.
            FileStream save=new FileStream(target,FileMode.Create,FileAccess.ReadWrite);
            save.Write(data,0,size);
            save.Close();
          }
        }
        if (Progress!=null)
        { int percent=100;
          if (Progress(percent))
          { throw new Exception("Cancel request");
          }
        }
      }
      catch (Exception ex)
      { throw new Exception("Library.BuildRegistry - Break {"+ex.Message+"}");
      }
    }
    
    /// <summary>
    /// Entries are updated one by one, so a cancel or failure partway leaves the earlier entries
    /// refreshed and the later ones unchanged.
    /// </summary>
    public void Validate()
    { try
      { int total=Files.Count;
        for (int loop=0;loop<total;loop++)
        { if (Progress!=null)
          { int percent=loop*100/total;
            if (Progress(percent))
            { throw new Exception("Cancel request");
            }
          }
          BuildFile file=(BuildFile)Files[loop];
          file.Validate();
        }
        if (Progress!=null)
        { int percent=100;
          if (Progress(percent))
          { throw new Exception("Cancel request");
          }
        }
      }
      catch (Exception ex)
      { throw new Exception("Library.BuildRegistry - Break {"+ex.Message+"}");
      }
    }
    
    public string MarkupOut()
    { string text=String.Empty;
      
      text+="<"+TagRegistry+">\r\n";
      {
        int total=Files.Count;
        for (int loop=0;loop<total;loop++)
        { BuildFile file=(BuildFile)Files[loop];
          text+="\t<"+TagFile+">\r\n";
          if (file.Target.Length>0)
          { text+=Element("Target",file.Target);
          }
          if (file.Source.Length>0)
          { text+=Element("Source",file.Source);
          }
          // Date, Size and CRC are written only for valid entries. Reading an invalid entry back
          // therefore leaves the constructor's defaults for those fields.
          if (file.Valid==true)
          { text+=Element("Date",file.Date.ToString("G"));
            text+=Element("Size",file.Size.ToString());
            text+=Element("CRC",file.CRC.ToString());
          }
          text+=Element("Valid",file.Valid.ToString());
          text+="\t</"+TagFile+">\r\n";
        }
      }
      // Script text goes in as element content and is escaped; MarkupItem appends content pieces
      // back onto Script.Text.
      text+="\t<"+TagScript+">"+MyXMLEscape.Out(Script.Text)+"</"+TagScript+">\r\n";
      text+="</"+TagRegistry+">\r\n";
      
      return text;
    }
    
    /// <summary>
    /// Entries are appended to Files and script text to Script.Text, so loading twice duplicates
    /// both.
    /// </summary>
    public void MarkupIn(string text)
    { MyXML markup=new MyXML();
      markup.FileText(text);
      // A new MarkupState per call means every parse starts outside Registry in mode 0.
      markup.Parse(new EventMyXMLItem(MarkupItem),new MarkupState());
    }
    /// <summary>
    /// A state machine over parse events: mode 0 is inside Registry, mode 1 inside a File, mode 2
    /// inside Script; anything else throws.
    /// </summary>
    private void MarkupItem(object user,object item)
    { try
      { MarkupState state=(MarkupState)user;

        // Until the Registry start tag is seen, any other item throws.
        if (state.open==false)
        { if (item is MyXMLTagStart)
          { MyXMLTagStart tag=(MyXMLTagStart)item;
            string name=tag.name;
            if (String.Compare(name,TagRegistry,true)==0)
            { state.open=true;
            }
            else
            { throw new Exception("Unexpected data");
            }
          }
          else
          { throw new Exception("Unexpected data");
          }
        }
        else
        {
          switch (state.mode)
          { case 0:
              if (item is MyXMLTagStart)
              { MyXMLTagStart tag=(MyXMLTagStart)item;
                string name=tag.name;
                if (String.Compare(name,TagScript,true)==0)
                { state.mode=2;
                }
                else if (String.Compare(name,TagFile,true)==0)
                { state.mode=1;
                  BuildFile file=new BuildFile();
                  Files.Add(file);
                  state.file=file;
                }
                else
                { throw new Exception("Unexpected data");
                }
              }
              else if (item is MyXMLTagStop)
              { state.open=false;
              }
              else
              { throw new Exception("Unexpected data");
              }
              break;
      
            case 1:
              // Inside a File only empty tags are accepted, so a nested start tag or text throws.
              if (item is MyXMLTagStop)
              { state.mode=0;
                state.file=null;
              }
              else if (item is MyXMLTagEmpty)
              { MyXMLTagEmpty tag=(MyXMLTagEmpty)item;
                string name=tag.name;
                // The File, Script and Registry tags are matched ignoring case, but these element
                // names must match case exactly; "target" would throw.
                switch (name)
                { case "Target":
                    state.file.Target=tag.list.Get("Data",String.Empty,"String").GetString().Trim();
                    break;

                  case "Source":
                    state.file.Source=tag.list.Get("Data",String.Empty,"String").GetString().Trim();
                    break;

                  case "Date":
                    // A missing Data attribute falls back to today, zero or false, as in the
                    // constructor.
                    state.file.Date=tag.list.Get("Data",DateTime.Today.ToString("G"),"DateTime").GetDateTime();
                    break;

                  case "Size":
                    state.file.Size=tag.list.Get("Data","0","Int32").GetInt32();
                    break;

                  case "CRC":
                    state.file.CRC=tag.list.Get("Data","0","Int64").GetInt64();
                    break;

                  case "Valid":
                    state.file.Valid=tag.list.Get("Data",false.ToString(),"Boolean").GetBoolean();
                    break;

                  default:
                    throw new Exception("Unexpected data");
                }
              }
              else
              { throw new Exception("Unexpected data");
              }
              break;
            
            case 2:
              if (item is MyXMLTagStop)
              { state.mode=0;
              }
              else if (item is MyXMLContent)
              { Script.Text+=((MyXMLContent)item).text;
              }
              else
              { throw new Exception("Unexpected data");
              }
              break;
          }
        }
      }
      catch (Exception ex)
      { throw new Exception("Library.BuildRegistry - Markup error {"+ex.Message+"}");
      }
    }
    /// <summary>
    /// open tracks whether Registry is open, mode is the state from MarkupItem, and file is the
    /// entry that child elements fill while mode is 1.
    /// </summary>
    protected class MarkupState
    { public bool open;
      public int mode;
      public BuildFile file;
      public MarkupState()
      { open=false;
        mode=0;
        file=null;
      }
    }

    /// <summary>
    /// Files in this folder are added before recursing into subfolders. For example, with rpath
    /// "Data\\", the file "Data\\img\\a.png" gets the Target "img\\a.png".
    /// </summary>
    private void ReadFolder(string rpath,string fpath)
    { string[] names=Directory.GetFiles(fpath,"*.*");
      foreach (string name in names)
      { BuildFile file=new BuildFile();
        Files.Add(file);
        file.Target=name.Substring(rpath.Length);
        file.Source=name;
      }
      string[] paths=Directory.GetDirectories(fpath,"*.*");
      foreach (string path in paths)
      { ReadFolder(rpath,path+"\\");
      }
    }
    
    /// <summary>
    /// The match ignores case and returns the first matching index, or -1 when none matches.
    /// </summary>
    public int FindFile(string target)
    { int result=-1;
      int total=Files.Count;
      for (int loop=0;loop<total;loop++)
      { BuildFile file=(BuildFile)Files[loop];
        if (String.Compare(target,file.Target,true)==0)
        { result=loop;
          break;
        }
      }
      return result;
    }
    
    /// <summary>
    /// Each value is escaped and written as a Data attribute on an empty tag, which is the form
    /// that mode 1 of MarkupItem reads.
    /// </summary>
    private string Element(string name,string data)
    { return "\t\t<"+name+" Data=\""+MyXMLEscape.Out(data)+"\" />\r\n";
    }

    private bool InFolder(string rpath,string target)
    { string root=Path.GetFullPath(rpath.Length>0?rpath:"."+Path.DirectorySeparatorChar);
      string full=Path.GetFullPath(target);
      // Requires the target to be strictly below root, so the root itself is refused.
      return (full.Length>root.Length)
             && full.StartsWith(root,StringComparison.OrdinalIgnoreCase);
    }
  }
}
