using System;
using System.Reflection;
using System.Windows.Forms;

namespace Library
{
	/// <summary>
	/// Function for loading form plug-ins.
	/// </summary>
	public class BaseFormLoad
	{
		/// <summary>
		/// Gets information about a base form.
		/// </summary>
		/// <param name="a_dir">Directory from which to operate</param>
		/// <param name="a_name">Name of the form.</param>
		/// <returns>XML description of a form.</returns>
		public static string GetInfoXML(string a_dir, string a_name)
		{
			// Throws whatever GetInfo throws, so a missing or unusable plug-in reaches the caller
			// as an exception rather than as empty markup.
			Packet my_packet = BaseFormLoad.GetInfo(a_dir, a_name);
			return my_packet.MarkupOut(false);
		}

		/// <summary>
		/// Gets information about a base form.
		/// </summary>
		/// <param name="a_dir">Directory from which to operate</param>
		/// <param name="a_name">Name of the form.</param>
		/// <returns>List of parameters.</returns>
		public static Packet GetInfo(string a_dir, string a_name)
		{
			Packet my_packet = new Packet();
			string err_msg  = string.Empty;
			string dll_name = a_name + ".DLL";
			// No separator is added between folder and file name, so a_dir must already end with
			// one; "C:\forms\" with name "Exam" gives "C:\forms\Exam.DLL".
			string dll_path = a_dir + dll_name;
			// The plug-in class must sit in a namespace named after the file, e.g. "Exam.Exam"
			// inside Exam.DLL.
			string dll_class = a_name + "." + a_name;

			// The handler is registered for the whole process while loading, so dependencies of
			// the plug-in can be looked up in the same folder.
			AssemblyResolve asmbly = new AssemblyResolve(a_dir);
			AppDomain.CurrentDomain.AssemblyResolve +=
				new ResolveEventHandler(asmbly.EventHandler);

			// All errors are collected into err_msg instead of returning early, so the resolve
			// handler below is always unhooked before anything is thrown.
			try
			{
				Assembly   my_assembly = AssemblyUtility.Get(dll_path);
				Type       my_type     = my_assembly.GetType(dll_class);
				if(my_type == null)
				{
					err_msg = "Cannot find class \"" + a_name + "\" in file \"" + dll_path + "\"";
				}
				else
				{
					// Only a direct subclass is accepted; a class deriving from BaseForm through
					// an intermediate class fails this name check.
					if(my_type.BaseType.FullName == "Library.BaseForm")
					{
						FieldInfo my_vnum_fi  = my_type.GetField("VNum");
						FieldInfo my_name_fi  = my_type.GetField("Comment");
						FieldInfo my_info_fi  = my_type.GetField("Info");
						try
						{
							// The instance is created only to read its field values and is never
							// shown or closed here.
							object my_inst = Activator.CreateInstance(my_type);
							string my_vnum = (string) my_vnum_fi.GetValue(my_inst);
							string my_name = (string) my_name_fi.GetValue(my_inst);
							Packet my_info = (Packet) my_info_fi.GetValue(my_inst);
							my_packet["VNum"]    = my_vnum;
							my_packet["Comment"] = my_name;
							// Keys in Info that match "VNum" or "Comment" may overwrite the values
							// set just above, depending on how Import treats duplicates.
							my_packet.Import(my_info);
						}
						catch(Exception e)
						{
							err_msg = "Cannot make class \"" + a_name + "\" {" + 
								e.GetBaseException().Message + "}";
						}

					}
					else
					{
						err_msg = "Class \"" + a_name + "\" was not derived from Library.BaseForm";
					}
				}
			}
			catch(Exception e)
			{
				err_msg = "Cannot load file \"" + dll_path + "\" {" + 
					e.GetBaseException().Message + "}";
			}

			// A new delegate over the same target and method compares equal to the one added, so
			// this removes the earlier registration.
			AppDomain.CurrentDomain.AssemblyResolve -=
				new ResolveEventHandler(asmbly.EventHandler);

			// An empty message means success; every failure path above sets a non-empty message.
			if(err_msg.Length > 0)
			{
				Exception e = new Exception("BaseFormLoad.GetInfo - " + err_msg);
				throw(e);
			}

			return my_packet;
		}

		/// <summary>
		/// Invokes a form.
		/// </summary>
		/// <param name="a_dir">Directory from which to operate.</param>
		/// <param name="a_name">Name of the form.</param>
		/// <param name="the_parent">Form calling this one</param>
		/// <param name="store_local">Should data be stored locally?</param>
		/// <returns>Dialog result for the form.</returns>
		public static DialogResult Invoke(string a_dir, string a_name, Form the_parent, bool store_local) 
		{
			// Local storage is the only mode this overload can select; remote storage needs the
			// full overload.
			BaseFormMode my_mode = BaseFormMode.StoreNone;
			if(store_local == true) my_mode = BaseFormMode.StoreLocal;
			Packet describe   = new Packet();
			Packet data_person = new Packet();
			Packet data_in    = new Packet();
			Packet data_out   = new Packet();
			Packet data_print = new Packet();
			Canvas my_canvas  = new Canvas();
			System.Collections.ArrayList my_graphs = new System.Collections.ArrayList();
			// The new packets, canvas and graph list are local, so whatever the form writes into
			// them is dropped after it returns.
			DialogResult res = BaseFormLoad.Invoke(a_dir, a_name, the_parent, my_mode, describe, data_person, data_in, data_out,
				data_print,
				my_canvas, my_graphs, null, null, null, null);
			return res;
		}

		/// <summary>
		/// Invokes a form.
		/// </summary>
		/// <param name="a_dir">Directory from which to operate.</param>
		/// <param name="a_name">Name of the form.</param>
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
		public static DialogResult Invoke(string a_dir, string a_name, Form the_parent, BaseFormMode the_mode,
			Packet data_describe, Packet data_person, Packet data_in, Packet data_out, Packet data_optprint, Canvas my_canvas,
			System.Collections.ArrayList my_graphs,
			InitFile init_parent, ProxySetup proxy_setup, StateList the_states) 
		{
			// Passing null for the callback leaves the form's DoAction at its default.
			return BaseFormLoad.Invoke(a_dir, a_name, the_parent, the_mode, data_describe, data_person, data_in, data_out,
				data_optprint, my_canvas, my_graphs, init_parent, proxy_setup, the_states, null);
		}

		/// <summary>
		/// Invokes a form.
		/// </summary>
		/// <param name="a_dir">Directory from which to operate.</param>
		/// <param name="a_name">Name of the form.</param>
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
		/// <param name="f_action">Callback for core functions.</param>
		/// <returns>Dialog result for the form.</returns>
		public static DialogResult Invoke(string a_dir, string a_name, Form the_parent, BaseFormMode the_mode,
			Packet data_describe, Packet data_person, Packet data_in, Packet data_out, Packet data_optprint, Canvas my_canvas,
			System.Collections.ArrayList my_graphs,
			InitFile init_parent, ProxySetup proxy_setup, StateList the_states, CallbackBaseFormAction f_action) 
		{

			// Abort stays the result only if no error occurs yet DoForm never assigns one, which
			// cannot happen, since success always sets it.
			DialogResult my_result = DialogResult.Abort;
			string err_msg  = string.Empty;
			string dll_name = a_name + ".DLL";
			string dll_path = a_dir + dll_name;
			string dll_class = a_name + "." + a_name;

			AssemblyResolve asmbly = new AssemblyResolve(a_dir);
			AppDomain.CurrentDomain.AssemblyResolve +=
				new ResolveEventHandler(asmbly.EventHandler);

			try
			{
				Assembly   my_assembly = AssemblyUtility.Get(dll_path);
				Type       my_type     = my_assembly.GetType(dll_class);
				if(my_type == null)
				{
					err_msg = "Cannot find class \"" + a_name + "\" in file \"" + dll_path + "\"";
				}
				else
				{
					if(my_type.BaseType.FullName == "Library.BaseForm")
					{
						FieldInfo my_vnum_fi  = my_type.GetField("VNum");
						FieldInfo my_name_fi  = my_type.GetField("Comment");
						// These lookups return null if the plug-in hides the fields; the resulting
						// NullReferenceException is reported as "Cannot make class".
						FieldInfo mypath_fi   = my_type.GetField("RPath");
						FieldInfo my_act_fi   = my_type.GetField("DoAction");
						MethodInfo my_mi      = my_type.GetMethod("DoForm");
						try
						{
							object my_inst = Activator.CreateInstance(my_type);

							// RPath is set before DoForm runs so the form can locate files next to
							// its library.
							mypath_fi.SetValue(my_inst, a_dir);
							if(f_action != null) my_act_fi.SetValue(my_inst, f_action);

							try
							{
								// Order and count must match the DoForm signature exactly;
								// reflection rejects a mismatch with an exception reported as an
								// error in the class.
								object[] args = new object[12] {the_parent, the_mode, 
																	   data_describe, 
																	   data_person, 
																	   data_in, 
																	   data_out, 
																	   data_optprint, 
																	   my_canvas, 
																	   my_graphs, 
																	   init_parent,proxy_setup, the_states
																												};
								// Exceptions thrown inside DoForm arrive wrapped in
								// TargetInvocationException, which is why GetBaseException is used
								// for the message.
								my_result = (DialogResult) my_mi.Invoke(my_inst, args);
							}
							catch(Exception e)
							{
								// Name and version are read again here; if Comment or VNum were
								// set to null, ToString throws inside the catch and this inner
								// message is replaced by the outer "Cannot make class" one.
								err_msg = "Error in class \"" + a_name + "\" (" + 
									my_name_fi.GetValue(my_inst).ToString() + " Version " + 
									my_vnum_fi.GetValue(my_inst).ToString() +
									") {" + e.GetBaseException().Message + "}";
							}
							finally
							{
								((BaseForm) my_inst).Close();
							}

						}
						catch(Exception e)
						{
							err_msg = "Cannot make class \"" + a_name + "\" {" + 
								e.GetBaseException().Message + "}";
						}

					}
					else
					{
						err_msg = "Class \"" + a_name + "\" was not derived from Library.BaseForm";
					}
				}
			}
			catch(Exception e)
			{
				err_msg = "Cannot load file \"" + dll_path + "\" {" + 
					e.GetBaseException().Message + "}";
			}

			AppDomain.CurrentDomain.AssemblyResolve -=
				new ResolveEventHandler(asmbly.EventHandler);

			// Only one message survives, namely the one from the innermost failure that was
			// reached.
			if(err_msg.Length > 0)
			{
				Exception e = new Exception("BaseFormLoad.Invoke - " + err_msg);
				throw(e);
			}

			return my_result;

		}





	}
}
