/*
 * Supports date-based alerts. WarnList holds ordered warning bands that are loaded from and saved
 * to an init file. AlertList keeps alert items sorted by date and maps them to bands through
 * WarnList.FindBand, which picks a level and an icon per row when it builds hint text. It also
 * reads and writes its items as XmlElement trees or as markup strings. AlertOut formats one alert
 * as a notes line, and the Data classes are plain descriptors that ModuleData.DataList turns into
 * table fields.
 */
namespace RaldeVo
{
	using	System;
	using	System.ComponentModel;
	using	System.Collections;
	using	System.Drawing;
	using	System.Drawing.Drawing2D;
	using	System.Windows.Forms;
	using	System.Runtime.InteropServices;
	using  	System.Drawing.Imaging;
	using	System.Text;
	using	System.Xml;

	using	Library;
	
	using   RaldeVo;
	
	public class WarnList 
	{
		/// <summary>
		/// Add keeps items in WarnItem.Compare order, and FindBand returns an index into this list.
		/// </summary>
		public ArrayList	TheList;

		public static	int			BandMin		= 1;
		public static	int			BandMax		= 3;

		/// <summary>
		/// These bounds limit the day counts taken from the init file and offered by DropFillSpan.
		/// </summary>
		public static	int			SpanMin		= 0;
		public static	int			SpanMax		= 90;

		/// <summary>
		/// Defaults builds two bands from DefBand0/DefColor0 and DefBand1/DefColor1; DefColor2
		/// colors a third span read by InitFileGet.
		/// </summary>
		public static	int			DefBand0	= 7;
		public static	int			DefBand1	= 30;
		public static	int			DefBand2	= 90;

		public static	Color		DefColor0	= Color.FromArgb(255,  32,  32);
		public static	Color		DefColor1	= Color.FromArgb(255, 180,  32);
		public static	Color		DefColor2	= Color.FromArgb(255, 255,  32);

		public WarnList() 
		{
			TheList	= new ArrayList();

			Defaults();
		}
		
		/// <summary>
		/// Fills the box with each integer from SpanMin to SpanMax inclusive, 91 entries with the
		/// current values.
		/// </summary>
		public static void DropFillSpan(ComboBox c) 
		{
			c.Items.Clear();

			for (int i=SpanMin; i<=SpanMax; i++) 
			{
				c.Items.Add(i);
			}
		}

		public WarnItem this[int i]
		{
			get 
			{
				return ((WarnItem)TheList[i]);
			}
		}

		public int Count 
		{
			get 
			{
				return (TheList.Count);
			}
		}

		public void Defaults() 
		{
			TheList.Clear();

			TheList.Add(new WarnItem(DefBand0, DefColor0));
			TheList.Add(new WarnItem(DefBand1, DefColor1));
		}
		
		public void Clear() 
		{
			TheList.Clear();
		}
		
		public int Add(WarnItem TheItem) 
		{
			int	n	= TheList.Count;

			int i = 0;
			
			// Stops at the first item that compares greater than the new one. Items that compare
			// equal keep their order, and the new one goes after them. The returned index is where
			// it landed.
			for (; i<n; i++) 
			{
				if (this[i].Compare(TheItem) > 0) 
				{
					break;
				}
			}
			
			TheList.Insert(i, TheItem);
									
			return (i);
		}
		
		public int FindBand(System.DateTime TheDate) 
		{
			// Counts days from today's midnight. TimeSpan.Days truncates toward zero, so a date
			// 3.5 days ahead gives 3 and past dates give negative counts.
			TimeSpan	span	= TheDate - DateTime.Today;

			int			days	= span.Days;
			
			return (FindBand(days));
		}

		public int FindBand(int TheSpan) 
		{
			int	n		= TheList.Count;
			
			int result	= -1;

			// The first match wins, so with overlapping bands the earlier entry is chosen; -1
			// means no band matched.
			for (int i=0; i<n; i++) 
			{
				if (this[i].Hit(TheSpan) == true) 
				{
					result	= i;
					break;
				}
			}
			
			return (result);
		}
		
		public void InitFileGet(InitFile Init) 
		{
			if (Init.Exists("Warn0") == true) 
			{
				Clear();

				int	iSpan0	= Init.GetInt32("Warn0");
			
				// Each span is clamped to SpanMin..SpanMax and raised to at least the previous
				// span, so Warn0=120 and Warn1=30 become 90 and 90. Warn1 is read only when Warn0
				// exists, and Warn2 only when Warn1 exists.
				iSpan0  = Math.Max(SpanMin, Math.Min(SpanMax, iSpan0));

				Add(new WarnItem(iSpan0, DefColor0));
				
				if (Init.Exists("Warn1") == true) 
				{
					int	iSpan1	= Init.GetInt32("Warn1");

					iSpan1  = Math.Max(SpanMin, Math.Min(SpanMax, iSpan1));
					
					if (iSpan1 < iSpan0)
					{
						iSpan1  = iSpan0;
					}

					Add(new WarnItem(iSpan1, DefColor1));

					if (Init.Exists("Warn2") == true) 
					{
						int	iSpan2	= Init.GetInt32("Warn2");
	
						iSpan2  = Math.Max(SpanMin, Math.Min(SpanMax, iSpan2));
						
						if (iSpan2 < iSpan1)
						{
							iSpan2  = iSpan1;
						}
						
						Add(new WarnItem(iSpan2, DefColor2));
					}
				}
			}
			else 
			{
				// With no Warn0 key, the two default bands replace whatever the list held.
				Defaults();
			}
		}
			
		public void InitFileSet(InitFile Init) 
		{
			// Clearing all three keys first leaves no old values behind when the list is shorter;
			// items past the third are not saved.
			Init.TokenClear("Warn0");
			Init.TokenClear("Warn1");
			Init.TokenClear("Warn2");
			
			if (Count > 0)
			{
				Init.TokenSet("Warn0", this[0].TheSpan);
			
				if (TheList.Count > 1)
				{
					Init.TokenSet("Warn1", this[1].TheSpan);
		
					if (TheList.Count > 2)
					{
						Init.TokenSet("Warn2", this[2].TheSpan);
					}
				}
			}
		}
	}

	/// <summary>
	/// One dated alert. Items order by TheDate alone, so Compare returns 0 for equal dates whatever
	/// the tag or message.
	/// </summary>
	public class AlertItem 
	{
		public string		TheTag;

		public DateTime		TheDate;
		public string		TheMessage;

		public AlertItem(string TheTag, System.DateTime TheDate, string TheMessage) 
		{
			this.TheTag		= TheTag;

			this.TheDate	= TheDate;
			this.TheMessage	= TheMessage;
		}

		public static string MarkupRoot
		{
			get
			{
				return ("Item");
			}
		}

		public int Compare(AlertItem that) 
		{
			int	result	= 0;	

			if (TheDate < that.TheDate) 
			{
				result = (-1);		
			}
			else if (TheDate > that.TheDate) 
			{
				result = (+1);		
			}

			return (result);
		}

		public string MarkupOut()
		{
			string	result	= string.Empty;

			result  = "\t<" + MarkupRoot;
			// The date is written in the current culture's default format.
			result += " Date=\"" + MyXMLEscape.Out(TheDate.ToString()) + "\"";
			result += " Tag=\"" + MyXMLEscape.Out(TheTag) + "\"";
			result += " Message=\"" + MyXMLEscape.Out(TheMessage) + "\"";
			result += "/>" + "\r\n";
							
			return (result);
		}
	}

	public class AlertList 
	{
		public ArrayList	TheList;

		public AlertList() 
		{
			TheList	= new ArrayList();
		}

		public static string MarkupRoot
		{
			get
			{
				return ("Alert");
			}
		}

		public AlertItem this[int i]
		{
			get 
			{
				return ((AlertItem)TheList[i]);
			}
		}

		public int Count 
		{
			get 
			{
				return (TheList.Count);
			}
		}

		public void Clear() 
		{
			TheList.Clear();
		}
		
		public int Add(AlertItem TheItem) 
		{
			int	n		= TheList.Count;

			int result	= 0;

			// Inserts before the first item with a later date, so the list stays in ascending date
			// order and same-date alerts keep arrival order.
			for (result=0; result < n; result++) 
			{
				if (this[result].Compare(TheItem) > 0) 
				{
					break;
				}
			}
			
			TheList.Insert(result, TheItem);

			return (result);
		}
		
		public void Import(AlertList TheAlert) 
		{
			// Each item is added by reference through Add, so the merged list stays in date order.
			int	n	= TheAlert.Count;

			for (int i=0; i<n; i++) {
				Add(TheAlert[i]);
			}
		}

		public int Level(WarnList TheWarn) 
		{
			int	result	= (-1);

			int	n	= TheList.Count;

			// When items go in through Add, index 0 holds the earliest date, so the level is the
			// band of the soonest alert; an empty list gives -1.
			if (n > 0) 
			{
				result = TheWarn.FindBand(this[0].TheDate);
			}

			return (result);
		}

		#region	HINT

		public string Hint(WarnList TheWarn, AlertHintFormat TheFormat) 
		{
			string	result	= string.Empty;

			//	Prepare Bitmaps.

			int	scan, n, span;
			
			// Icon size in pixels. One icon is drawn per warning band and reused by every row in
			// that band.
			int	wide	= 12;
			int	high	= 12;

			n		= TheWarn.Count;

			string[] bitmap = new string[n];

		    Bitmap 		TheBitmap;
			BitmapData	TheData;
			Byte[]		TheBytes;
			
			span  = 0;
				
			for (; span<n; span++)
			{
				TheBitmap = new Bitmap(wide, high);

				TheWarn[span].Draw(new Rectangle(0, 0, wide, high), TheBitmap);

				TheData 	= TheBitmap.LockBits(new Rectangle(

					Point.Empty, TheBitmap.Size), 

					ImageLockMode.ReadOnly, 
					PixelFormat.Format32bppArgb
					);
	   		
				// Copies the locked 32bpp ARGB pixels, 12*12*4 = 576 bytes, which are then
				// Base64-encoded for the ImageData token.
				TheBytes	= Pointer.GetByte(TheData.Scan0, (wide * high * 4));

				bitmap[span] = Convert.ToBase64String(TheBytes);

				TheBitmap.UnlockBits(TheData);

				TheBitmap.Dispose();
			}

			//	Measure Strings.

			Bitmap		b	= new Bitmap(1,1);
			// The 1x1 bitmap only supplies a Graphics object for MeasureString.
			Graphics	g	= Graphics.FromImage(b);

			Font		f;

			#region	HEAD CAPTIONS

			// Header and item columns are measured with 12- and 11-pixel fonts; the title line in
			// ff is not measured.
			string		ff	= "~Font,Microsoft Sans Serif,14,true,false,false~";
			string		t0	= "Alert:";
	
			string		ft	= "~Font,Microsoft Sans Serif,12,false,true,false~";
			f = new Font(new FontFamily("Microsoft Sans Serif"), 12.0F, FontStyle.Underline, GraphicsUnit.Pixel);
	
			string		t1	= "Date";
			string		t2	= "Item";
			string		t3	= "Description";

			int	w1, w2, w3;

			// Widths start from the header captions, so no column is narrower than its caption.
			w1 = g.MeasureString(t1, f).ToSize().Width;
			w2 = g.MeasureString(t2, f).ToSize().Width;
			w3 = g.MeasureString(t3, f).ToSize().Width;

			f.Dispose();

			#endregion

			#region	ITEM STRINGS
		
			string		fi			= "~Font,Microsoft Sans Serif,11,false,false,false~";

			f = new Font(new FontFamily("Microsoft Sans Serif"), 11.0F, FontStyle.Regular, GraphicsUnit.Pixel);

			n = TheList.Count;

			for (span = 0; span<n; span++)
			{
				AlertItem	item	= (AlertItem)TheList[span];
	
				scan	= TheWarn.FindBand(item.TheDate);

				// Measuring stops at the first alert that falls in no band. Both output loops stop
				// at the same point, so later alerts are neither measured nor listed.
				if (scan == (-1))
				{
					break;
				}	

				w1 = Math.Max(w1, g.MeasureString(item.TheDate.ToString("MM/dd/yyyy"), f).ToSize().Width);
				w2 = Math.Max(w2, g.MeasureString(item.TheTag, f).ToSize().Width);
				w3 = Math.Max(w3, g.MeasureString(item.TheMessage, f).ToSize().Width);
			}

			f.Dispose();
			
			#endregion

			//	Dispose Graphics.

			g.Dispose();			
			b.Dispose();
			
			//	Produce markup.

			int	x1 = 10;
			// The icon sits at 10 and the date at 26 (icon width plus 4). Each later column starts
			// after the widest entry of the one before plus 10, so w1 = 70 and w2 = 40 give x3 =
			// 106 and x4 = 156.
			int	x2 = 10 + (wide + 4);
			int	x3 = 10 + (wide + 4) + (w1 + 10);
			int	x4 = 10 + (wide + 4) + (w1 + 10) + (w2 + 10);

			// Short leaves out the tag column and puts the message at x3. Long puts the tag at x3
			// and the message at x4. Any other value returns an empty string.
			switch (TheFormat)
			{
				case AlertHintFormat.Short :
					
					//	Header.

					result += ff + t0 + "~CRLF~";
					result += "~YTab,-2~" + ft;
					result += "~XTab," + x2 + "~" + t1;
					result += "~XTab," + x3 + "~" + t3;
					result += "~CRLF~";

					//	Items.

					result += "~YTab,-2~" + fi;

					for (span = 0; span<n; span++)
					{
						AlertItem	item	= (AlertItem)TheList[span];
	
						scan	= TheWarn.FindBand(item.TheDate);

						if (scan == (-1))
						{
							break;
						}	

						// scan is a band index below TheWarn.Count here, so it selects that band's
						// prepared icon.
						result += "~XTab," + x1 + "~" + "~ImageData," + wide + "," + high + "," + bitmap[scan] + "~";
						result += "~XTab," + x2 + "~" + item.TheDate.ToString("MM/dd/yyyy");
						result += "~XTab," + x3 + "~" + item.TheMessage;
						result += "~CRLF~";
					}
					
					break;

				case AlertHintFormat.Long :
					
					//	Header.

					result += ff + t0 + "~CRLF~";
					result += "~YTab,-2~" + ft;
					result += "~XTab," + x2 + "~" + t1;
					result += "~XTab," + x3 + "~" + t2;
					result += "~XTab," + x4 + "~" + t3;
					result += "~CRLF~";

					//	Items.

					result += "~YTab,-2~" + fi;

					for (span = 0; span<n; span++)
					{
						AlertItem	item	= (AlertItem)TheList[span];
	
						scan	= TheWarn.FindBand(item.TheDate);
	
						if (scan == (-1))
						{
							break;
						}	

						result += "~XTab," + x1 + "~" + "~ImageData," + wide + "," + high + "," + bitmap[scan] + "~";
						result += "~XTab," + x2 + "~" + item.TheDate.ToString("MM/dd/yyyy");
						result += "~XTab," + x3 + "~" + item.TheTag;
						result += "~XTab," + x4 + "~" + item.TheMessage;
						result += "~CRLF~";
					}
	
					break;
			}
		
			return (result);
		}
		
		#endregion
		
		//	Serializer.

		public void XmlOut(XmlElement e_root) 
		{
			// Writes one Alert element under e_root with an Item child per alert, dates in the
			// current culture's default format.
			XmlElement	e_alert	= e_root.OwnerDocument.CreateElement(MarkupRoot);

			int	n	= TheList.Count;

			for (int i=0; i<n; i++) 
			{
				AlertItem	item;
				XmlElement	e_item;
				
				item	= (AlertItem)TheList[i];
				
				e_item	= e_alert.OwnerDocument.CreateElement(AlertItem.MarkupRoot);

				e_item.SetAttribute("Date", item.TheDate.ToString());
				e_item.SetAttribute("Tag", item.TheTag);
				e_item.SetAttribute("Message", item.TheMessage);

				e_alert.AppendChild(e_item);
			}
			
			e_root.AppendChild(e_alert);
		}

		public void XmlIn(XmlElement e_root) 
		{
			// Reads Item children of every direct Alert child, matched case-insensitively. Items
			// are added without clearing the list, so repeated calls accumulate items.
			XmlNodeList	list_alert	= e_root.ChildNodes;

			foreach(XmlNode node_alert in list_alert)
			{
				if (node_alert.NodeType == XmlNodeType.Element)
				{
					if (string.Compare(node_alert.Name, MarkupRoot, true) == 0)
					{
						XmlNodeList	list_item = node_alert.ChildNodes;

						foreach(XmlNode node_item in list_item)
						{
							if (node_item.NodeType == XmlNodeType.Element)
							{
								if (string.Compare(node_item.Name, AlertItem.MarkupRoot, true) == 0)
								{
									XmlElement	elem_item;

									elem_item	= (XmlElement)node_item;

									DateTime	the_date	= DateTime.Today;

									if (elem_item.HasAttribute("Date") == true)
									{
										try 
										{
											// A date that fails to parse leaves today's date in
											// place; a missing Tag or Message becomes an empty
											// string.
											the_date	= Convert.ToDateTime(elem_item.GetAttribute("Date"));
										}
										catch
										{
										}
									}
	
									string	the_tag		= string.Empty;

									if (elem_item.HasAttribute("Tag") == true)
									{
										the_tag		= elem_item.GetAttribute("Tag");
									}
	
									string	the_msg		= string.Empty;

									if (elem_item.HasAttribute("Message") == true)
									{
										the_msg		= elem_item.GetAttribute("Message");
									}
	
									Add(new AlertItem(the_tag, the_date, the_msg));
								}
							}
						}
					}
				}
			}
		}

		//	Markup.

		public string MarkupOut() 
		{
			string	result	= string.Empty;

			result += "<" + MarkupRoot + ">" + "\r\n";

			int	n	= TheList.Count;

			for (int i=0; i<n; i++) 
			{
				result += this[i].MarkupOut();
			}

			result += "</" + MarkupRoot + ">" + "\r\n";

			return (result);
		}

		/// <summary>
		/// Parse state passed through the callback: the expected root name and whether its start
		/// tag has been seen.
		/// </summary>
		protected	class	MarkupState 
		{
			public	string	root;
			public	bool	open;

			public MarkupState(string r)
			{
				root	= r;
				open	= false;
			}
		}

		public void MarkupIn(string t)
		{
			// Parsed items are added to the existing list rather than replacing it.
			MyXML	xml	= new MyXML();

			xml.FileText(t);
			xml.Parse(new EventMyXMLItem(MarkupItem), new MarkupState(MarkupRoot));
		}
		
		private void MarkupItem(object user, object item)
		{
			MarkupState	state	= (MarkupState)user;

			// Before the root opens, only a start tag matters: a wrong name throws, and other item
			// kinds are ignored.
			if (state.open == false)
			{
				if (item is MyXMLTagStart)
				{
					MyXMLTagStart	tag	= (MyXMLTagStart)item;
					
					string	name	= tag.name;

					if (string.Compare(name, state.root, true) == 0)
					{
						state.open = true;
					}
					else 
					{
						throw (new Exception("RaldeVo.AlertList - Markup error {Invalid root \"" + name + "\" (expected \"" + state.root + "\")}"));
					}
					
					return;
				}
			}
			else 
			{
				// Inside the root, nested start tags and empty tags not named Item throw. A stop
				// tag closes the root, and a later root start tag would open it again.
				if (item is MyXMLTagStart)
				{
					throw (new Exception("RaldeVo.AlertList - Markup error {Unexpected element}"));
				}

				if (item is MyXMLTagEmpty)
				{
					MyXMLTagEmpty	tag = (MyXMLTagEmpty)item;
				
					string name = tag.name;

					if (string.Compare(name, AlertItem.MarkupRoot, true) == 0)
					{
						DateTime	date_item	= tag.list.Get("Date", 		string.Empty, "DateTime").GetDateTime();
						string		text_tag	= tag.list.Get("Tag",		string.Empty, "String").GetString();
						string		text_msg	= tag.list.Get("Message",	string.Empty, "String").GetString();

						Add(new AlertItem(text_tag, date_item, text_msg));

						return;
					}
					else 
					{
						throw (new Exception("RaldeVo.AlertList - Markup error {Unexpected element}"));
					}
				}

				if (item is MyXMLTagStop)
				{
					state.open = false;

					return;
				}
			}
		}
	}

	public class AlertOut 
	{
		public static string ToNotes(System.DateTime TheDate, string TheMessage)
		{
			string	result	= string.Empty;

			// Two leading line breaks set the alert apart from text before it, and one trailing
			// break ends the line.
			result += "\r\n\r\n";
			result += "ALERT  Date: " + TheDate.ToString("MM/dd/yyyy") + "  Reason: " + TheMessage;
			result += "\r\n";

			return (result);
		}
	}

	/// <summary>
	/// Descriptor that ModuleData.DataList turns into a FieldText, stored as Base64 in markup.
	/// </summary>
	public class DataText 
	{
		public string	Name;

		public DataText(string Name) 
		{
			this.Name	= Name;
		}
	}
	
	public class DataString 
	{
		public string	Name;
		/// <summary>
		/// Passed unchanged to FieldString as its length.
		/// </summary>
		public int	Length;

		public DataString(string Name, int Length) 
		{
			this.Name	= Name;
			this.Length	= Length;
		}
	}

	public class DataInteger 
	{
		public string	Name;
		/// <summary>
		/// Minimum and Maximum go to FieldInteger unchanged.
		/// </summary>
		public long	Minimum;
		public long	Maximum;

		public DataInteger(string Name, long Minimum, long Maximum) 
		{
			this.Name		= Name;
			this.Minimum	= Minimum;
			this.Maximum	= Maximum;
		}
	}
	
	public class DataDecimal 
	{
		public string	Name;
		/// <summary>
		/// Precision, Scale and both bounds go to FieldDecimal unchanged.
		/// </summary>
		public int	Precision, Scale;
		public decimal	Minimum;
		public decimal	Maximum;

		public DataDecimal(string Name, int Precision, int Scale, decimal Minimum, decimal Maximum) 
		{
			this.Name		= Name;
			this.Precision	= Precision;
			this.Scale		= Scale;
			this.Minimum	= Minimum;
			this.Maximum	= Maximum;
		}
	}

	public class DataDateTime 
	{
		/// <summary>
		/// Name-only descriptor, turned into a FieldDateTime.
		/// </summary>
		public string	Name;
	
		public DataDateTime(string Name) 
		{
			this.Name		= Name;
		}
	}

	public class DataBoolean 
	{
		/// <summary>
		/// Name-only descriptor, turned into a FieldBoolean.
		/// </summary>
		public string	Name;
	
		public DataBoolean(string Name) 
		{
			this.Name		= Name;
		}
	}
}
