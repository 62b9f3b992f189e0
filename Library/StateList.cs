using System;
using System.Collections;
using System.Windows.Forms;

namespace Library
{
	///////////////////////////////////////////////////
	// Class StateItem
	///////////////////////////////////////////////////
	// One state or territory: its postal code and its
	// name. A drop-down shows the code.
	public class StateItem
	{
		public string StateCode;
		public string StateName;

		public StateItem(string the_code, string the_name)
		{
			StateCode = the_code;
			StateName = the_name;
		}

		public override string ToString()
		{
			return StateCode;
		}
	}

	///////////////////////////////////////////////////
	// Class StateList
	///////////////////////////////////////////////////
	// The US states and territories with their postal
	// codes, in code order. A resource (StateList.Init,
	// one CODE="Name" line each) may replace the list;
	// Default is the code of the state chosen when
	// none is given.
	public class StateList
	{
		public string Default;

		private ArrayList Items;

		private static readonly string[] BuiltIn = new string[]
		{
			"AK", "Alaska",
			"AL", "Alabama",
			"AR", "Arkansas",
			"AS", "American Samoa",
			"AZ", "Arizona",
			"CA", "California",
			"CO", "Colorado",
			"CT", "Connecticut",
			"DC", "District of Columbia",
			"DE", "Delaware",
			"FL", "Florida",
			"GA", "Georgia",
			"GU", "Guam",
			"HI", "Hawaii",
			"IA", "Iowa",
			"ID", "Idaho",
			"IL", "Illinois",
			"IN", "Indiana",
			"KS", "Kansas",
			"KY", "Kentucky",
			"LA", "Louisiana",
			"MA", "Massachusetts",
			"MD", "Maryland",
			"ME", "Maine",
			"MI", "Michigan",
			"MN", "Minnesota",
			"MO", "Missouri",
			"MP", "Northern Mariana Islands",
			"MS", "Mississippi",
			"MT", "Montana",
			"NC", "North Carolina",
			"ND", "North Dakota",
			"NE", "Nebraska",
			"NH", "New Hampshire",
			"NJ", "New Jersey",
			"NM", "New Mexico",
			"NV", "Nevada",
			"NY", "New York",
			"OH", "Ohio",
			"OK", "Oklahoma",
			"OR", "Oregon",
			"PA", "Pennsylvania",
			"PR", "Puerto Rico",
			"RI", "Rhode Island",
			"SC", "South Carolina",
			"SD", "South Dakota",
			"TN", "Tennessee",
			"TX", "Texas",
			"UT", "Utah",
			"VA", "Virginia",
			"VI", "U.S. Virgin Islands",
			"VT", "Vermont",
			"WA", "Washington",
			"WI", "Wisconsin",
			"WV", "West Virginia",
			"WY", "Wyoming"
		};

		public StateList()
		{
			Default = String.Empty;
			Items = new ArrayList();
			for (int i = 0; i + 1 < BuiltIn.Length; i += 2)
			{
				Items.Add(new StateItem(BuiltIn[i], BuiltIn[i + 1]));
			}
		}

		// Replaces the list with the states the resource
		// names (in code order); a resource that names
		// none leaves the list as it is.
		public void Override(InitFile the_init)
		{
			string[] the_codes = the_init.List();
			if (the_codes.Length == 0)
			{
				return;
			}
			Items.Clear();
			foreach (string the_code in the_codes)
			{
				Items.Add(new StateItem(the_code.Trim(), the_init.GetString(the_code).Trim()));
			}
		}

		// Fills a drop-down with one StateItem per state.
		public void DropFill(ComboBox the_box)
		{
			the_box.BeginUpdate();
			the_box.Items.Clear();
			foreach (StateItem the_item in Items)
			{
				the_box.Items.Add(the_item);
			}
			the_box.EndUpdate();
		}
	}
}
