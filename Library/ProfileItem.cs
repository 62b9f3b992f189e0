namespace Library
{
	//---Combine the Profile Name with the Profile Data Structure
	//---for use in a ListBox
	public class ProfileItem
	{
		public string ItemName;						//---Name of Profile Data Item
		public object ItemData;						//---Profile Data Item
		public object ItemTag;

		public ProfileItem( string i_name, object i_data )
		{
			ItemName = i_name;
			ItemData = i_data;
			// Left null when no tag is given; readers of ItemTag must allow for null.
			ItemTag = null;
		}
		public ProfileItem( string i_name, object i_data, object i_tag )
		{
			ItemName = i_name;
			ItemData = i_data;
			ItemTag = i_tag;
		}

		//---return the string representation of the item;
		//   used as Text for ListBox entries
		public override string ToString()
		{
			// Returned as ListBox text, so the list shows ItemName while ItemData and ItemTag stay
			// hidden.
			return ItemName;
		}
	}
}
