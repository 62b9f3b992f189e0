/*
 * Runs a startup script packaged in a StartUp.NETRes resource file under r_path, then records run
 * statistics in the registry. Run loads StartUp.txt from that resource and registers seven script
 * commands bound to the gate and build names: file extraction, init-file token reads and writes,
 * registry reads and writes, external modules and presentation dialogs. It processes the script
 * against a packet filled from the caller's data, then tries to delete the resource file. Either
 * way, the stats under the build's "Run" subkey are then counted up and written back.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
	
namespace Library
{
  public class StartUp
  {
    public StartUp()
    {}

    /// <summary>
    /// Leaves s untouched when the build key or its "Run" subkey cannot be opened, so the caller
    /// keeps StartUpStat's defaults.
    /// </summary>
    public static void StatGet(
      string the_gate, 
      string the_build, 
      StartUpStat s)
    {
      WorkRegKey  r = new WorkRegKey(WorkRegType.System,WorkRegMode.Read);
      if (WorkReg.KeyBuild(r,the_gate,the_build)) {
        if (r.StepIn("Run")) {
          s.RegistryGet(r.Key);
        }
        r.Close();
      }
    }

    /// <summary>
    /// RegistryPut clears every value in the "Run" subkey before writing, so this replaces the
    /// stored stats rather than merging with them.
    /// </summary>
    public static void StatSet(
      string the_gate, 
      string the_build, 
      StartUpStat s)
    {
      WorkRegKey  r = new WorkRegKey(WorkRegType.System,WorkRegMode.Write);
      if (WorkReg.KeyBuild(r,the_gate,the_build)) {
        if (r.StepIn("Run")) {
          s.RegistryPut(r.Key);
        }
        r.Close();
      }
    }

    /// <summary>
    /// Returns true only when the resource file existed and its script was processed. An exception
    /// thrown by the script escapes before the deletion and the stats update.
    /// </summary>
    public static bool Run(
      Form      parent_form,
      string    r_path,
	    Packet    data_info,
	    InitFile  parent_init
    )
    {

      bool ret = false;
      string the_gate = data_info.GetString("ServiceGate");
      string the_build = data_info.GetString("UpdateBuild");

      // On the script path StatGet is never called, so these defaults are saved. RunFirst becomes
      // now and RunCount becomes 1, replacing whatever was stored.
      StartUpStat stats = new StartUpStat();
      string check = r_path + "StartUp.NETRes";
      if (File.Exists(check)) {
        ResLoad r = new ResLoad();
        // If the script text cannot be loaded, precode stays empty and the empty script is still
        // processed.
        string precode = string.Empty;
        try {
          precode = r.LoadString(check+"|StartUp.txt");
        }
        catch { }
        // Each command gets the context it needs through fields, because the engine calls Process
        // with only the packet and the argument words.
        MyExData      exddat = new MyExData();
        exddat.RPath    = r_path;
        exddat.RName    = check;
        exddat.TheGate  = the_gate;
        exddat.TheBuild = the_build;
        InitTokenGet  itkget = new InitTokenGet();
        itkget.TheGate  = the_gate;
        itkget.TheBuild = the_build;
        InitTokenSet  itkset = new InitTokenSet();
        itkset.TheGate  = the_gate;
        itkset.TheBuild = the_build;
        RegistryGet   regget = new RegistryGet();
        regget.TheGate  = the_gate;
        regget.TheBuild = the_build;
        RegistrySet   regset = new RegistrySet();
        regset.TheGate  = the_gate;
        regset.TheBuild = the_build;
        MyExternal    mexter = new MyExternal();
        mexter.RPath    = r_path;
        MyPresent     mpres  = new MyPresent();
        mpres.Init      = parent_init;
        mpres.RPath     = r_path;
        mpres.RName     = check;
        ScriptEngine sren = new ScriptEngine();
        sren.Command(exddat);
        sren.Command(itkget);
        sren.Command(itkset);
        sren.Command(regget);
        sren.Command(regset);
        sren.Command(mexter);
        sren.Command(mpres);
        // The script works on its own Packet imported from data_info, with RName added so the
        // script can refer to the resource path.
        Packet dat = new Packet();
        dat.Import(data_info);
        dat["RName"] = check;
        sren.Process(precode,dat);
        // The read-only bit is cleared first, presumably so File.Delete succeeds. XOR turns the
        // bit off because the test just showed it set. Any failure is ignored, and the result is
        // still true.
        try {
          if ((File.GetAttributes(check) & FileAttributes.ReadOnly)
            == FileAttributes.ReadOnly) {
            File.SetAttributes(
              check,
              (File.GetAttributes(check) 
              ^ FileAttributes.ReadOnly));
          }
          File.Delete(check);
        }
        catch { }
        ret = true;
      }
      else {
        StatGet(the_gate, the_build, stats);
      }
				
      // The first run is recorded with RunCount 0, so RunLast is only refreshed from the second
      // run on. For example, stored count 3 gives RunLast = now and count 4.
      if (stats.RunCount > 0) {
        stats.RunLast = System.DateTime.Now;
      }
      stats.RunCount ++;
      StatSet(the_gate, the_build, stats);

      return ret;

    }

    /// <summary>
    /// Script keyword ExtractData takes one argument, a path relative to the committed build
    /// folder. The file with the same name inside the resource is written there, and its timestamps
    /// are set to the resource's date.
    /// </summary>
    protected class MyExData : ScriptCommand
    {
      public string RPath;
      public string RName;
      public string TheGate;
      public string TheBuild;
      public override string Keyword
      {
        get{ return ("ExtractData"); }
      }
      public override object Process(
        Packet       bank,
        ArrayList    words)
      {
        if (words.Count == 1) {
          string name;
          name =  WorkPath.FolderBuild(
            WorkPathType.Committed,
            TheGate, 
            TheBuild);
          name += GetString((TextParseWord)words[0],bank);
          int p;
          string dname;
          string fname;
          // Splits at the last backslash, so "...\data\a.ini" gives dname "...\data" and fname
          // "a.ini". With no backslash p is -1, and Substring throws before the try.
          p = name.LastIndexOf('\\');
          dname = name.Substring(0,p);
          fname = name.Substring(p+1);
          try {
            System.IO.Directory.CreateDirectory(dname);
            // An existing read-only target has the flag cleared, presumably so Extract can
            // overwrite it.
            if (File.Exists(name)) {
              if ((File.GetAttributes(name) 
                  & FileAttributes.ReadOnly
                  ) == FileAttributes.ReadOnly) {
                File.SetAttributes(
                  name,
                  (File.GetAttributes(name) 
                  ^ FileAttributes.ReadOnly));
              }
            }
            ResLoad r = new ResLoad();
            r.Extract(RName+"|"+fname,name);
            File.SetCreationTime(name,r.Date);
            File.SetLastWriteTime(name,r.Date);
            File.SetLastAccessTime(name,r.Date);
          }
          catch (Exception e) {
            throw new Exception("Cannot extract \""+fname+"\"", e);
          }
        }
        else {
          throw new Exception("Wrong number of parameters");
        }
        return null;
      }
    }

    /// <summary>
    /// InitTokenGet takes three arguments: an init file relative to the committed build folder, a
    /// token name and the variable to fill. The variable is set to null when the file or the token
    /// is missing.
    /// </summary>
    protected class InitTokenGet : ScriptCommand
    {
      public string TheGate;
      public string TheBuild;
      public override string Keyword
      {
        get{ return ("InitTokenGet"); }
      }
      public override object Process(
        Packet       bank,
        ArrayList    words)
      {
        if (words.Count == 3) {
          string folder = 
            WorkPath.FolderBuild(
              WorkPathType.Committed, TheGate, TheBuild);
          string fname = folder 
            + GetString((TextParseWord)words[0],bank);
          string  token = GetString((TextParseWord)words[1],bank);
          object data = null;
          if (File.Exists(fname)) {
            InitFile f = new InitFile();
            f.FileLoad(fname);
            if (f.Exists(token)) {
              data = AutoType.Data(f.GetString(token));
            }
          }
          SetVariable((TextParseWord)words[2],bank,data);
        }
        else {
          throw new Exception("Wrong number of parameters");
        }
        return null;
      }
    }

    /// <summary>
    /// InitTokenSet takes a file relative to the committed build folder, a token name and a value.
    /// It loads the existing file first so other tokens survive, then saves the whole file. A null
    /// value makes ToString throw.
    /// </summary>
    protected class InitTokenSet : ScriptCommand
    {
      public string TheGate;
      public string TheBuild;
      public override string Keyword
      {
        get{ return ("InitTokenSet"); }
      }
      public override object Process(
        Packet       bank,
        ArrayList    words)
      {
        if (words.Count == 3) {
          string folder = 
            WorkPath.FolderBuild(
            WorkPathType.Committed, TheGate, TheBuild);
          string fname = folder 
            + GetString((TextParseWord)words[0],bank);
          string token = GetString((TextParseWord)words[1],bank);
          object data = GetObject((TextParseWord)words[2],bank);
          InitFile f = new InitFile();
          if (File.Exists(fname)) {
            f.FileLoad(fname);
          }
          f.TokenSet(token,data.ToString());
          f.FileSave(fname);
        }
        else {
          throw new Exception("Wrong number of parameters");
        }
        return null;
      }
    }

    /// <summary>
    /// RegistryGet takes three arguments: a subpath under the build's registry path, a value name
    /// and the target variable. An empty subpath reads from the build key itself.
    /// </summary>
    protected class RegistryGet : ScriptCommand
    {
      public string TheGate;
      public string TheBuild;
      public override string Keyword
      {
        get{ return ("RegistryGet"); }
      }
      public override object Process(
        Packet       bank,
        ArrayList    words)
      {
        if (words.Count == 3) {
          string   path  = GetString((TextParseWord)words[0],bank);
          string   vname = GetString((TextParseWord)words[1],bank);
          // Stays an empty string when the key cannot be opened. A missing value name instead
          // yields null from RegistryKey.GetValue.
          object   vdata = string.Empty;

          WorkRegKey   reg = new 
						WorkRegKey(WorkRegType.System,WorkRegMode.Read);
          string   rpath = WorkReg.PathToBuild(TheGate,TheBuild);
          if (path.Length > 0) {
            rpath += ("\\"+path);
          }

          if (WorkReg.KeyPath(reg,rpath)) {
            vdata = reg.Key.GetValue(vname);
            reg.Close();
          }
  
          SetVariable((TextParseWord)words[2],bank,vdata);
        }
        else {
          throw new Exception("Wrong number of parameters");
        }
        return null;
      }
    }

    /// <summary>
    /// RegistrySet takes a subpath under the build's registry path, a value name and a value. It
    /// does nothing when the key cannot be opened.
    /// </summary>
    protected class RegistrySet : ScriptCommand
    {
      public string TheGate;
      public string TheBuild;
      public override string Keyword
      {
        get{ return ("RegistrySet"); }
      }
      public override object Process(
        Packet       bank,
        ArrayList    words)
      {
        if (words.Count == 3) {
          string    path  = GetString((TextParseWord)words[0],bank);
          string    vname = GetString((TextParseWord)words[1],bank);
          object    vdata = GetObject((TextParseWord)words[2],bank);

          WorkRegKey   reg = new 
						WorkRegKey(WorkRegType.System,WorkRegMode.Write);
          string   rpath = WorkReg.PathToBuild(TheGate,TheBuild);
          if (path.Length > 0) {
            rpath += ("\\"+path);
          }

          if (WorkReg.KeyPath(reg,rpath)) {
            reg.Key.SetValue(vname,vdata);
            reg.Close();
          }
			
        }
        else {
          throw new Exception("Wrong number of parameters");
        }
        return null;
      }
    }

    /// <summary>
    /// The External keyword expects one string shaped "module|parameters". Module and parameters
    /// are handed to ExternalLoad.Invoke along with the resource path and the live packet.
    /// </summary>
    protected class MyExternal : ScriptCommand
    {
      public string    RPath;
      public override string Keyword
      {
        get{ return ("External"); }
      }
      public override object Process(
        Packet       bank,
        ArrayList    words)
      {
        if (words.Count == 1) {
          object   data = GetObject((TextParseWord)words[0],bank);
          if (data is string) {
            string text = (string)data;
            string modu = string.Empty;
            string parm = string.Empty;
            // Splits at the first '|', trimming both parts: "Mod | a|b" gives module "Mod" and
            // parameters "a|b". Without '|', the whole untrimmed text is the module and the
            // parameters are empty.
            int    p  = text.IndexOf('|');
            if (p == -1) {
              modu = text;
            }
            else {
              modu = text.Substring(0,p).Trim();
              parm = text.Substring(p+1).Trim();
            }
            ExternalLoad.Invoke(RPath,modu,bank,parm);
          }
          else {
            throw new Exception("External module - string expected");
          }
        }
        else {
          throw new Exception("Wrong number of parameters");
        }
        return null;
      }
    }

    /// <summary>
    /// Presentation takes one argument naming a .NETPresent file. The file is looked for inside the
    /// resource first, then as a loose file in RPath.
    /// </summary>
    protected class MyPresent : ScriptCommand
    {
      public InitFile   Init;
      public string    RPath;
      public string    RName;
      public override string Keyword
      {
        get{ return ("Presentation"); }
      }
      public override object Process(
        Packet       bank,
        ArrayList    words)
      {
        if (words.Count == 1) {
          string show;
          show = GetString((TextParseWord)words[0],bank);
          FormShow  fs = new FormShow();
          fs.Init.Parent = Init;
          fs.RPath       = RPath;
          ResLoad    r = new ResLoad();
          string   temp;
          if (r.Exists(RName+"|"+show+".NETPresent")) {
            // Embedded presentations are extracted to a temp file because FileIn loads from a
            // path. The temp file is deleted after loading.
            temp = Path.GetTempFileName();
            r.Extract(RName+"|"+show+".NETPresent",temp);
            fs.TheShow.FileIn(temp);
            File.Delete(temp);
          }
          else if (File.Exists(RPath+show+".NETPresent")) {
            fs.TheShow.FileIn(RPath+show+".NETPresent");
          }
          else {
            throw new Exception("Presentation \""+show+"\" not found");
          }
          fs.DataBank.Import(bank);
          DialogResult drop = fs.DoShow();
          // Only an OK result replaces the packet's contents with the dialog's data. Any other
          // result leaves the packet as it was.
          if (drop == DialogResult.OK) {
            bank.Reset();
            bank.Import(fs.DataBank);
          }
        }
        else {
          throw new Exception("Wrong number of parameters");
        }
        return null;
      }
    }
    
  } // StartUp class
} // namespace Library
