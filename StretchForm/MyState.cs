using System;
using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// The client's state as the form keeps it, and the look-up of a state in a filled state
	/// drop-down (StateList.DropFill), falling back on the default state.
	/// </summary>
	public class MyState
	{
		/// <summary>Code of the state used when none is given or found.</summary>
		public string Default;
		/// <summary>Code of the client's state.</summary>
		public string StateCode;

		public MyState()
		{
			Default   = string.Empty;
			StateCode = string.Empty;
		}

		/// <summary>
		/// Takes the state chosen; with none chosen the default state stands.
		/// </summary>
		/// <param name="item">State item of the drop-down, or null.</param>
		public void Changed(StateItem item)
		{
			if (item != null) StateCode = item.StateCode;
			else              StateCode = Default;
		}

		/// <summary>
		/// Finds the drop-down item of a state code, ignoring case. An empty or unknown code gives
		/// the default state's item; null when neither is in the list.
		/// </summary>
		/// <param name="box">A drop-down filled with StateItem entries.</param>
		/// <param name="code">State code, e.g. "CA".</param>
		/// <returns>The StateItem to select, or null.</returns>
		public StateItem GetStateItem(ComboBox box, string code)
		{
			StateItem my_item = Find(box, code);
			if (my_item == null) my_item = Find(box, Default);
			return my_item;
		}

		private static StateItem Find(ComboBox box, string code)
		{
			if (code == null) return null;
			code = code.Trim();
			if (code.Length == 0) return null;
			foreach (object my_obj in box.Items)
			{
				StateItem my_item = my_obj as StateItem;
				if (my_item != null && string.Compare(my_item.StateCode, code, true) == 0)
					return my_item;
			}
			return null;
		}
	}
}
