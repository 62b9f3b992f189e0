/*
 * Loads a class from a DLL in the given directory by reflection and checks that its direct base is
 * ProdRemote. It then sets RPath on a new instance and calls its DoRemote with the caller's
 * profile and packets. A handler built from the directory is attached to AssemblyResolve only for
 * the call. Any failure becomes one message, rethrown after that handler is removed.
 */
using System;
using System.Reflection;

namespace Library {
  public class ProdRemoteLoad {

    public static void Invoke(string a_dir,string a_name,ProdProfile Profile,Packet DataPerson,Packet DataIn) {
      string RetS = String.Empty;
      // For a_dir "C:\p\" and a_name "Abc" this gives "C:\p\Abc.DLL" and class "Abc.Abc", so a_dir
      // needs its trailing separator.
      string DLLName = a_dir+a_name+".DLL";
      string ClassName = a_name+"."+a_name;

      AssemblyResolve Sub = new AssemblyResolve(a_dir);
      System.AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(Sub.EventHandler);

      try {
        Assembly ProductAssembly = AssemblyUtility.Get(DLLName);
        Type ProductType = ProductAssembly.GetType(ClassName);
        if (ProductType == null) {
          RetS = "Cannot find class \""+a_name+"\" in file \""+DLLName+"\"";
        }
        else {
          // Only the immediate base type is compared, so a class deriving through a subclass of
          // ProdRemote is rejected.
          if (ProductType.BaseType.FullName == "Library.ProdRemote") {

            FieldInfo VNum = ProductType.GetField("VNum");
            FieldInfo Comment = ProductType.GetField("Comment");
            FieldInfo RPath = ProductType.GetField("RPath");

            MethodInfo Method = ProductType.GetMethod("DoRemote"); 
    
            try {
              Object ProdObject = System.Activator.CreateInstance(ProductType);
              RPath.SetValue(ProdObject,a_dir);

              try {
                Object[] Param = new Object[] { Profile,DataPerson,DataIn };
                Method.Invoke(ProdObject,Param);
              }
              catch(Exception e) {
                // GetBaseException unwraps the TargetInvocationException that Method.Invoke wraps
                // around errors raised inside DoRemote.
                RetS = "Error in class \""+a_name+"\" ("+Comment.GetValue(ProdObject).ToString()+" Version "+VNum.GetValue(ProdObject).ToString()+") - {"+e.GetBaseException().Message+"}";
              }
            }
            catch(Exception e) {
              RetS = "Cannot make class \""+a_name+"\" {"+e.GetBaseException().Message+"}";
            }
          }
          else {
            RetS = "Class \""+a_name+"\" was not derived from Library.ProdRemote";
          }
        }
      }
      catch(Exception e) {
        RetS = "Cannot load file \""+DLLName+"\" {"+e.Message+"}";
      }
      // Runs after every caught failure, so the handler never outlives this call.
      System.AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(Sub.EventHandler);
      if (RetS.Length > 0) {
        throw new Exception("ProdRemoteLoad.Invoke - "+RetS);
      }
    }
  }

  public abstract class ProdRemote {
    /// <summary>
    /// These field names are looked up by string in ProdRemoteLoad, so renaming them breaks
    /// loading.
    /// </summary>
    public string VNum;
    public string Comment;
    public string RPath;

    public ProdRemote() {
      VNum = String.Empty;
      Comment = String.Empty;
      RPath = String.Empty;
    }

    public virtual void DoRemote(ProdProfile Profile,Packet DataPerson,Packet DataIn) {
    }
  }
}
