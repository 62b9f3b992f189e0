/*
 * Keeps one copy of each bitmap for a whole show, keyed by its PoolItem.GetCRC32 value and
 * reference-counted. ItemIn adds or reuses an entry and counts up. ItemCopy counts up. ItemOut
 * counts down and drops the entry once StepDown reports true. FileOut and FileIn store the pool as
 * a version byte, an Int16 count and then each item.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;

namespace Library
{
	//
	// -- memeory mappoing for an entire show
	//
	// -- handles duplicate images within a show
	//
	// -- a pool item must survive between screens, and even slide
	// changes since a template has one set ...

	public class PrePool
	{
		/// <summary>
		/// Holds PoolItem objects in insertion order. ItemFind searches it linearly.
		/// </summary>
		public ArrayList List;

		public PrePool()
		{
			List = new ArrayList();
		}

		/// <summary>
		/// Releases the held items when the pool is finalized, in case Release was not called
		/// explicitly.
		/// </summary>
		~PrePool()
		{
			Release();
		}

		public int Version
		{
			get
			{
				return 0;
			}
		}

		public void Release()
		{
			int n = List.Count;
			for (int i=0 ; i < n ; i++)
			{
				PoolItem item = (PoolItem)List[i];
				item.Release();
			}
		}

		public void FileOut(FileStream f)
		{
			ByteStream.PutByte(f, (Byte)Version);

			int n = List.Count;
			ByteStream.PutInt16(f, (Int16)n);
			for (int i=0 ; i < n ; i++)
			{
				PoolItem item = (PoolItem)List[i];
				item.FileOut(f);
			}
		}

		public void FileIn(FileStream f)
		{
			int v = ByteStream.GetByte(f);
			// Rejects files written with a newer pool version. Older or equal versions are
			// accepted.
			if (v > Version)
			{
				throw (new Exception("Library.PrePool.FileIn - Updated version required"));
			}

			// The old items are released before the list is cleared, because clearing alone would
			// lose the references without releasing them.
			Release();
			List.Clear();

			int n = ByteStream.GetInt16(f);
			for (int i=0 ; i < n ; i++)
			{
				PoolItem item = new PoolItem();
				item.FileIn(f);
				List.Add(item);
			}
		}

		/// <summary>
		/// Replaces this pool with copies of the other pool's items made through PoolItem.Import,
		/// leaving the source pool untouched.
		/// </summary>
		public void Import(PrePool p)
		{
			Release();
			List.Clear();

			int n = p.List.Count;
			for (int i=0 ; i < n ; i++)
			{
				PoolItem item = new PoolItem();
				item.Import((PoolItem)p.List[i]);
				List.Add(item);
			}
		}

		/// <summary>
		/// Returns the item's TheImage reference. An unknown index throws.
		/// </summary>
		public Bitmap ItemGet(long index)
		{
			int i = ItemFind(index);
			if (i == -1)
			{
				throw (new Exception("Library.PrePool.ItemGet - Index not found."));
			}

			return (((PoolItem)List[i]).TheImage);
		}

		/// <summary>
		/// Returns the key the caller must keep for later ItemGet, ItemCopy and ItemOut calls.
		/// Bitmaps with the same CRC value share one entry, and each call adds one reference.
		/// </summary>
		public long ItemIn(Bitmap b)
		{
			long index = PoolItem.GetCRC32(b);
			int i = ItemFind(index);
			if (i == -1)
			{
				PoolItem item = new PoolItem();
				// The pool stores a new Bitmap built from b rather than the caller's own object.
				item.TheImage = new Bitmap(b);
				item.CRC = index;
				i = List.Add(item);
			}
			PoolItem poolitem = (PoolItem)List[i];
			poolitem.StepUp();

			return (index);
		}

		/// <summary>
		/// Adds a reference for a second holder of an existing index. An unknown index throws.
		/// </summary>
		public void ItemCopy(long index)
		{
			int i = ItemFind(index);
			if (i == -1)
			{
				throw (new Exception("Library.PrePool.ItemCopy - Index not found."));
			}

			PoolItem poolitem = (PoolItem)List[i];
			poolitem.StepUp();
		}

		/// <summary>
		/// Each ItemIn or ItemCopy must be matched by one ItemOut. The entry leaves the list once
		/// StepDown returns true.
		/// </summary>
		public void ItemOut(long index)
		{
			int i = ItemFind(index);
			if (i == -1)
			{
				throw (new Exception("Library.PrePool.ItemOut - Index not found."));
			}

			if (((PoolItem)List[i]).StepDown())
			{
				List.RemoveAt(i);				
			}
		}

		/// <summary>
		/// Returns the list position of the first item with this CRC, or -1 if there is none.
		/// </summary>
		private int ItemFind(long index)
		{
			int found = -1;

			int n = List.Count;
			for (int i=0 ; i < n ; i++)
			{
				if (((PoolItem)List[i]).CRC == index)
				{
					found = i;
					break;
				}
			}

			return (found);
		}
	}
}
