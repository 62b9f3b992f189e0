/*
 * Packs a registry of build files into one resource file with an XML index, and later reads that
 * index back to produce an update script. PackBuild writes compiled files and the index to the
 * temp folder, inserts them into the package, then deletes the temporaries. GetScript compares
 * each valid registry entry and each file under an override folder with a caller's BuildData list
 * by name and CRC, emitting a FileUpdate line for anything unmatched or different, followed by the
 * registry's own script text.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using Library;

namespace Library
{
  /// <summary>
  /// Describes a file the caller already has; only Name and CRC are read here.
  /// </summary>
  public class BuildData
  {
    public string Name;
    public DateTime Date;
    public int Size;
    public long CRC;
    
    public BuildData()
    { Name=String.Empty;
      Date=DateTime.Today;
      Size=0;
      CRC=0;
    }
  }

  public class BuildPackage
  {
    public BuildRegistry Registry;
    public string Index;

    public BuildPackage()
    { Registry=new BuildRegistry();
      Index="Index.XML";
    }
    
    public void PackAuto(string rpath)
    { Registry.Automatic(rpath);
      Registry.Validate();
      int total=Registry.Files.Count;
      for (int loop=0;loop<total;loop++)
      { BuildFile file=(BuildFile)Registry.Files[loop];
        // Clearing Change after Validate leaves every entry with current size and CRC but no
        // pending change.
        file.Change=false;
      }
    }

    public void PackRead(string fname)
    { ResLoad load=new ResLoad();
      // The index is loaded from the entry named by Index inside the package, addressed as package
      // name, pipe, entry name.
      string text=load.LoadString(fname+"|"+Index);
      Registry.MarkupIn(text);
    }

    public void PackValid(string fname)
    { PackRead(fname);
      Registry.Validate();
    }
    
    public void PackBuild(string fname)
    { string temp=System.IO.Path.GetTempPath();
      string list=Registry.Compile(temp);
      string path=temp+Index;
      
      {
        string text=Registry.MarkupOut();
        // Registry.Compile returns a tab-separated path list; the tab is added only when it is
        // non-empty so Split yields no empty entry.
        if (list.Length>0)
        { list+="\t";
        }
        list+=path;
        byte[] data=new UTF8Encoding().GetBytes(text);
        int size=data.Length;
        FileStream save=new FileStream(path,FileMode.Create,FileAccess.ReadWrite);
        save.Write(data,0,size);
        save.Close();
      }
      
      {
        string[] target=list.Split(new char[] { '\t' });
        ResFile file=new ResFile();
        file.Make(fname);
        file.Insert(fname,target,ResCompress.None);
        // Temporaries, including the index file, are deleted only after Insert has run.
        int total=target.Length;
        for (int loop=0;loop<total;loop++)
        { File.Delete(target[loop]);
        }
      }
    }
    
    public string GetScript(string fname,ArrayList flist)
    { return GetScript(fname,flist,String.Empty);
    }
    public string GetScript(string fname,ArrayList flist,string opath)
    { string script=String.Empty;
      PackRead(fname);
      int total=Registry.Files.Count;
      for (int loop=0;loop<total;loop++)
      { BuildFile file=(BuildFile)Registry.Files[loop];
        // Check override
        bool over=false;
        // A file present under the override folder is skipped here and reported by DoOverride
        // instead.
        if ((opath.Length>0) && File.Exists(opath+file.Target))
        { over=true;
        }
        if (over==false)
        {
          if (file.Valid==true)
          { // Determine change
            bool change=true;
            // The first BuildData with the same name, compared case-insensitively, decides: equal
            // CRC clears the change, a different CRC keeps it, and no match keeps it too.
            for (int loop1=0;loop1<flist.Count;loop1++)
            { if (flist[loop1] is BuildData)
              { BuildData check=(BuildData)flist[loop1];
                if (String.Compare(file.Target,check.Name,true)==0)
                { if (file.CRC!=check.CRC)
                  { break;
                  }
                  change=false;
                  break;
                }
              }
            }
            // Update file
            if (change==true)
            { script+="FileUpdate \"";
              // Backslashes are doubled inside the quotes, so sub\file.txt is written as
              // sub\\file.txt.
              script+=file.Target.Replace("\\","\\\\");
              script+="\" \"";
              script+=file.GetName();
              script+="\" '";
              script+=file.Date.ToString("G");
              script+="' ";
              script+=file.Size.ToString();
              script+=" ";
              script+=file.CRC.ToString();
              script+="\r\n";
            }
          }
        }
      }
      if (opath.Length>0)
      { DoOverride(ref script,flist,opath,String.Empty);
      }
      script+=Registry.Script.Text;
      return script;
    }
    
    private void DoOverride(ref string s,ArrayList flist,string opath,string tpath)
    { string[] files=Directory.GetFiles(opath+tpath,"*.*");
      foreach (string file in files)
      { string target=file.Substring(opath.Length);

        // Read file
        DateTime filedate=File.GetLastWriteTime(file);
        FileStream load=new FileStream(file,FileMode.Open,FileAccess.Read);
        int len=(int)(load.Length);
        byte[] buff=new byte[len];
        load.Read(buff,0,len);
        load.Close();
        
        // Determine properties
        CRC32 calc=new CRC32();
        calc.Start();
        calc.DoData(buff,len);
        calc.Stop();
        int filesize=len;
        long filecrc=calc.CRC;

        // Determine change
        bool change=true;
        for (int loop1=0;loop1<flist.Count;loop1++)
        { if (flist[loop1] is BuildData)
          { BuildData check=(BuildData)flist[loop1];
            if (String.Compare(target,check.Name,true)==0)
            { if (filecrc!=check.CRC)
              { break;
              }
              change=false;
              break;
            }
          }
        }
        
        // Update file
        if (change==true)
        { s+="FileUpdate \"";
          s+=target.Replace("\\","\\\\");
          // Override lines carry the literal Override where registry lines carry the CRC-based
          // name.
          s+="\" \"Override\" '";
          s+=filedate.ToString("G");
          s+="' ";
          s+=filesize.ToString();
          s+=" ";
          s+=filecrc.ToString();
          s+="\r\n";
        }
      }
      
      // Do subdirectories
      string[] paths=Directory.GetDirectories(opath+tpath,"*.*");
      foreach (string path in paths)
      { DoOverride(ref s,flist,opath,path.Substring(opath.Length)+"\\");
      }
    }
  }
}
