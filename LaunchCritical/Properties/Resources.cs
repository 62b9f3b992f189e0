namespace LaunchCritical.Properties
{
	using System.Globalization;
	using System.Resources;

	/// <summary>
	/// The launcher's own resources (its icon, "MyIcon"), embedded as
	/// LaunchCritical.Properties.Resources.resources.
	/// </summary>
	internal class Resources
	{
		private static ResourceManager	resourceMan;
		private static CultureInfo		resourceCulture;

		internal Resources()
		{
		}

		internal static ResourceManager ResourceManager
		{
			get
			{
				// Created on first use and reused afterwards; it reads
				// LaunchCritical.Properties.Resources from this assembly.
				if ( resourceMan == null )
				{
					resourceMan = new ResourceManager("LaunchCritical.Properties.Resources",typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		internal static CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		internal static object GetObject(string name)
		{
			// A null Culture makes ResourceManager use the current UI culture.
			return ResourceManager.GetObject(name,resourceCulture);
		}
	}
}
