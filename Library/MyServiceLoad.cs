/*
 * Loads a service DLL from a directory, finds the class named after it, creates it, sets its RPath
 * and calls its Service method with the command and data. An assembly-resolve handler stays
 * registered while this runs, and errors are gathered into one message and rethrown.
 */
using System;
using System.Reflection;
using System.Xml;

namespace Library
{
  public class MyServiceLoad
  {
    public static XmlDocument Invoke(String a_dir,String a_prefix,String a_name,
                                                 String Command,XmlElement TheData)
    {
      XmlDocument v_ret;
      String      v_err= String.Empty;
      // a_dir must end with a separator, e.g. "C:\Svc\" + "X" + "Foo" gives "C:\Svc\XFoo.DLL".
      String      v_pth= a_dir + a_prefix + a_name + ".DLL";
      // Namespace and class share the name, e.g. "Foo.Foo".
      String      v_cls= a_name + "." + a_name;
      AssemblyResolve v_ar= new AssemblyResolve(a_dir);

      AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(v_ar.EventHandler);

      v_ret= null;
      try
      {
        Assembly v_asb= AssemblyUtility.Get(v_pth);
        Type     v_typ= v_asb.GetType(v_cls);

        if (v_typ == null)
          v_err= "Cannot find class \"" + a_name + "\" in file \"" + v_pth + "\"";
        else
        {
          // Only direct subclasses pass, since just the immediate base type is compared.
          if (v_typ.BaseType.FullName =="Library.MyService")
          {
            FieldInfo fVNum,fComment,fRPath;
            MethodInfo v_met;

            fVNum  = v_typ.GetField("VNum");
            fComment= v_typ.GetField("Comment");
            fRPath = v_typ.GetField("RPath");
            v_met  = v_typ.GetMethod("Service");
            try
            {
              Object      v_obj= Activator.CreateInstance(v_typ);

              fRPath.SetValue(v_obj,a_dir);
              try
              {
                Object[]  ia= new Object[2];

                ia[0]= Command;
                ia[1]= TheData;
                v_ret= (XmlDocument)v_met.Invoke(v_obj,ia);
              }
              catch (Exception v_err2)
              {
                // GetBaseException unwraps the reflection wrapper to the service's own error.
                v_err = "Error in class \"" + a_name + "\" (" 
                      + fComment.GetValue(v_obj).ToString() + " Version " 
                      + fVNum.GetValue(v_obj).ToString() + ") - {" 
                      + v_err2.GetBaseException().Message + "}";
              }
            }
            catch
            {
              v_err= "Cannot make class \""+a_name+"\"";
            }
          }
          else
            v_err= "Class \"" + a_name + "\" was not derived from Library.MyService";
        }
      }
      catch
      {
        v_err= "Cannot load file \"" + v_pth + "\"";
      }
      // A new delegate over the same object and method equals the registered one, so this removes
      // it.
      AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(v_ar.EventHandler);

      // Success can still return null if Service returned null.
      if (v_err.Length != 0)
        throw new Exception("MyServiceLoad.Invoke - " + v_err);

      return(v_ret);
    }
  }
}
