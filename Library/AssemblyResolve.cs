using System;
using System.IO;
using System.Reflection;

namespace Library
{
 /// <summary>
 /// Resolves the references of a part loaded by file name: an assembly already in the process is
 /// used again (one copy of Library, so its types stay the same types), else the file of that name
 /// in the part's folder. Hooked on AppDomain.AssemblyResolve while the loader runs.
 /// </summary>
 public class AssemblyResolve
 {
  private string my_dir;

  public AssemblyResolve( string a_dir )
  {
   my_dir = a_dir == null ? string.Empty : a_dir;
  }

  public Assembly EventHandler( object sender, ResolveEventArgs args )
  {
   string name = new AssemblyName( args.Name ).Name;

   foreach( Assembly a in AppDomain.CurrentDomain.GetAssemblies() )
    if( string.Compare( a.GetName().Name, name, true ) == 0 ) return a;

   // The part's own folder: the names the parts ship under first (".DLL"), then the others.
   string[] ext = new string[] { ".DLL", ".dll", ".EXE", ".exe" };
   for( int i = 0; i < ext.Length; i ++ )
   {
    string file = AssemblyUtility.Find( my_dir + name + ext[ i ] );
    if( file != null ) return AssemblyUtility.Get( file );
   }
   return null;
  }
 }

 /// <summary>
 /// Loads a part by its file name (folder + name + ".DLL"); the same file gives the same assembly.
 /// </summary>
 public class AssemblyUtility
 {
  public static Assembly Get( string a_file )
  {
   string file = Find( a_file );
   if( file == null ) throw new FileNotFoundException( "File \"" + a_file + "\" not found", a_file );

   string full = Path.GetFullPath( file );
   foreach( Assembly a in AppDomain.CurrentDomain.GetAssemblies() )
   {
    string where;
    try { where = a.Location; } catch { where = string.Empty; }
    if( where.Length > 0 && string.Compare( Path.GetFullPath( where ), full, false ) == 0 ) return a;
   }
   return Assembly.LoadFrom( full );
  }

  /// <summary>
  /// The file as named, or null. Paths written with '\' are read with this system's separator, and
  /// where names are case-sensitive a name that differs only in case is found too.
  /// </summary>
  public static string Find( string a_file )
  {
   string file = a_file;
   if( Path.DirectorySeparatorChar != '\\' ) file = file.Replace( '\\', Path.DirectorySeparatorChar );
   if( File.Exists( file ) ) return file;

   string dir  = Path.GetDirectoryName( file );
   string name = Path.GetFileName( file );
   string look = dir.Length == 0 ? "." : dir;
   if( ! Directory.Exists( look ) ) return null;
   foreach( string f in Directory.GetFiles( look ) )
    if( string.Compare( Path.GetFileName( f ), name, true ) == 0 ) return dir.Length == 0 ? Path.GetFileName( f ) : f;
   return null;
  }
 }
}
