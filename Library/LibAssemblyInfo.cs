using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Library
{
    /// <summary>
    /// Facts about the assembly that creates it: RPath, the folder it was loaded from (where its
    /// resource files sit), Version and Description. RPath is cut at the last '\' and keeps it, as
    /// the callers append file names to it; on a system whose paths have no '\' it is "", and
    /// files then resolve against the working directory.
    /// </summary>
    public class AssemblyInfo
    {
        public string RPath;
        public Version Version;
        public string Description;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AssemblyInfo()
        {
            Assembly a = Assembly.GetCallingAssembly();

            string location = string.Empty;
            try
            {
                location = a.Location;
            }
            catch
            {
                // An assembly loaded from bytes has no location.
            }
            if (location == null)
                location = string.Empty;
            RPath = location.Substring(0, location.LastIndexOf('\\') + 1);

            Version = a.GetName().Version;

            Description = string.Empty;
            object[] d = a.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            if (d.Length > 0)
                Description = ((AssemblyDescriptionAttribute)d[0]).Description;
        }
    }
}
