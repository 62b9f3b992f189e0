using System.Collections;
using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// Passed to DoForm as the_mode.
	/// </summary>
	public enum ProdFormMode 
	{ 
		StoreNone, StoreLocal, StoreRemote,
		// A calling form (StretchForm's Illustration) supplies the case and gets the output
		// canvas back, as a host does; it has already passed the credential and update gates.
		CanvasInAssemblyOut = StoreRemote
	};
	
	/// <summary>
	/// Set on a form only when the caller supplies one; otherwise it stays null.
	/// </summary>
	public delegate object CallbackProdFormAction(string Command);
	
	public class ProdForm : Form
	{
		/// <summary>
		/// Read by reflection by the loader; a subclass sets these in its constructor so they are
		/// ready before DoForm.
		/// </summary>
		public string VNum;
		public string Comment;
		public Packet Info;
		public string RPath;

		public CallbackProdFormAction DoAction;
		
		public ProdForm() : base()
		{
			// Initialize userform variables
			VNum = string.Empty;
			Comment = string.Empty;
			Info = new Packet();
			RPath = string.Empty;
			DoAction = null;
		}

		/// <summary>
		/// Subclasses override this to show the dialog; the base returns Abort without showing
		/// anything.
		/// </summary>
		public virtual DialogResult DoForm(
			Form the_parent,
			ProdFormMode the_mode,
			Packet data_product,
			Packet data_describe,
			Packet data_person,
			Packet data_in,
			Packet data_out,
			Packet data_optprint,
			Canvas my_canvas,
			ArrayList my_graphs,
			InitFile init_parent,
			ProxySetup proxy_setup,
			StateList the_states)
		{
			return DialogResult.Abort;
		}
		
	}
}
