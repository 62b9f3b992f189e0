/*
 * Holds proxy host, port and optional credentials, all off or empty by default, and creates a
 * Manager without passing these settings.
 */
namespace Library
{
	public class ProxySetup
	{
		public bool UseProxy;
		public string ProxyHost;
		public int    ProxyPort;

		public bool UseCredential;
		public string CredUser;
		public string CredPassword;
		
		public ProxySetup ()
		{
			UseProxy = false;
			ProxyHost= string.Empty;
			ProxyPort = 0;
			
			UseCredential = false;
			CredUser = string.Empty;
			CredPassword = string.Empty;
		}
		
		/// <summary>
		/// Each call builds and returns a new Manager instance.
		/// </summary>
		public Manager GetManager()
		{
			Manager man = new Manager();
			return man;
		}
	}
}
