using System.Reflection;

[assembly: AssemblyTitle("StretchCalc")]
[assembly: AssemblyDescription("Library StretchCalc Calculation Module")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("NORVENIA Systems, Inc.")]
[assembly: AssemblyProduct("StretchCalc")]
[assembly: AssemblyCopyright("Copyright © 2007")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]		

[assembly: AssemblyVersion("2007.3.13.0")]

[assembly: AssemblyDelaySign(false)]
[assembly: AssemblyKeyFile("")]
[assembly: AssemblyKeyName("")]
