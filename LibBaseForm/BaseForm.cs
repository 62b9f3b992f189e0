using System;
using System.Collections;
using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// Specifies whether the data will be stored locally or on a remote server.
	/// </summary>
	public enum BaseFormMode
	{
		/// <summary>Data will not be stored.</summary>
		StoreNone,
		/// <summary>Data will be stored locally.</summary>
		StoreLocal,
		/// <summary>Data will be stored on a remote server.</summary>
		StoreRemote,

		// The forms name the same three modes by what each does. StoreNone: the launcher's
		// evaluation run, no File menu, the entries kept as defaults on close. StoreLocal: the
		// launcher's run with a case store (New, Open, Save, Backup). StoreRemote: a host program
		// supplies and keeps the data (ModStretch passes Prep) and the form returns it on OK.
		/// <summary>No store: an evaluation run (StoreNone).</summary>
		Evaluate = StoreNone,
		/// <summary>No store: entries are kept as defaults on close (StoreNone).</summary>
		Batch = StoreNone,
		/// <summary>No store: the form pulls its own entries (StoreNone).</summary>
		Input = StoreNone,
		/// <summary>Local store of cases (StoreLocal).</summary>
		New = StoreLocal,
		/// <summary>Local store: unsaved changes are offered for saving on close (StoreLocal).</summary>
		Main = StoreLocal,
		/// <summary>Local store: the form pulls its own entries (StoreLocal).</summary>
		Output = StoreLocal,
		/// <summary>Host-kept data (StoreRemote).</summary>
		Remote = StoreRemote,
		/// <summary>Host-kept data, returned to the host on OK (StoreRemote).</summary>
		Quote = StoreRemote,
		/// <summary>Host-kept data, as the host passes it (StoreRemote).</summary>
		Prep = StoreRemote,
		/// <summary>Host-kept data, filled in by the host (StoreRemote).</summary>
		Initialize = StoreRemote
	};

	/// <summary>
	/// Callback for form modules.
	/// </summary>
	public delegate object CallbackBaseFormAction(string Command);

	/// <summary>
	/// A base class for inheriting other forms.
	/// </summary>
	public class BaseForm : Form
	{
		/// <summary>
		/// Version number of the form.
		/// </summary>
		public string VNum;

		/// <summary>
		/// Comment describing the form.
		/// </summary>
		public string Comment;

		/// <summary>
		/// Packet of information about how form functions.
		/// </summary>
		public Packet Info;

		/// <summary>
		/// Directory from which form was loaded.
		/// </summary>
		public string RPath;

		/// <summary>
		/// Callback for core functions.
		/// </summary>
		public CallbackBaseFormAction DoAction;

		/// <summary>
		/// Creates a new object of type BaseForm.
		/// </summary>
		public BaseForm()
		{
			// Empty strings, not null, so GetInfo and error messages can read these fields from a
			// form that never sets them.
			VNum        = string.Empty;
			Comment     = string.Empty;
			// A fresh empty packet ensures GetInfo's Import always gets an object even if the
			// subclass adds nothing.
			Info        = new Packet();
			RPath       = string.Empty;
			// Null means no callback; the loader assigns one only when the caller supplies it.
			DoAction    = null;
		}

		/// <summary>
		/// Invokes a form.
		/// </summary>
		/// <param name="the_parent">Form calling this one</param>
		/// <param name="the_mode">Storage mode.</param>
		/// <param name="data_describe">Variable/label descriptions for particular init file.</param>
		/// <param name="data_person">Variable/label descriptions for the person.</param>
		/// <param name="data_in">Previously stored input data</param>
		/// <param name="data_out">Previously stored output data</param>
		/// <param name="data_optprint">Miscellaneous packet for printing.</param>
		/// <param name="my_canvas">Canvas.</param>
		/// <param name="my_graphs">List of graphs.</param>
		/// <param name="init_parent">Parent init file.</param>
		/// <param name="proxy_setup">Setup that points to proxy variables.</param>
		/// <param name="the_states">List of states.</param>
		/// <returns>Dialog result for the form.</returns>		
		public virtual DialogResult DoForm(Form the_parent, BaseFormMode the_mode,
			Packet data_describe, Packet data_person, Packet data_in, Packet data_out, Packet data_optprint,
			Canvas my_canvas, ArrayList my_graphs, InitFile init_parent,
			ProxySetup proxy_setup, StateList the_states)
		{
			// Subclasses must override this; the base version shows nothing and reports Abort,
			// which the loader returns as the dialog result.
			return DialogResult.Abort;
		}
	}
}
