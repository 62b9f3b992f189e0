/*
 * Copies one file while computing its CRC32, in either direction. Read copies a source file to a
 * staging file and records its times and checksum. Write copies a staged file to a destination,
 * restores those times and rejects the copy when its checksum differs from the stored CRC, so the
 * CRC must be set by Read or from a parsed list before Write runs.
 */
using System;
using System.IO;

namespace Library
{

/// <summary>
/// The ArchiveItem Class
/// </summary>
/// <remarks> Support for the ArchivePack Class
/// The ArchiveItem class supports handling of each file in an archive.
/// </remarks>
public partial class ArchiveItem
	{

// -- Objects --

// -- Declarations --

	public string Name;
	public System.DateTime DateCreate; // original file time
	public System.DateTime DateWrite; // original file time
	public long CRC;

// -- Initialization --

	public ArchiveItem (
		)
		{
		Reset ();
		}

// -- Functions --

	public string GetName (
		)
		{
		// The entry name is the CRC in uppercase hex padded to eight digits, so a CRC of 0x1A2B
		// gives "00001A2B"; files with equal content get equal names.
		return CRC.ToString ("X").PadLeft (8, '0');
		}

	public void Read (
		string full_in,
		string full_out
		)
		{
		// The times pass through their "G" text form and back, so they keep only the precision
		// that ArchiveList.MarkupOut writes.
		DateCreate = System.Convert.ToDateTime (System.IO.File.GetCreationTime (full_in).ToString ("G"));
		DateWrite = System.Convert.ToDateTime (System.IO.File.GetLastWriteTime (full_in).ToString ("G"));
		CRC32 crc = new CRC32 ();
		crc.Start ();
		FileStream fin = new FileStream (full_in, FileMode.Open, FileAccess.Read);
		FileStream fout = new FileStream (full_out, FileMode.Create, FileAccess.Write);
		long i;
		int n;
		byte[] b;
		// Copies in chunks of at most 0x400000 bytes (4 MiB); n only shrinks for the last piece,
		// so a 5 MiB file goes as 4 MiB then 1 MiB.
		n = 0x400000;
		i = fin.Length;
		while (i > 0)
			{
			n = (int) Math.Min (i, (long) n);
			b = new byte [n];
			fin.Read (b, 0, n);
			fout.Write (b, 0, n);
			crc.DoData (b, n);
			i -= n;
			}
		fin.Close ();
		fout.Close ();
		crc.Stop ();
		CRC = crc.CRC;
		}

	public void Write (
		string full_in,
		string full_out
		)
		{
		CRC32 crc = new CRC32 ();
		crc.Start ();
		try
			{
			// A read-only destination is made writable first, since opening it with
			// FileMode.Create would fail otherwise.
			if (System.IO.File.Exists (full_out))
				if ((System.IO.File.GetAttributes (full_out) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
					System.IO.File.SetAttributes (full_out, System.IO.File.GetAttributes (full_out) & ~FileAttributes.ReadOnly);
					}
			FileStream fin = new FileStream (full_in, FileMode.Open, FileAccess.Read);
			FileStream fout = new FileStream (full_out, FileMode.Create, FileAccess.Write);
			long i;
			int n;
			byte[] b;
			n = 0x400000;
			i = fin.Length;
			while (i > 0)
				{
				n = (int) Math.Min (i, (long) n);
				b = new byte [n];
				fin.Read (b, 0, n);
				fout.Write (b, 0, n);
				crc.DoData (b, n);
				i -= n;
				}
			fin.Close ();
			fout.Close ();
			System.IO.File.SetCreationTime (full_out, DateCreate);
			System.IO.File.SetLastWriteTime (full_out, DateWrite);
			}
		catch (Exception e)
			{
			throw new Exception ("Library.ArchiveItem.Write() - Write failure {" + e.Message + "}");
			}
		// The checksum is compared only after the destination is written and its times set, so a
		// mismatch leaves the copied file in place.
		crc.Stop ();
		if (CRC != crc.CRC)
			{
			throw new Exception ("Library.ArchiveItem.Write() - CRC mismatch");
			}
		}
	}
}
