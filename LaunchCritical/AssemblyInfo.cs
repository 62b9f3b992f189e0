using System.Reflection;

[assembly: AssemblyTitle("LaunchCritical")]
[assembly: AssemblyVersion("1.0.0.0")]
