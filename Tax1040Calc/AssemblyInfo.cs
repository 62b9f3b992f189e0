using System.Reflection;

[assembly: AssemblyTitle("Tax1040Calc")]
[assembly: AssemblyDescription("Library Tax1040Calc Calculation Module")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyProduct("Tax1040Calc")]
[assembly: AssemblyCulture("")]

[assembly: AssemblyVersion("2024.1.0.0")]
