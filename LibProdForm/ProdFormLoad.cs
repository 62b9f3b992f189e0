/*
 * Loads a form class from a DLL at run time, either to read its version, comment and info packet
 * or to show it and return its dialog result. Each public path builds the file name as directory
 * plus name plus ".DLL" and expects a type named name.name whose direct base class is
 * Library.ProdForm. An assembly-resolve handler rooted at that directory is hooked while the DLL
 * is loaded and unhooked afterward, so the DLL's dependencies can be found beside it. Failures are
 * gathered into one message and thrown only after the handler is removed.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Reflection;

namespace Library
{
	public class ProdFormLoad
	{
		public ProdFormLoad()
		{
		}

		/// <summary>
		/// Reads the form's metadata through GetInfo and returns it as markup; any load failure
		/// comes through as GetInfo's exception.
		/// </summary>
		static public string GetInfoXML(string a_dir, string a_name)
		{
			Packet info = GetInfo(a_dir, a_name);
			return info.MarkupOut(false);
		}
		
		static public Packet GetInfo(string a_dir, string a_name)
		{
			Packet		r_info = new Packet();
			string		r_err = string.Empty;
			// a_dir is joined without a separator, so it must end with one: a_dir "C:\Forms\" and
			// a_name "Quote" give file "C:\Forms\Quote.DLL" and type "Quote.Quote".
			string		f_name = a_dir + a_name + ".DLL";
			string		c_name = a_name + "." + a_name;
			
			// A new delegate on the same resolver and method compares equal, so the removal after
			// the try detaches exactly this handler.
			AssemblyResolve my_resolver = new AssemblyResolve(a_dir);
			AppDomain.CurrentDomain.AssemblyResolve += 
				new ResolveEventHandler(my_resolver.EventHandler);
			
			try
			{
				Assembly my_asm = AssemblyUtility.Get(f_name);
				Type my_type = my_asm.GetType(c_name);
				
				if(my_type == null)
				{
					r_err = "Cannot find class \"" + a_name + "\" in file \"" + f_name + "\"";
				}
				else
				{
					// Only a direct subclass passes; a class deriving from another ProdForm
					// subclass has a different BaseType and is rejected.
					if(my_type.BaseType.FullName == "Library.ProdForm")
					{
						FieldInfo Version_FO = my_type.GetField("VNum");
						FieldInfo Comment_FO = my_type.GetField("Comment");
						FieldInfo Info_FO = my_type.GetField("Info");
						try
						{
							// The form is built only to read the public fields its constructor
							// fills; it is never shown.
							object my_form = Activator.CreateInstance(my_type);
							string my_version = (string)Version_FO.GetValue(my_form);
							string my_comment = (string)Comment_FO.GetValue(my_form);
							Packet my_info = (Packet)Info_FO.GetValue(my_form);
							r_info["VNum"] = my_version;
							r_info["Comment"] = my_comment;
							// VNum and Comment are written first, then the form's own Info packet
							// is imported into the same result.
							r_info.Import(my_info);
						}
						catch(Exception e1)
						{
							// GetBaseException unwraps the reflection wrapper so the message
							// reports the constructor's own failure.
							r_err = "Cannot make class \"" + a_name + "\" {" + e1.GetBaseException().Message + "}";
						}
					}
					else
						r_err = "Class \"" + a_name + "\" was not derived from Library.ProdForm";
				}
			}	
			catch(Exception e2)
			{
				
				r_err = "Cannot load file \"" + f_name + "\" {" + e2.GetBaseException().Message + "}";
			}

			AppDomain.CurrentDomain.AssemblyResolve -= 
				new ResolveEventHandler(my_resolver.EventHandler);
			
			// Throwing here rather than inside the try means the resolver has already been
			// detached on every path.
			if(r_err.Length > 0)
				throw new Exception("ProdFormLoad.GetInfo - " + r_err);
			
			return r_info;
		}
		
		/// <summary>
		/// Standalone entry point: store_local picks StoreLocal over StoreNone, every packet, the
		/// canvas and the graph list start empty, and the init file, proxy, states and callback are
		/// passed as null.
		/// </summary>
		static public DialogResult Invoke(
			string a_dir,
			string a_name,
			Form the_parent,
			bool store_local)
		{
			ProdFormMode a_mode = ProdFormMode.StoreNone;
			if(store_local)
				a_mode = ProdFormMode.StoreLocal;
			Packet DataProduct = new Packet();
			Packet DataDescribe = new Packet();
			Packet DataPerson = new Packet();
			Packet DataIn = new Packet();
			Packet DataOut = new Packet();
			Packet DataOptPrint = new Packet();
			Canvas MyCanvas = new Canvas();
			ArrayList MyGraphs = new ArrayList();
			
			return Invoke(a_dir, a_name, the_parent, a_mode,
				DataProduct, DataDescribe, DataPerson, DataIn, DataOut, DataOptPrint, 
				MyCanvas, MyGraphs, (InitFile)null, (ProxySetup)null, (StateList)null, (CallbackProdFormAction)null);
		}
		
		static public DialogResult Invoke(
			string a_dir,
			string a_name,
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
			// Forwards with no callback, so the form keeps the null DoAction its constructor set.
			return Invoke(a_dir, a_name, the_parent, the_mode, 
				data_product, data_describe, data_person, 
				data_in, data_out, data_optprint,
				my_canvas, my_graphs, init_parent, proxy_setup, 
				the_states, (CallbackProdFormAction)null);
		}
		
		static public DialogResult Invoke(
			string a_dir,
			string a_name,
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
			StateList the_states,
			CallbackProdFormAction f_action)
		{
			DialogResult r_result = DialogResult.Abort;
			string		r_err = string.Empty;
			string		f_name = a_dir + a_name + ".DLL";
			string		c_name = a_name + "." + a_name;
			
			// Make sure we know where to find DLL's referenced in userform DLL
			AssemblyResolve my_resolver = new AssemblyResolve(a_dir);
			AppDomain.CurrentDomain.AssemblyResolve += 
				new ResolveEventHandler(my_resolver.EventHandler);
			
			try
			{
				Assembly my_asm = AssemblyUtility.Get(f_name);
				Type my_type = my_asm.GetType(c_name);
				
				if(my_type == null)
				{
					r_err = "Cannot find class \"" + a_name + "\" in file \"" + f_name + "\"";
				}
				else
				{
					if(my_type.BaseType.FullName == "Library.ProdForm")
					{
						FieldInfo Version_FO = my_type.GetField("VNum");
						FieldInfo Comment_FO = my_type.GetField("Comment");
						FieldInfo RPath_FO = my_type.GetField("RPath");
						FieldInfo Action_FO = my_type.GetField("DoAction");
						MethodInfo DoForm_MO = my_type.GetMethod("DoForm");
						try
						{
							object my_form = Activator.CreateInstance(my_type);
							// RPath gives the form the directory its DLL was loaded from.
							RPath_FO.SetValue(my_form, a_dir);
							if(f_action != null)
							{
								Action_FO.SetValue(my_form, f_action);
							}
							try
							{
								// Start calling getting the ball rolling!!
								object[] args = new object[13]{the_parent,
									the_mode, data_product,
									data_describe, data_person, 
									data_in, data_out, data_optprint,
									my_canvas, my_graphs, init_parent, proxy_setup,
									the_states};
									
								// The array must follow DoForm's thirteen parameters in order; the
								// form is closed in the finally block whether DoForm returns or
								// throws, and the catch reports the form's Comment and VNum with
								// the unwrapped error.
								r_result = (DialogResult)DoForm_MO.Invoke(my_form, args);
							}
							catch(Exception e1)
							{
								r_err = "Error in class \"" + a_name + "\" (" + 
									Comment_FO.GetValue(my_form).ToString() + " Version " + 
									Version_FO.GetValue(my_form).ToString() + ") {" +
									e1.GetBaseException().Message + "}";
							}
							finally
							{
								((ProdForm)my_form).Close();
							}
						}
						catch(Exception e2)
						{
							r_err = "Cannot make class \"" + a_name + "\" {" + 
								e2.GetBaseException().Message + "}";
						}
					}
					else
						r_err = "Class \"" + a_name + "\" was not derived from Library.ProdForm";
				}
			}	
			catch(Exception e3)
			{
				
				r_err = "Cannot load file \"" + f_name + "\" {" + 
					e3.GetBaseException().Message + "}";
		   }

			AppDomain.CurrentDomain.AssemblyResolve -= 
				new ResolveEventHandler(my_resolver.EventHandler);
			
			// Any error throws here, so a returned result is always the one DoForm produced.
			if(r_err.Length > 0)
				throw new Exception("ProdFormLoad.Invoke - " + r_err);
			
			return r_result;
		}
	}
}
