namespace Library
{
	/// <summary>
	/// Integrated product item
	/// </summary>
	public class IntProdItem
	{
		//NETIntegrate info.
		public string assembly_dir;
		public string assembly_name;
		public string service_gate;
		public string update_build;
		public string resource_name;
		public string about;

		//Product info.
		public string name_company;
		/// <summary>
		/// name_company and name_system group items in FormIntProd. Identical names land under the
		/// same tree node.
		/// </summary>
		public string name_system;
		public string name_product;
		/// <summary>
		/// Kept as one delimited string and not split here.
		/// </summary>
		public string product_index;

		/// <summary>
		/// Constructor
		/// </summary>
		public IntProdItem()
		{
			// Every field starts empty rather than null. The other constructor stores its
			// arguments as given, null included.
			assembly_dir = string.Empty;
			assembly_name = string.Empty;
			service_gate = string.Empty;
			update_build = string.Empty;
			resource_name = string.Empty;
			about = string.Empty;
			name_company = string.Empty;
			name_system = string.Empty;
			name_product = string.Empty;
			product_index = string.Empty;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="assembly_dir">Assembly file directory</param>
		/// <param name="assembly_name">Assembly file name</param>
		/// <param name="service_gate">Service gate</param>
		/// <param name="update_build">Update service build number</param>
		/// <param name="resource_name">Resource name</param>
		/// <param name="about">About</param>
		/// <param name="name_company">Product name - company</param>
		/// <param name="name_system">Product name - system</param>
		/// <param name="name_product">Product name - product</param>
		/// <param name="product_index">Product index (list, delimited)</param>
		public IntProdItem(string assembly_dir, string assembly_name, string service_gate, string update_build, string resource_name, string about, string name_company, string name_system, string name_product, string product_index)
		{
			this.assembly_dir = assembly_dir;
			this.assembly_name = assembly_name;
			this.service_gate = service_gate;
			this.update_build = update_build;
			this.resource_name = resource_name;
			this.about = about;
			this.name_company = name_company;
			this.name_system = name_system;
			this.name_product = name_product;
			this.product_index = product_index;
		}
	}
}
