using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Library;

namespace PresentPack
{
	/// <summary>
	/// Writes each presentation source res/Present/[folder/]NAME.xml into the output folder as
	/// [folder/]NAME.NETPresent, built from the program's own show classes (PreShow, PreSlide,
	/// PreFrame*) and written by PreShow.FileOut, the writer the program's designer used.
	///
	/// A source is one Show element holding Slide elements, each holding frame elements named by
	/// frame type (Mat, Line, Text, Check, Radio, Edit, Number, List, Hyperlink). Every attribute
	/// sets the public field or property of that name (case ignored): numbers, true/false, colours
	/// as #RRGGBB or a colour name, Area as "x,y,width,height" in thousandths of the slide. An
	/// element's text is the frame's Text: each line is trimmed, and lines are joined as the
	/// paragraphs the frames lay out (one option per paragraph for a radio button or a list).
	/// Style elements at the top of the Show name attribute sets that a frame takes with
	/// Style="name" before its own attributes.
	/// </summary>
	public class PresentPack
	{
		// The frames of the show being read whose text does not fit (CheckFit).
		private static ArrayList misfits = new ArrayList();

		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: PresentPack SOURCE-FOLDER OUTPUT-FOLDER");
				return 2;
			}
			string source = Path.GetFullPath(args[0]);
			string output = Path.GetFullPath(args[1]);
			if (!Directory.Exists(source))
			{
				Console.Error.WriteLine("PresentPack: no folder " + source);
				return 1;
			}
			string[] files = Directory.GetFiles(source, "*.xml", SearchOption.AllDirectories);
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				string name = file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar);
				string target = Path.Combine(output, Path.ChangeExtension(name, ".NETPresent"));
				try
				{
					misfits.Clear();
					PreShow show = Read(file);
					// Text that does not fit is cut on the screen but breaks nothing: it is told,
					// and the show is written all the same (widths depend on the fonts at hand).
					foreach (string misfit in misfits)
					{
						Console.WriteLine("PresentPack: warning: " + name + ": " + misfit);
					}
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					show.FileOut(target);
					show.Release();
					Console.WriteLine("PresentPack: " + name + " -> " + target + " (" + show.List.Count + " slides)");
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("PresentPack: " + name + ": " + e.Message);
					return 1;
				}
			}
			return 0;
		}

		public static PreShow Read(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			doc.Load(file);
			XmlElement root = doc.DocumentElement;
			if (root.Name != "Show")
			{
				throw new Exception("the root element must be Show");
			}

			PreShow show = new PreShow();
			Hashtable styles = new Hashtable();
			Apply(show, root);

			foreach (XmlNode n in root.ChildNodes)
			{
				XmlElement e = n as XmlElement;
				if (e == null)
				{
					continue;
				}
				if (e.Name == "Style")
				{
					styles[e.GetAttribute("Name")] = e;
					continue;
				}
				if (e.Name != "Slide")
				{
					throw new Exception("unexpected element " + e.Name + " in Show");
				}

				PreSlide slide = new PreSlide();
				slide.Parent = show;
				Apply(slide, e);
				show.List.Add(slide);

				foreach (XmlNode m in e.ChildNodes)
				{
					XmlElement f = m as XmlElement;
					if (f != null)
					{
						slide.List.Add(MakeFrame(slide, f, styles));
					}
				}
			}
			return show;
		}

		private static PreFrame MakeFrame(PreSlide slide, XmlElement e, Hashtable styles)
		{
			PreFrame frame;
			switch (e.Name)
			{
				case "Mat": frame = new PreFrameMat(); break;
				case "Line": frame = new PreFrameLine(); break;
				case "Text": frame = new PreFrameText(); break;
				case "Check": frame = new PreFrameCheck(); break;
				case "Radio": frame = new PreFrameRadio(); break;
				case "Edit": frame = new PreFrameEdit(); break;
				case "Number": frame = new PreFrameNumber(); break;
				case "List": frame = new PreFrameList(); break;
				case "Hyperlink": frame = new PreFrameLink(); break;
				default: throw new Exception("unknown frame type " + e.Name);
			}
			// The frames lay out their text against the show's aspect through Parent, so it is set
			// before any field.
			frame.Parent = slide;

			if (e.HasAttribute("Style"))
			{
				XmlElement style = (XmlElement)styles[e.GetAttribute("Style")];
				if (style == null)
				{
					throw new Exception("unknown style " + e.GetAttribute("Style"));
				}
				Apply(frame, style);
			}
			Apply(frame, e);

			string text = TextOf(e);
			if (text.Length > 0)
			{
				Set(frame, "Text", text);
			}
			// The area goes last: setting it lays the text out once more with every field in place.
			frame.Area = frame.Area;
			CheckFit(frame, text);
			return frame;
		}

		/// <summary>
		/// The frames drop what does not fit their area (lines past the bottom, and past the right
		/// edge where they do not wrap), so a source whose text is cut is told here rather than
		/// found on the screen. The {name} references count as they are written.
		/// </summary>
		private static void CheckFit(PreFrame frame, string text)
		{
			FieldInfo f = frame.GetType().GetField("my_line", BindingFlags.NonPublic | BindingFlags.Instance);
			if (f == null || text.Length == 0)
			{
				return;
			}
			int laid = 0;
			foreach (object line in (ArrayList)f.GetValue(frame))
			{
				string t = (string)line.GetType().GetField("the_text").GetValue(line);
				laid += Words(t);
			}
			if (laid < Words(text))
			{
				misfits.Add(frame.Type + " frame on slide " + frame.Parent.Name + " at " + frame.Area.ToString() + " is too small for its text \"" + text.Replace("\r", " / ") + "\"");
			}
		}

		private static int Words(string t)
		{
			return t.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length;
		}

		/// <summary>
		/// The element's text as paragraphs: each line trimmed, the blank lines at the start and at
		/// the end dropped, the rest joined by carriage returns (the frames' paragraph mark).
		/// </summary>
		private static string TextOf(XmlElement e)
		{
			string[] lines = e.InnerText.Replace("\r\n", "\n").Split('\n');
			int first = 0;
			int last = lines.Length - 1;
			while (first <= last && lines[first].Trim().Length == 0)
			{
				first++;
			}
			while (last >= first && lines[last].Trim().Length == 0)
			{
				last--;
			}
			string text = String.Empty;
			for (int i = first; i <= last; i++)
			{
				if (i > first)
				{
					text += "\r";
				}
				text += lines[i].Trim();
			}
			return text;
		}

		private static void Apply(object target, XmlElement e)
		{
			foreach (XmlAttribute a in e.Attributes)
			{
				if (a.Name == "Style" || (e.Name == "Style" && a.Name == "Name"))
				{
					continue;
				}
				Set(target, a.Name, a.Value);
			}
		}

		private static void Set(object target, string name, string value)
		{
			Type type = target.GetType();
			BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
			FieldInfo field = type.GetField(name, flags);
			if (field != null)
			{
				field.SetValue(target, Convert(value, field.FieldType, name));
				return;
			}
			PropertyInfo property = null;
			// Frames hide some base members with "new", so the most derived one is taken.
			foreach (PropertyInfo p in type.GetProperties(flags))
			{
				if (String.Compare(p.Name, name, true) == 0 && p.CanWrite)
				{
					if (property == null || p.DeclaringType.IsSubclassOf(property.DeclaringType))
					{
						property = p;
					}
				}
			}
			if (property == null)
			{
				throw new Exception(type.Name + " has no field or property " + name);
			}
			property.SetValue(target, Convert(value, property.PropertyType, name), null);
		}

		private static object Convert(string value, Type type, string name)
		{
			CultureInfo c = CultureInfo.InvariantCulture;
			if (type == typeof(string))
			{
				return value;
			}
			if (type == typeof(int))
			{
				return Int32.Parse(value, c);
			}
			if (type == typeof(long))
			{
				return Int64.Parse(value, c);
			}
			if (type == typeof(bool))
			{
				return Boolean.Parse(value);
			}
			if (type == typeof(decimal))
			{
				return Decimal.Parse(value, c);
			}
			if (type == typeof(Color))
			{
				return ColorTranslator.FromHtml(value);
			}
			if (type == typeof(Rectangle))
			{
				string[] p = value.Split(',');
				if (p.Length != 4)
				{
					throw new Exception(name + " must be \"x,y,width,height\"");
				}
				return new Rectangle(Int32.Parse(p[0].Trim(), c), Int32.Parse(p[1].Trim(), c), Int32.Parse(p[2].Trim(), c), Int32.Parse(p[3].Trim(), c));
			}
			throw new Exception(name + " has a type the sources cannot set (" + type.Name + ")");
		}
	}
}
