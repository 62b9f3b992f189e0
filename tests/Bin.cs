using System;
using System.IO;
using System.Reflection;

// The tests that open the program's dialogs drive them with keystrokes: one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The build's output folder, where the program keeps its parts and resource files: tests run
	/// from there, as the program does, and find the ".DLL" parts there by name.
	/// </summary>
	public static class Bin
	{
		public static readonly string Dir = Environment.GetEnvironmentVariable("OutRoot") ?? OutRoot();

		static Bin()
		{
			// the program's own resolver, as its loaders install it
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(new Library.AssemblyResolve(Dir.TrimEnd('/', '\\') + Path.DirectorySeparatorChar).EventHandler);
		}

		/// <summary>
		/// The output folder the tests were built against (xunit runs a shadow copy of them).
		/// </summary>
		static string OutRoot()
		{
			foreach (AssemblyMetadataAttribute a in typeof(Bin).Assembly.GetCustomAttributes(typeof(AssemblyMetadataAttribute), false))
			{
				if (a.Key == "OutRoot")
				{
					return a.Value;
				}
			}
			return null;
		}

		public static void Enter()
		{
			Environment.CurrentDirectory = Dir;
		}
	}
}
