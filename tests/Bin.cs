using System;
using System.IO;
using System.Reflection;

namespace Tests
{
	/// <summary>
	/// The build's output folder, where the program keeps its parts and resource files: tests run
	/// from there, as the program does, and find the ".DLL" parts there by name.
	/// </summary>
	public static class Bin
	{
		public static readonly string Dir = Environment.GetEnvironmentVariable("OutRoot") ?? Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Bin).Assembly.Location), "..", "..", "..", "..", "bin"));

		static Bin()
		{
			AppDomain.CurrentDomain.AssemblyResolve += delegate(object sender, ResolveEventArgs args)
			{
				string path = Path.Combine(Dir, new AssemblyName(args.Name).Name + ".DLL");
				return File.Exists(path) ? Assembly.LoadFrom(path) : null;
			};
		}

		public static void Enter()
		{
			Environment.CurrentDirectory = Dir;
		}
	}
}
