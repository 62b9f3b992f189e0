namespace LaunchCritical
{
	using System.Windows.Forms;

	/// <summary>
	/// FormCritical's two actions, carried out by the launcher (FormMain.DoReport and
	/// FormMain.DoUpdate): send the error report to the service, and look for an update.
	/// </summary>
	public delegate void CallbackDoReport(Form parent_form,Library.ProxyParamMachine p_machine,Library.ProxyParamUser p_user,
		string service_url,int service_timeout,string service_gate,string service_key,
		string the_program,string the_update,string description,string the_user);

	public delegate void CallbackDoUpdate(Form parent_form,Library.ProxyParamMachine p_machine,Library.ProxyParamUser p_user,
		string service_url,int service_timeout,string service_gate,string service_key,
		string update_group,string update_build,string the_guid);
}
