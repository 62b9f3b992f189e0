using System;

namespace Library
{
	//---Item that holds the Index, and its Description string
	public class ProductItem
	{
		/// <summary>
		/// Returned by ToString, so this is the text a ListBox shows for the item.
		/// </summary>
		public string ProdName;									//---Name of Profile Data Item
		public string ProdIndex;

		public ProductItem( string p_name, string p_index )
		{
			ProdName = p_name;
			ProdIndex = p_index;
		}

		//---compare a desired Index with that held by this item
		public bool IsEqual( string p_index )
		{
			bool d = false;

			// String.Compare with ignoreCase true, so "ab" and "AB" match; two nulls compare
			// equal, and a null against a non-null index never matches.
			if ( String.Compare( ProdIndex, p_index, true ) == 0 )
			{
				d = true;
			}
			return d;
		}

		//---return the string representation of the item;
		//   used as Text for ListBox entries
		public override string ToString()
		{
			return ProdName;
		}
	}
}
