/*
 * Keeps a set of files in an archive accessed through ResFile, alongside an entry named
 * Archive.XML that holds the ArchiveList markup. Make or Load must run first, since they set Name
 * and List, which every later call uses. Backup stages each file in the temp folder under its CRC
 * name and inserts them together with a new list. Restore extracts a CRC-named entry to the temp
 * folder, and ArchiveItem.Write then copies it to the target and verifies it. Remove deletes
 * entries and saves the list again.
 */
using System;
using System.IO;

namespace Library
{

/// <summary>
/// The ArchivePack Class
/// </summary>
/// <remarks> Support for Backup classes
/// The ArchivePack class is an archiving system. An archive is a standard compressed archive
/// file, with an archive list file stored in it. The archive list is an extended markup list.
/// It contains file name, creation date, write date, and hash</remarks>
public class ArchivePack
	{

// -- Objects --

	public ArchiveList List;

// -- Declarations --

	public string Name;
	public ResCompress Compress;

	private string Archive;
	public ArchiveProgress Progress;
	
// -- Initialization --

	public ArchivePack (
		)
		{
		List = new ArchiveList ();
		Reset ();
		// Set after Reset, which does not touch it, so the list entry name stays fixed for the
		// object's lifetime.
		Archive = "Archive.XML";
		}

// -- Functions --

	public void Reset (
		)
		{
		Name = string.Empty;
		List.Reset ();
		// Compress starts as the enum value -1 and is passed to every Insert unless the caller
		// sets it.
		Compress = (ResCompress) (-1);
		}

	public void Make (
		string the_name,
		string the_id,
		string the_description
		)
		{
		Make (the_name, the_id, the_description, System.DateTime.Now);
		}

	public void Make (
		string the_name,
		string the_id,
		string the_description,
		System.DateTime the_date
		)
		{
		Name = the_name;
		List.Reset ();
		List.ID = the_id;
		List.Description = the_description;
		// Rounded through the "G" text form so the stored date matches what MarkupOut writes.
		List.DateCreate = System.Convert.ToDateTime (the_date.ToString ("G"));
		List.DateWrite = List.DateCreate;
		ResFile a = new ResFile ();
		a.Make (Name);
		SaveList ();
		}

	public void Load (
		string the_name
		)
		{
		Name = the_name;
		ResLoad r = new ResLoad ();
		string s;
		// Reads the list entry from inside the archive by joining the archive name and entry name
		// with "|".
		s = r.LoadString (Name + "|" + Archive);
		List.MarkupIn (s);
		}

// --

	public void DoBackup (
		string the_name,
		string the_path
		)
		{
		string[] n = {the_name};
		DoBackup (n, the_path);
		}

	public void DoBackup (
		string[] the_name,
		string the_path
		)
		{
		// Every file is checked before anything changes, so a missing file throws with the archive
		// untouched; paths are joined by plain concatenation, so the_path needs a trailing
		// separator.
		if (the_name.Length > 0)
			{
			foreach (string n in the_name)
				{
				if (!System.IO.File.Exists (the_path + n))
					{
					throw new Exception ("Library.ArchivePack - Backup {File \"" + the_path + n + "\" not found}");
					}
				}
			ResFile a = new ResFile ();
			string cat;
			string[] cats;
			{
			string t = System.IO.Path.GetTempPath ();
			{
			string s;
			int i, r;
			r = List.Items.Count;
			bool[] check = new bool [r];
			cat = string.Empty;
			foreach (string n in the_name)
				{
				// Names already in the list have their old CRC-named entries collected for
				// deletion; check marks their indexes.
				i = ItemFind (n);
				if (i != -1)
					{
					ArchiveItem x = (ArchiveItem) List.Items[i];
					if (cat.Length > 0) cat += '\t';
					cat += x.GetName ();
					check [i] = true;
					}
				}
			{
			int j;
			if (cat.Length > 0)
				{
				cats = cat.Split ('\t');
				a.Delete (Name, cats);
				// Removes marked items from the highest index down, so earlier indexes stay valid
				// while items are removed.
				for (j = r; j > 0; j --)
					{
					if (check [j - 1]) List.Items.RemoveAt (j - 1);
					}
				}
			cat = string.Empty;
			foreach (string n in the_name)
				{
				ArchiveItem e = new ArchiveItem ();
				string x;
				// Each file is copied to a fresh temp file, which is then renamed to its CRC name
				// in the temp folder, replacing any stale file of that name.
				x = System.IO.Path.GetTempFileName ();
				e.Name = n;
				e.Read (the_path + e.Name, x);
				s = t + e.GetName ();
				if (System.IO.File.Exists (s)) System.IO.File.Delete (s);
				System.IO.File.Move (x, s);
				if (cat.Length > 0) cat += '\t';
				cat += s;
				List.Items.Add (e);
				}
			List.DateWrite = System.Convert.ToDateTime (System.DateTime.Now.ToString ("G"));
			List.Sort ();
			s = t + Archive;
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding ();
			byte[] b = encoding.GetBytes (List.MarkupOut ());
			int l = b.Length;
			System.IO.FileStream f = new System.IO.FileStream (s, System.IO.FileMode.Create, System.IO.FileAccess.Write);
			f.Write (b, 0, l);
			f.Close ();
			if (cat.Length > 0) cat += '\t';
			cat += s;
			cats = cat.Split ('\t');
			// Progress is reported only for the single Insert call, which stores the new content
			// files and the rewritten list together; the staged temp files are deleted afterwards.
			a.Progress += new ResFileProgress (CallbackProgress);
			a.Insert (Name, cats, Compress);
			foreach (string x in cats)
				{
				System.IO.File.Delete (x);
				}
			}}}
			}
		}

	public void DoRestore (
		string[] the_name,
		string the_path
		)
		{
		int i, n;
		// Progress here is computed per file rather than taken from ResFile; with 4 names it
		// reports 0, 25, 50, 75, 100 and then 100 again.
		CallbackProgress (0);
		n = the_name.Length;
		for (i = 0; i < n; i ++)
			{
			int index = ItemTest (the_name[i]);
			Restore (index, the_path, false);
			CallbackProgress (100 * (i + 1) / n);
			}
		CallbackProgress (100);
		}

	public void DoRestore (
		string the_name,
		string the_path
		)
		{
		int index = ItemTest (the_name);
		Restore (index, the_path, true);
		}

	public void DoRestore (
		int the_item,
		string the_path
		)
		{
		int l, n;
		l = 0;
		n = List.Items.Count - 1;
		// Valid indexes run from 0 to Count-1, so on an empty list n is -1 and every index throws.
		if (the_item < l || the_item > n)
			{
			throw new Exception ("Library.ArchivePack.DoRestore() - Invalid item number");
			}
		Restore (the_item, the_path, true);
		}

	public void DoRemove (
		string[] the_name
		)
		{	
		int i, j, r;
		r = List.Items.Count;
		bool[] check = new bool [r];
		string cat = string.Empty;
		foreach (string s in the_name)
			{
			// ItemTest throws on the first unknown name, before any entry is deleted.
			i = ItemTest (s);
			ArchiveItem t = (ArchiveItem) List.Items[i];
			if (cat.Length > 0) cat += '\t';
			cat += t.GetName ();
			check [i] = true;
			}
		{
		string[] cats;
		cats = cat.Split ('\t');
		ResFile a = new ResFile ();
		a.Progress += new ResFileProgress (CallbackProgress);
		a.Delete (Name, cats);
		for (j = r; j > 0; j --)
			{
			if (check [j - 1]) List.Items.RemoveAt (j - 1);
			}
		SaveList ();
		}
		}

	public void DoRemove (
		string the_name
		)
		{
		int i = ItemTest (the_name);
		DoRemove (i);
		}

	public void DoRemove (
		int the_item
		)
		{
		int l, n;
		l = 0;
		n = List.Items.Count - 1;
		if (the_item < l || the_item > n)
			{
			throw new Exception ("Library.ArchivePack.DoRemove() - Invalid item number");
			}
		ArchiveItem q = (ArchiveItem) List.Items [the_item];
		string[] s = {q.GetName ()};
		ResFile a = new ResFile ();
		a.Progress += new ResFileProgress (CallbackProgress);
		a.Delete (Name, s);
		List.Items.RemoveAt (the_item);
		SaveList ();
		}

// --

	private bool CallbackProgress (
		int Percent
		)
		{
		{
		// Returns false when no Progress handler is attached; otherwise it returns the handler's
		// result.
		bool returnaction = false;
		if (Progress != null)
			{
			returnaction = Progress (Percent);
			}
		return returnaction;
		}
		}

	private void SaveList (
		)
		{
		string t = System.IO.Path.GetTempPath ();
		string s = t + Archive;
		System.Text.UTF8Encoding e = new System.Text.UTF8Encoding ();
		byte[] b = e.GetBytes (List.MarkupOut ());
		int n = b.Length;
		System.IO.FileStream fout = new System.IO.FileStream (s, System.IO.FileMode.Create, System.IO.FileAccess.Write);
		fout.Write (b, 0, n);
		fout.Close ();
		ResFile a = new ResFile ();
		{
		string[] cats;
		// Splitting the single temp path yields a one-element array for Insert.
		cats = s.Split ('\t');
		a.Insert (Name, cats, Compress);
		}
		System.IO.File.Delete (s);
		}

	private int ItemFind (
		string the_name
		)
		{
		int i, j, r;
		r = -1;
		j = List.Items.Count;
		for (i = 0; i < j; i ++)
			{
			// Matches names while ignoring case, the same way ArchiveList.Find does.
			if (string.Compare(the_name, ((ArchiveItem) List.Items[i]).Name, true) == 0)
				{
				r = i;
				break;
				}
			}
		return r;
		}

	private int ItemTest (
		string the_name
		)
		{
		int r;
		r = ItemFind (the_name);
		if (r == -1) throw new Exception ("Library.ArchivePack - Item \"" + the_name + "\" not found");
		return r;
		}

	private void Restore (
		int the_item,
		string the_path,
		bool progress
		)
		{
		ArchiveItem f = (ArchiveItem) List.Items [the_item];
		// The name is checked before anything is extracted, so a rejected name causes no file
		// activity.
		if (!NameInside (f.Name))
			{
			throw new Exception ("Library.ArchivePack.Restore() - Invalid item name \"" + f.Name + "\"");
			}
		string t = System.IO.Path.GetTempPath ();
		string s = t + f.GetName ();
		string[] q = {s};
		ResFile a = new ResFile ();
		if (progress) a.Progress += new ResFileProgress (CallbackProgress);
		a.Extract (Name, q);
		// Write copies the extracted temp file to its destination and checks its CRC; the temp
		// copy is deleted afterwards.
		f.Write (s, the_path + f.Name);
		System.IO.File.Delete (s);
		}

	private static bool NameInside (
		string the_name
		)
		{
		// Rejects null, rooted names, and any segment split on \ or / that contains ".." and
		// consists only of dots and spaces: "a\..\b" and "... " are rejected, while "a..b" passes.
		if (the_name == null || System.IO.Path.IsPathRooted (the_name)) return false;
		foreach (string part in the_name.Split ('\\', '/'))
			{
			if (part.IndexOf ("..") >= 0 && part.TrimEnd (' ', '.').Length == 0) return false;
			}
		return true;
		}
	}

// -- Delegate classes --
/// <summary>
/// A delegate for supporting progress bar updates in file extract and
/// insert operations. Percent is fruition in percent. Acton is the
/// return value: true continues, false aborts.
/// </summary>
public delegate bool ArchiveProgress (
	int Percent
	);
}
