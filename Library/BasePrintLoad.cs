/*
 * Produces canvas output either from a local plug-in or from a web service. Invoke loads a plug-in
 * assembly and checks that its class directly extends Library.BasePrint. It then creates the class
 * and calls DoPrint with the four packets and the canvas, and throws any failure at the end as one
 * message. Service sends the same packets as an XML request, checks the reply for an error, and
 * loads the returned base64 file into the canvas.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;

namespace Library
{
 public class BasePrintLoad
 {
  public static void Invoke( string a_dir, string a_name, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Canvas TheCanvas )
  {
   //  ........................................  ........................................

   string error          = string.Empty;
   // a_dir is joined without a separator, so it must end with one; a_dir "Plugins\" and a_name
   // "Label" give file "Plugins\Label.DLL" and class "Label.Label".
   string file_name      = a_dir + a_name + ".DLL";
   string class_name     = a_name + "." + a_name;
   
   AssemblyResolve assemblyResolve = new AssemblyResolve( a_dir );

   // Lets the plug-in's dependencies be found in a_dir while it loads and runs; failures below are
   // caught into error, so the handler is removed afterwards.
   System.AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler( assemblyResolve.EventHandler );

   try
   {
    Assembly theAssembly = AssemblyUtility.Get( file_name );

    Type class_type = theAssembly.GetType( class_name );

    if( class_type == null ) error = "Cannot find class \"" + a_name + "\" in file \"" + file_name + "\"";
     else
     {
      // Only a class whose immediate base is BasePrint passes; one deriving from another BasePrint
      // subclass is rejected.
      if( class_type.BaseType.FullName == "Library.BasePrint" )
      {
       FieldInfo field_v       = class_type.GetField( "VNum"    );
       FieldInfo field_c       = class_type.GetField( "Comment" );
       FieldInfo field_r       = class_type.GetField( "RPath"   );
       MethodInfo method       = class_type.GetMethod( "DoPrint", BindingFlags.Public | BindingFlags.Instance );

       try
       {
        object new_object = Activator.CreateInstance( class_type );
        // RPath is set before DoPrint so the plug-in can find files beside its assembly.
        field_r.SetValue( new_object, a_dir ); 

        try
        {
         // Reflection wraps a thrown exception, so the message comes from GetBaseException,
         // alongside the instance's Comment and VNum.
         method.Invoke( new_object, new object[] { DataPerson, DataIn, DataOut, DataOption, TheCanvas } );
        } 
        catch( Exception e3 ) { error = "Error in class \"" + a_name + "\" (" + field_c.GetValue( new_object ) + " Version " + field_v.GetValue( new_object ) + ") {" + e3.GetBaseException().Message + "}"; }
       }
       catch( Exception e2 ) { error = "Cannot make class \"" + a_name + "\" {" + e2.Message + "}"; }
      } 
      else error = "Class \"" + a_name + "\" was not derived from Library.BasePrint";
     }
    }
    catch( Exception e1 ) { error = "Cannot load file \"" + file_name + "\" {" + e1.Message + "}"; }

   System.AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler( assemblyResolve.EventHandler );

   if( error.Length > 0 )
    throw new Exception( "BasePrintLoad.Invoke - " + error );
  }

  public static void Service( Form Parent, ProxySetup proxy_setup, string the_url, int the_timeout, string the_gate, string the_key, string the_tool, string the_type, Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Canvas TheCanvas )
  {
   try
   {
    //  ........................................  ........................................

    string the_service       = "Base";
    // For the_tool "Label" the command is "LabelObjectCanvas".
    string the_command       = the_tool + "ObjectCanvas";

    //  ........................................  ........................................

    string intxml = MyXMLText.Collapse
     ( "<Data>\r\n" +
       "\t<Gate Data=\"" + the_gate + "\" />\r\n" +
       "\t<Service Data=\"" + the_service + "\" />\r\n" +
       "\t<Command Data=\"" + the_command + "\" />\r\n" +
       "\t<Parameter>\r\n" +
       "\t\t<Type Data=\"" + the_type + "\" />\r\n" +
       "\t\t<Personal>\r\n" + 
       DataPerson.MarkupOut( false ) +
       "\t\t</Personal>\r\n" +
       "\t\t<In>\r\n" + 
       DataIn.MarkupOut( false ) +
       "\t\t</In>\r\n" +
       "\t\t<Out>\r\n" + 
       DataOut.MarkupOut( false ) +
       "\t\t</Out>\r\n" +
       "\t\t<Option>\r\n" + 
       DataOption.MarkupOut( false ) +
       "\t\t</Option>\r\n" +
       "\t</Parameter>\r\n" +
       "</Data>\r\n" );

    // The request is signed with the MD5 of the XML text followed by the_key, base64-encoded and
    // sent beside the XML.
    string inhash = Convert.ToBase64String( new MD5CryptoServiceProvider().ComputeHash( new UTF8Encoding().GetBytes( intxml + the_key ) ) );

    //  ........................................  ........................................

    XmlDocument outdoc = new XmlDocument();
    ManagerObj webserv = proxy_setup.GetManager();

    webserv.Parent            = Parent;
    webserv.Url               = the_url;
    webserv.Timeout           = the_timeout;

    outdoc.LoadXml( webserv.Service( intxml, inhash ) );
    // A Data/Error element in the reply becomes an exception carrying its Data attribute.
    if( outdoc[ "Data" ][ "Error" ] != null ) throw new Exception( outdoc[ "Data" ][ "Error" ].GetAttribute( "Data" ) );

    string p64file = string.Empty;
    XmlNodeList fileset = outdoc[ "Data" ][ "File" ].ChildNodes;
    // Takes the first text child of Data/File as the base64 file content.
    for( int i = fileset.Count, j = 0; j < i; j ++ ) if( fileset[ j ].NodeType == XmlNodeType.Text ) { p64file = fileset[ j ].Value; break; }

    byte[] fbytes = Convert.FromBase64String( p64file );

    // The canvas reads from a file, so the decoded bytes pass through a temporary file that is
    // deleted after loading.
    string fname = Path.GetTempFileName();
    FileStream fs = new FileStream( fname, FileMode.Create, FileAccess.Write );
    fs.Write( fbytes, 0, fbytes.Length );
    fs.Close();

    TheCanvas.FileIn( fname );

    File.Delete( fname );
   }
   catch( Exception e ) { throw new Exception( "BasePrintLoad.Service - " + e.Message ); }
  }
 }
}
