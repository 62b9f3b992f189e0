/*
 * Holds three parameter sets and turns them into a configured service manager. Machine and user
 * parameters are read when the object is built, and build parameters are created without a Read
 * call. FormUser and FormBuild show a modal dialog filled with the current values and copy the
 * edits back only when it returns OK. GetManager creates a ManagerSoap, lets the machine
 * parameters and then the user parameters configure it, and wraps it in a ManagerObj together with
 * the popup setting.
 */
using System.Windows.Forms;

namespace Library
{
	// ===================================================
	// CLASS FOR PROXY ROUTINES SETUP
	// ===================================================

	public class ProxySetup
	{
		public ProxyParamMachine ParamMachine;
		public ProxyParamUser ParamUser;
		public ProxyParamBuild ParamBuild;

		// ===========================================
		// CREATOR
		// ===========================================

		public ProxySetup()
		{
			ParamMachine = new ProxyParamMachine();
			ParamMachine.Read();

			ParamUser = new ProxyParamUser();
			ParamUser.Read();

			ParamBuild = new ProxyParamBuild();
		}

		// ===============================================
		// SETUP DIALOG
		// ===============================================

		public DialogResult FormMachine(Form form_parent,float grow_rate)
		{
			// Returns Cancel without showing a dialog, so machine parameters are not edited here.
			return DialogResult.Cancel;
		}

		// ===========================================

		public DialogResult FormUser(Form form_parent,float grow_rate)
		{
			// Create

			FormSetupUser form_setup_user = new FormSetupUser(grow_rate);

			// Setup

			form_setup_user.UseProxy = ParamUser.UseProxy;
			form_setup_user.ProxyHost = ParamUser.ProxyHost;
			form_setup_user.ProxyPort = ParamUser.ProxyPort;
			form_setup_user.UseCredential = ParamUser.UseCredential;
			form_setup_user.CredUser = ParamUser.CredUser;
			form_setup_user.CredPass = ParamUser.CredPass;
			form_setup_user.UseDomain = ParamUser.UseDomain;
			form_setup_user.DomainName = ParamUser.DomainName;

			// Display

			DialogResult Result = form_setup_user.ShowDialog(form_parent);

			// Read

			if ( Result==DialogResult.OK )
			{
				// Values are copied back only on OK, so any other result leaves ParamUser as it
				// was.
				ParamUser.UseProxy = form_setup_user.UseProxy;
				ParamUser.ProxyHost = form_setup_user.ProxyHost;
				ParamUser.ProxyPort = form_setup_user.ProxyPort;
				ParamUser.UseCredential = form_setup_user.UseCredential;
				ParamUser.CredUser = form_setup_user.CredUser;
				ParamUser.CredPass = form_setup_user.CredPass;
				ParamUser.UseDomain = form_setup_user.UseDomain;
				ParamUser.DomainName = form_setup_user.DomainName;
			}

			return Result;
		}

		// ===========================================

		public DialogResult FormBuild(Form form_parent,float grow_rate)
		{
			// Create

			FormSetupBuild form_setup_build = new FormSetupBuild(grow_rate);

			// Setup

			form_setup_build.UsePopup = ParamBuild.UsePopup;

			// Display

			DialogResult Result = form_setup_build.ShowDialog(form_parent);

			// Read

			if ( Result==DialogResult.OK )
			{
				// Only UsePopup is edited, and GetManager passes it to each new ManagerObj.
				ParamBuild.UsePopup = form_setup_build.UsePopup;
			}

			return Result;
		}

		// ===================================================
		// MANAGER OBJECT READ
		// ===================================================

		public ManagerObj GetManager()
		{
			// Create web service access

			ManagerSoap service = new ManagerSoap();
			ParamMachine.Setup(service);
			// User settings are applied after machine settings, so where both set the same service
			// property, the user value is the one that stays.
			ParamUser.Setup(service);

			// Create manager

			ManagerObj manager_service = new ManagerObj(service,ParamBuild.UsePopup);

			return manager_service;
		}
		
	} // Class

} // Namespace
