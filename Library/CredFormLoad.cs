/*
 * Loads a credential form from a separate assembly at run time and shows it. Invoke builds the
 * file and type names from a directory and a name, and checks that the type derives directly from
 * CredForm. It then sets the form's public fields by reflection and calls its DoForm. Every
 * failure becomes one message that is thrown as a single exception, so a caller gets either a
 * dialog result or an exception. CredForm is the base class these loaded forms extend.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Library;

namespace Library
{
public class CredFormLoad
{
	public CredFormLoad()
	{
	}

	public static DialogResult Invoke(string a_dir, string a_name, Form the_parent, CredFormMode the_mode, CredRecord record, int trial, InitFile init_parent, ProxySetup proxy_setup, StateList the_states)
	{
		// Overload without a callback; the form's DoAction keeps whatever value the form itself
		// gives it.
		return Invoke(a_dir, a_name, the_parent, the_mode, record, trial, init_parent, proxy_setup, the_states, null);
	}

	public static DialogResult Invoke(string a_dir, string a_name, Form the_parent, CredFormMode the_mode, CredRecord record, int trial, InitFile init_parent, ProxySetup proxy_setup, StateList the_states, CallbackCredFormAction f_action)
	{
		DialogResult	dr;
		string			tmp1;
		string			tmp2;
		string			tmp3;

		dr   = DialogResult.Abort;
		tmp1 = System.String.Empty;
		// With a_name "Foo" the file is a_dir + "Foo.DLL" and the type sought is "Foo.Foo", so the
		// class must sit in a namespace of the same name. a_dir is joined as is, so it must end
		// with a separator.
		tmp2 = a_dir + a_name + ".DLL";
		tmp3 = a_name + "." + a_name;
		// ====================================================================
		try
		{
			System.Reflection.Assembly	asm;
			Type	tp;

			asm = Assembly.LoadFrom(tmp2);
			tp  = asm.GetType(tmp3);
			if (tp == null)
			{
				tmp1 = "Cannot find class \"" + a_name + "\" in file \"" + tmp2 + "\"";
			}
			else
			{
				// Only the immediate base type is compared, so a class that derives from CredForm
				// through another subclass is rejected here.
				if (tp.BaseType.FullName == "Library.CredForm")
				{
					System.Reflection.FieldInfo fi_VNum, fi_Comment;
					System.Reflection.FieldInfo fi_RPath, fi_DoAction;
					System.Reflection.MethodInfo mi_DoForm;

					fi_VNum   = tp.GetField("VNum");
					fi_Comment= tp.GetField("Comment");
					fi_RPath  = tp.GetField("RPath");
					fi_DoAction=tp.GetField("DoAction");
					mi_DoForm = tp.GetMethod("DoForm");
					// ========================================================
					try
					{
						System.Object	ev;

						ev = Activator.CreateInstance(tp);
						fi_RPath.SetValue(ev, a_dir);
						// RPath always receives the plug-in directory, but DoAction is overwritten
						// only when a callback is given.
						if (f_action != null)
						{
							fi_DoAction.SetValue(ev, f_action);
						}
						try
						{
							// If DoForm throws, dr stays Abort and a message naming the form's
							// Comment and VNum is recorded, so the method still throws. The form
							// is closed in either case.
							dr = (DialogResult) mi_DoForm.Invoke(ev, new Object[] {the_parent, the_mode, record, trial, init_parent, proxy_setup, the_states});
						}
						catch (System.Exception e1)
						{
							tmp1 = "Error in class \"" + a_name + "\" (" + fi_Comment.GetValue(ev).ToString() + " Version " + fi_VNum.GetValue(ev).ToString() + ") {" + e1.GetBaseException().Message + "}";
						}
						finally
						{
							((Form) ev).Close();
						}
					}
					catch (System.Exception e2)
					{
						tmp1 = "Cannot make class \"" + a_name + "\" {" + e2.GetBaseException().Message + "}";
					}
				}
				else
				{
					tmp1 = "Class \"" + a_name + "\" was not derived from Library.CredForm";
				}
			}
		}
		catch (System.Exception e3)
		{
			tmp1 = "Cannot load file \"" + tmp2 + "\" {" + e3.GetBaseException().Message + "}";
		}
		// ====================================================================
		if (tmp1.Length > 0)
		{
			// Any non-empty message means some step failed. It is raised here, after the form has
			// been closed.
			throw new System.Exception("CredFormLoad.Invoke - " + tmp1);
		}
		return dr;
	}

};

// ============================================================================

public class CredForm : Form
{
	/// <summary>
	/// In the shown code VNum and Comment are read only when DoForm throws, to name the form in the
	/// error text.
	/// </summary>
	public string VNum;
	public string Comment;
	public string RPath;
	public CallbackCredFormAction DoAction;

	public CredForm()
	{
		VNum     = System.String.Empty;
		Comment  = System.String.Empty;
		RPath    = System.String.Empty;
		DoAction = null;
	}

	/// <summary>
	/// Forms that do not override DoForm return Abort, which Credential.Register treats as "not OK"
	/// and so skips activation.
	/// </summary>
	public virtual DialogResult DoForm(Form the_parent, CredFormMode the_mode, CredRecord record, int trial, InitFile init_parent, ProxySetup proxy_setup, StateList the_states)
	{
		return DialogResult.Abort;
	}
};

}; // namespace Library
