using System;

namespace Library
{
	/// <summary>
	/// System item
	/// </summary>
	public class SysItem
	{
		public string EName;
		public string RPath;
		public string FormName;
		public string FormType;
		public string UpdateBuild;
		public Packet Info;
		public object Tag;

		/// <summary>
		/// Constructor
		/// </summary>
		public SysItem()
		{
			EName = string.Empty;
			RPath = string.Empty;
			FormName = string.Empty;
			FormType = string.Empty;
			UpdateBuild = string.Empty;
			Info = new Packet();
			Tag = null;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="e_name">Executable name</param>
		/// <param name="form_name">Form name</param>
		/// <param name="form_type">Form type</param>
		/// <param name="update_build">Update build number</param>
		/// <param name="info">Information packet</param>
		public SysItem(string e_name, string form_name, string form_type, string update_build, Packet info)
		{
			EName = e_name;
			// RPath keeps the trailing backslash, so "C:\Sys\Run.exe" gives "C:\Sys\". With no
			// backslash it becomes empty.
			RPath = e_name.Substring(0, e_name.LastIndexOf('\\') + 1);
			FormName = form_name;
			FormType = form_type;
			UpdateBuild = update_build;

			// Imported into a fresh packet instead of keeping the caller's reference.
			Info = new Packet();
			Info.Import(info);

			Tag = null;
		}
		
		/// <summary>
		/// Test if type in list (using inbound optional service type filter - form type)
		/// </summary>
		/// <param name="list">List</param>
		public bool IsType(string[] list)
		{
			return ListTest(list, FormType);
		}

		/// <summary>
		/// Test if update build in list (using inbound optional update service update build filter)
		/// </summary>
		/// <param name="list">List</param>
		public bool IsBuild(string[] list)
		{
			return ListTest(list, UpdateBuild);
		}

		/// <summary>
		/// Load and filter profiles (using ProdProfile system and outbound update service state code, last and nearest age)
		/// </summary>
		/// <param name="state_code">State code</param>
		/// <param name="age_last">Age last</param>
		/// <param name="age_nearest">Age nearest</param>
		/// <returns>Filtered profiles</returns>
		public ProdProfile Profiles(string state_code, int age_last, int age_nearest)
		{
			// When there is no "Profiles" entry, an empty profile set is returned unfiltered.
			ProdProfile ProductProfile = new ProdProfile();

			string profile_name = Info.GetString("Profiles");
			if (profile_name.Length > 0)
			{
				//Load profiles.
				if (System.IO.File.Exists(RPath + profile_name + ".XML"))
				{
					//Local.
					ProductProfile.LoadMarkup(RPath + profile_name + ".XML", "Profile");
				}
				else if (System.IO.File.Exists(RPath + profile_name + ".NETRes"))
				{
					//Resource.
					ResFile RFile = new ResFile();
					ResFileDir RDir = RFile.GetDir(RPath + profile_name + ".NETRes");
					foreach (ResFileDirEntry RDirE in RDir.Directory)
					{
						string name = RDirE.Name.ToUpper();
						if (name.StartsWith("_") && name.EndsWith(".XML"))
						{
							ResLoad rload = new ResLoad();
							ProductProfile.MarkupIn(rload.LoadString(RPath + profile_name + ".NETRes|" + name), "Profile");
						}
					}
				}

				//Filter profiles.
				string[] scope_list1 = new string[0]; //if none, assume some
				string sl1 = Info.GetString("CompanyIndex");
				if (sl1.Length > 0) scope_list1 = sl1.Split(',');

				string[] scope_list2 = new string[0]; //if none, assume some
				string sl2 = Info.GetString("ProductIndex");
				if (sl2.Length > 0) scope_list2 = sl2.Split(',');

				string[] scope_list3 = new string[0]; //if none, assume some
				string sl3 = Info.GetString("ProductClass");
				if (sl3.Length > 0) scope_list3 = sl3.Split(',');

				string[] scope_list4 = new string[0]; //if none, assume some
				string sl4 = Info.GetString("ProductType");
				if (sl4.Length > 0) scope_list4 = sl4.Split(',');

				DateTime today_date = DateTime.Today;
				// rec_list is a fixed array, so dropping records inside the loop skips none.
				string[] rec_list = ProductProfile.ListRecord(string.Empty);
				for (int i = rec_list.Length, x = 0; x < i; x++)
				{
					bool keep = false;

					if (
						ListTest(scope_list1, ProductProfile.GetString(rec_list[x] + ".Company")) &&
						ListTest(scope_list2, ProductProfile.GetString(rec_list[x] + ".Index")) &&
						ListTest(scope_list3, ProductProfile.GetString(rec_list[x] + ".Class")) &&
						ListTest(scope_list4, ProductProfile.GetString(rec_list[x] + ".Type"))
						)
					{
						keep = true;

						//Date on and date off.
						object date_on = ProductProfile.GetData(rec_list[x] + ".DateOn");
						object date_off = ProductProfile.GetData(rec_list[x] + ".DateOff");
						// A record needs DateOn and today >= DateOn. DateOff is optional and
						// exclusive: a record whose DateOff is today is dropped.
						if (date_on is DateTime && today_date >= (DateTime)date_on)
						{
							if (date_off is DateTime && today_date >= (DateTime)date_off) keep = false;
						}
						else keep = false;

						//State code
						if (ProductProfile.GetInt32(rec_list[x] + ".State()." + state_code) == 0) keep = false;

						//Age
						int age;
						// Mode 1 uses age last birthday; any other mode uses age nearest. Both
						// limits are inclusive, so with IssueMin 18 and IssueMax 65, ages 18 and
						// 65 are kept.
						if (ProductProfile.GetInt32(rec_list[x] + ".Age().Mode") == 1) age = age_last;
						else age = age_nearest;
						if (age < ProductProfile.GetInt32(rec_list[x] + ".Age().IssueMin") || age > ProductProfile.GetInt32(rec_list[x] + ".Age().IssueMax")) keep = false;
					}

					//Drop.
					if (keep == false) ProductProfile.DropRecord(rec_list[x]);
				}
			}

			return ProductProfile;
		}

		//==========
		//PRIVATE
		//==========

		private bool ListTest(string[] list, string test)
		{
			bool found = false;

			int iEnd = list.Length;
			if (iEnd > 0)
			{
				for (int i = 0; i < iEnd; i++)
				{
					if (String.Compare(test, list[i], true) == 0)
					{
						found = true;
						break;
					}
				}
			}
			else found = true;

			return found;
		}
	}
}
