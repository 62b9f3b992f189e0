/*
 * Tracks one build entry that pairs a Target name with a Source file path, refreshing its date,
 * size, CRC and bytes from disk and flagging whether any of them changed. Compile and Restore are
 * paired: Compile prefixes a tag to Base64 text of CompLZW.CompIn output, and Restore reads that
 * tag to choose the decoding. GetText and GetName format stored state, so they reflect the last
 * Validate call.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using Library;

namespace Library
{
  public class BuildFile
  {
    public string Target;
    public string Source;
    public DateTime Date;
    public int Size;
    public long CRC;
    public bool Valid;
    public bool Change;
    /// <summary>
    /// Bytes of Source as read by the last Validate; empty when the source was missing.
    /// </summary>
    public byte[] Master;

    public BuildFile()
    {
      Target=String.Empty;
      Source=String.Empty;
      Date=DateTime.Today;
      Size=0;
      CRC=0;
      Valid=false;
      Change=false;
      Master=new byte[0];
    }

    public byte[] Compile(byte[] data)
    { byte[] result;
      
      int dsize=data.Length;
      byte[] work=CompLZW.CompIn(data);
      int csize=work.Length;
      ArrayList tags=new ArrayList();
      tags.Add("$Build_1.0_Mode_0$");
      tags.Add("$Build_1.0_Mode_1$");
      int tag=0;
      // Tag index 1 is used only when CompIn output is shorter than the input, for example 1000
      // bytes shrinking to 600; otherwise index 0.
      if (csize<dsize)
      { tag=1;
      }
      result=new UTF8Encoding().GetBytes(tags[tag]+Convert.ToBase64String(work));
      return result;
    }
    
    public byte[] Restore(byte[] comp)
    { string text=new UTF8Encoding().GetString(comp,0,comp.Length);
      ArrayList tags=new ArrayList();
      tags.Add("$Build_1.0_Mode_0$");
      tags.Add("$Build_1.0_Mode_1$");
      int work=-1;
      for (int loop=0;loop<tags.Count;loop++)
      { string tag=(string)tags[loop];
        if (text.StartsWith(tag))
        { text=text.Substring(tag.Length);
          work=loop;
          break;
        }
      }
      byte[] result=null;
      // Index 1 passes the decoded bytes through CompOut; text starting with neither tag leaves
      // work at -1 and throws.
      switch (work)
      { case 0:
          result=Convert.FromBase64String(text);
          break;
        case 1:
          result=CompLZW.CompOut(Convert.FromBase64String(text));
          break;
        default:
          throw new Exception("Unknown compile mode");
      }
      return result;
    }
    
    public void Validate()
    { DateTime date=DateTime.Today;
      int size=0;
      long crc=0;
      bool valid=false;
      bool change=false;
      byte[] data=new byte[0];
      
      // Check for source
      if ((Source.Length>0)
          && (File.Exists(Source)))
      { valid=true;
        date=File.GetLastWriteTime(Source);
        FileStream load=new FileStream(Source,FileMode.Open,FileAccess.Read);
        int len=(int)(load.Length);
        byte[] buff=new byte[len];
        load.Read(buff,0,len);
        load.Close();

        size=len;
        if (Size!=size)
        { change=true;
        }
        
        CRC32 calc=new CRC32();
        calc.Start();
        calc.DoData(buff,len);
        calc.Stop();
        crc=calc.CRC;
        if (CRC!=crc)
        { change=true;
        }
        
        data=buff;
      }
      
      // Check validity
      if (Valid!=valid)
      { change=true;
      }
      
      // Commit results
      Date=date;
      Size=size;
      CRC=crc;
      Valid=valid;
      Change=change;
      Master=data;
    }

    public string GetText()
    { string text=String.Empty;
      
      // Rows are fixed width: 32 characters of target, then 38 of date, size and hex CRC or
      // blanks, then the source path.
      text+=Ellipsis(Target,32).PadRight(32,' ');
      if (Valid==true)
      { text+=" "+Date.ToString("MM/dd/yyyy HH:mm:ss")
              +" "+Size.ToString().PadLeft(8,' ')
              +" "+CRC.ToString("X").PadLeft(8,'0');
      }
      else
      { text+=new String(' ',38);
      }
      text+=" "+Source;
      return text;
    }
    
    public string GetName()
    { return CRC.ToString("X").PadLeft(8,'0');
    }
    
    private string Ellipsis(string j,int length)
    { string k=j;
      while (k.Length>length)
      { j=j.Substring(0,j.Length-1);
        k=j+"...";
      }
      return k;
    }
  }
}
