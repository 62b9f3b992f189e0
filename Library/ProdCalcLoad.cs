/*
 * Runs a product calculation either in-process or through a remote service. Invoke loads a DLL
 * from a directory, finds a class whose direct base is Library.ProdCalc, creates it, sets its
 * RPath and calls its DoCalc with the given packets. Service sends the personal and input packets
 * as XML, with a keyed MD5 hash, to a service manager and loads the reply's Out element into
 * DataOut. Both methods report any failure by throwing an Exception whose message starts with the
 * method name.
 */
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Library;

namespace Library
{
  public class ProdCalcLoad
  {
    public static void Invoke
      (
      string a_dir
      , string a_name
      , ProdProfile Profile
      , Packet DataPerson
      , Packet DataIn
      , Packet DataOut
      , string Action
      )
    {
      string the_error = string.Empty;
      // Plain concatenation, so a_dir must end with a separator: a_dir "Calc\" and a_name "Tax"
      // give file "Calc\Tax.DLL" and class "Tax.Tax".
      string the_file = a_dir + a_name + ".DLL";
      string the_class = a_name + "." + a_name;

        // The resolve handler, built from a_dir, is attached only while the assembly is loaded and
        // called, and is detached after every catch has run.
        AssemblyResolve the_resolve = new AssemblyResolve(a_dir);
        AppDomain.CurrentDomain.AssemblyResolve
          += new ResolveEventHandler(the_resolve.EventHandler);

      try
      {
          // select assembly file
          Assembly the_assy = AssemblyUtility.Get(the_file);

        // select class
        Type the_class_info = the_assy.GetType(the_class);

        // check for errors
        if (the_class_info == null)
        {
          the_error = "Cannot find class \"" + a_name
            + "\" in assembly \"" + the_file + "\"";
        }
        else
        {
          // check base class
          if (the_class_info.BaseType.FullName == "Library.ProdCalc")
          {
            // get fields
            System.Reflection.FieldInfo this_vnum = the_class_info.GetField("VNum");
            System.Reflection.FieldInfo this_comment = the_class_info.GetField("Comment");
            System.Reflection.FieldInfo this_path = the_class_info.GetField("RPath");

            // get method
            MethodInfo the_load_method = the_class_info.GetMethod("DoCalc");

            // make object
            try
            {
              object the_obj = Activator.CreateInstance(the_class_info);

              // set path
              this_path.SetValue(the_obj, a_dir);

              // execute function
              try
              {
                object[] the_args = new Object[] { Profile, DataPerson, DataIn, DataOut, Action };
                // Invoke wraps exceptions thrown by DoCalc, so the message below uses
                // GetBaseException to reach the innermost error.
                the_load_method.Invoke(the_obj, the_args);
              }
              catch (Exception e)
              {
                the_error = "Error in class \"" + a_name + "\" (" + this_comment.GetValue(the_obj).ToString()
                  + " Version " + this_vnum.GetValue(the_obj).ToString()
                  + ") {" + e.GetBaseException().Message + "}";
              }
            }
            catch (Exception e)
            {
              the_error = "Cannot make class \"" + a_name + "\" {"
                + e.GetBaseException().Message + "}";
            }
          }
          else
          {
            the_error = "Class \"" + a_name + "\" was not derived from Library.ProdCalc";
          }
        }
      }
      catch (Exception e)
      {
        // This catch also receives failures raised while building the messages above, and reports
        // them with e.Message only.
        the_error = "Cannot load assembly \"" + the_file
          + "\" {" + e.Message + "}";
      }

        AppDomain.CurrentDomain.AssemblyResolve
          -= new ResolveEventHandler(the_resolve.EventHandler);

      // Errors are collected and thrown only here, so the resolve handler is already removed.
      if (the_error.Length > 0)
      {
        throw new Exception("ProdCalcLoad.Invoke - " + the_error);
      }
    }

    public static void Service(
      Form Parent
      , ProxySetup proxy_setup
      , string the_url
      , int the_timeout
      , string the_gate
      , string the_key
      , string the_product
      , Packet DataPerson
      , Packet DataIn
      , Packet DataOut
      , string Action)
    {
      try
      {
        string the_service = "Product";
        string the_command = "Calculate " + Action;
        // The request wraps gate, service, the "Calculate" command with Action, the product, and
        // the personal and input packets.
        string the_data = "<Data>" + Environment.NewLine
          + "\t<Gate Data=\"" + the_gate + "\" />" + Environment.NewLine
          + "\t<Service Data=\"" + the_service + "\" />" + Environment.NewLine
          + "\t<Command Data=\"" + the_command + "\" />" + Environment.NewLine
          + "\t<Parameter>" + Environment.NewLine
          + "\t\t<Product Data=\"" + the_product + "\" />" + Environment.NewLine
          + "\t\t<Personal>" + Environment.NewLine
          + DataPerson.MarkupOut(false)
          + "\t\t</Personal>" + Environment.NewLine
          + "\t\t<In>" + Environment.NewLine
          + DataIn.MarkupOut(false)
          + "\t\t</In>" + Environment.NewLine
          + "\t</Parameter>" + Environment.NewLine
          + "</Data>" + Environment.NewLine;
        // Collapsing happens before hashing, so the hash covers exactly the text that is sent.
        the_data = MyXMLText.Collapse(the_data);

        // The hash is Base64 of MD5 over the UTF-8 bytes of the data followed by the key; the key
        // itself is not sent.
        string the_hash = Convert.ToBase64String(
            new MD5CryptoServiceProvider().ComputeHash(
            new UTF8Encoding().GetBytes(the_data + the_key))
            );

        System.Xml.XmlDocument the_rtn_doc = new System.Xml.XmlDocument();

        ManagerObj the_proxy = proxy_setup.GetManager();
        the_proxy.Parent = Parent;
        the_proxy.Url = the_url;
        the_proxy.Timeout = the_timeout;
        the_rtn_doc.LoadXml(the_proxy.Service(the_data, the_hash));

        // An Error element in the reply is raised with its Data attribute; otherwise DataOut is
        // reset and refilled from the Out element.
        if (the_rtn_doc["Data"]["Error"] != null)
        {
          throw new Exception(the_rtn_doc["Data"]["Error"].GetAttribute("Data"));
        }
        DataOut.Reset();
        DataOut.MarkupIn(the_rtn_doc["Data"]["Out"].OuterXml, "Out");

      }
      catch (Exception e)
      {
        // Every failure, including a service-reported error, is rethrown with the method prefix
        // and only the original message.
        throw new Exception("ProdCalcLoad.Service - " + e.Message);
      }
    }
  }
}
