using System;
using System.Collections;
using System.IO;
using Library;

namespace ResPack
{
	/// <summary>
	/// Packs each folder ROOT/NAME.NETRes/ into OUTDIR/NAME.NETRes with the program's own writer
	/// (ResFile: Make, then Insert with LZW where it pays). The program reads an entry as
	/// "NAME.NETRes|entry", by file name, so each file of the folder (subfolders included, they only
	/// sort the sources) becomes the entry of its file name; two files of one name, or two long
	/// names that shorten alike to the 24-byte entry name, stop the pack. The archive is built
	/// beside the target and moved into place, so a failed pack leaves the last good one.
	/// </summary>
	public class ResPack
	{
		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: ResPack RES-FOLDER OUTPUT-FOLDER");
				return 2;
			}
			string source = Path.GetFullPath(args[0]);
			string output = Path.GetFullPath(args[1]);
			if (!Directory.Exists(source))
			{
				Console.Error.WriteLine("ResPack: no folder " + source);
				return 1;
			}
			Directory.CreateDirectory(output);

			string[] folders = Directory.GetDirectories(source, "*.NETRes");
			Array.Sort(folders, StringComparer.Ordinal);
			int failed = 0;
			foreach (string folder in folders)
			{
				string target = Path.Combine(output, Path.GetFileName(folder));
				try
				{
					int count = Pack(folder, target);
					Console.WriteLine("ResPack: " + Path.GetFileName(target) + " (" + count + " entries)");
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("ResPack: " + folder + ": " + e.Message);
					failed++;
				}
			}
			return failed == 0 ? 0 : 1;
		}

		/// <summary>
		/// Writes the archive of one folder and returns its number of entries.
		/// </summary>
		public static int Pack(string folder, string target)
		{
			string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
			ArrayList names = new ArrayList();
			foreach (string file in files)
			{
				// editor and system leftovers are not resources
				string name = Path.GetFileName(file);
				if (name.StartsWith(".") || name.EndsWith("~"))
					continue;
				names.Add(file);
			}
			// Entries in a fixed order, so the same sources give the same directory.
			names.Sort(new EntryOrder());

			string temp = target + ".tmp";
			if (File.Exists(temp))
				File.Delete(temp);

			ResFile r = new ResFile();
			r.Make(temp);
			if (names.Count > 0)
				r.Insert(temp, (string[])names.ToArray(typeof(string)), ResCompress.Auto);

			if (File.Exists(target))
				File.Delete(target);
			File.Move(temp, target);
			return names.Count;
		}

		private class EntryOrder : IComparer
		{
			public int Compare(object a, object b)
			{
				return string.CompareOrdinal(Path.GetFileName((string)a), Path.GetFileName((string)b));
			}
		}
	}
}
