/*
 * Defines funds and score records that round-trip through XML strings, list wrappers that total
 * them, small bitmap glyphs and a percentage meter for a WinForms UI, plus shared enums and
 * callback signatures. A FundsList or ScoreList parses its root element and hands each matching
 * child element to a new item's MarkupIn; MarkupOut does the reverse, with each item appending its
 * own element under the list's root. The aggregate properties hold no state of their own and
 * recompute from the public ArrayList on every read. GlyphHint attaches to a control's mouse
 * events and drives a timed popup, while GlyphDraw and ScoreUtil return new bitmaps that the
 * caller owns.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Data;
using Library;

namespace RaldeVo
{
	#region class FundsItem
	/// <summary>
	/// One holding with flat figures and two optional cash streams; when a stream is present it
	/// replaces the flat premium or withdrawal in CashOut and CashIn.
	/// </summary>
	public class FundsItem
	{
		/// <summary>
		/// Integer category that FundsList.the_class reports only when every item in the list
		/// agrees on it.
		/// </summary>
		public int		the_class;
		public string	type;
		public int		risk;
		public int		liquidity;
		public string	describe;
		public decimal	rate;
		public decimal	balance;
		public decimal	premium;
		public decimal	withdrawal;
		/// <summary>
		/// Null unless set by the constructor or created by MarkupIn from a StreamOut child; when
		/// non-null, CashOut ignores premium.
		/// </summary>
		public CashStream	stream_out;
		public CashStream	stream_in;
		/// <summary>
		/// Strings start empty rather than null because MarkupOut reads their Length, so a default
		/// item can be written out without error.
		/// </summary>
		public FundsItem ()
		{
			this.the_class				= 0;
			this.type					= String.Empty;
			this.describe				= String.Empty;
			this.risk					= 0;
			this.liquidity				= 0;
			this.rate					= 0;
			this.balance				= 0;
			this.premium				= 0;
			this.withdrawal				= 0;
			this.stream_out				= null;
			this.stream_in				= null;
		}
		public FundsItem (int the_class, string type, string describe, int risk, int liquidity, decimal rate, decimal balance, decimal premium, decimal withdrawal, CashStream stream_out, CashStream stream_in)
		{
			this.the_class				= the_class;
			this.type					= type;
			this.describe				= describe;
			this.risk					= risk;
			this.liquidity				= liquidity;
			this.rate					= rate;
			this.balance				= balance;
			this.premium				= premium;
			this.withdrawal				= withdrawal;
			this.stream_out				= stream_out;
			this.stream_in				= stream_in;
		}
		/// <summary>
		/// Returns the flat premium unless stream_out is set, in which case the stream's value at
		/// index a is scaled by its PerYear. Example: Data[a] = 100 and PerYear = 12 give 1200,
		/// whatever premium holds.
		/// </summary>
		public decimal CashOut (int a)
		{
			decimal n			= this.premium;
			if (this.stream_out != null)
			{
				n				= this.stream_out.Data[a] * this.stream_out.PerYear;
			}
			return n;
		}
		/// <summary>
		/// Mirror of CashOut for money coming in: the flat withdrawal, or stream_in.Data[a] times
		/// stream_in.PerYear when a stream is set.
		/// </summary>
		public decimal CashIn (int a)
		{
			decimal n			= this.withdrawal;
			if (this.stream_in != null)
			{
				n				= this.stream_in.Data[a] * this.stream_in.PerYear;
			}
			return n;
		}
		/// <summary>
		/// Only attributes that are present are read, so absent ones leave the current values; a
		/// new item keeps its zero and empty defaults. A numeric attribute that fails to convert is
		/// swallowed and leaves its field unchanged. Conversions use the current culture.
		/// </summary>
		public void MarkupIn (XmlElement e)
		{
			// GET Class
			if (e.HasAttribute("Class"))
			{
				try 
				{
					this.the_class	= System.Convert.ToInt32(e.GetAttribute("Class"));
				} 
				catch 
				{
				}
			}
			// GET Type
			if (e.HasAttribute("Type"))
			{
				this.type			= e.GetAttribute("Type");;
			}
			// GET Describe
			if (e.HasAttribute("Describe"))
			{
				this.describe		= e.GetAttribute("Describe");;
			}
			// GET Risk
			if (e.HasAttribute("Risk"))
			{
				try 
				{
					this.risk		= System.Convert.ToInt32(e.GetAttribute("Risk"));
				} 
				catch 
				{
				}
			}
			// GET Liquidity
			if (e.HasAttribute("Liquidity"))
			{
				try 
				{
					this.liquidity	= System.Convert.ToInt32(e.GetAttribute("Liquidity"));
				} 
				catch 
				{
				}
			}
			// GET Rate
			if (e.HasAttribute("Rate"))
			{
				try 
				{
					this.rate		= System.Convert.ToDecimal(e.GetAttribute("Rate"));
				} 
				catch 
				{
				}
			}
			// GET Balance
			if (e.HasAttribute("Balance"))
			{
				try 
				{
					this.balance	= System.Convert.ToDecimal(e.GetAttribute("Balance"));
				} 
				catch 
				{
				}
			}
			// GET Premium
			if (e.HasAttribute("Premium"))
			{
				try 
				{
					this.premium	= System.Convert.ToDecimal(e.GetAttribute("Premium"));
				} 
				catch 
				{
				}
			}
			// GET Withdrawal
			if (e.HasAttribute("Withdrawal"))
			{
				try 
				{
					this.withdrawal	= System.Convert.ToDecimal(e.GetAttribute("Withdrawal"));
				} 
				catch 
				{
				}
			}
			// GET StreamOut
			XmlElement e_stream_out = e["StreamOut"];
			if (e_stream_out != null)
			{
				this.stream_out		= new CashStream();
				this.stream_out.XmlIn(e_stream_out);
			}
			// GET StreamIn
			XmlElement e_stream_in = e["StreamIn"];
			if (e_stream_in != null)
			{
				this.stream_in		= new CashStream();
				this.stream_in.XmlIn(e_stream_in);
			}
		}
		/// <summary>
		/// Appends a new FundsItem element to e_root, created from e_root's own document. Class and
		/// Balance are always written; every other figure and string is written only when non-zero
		/// or non-empty. Because MarkupIn defaults omitted attributes to zero or empty, a round
		/// trip still restores the same values.
		/// </summary>
		public void MarkupOut (XmlElement e_root)
		{
			XmlElement e_item = e_root.OwnerDocument.CreateElement("FundsItem");
			// DO Class
			e_item.SetAttribute("Class", this.the_class.ToString());
			// DO Type
			if (this.type.Length > 0)
			{
				e_item.SetAttribute("Type", this.type);
			}
			// DO Describe
			if (this.describe.Length > 0)
			{
				e_item.SetAttribute("Describe", this.describe);
			}
			// DO Risk
			if (this.risk != 0)
			{
				e_item.SetAttribute("Risk", this.risk.ToString());
			}
			// DO Liquidity
			if (this.liquidity != 0)
			{
				e_item.SetAttribute("Liquidity", this.liquidity.ToString());
			}
			// DO Rate
			string t				= String.Empty;
			if (this.rate != 0)
			{
				t					= this.rate.ToString();
				// Ensures the text carries a fractional part: 5 becomes "5.0", while 5.25 is left
				// alone.
				if (t.IndexOf(".") == -1)
				{
					t				+= ".0";
				}
				e_item.SetAttribute("Rate", t);
			}
			// DO Balance
			t						= this.balance.ToString();
			{
				if (t.IndexOf(".") == -1)
				{
					t				+= ".0";
				}
				e_item.SetAttribute("Balance", t);
			}
			// DO Premium
			if (this.premium != 0)
			{
				t					= this.premium.ToString();
				if (t.IndexOf(".") == -1)
				{
					t				+= ".0";
				}
				e_item.SetAttribute("Premium", t);
			}
			// DO Withdrawal
			if (this.withdrawal != 0)
			{
				t					= this.withdrawal.ToString();
				if (t.IndexOf(".") == -1)
				{
					t				+= ".0";
				}
				e_item.SetAttribute("Withdrawal", t);
			}
			// DO StreamOut
			if (this.stream_out != null)
			{
				// The child element names match the ones MarkupIn looks up, so the stream content
				// is left to CashStream.XmlOut and XmlIn.
				XmlElement e_stream_out = e_item.OwnerDocument.CreateElement("StreamOut");
				this.stream_out.XmlOut(e_stream_out);
				e_item.AppendChild(e_stream_out);
			}
			// DO StreamIn
			if (this.stream_in != null)
			{
				XmlElement e_stream_in = e_item.OwnerDocument.CreateElement("StreamIn");
				this.stream_in.XmlOut(e_stream_in);
				e_item.AppendChild(e_stream_in);
			}
			e_root.AppendChild(e_item);
		}
	}
	#endregion

	#region class FundsList
	/// <summary>
	/// Wraps an untyped ArrayList of FundsItem; every accessor casts entries to FundsItem, so
	/// anything else added to the public list fails at the first cast.
	/// </summary>
	public class FundsList 
	{
		public ArrayList list;
		public FundsList()
		{
			this.list 			= new ArrayList();
		}
		/// <summary>
		/// Parses the markup into the new list; empty or malformed text simply yields an empty
		/// list.
		/// </summary>
		public FundsList(string t)
		{
			this.list 			= new ArrayList();
			this.MarkupIn(t);
		}
		/// <summary>
		/// The first item's class when all items share it, -1 as soon as one differs, and 0 for an
		/// empty list. Example: classes 2, 2, 3 give -1; classes 2, 2 give 2.
		/// </summary>
		public int the_class
		{
			get 
			{ 
				int n			= 0;
				for (int c = list.Count, i = 0; i < c; i++)
				{
					FundsItem o	= (FundsItem)list[i];
					// DEFAULT
					if (i == 0)
					{
						n		= o.the_class;
					}
						// DIFFERENCE
					else if (n != o.the_class)
					{
						n		= -1;
						break;
					}
				}
				return n;
			}
		}
		/// <summary>
		/// Joins item types with " / ", e.g. "Bond", "Cash" gives "Bond / Cash". The separator
		/// depends on the text built so far, so a leading empty type is dropped without a
		/// separator: "", "Cash" gives "Cash".
		/// </summary>
		public string type
		{
			get 
			{ 
				string t		= String.Empty;
				for (int c = list.Count, i = 0; i < c; i++)
				{
					FundsItem o	= (FundsItem)list[i];
					if (t.Length > 0)
					{
						t		+= " / ";
					}
					t			+= o.type;
				}
				return t;
			}
		}
		/// <summary>
		/// Plain mean of the item rates rounded to two places, 0 for an empty list. Example: 3.0,
		/// 4.5 and 5.0 sum to 12.5, and 12.5 / 3 rounds to 4.17. Math.Round here rounds midpoints
		/// to even.
		/// </summary>
		public decimal rate
		{
			get 
			{ 
				decimal n		= 0;
				int c			= list.Count;
				if (c > 0)
				{
					for (int i = 0; i < c; i++)
					{
						FundsItem o	= (FundsItem)list[i];
						n		+= o.rate;
					}
					// RATE AVERAGE
					n			= System.Math.Round(n / c, 2);
				}
				return n;
			}
		}
		/// <summary>
		/// Smallest item rate, seeded from the first item so negative rates are handled; 0 for an
		/// empty list.
		/// </summary>
		public decimal rate_min
		{
			get 
			{ 
				decimal n		= 0;
				for (int c = list.Count, i = 0; i < c; i++)
				{
					FundsItem o	= (FundsItem)list[i];
					// DEFAULT
					if (i == 0)
					{
						n		= o.rate;
					}
						// MINIMUM
					else if (n > o.rate)
					{
						n		= o.rate;
					}
				}
				return n;
			}
		}
		/// <summary>
		/// Largest item rate, seeded the same way as rate_min; 0 for an empty list.
		/// </summary>
		public decimal rate_max
		{
			get 
			{ 
				decimal n		= 0;
				for (int c = list.Count, i = 0; i < c; i++)
				{
					FundsItem o	= (FundsItem)list[i];
					// DEFAULT
					if (i == 0)
					{
						n		= o.rate;
					}
						// MAXIMUM
					else if (n < o.rate)
					{
						n		= o.rate;
					}
				}
				return n;
			}
		}
		/// <summary>
		/// Sum of item balances; the premium and withdrawal totals below follow the same pattern.
		/// </summary>
		public decimal balance
		{
			get 
			{ 
				decimal n		= 0;
				for (int c = list.Count, i = 0; i < c; i++)
				{
					FundsItem o	= (FundsItem)list[i];
					n			+= o.balance;
				}
				return n;
			}
		}
		public decimal premium
		{
			get 
			{ 
				decimal n		= 0;
				for (int c = list.Count, i = 0; i < c; i++)
				{
					FundsItem o	= (FundsItem)list[i];
					n			+= o.premium;
				}
				return n;
			}
		}
		public decimal withdrawal
		{
			get 
			{ 
				decimal n		= 0;
				for (int c = list.Count, i = 0; i < c; i++)
				{
					FundsItem o	= (FundsItem)list[i];
					n			+= o.withdrawal;
				}
				return n;
			}
		}
		/// <summary>
		/// Builds a fresh Packet on each read: list-wide figures under plain keys, then per-item
		/// values under the two-argument indexer with the item's position. Each aggregate property
		/// walks the list again, so one read iterates it several times.
		/// </summary>
		public Packet Data
		{
			get 
			{ 
				Packet w		= new Packet();
				w["FundsListClass"]		= this.the_class;
				w["FundsListType"]		= this.type;
				w["FundsListRate"]		= this.rate;
				w["FundsListRateMin"]	= this.rate_min;
				w["FundsListRateMax"]	= this.rate_max;
				w["FundsListBalance"]	= this.balance;
				w["FundsListPremium"]	= this.premium;
				w["FundsListWithdrawal"]= this.withdrawal;
				w["FundsListCount"]		= this.Count;
				for (int c = list.Count, i = 0; i < c; i++)
				{
					FundsItem o	= (FundsItem)list[i];
					w["FundsItemClass", i] = o.the_class;
					w["FundsItemType", i] = o.type;
					w["FundsItemDescription", i] = o.describe;
					w["FundsItemRate", i] = o.rate;
					w["FundsItemBalance", i] = o.balance;
					w["FundsItemPremium", i] = o.premium;
					w["FundsItemWithdrawal", i] = o.withdrawal;
				}
				return w;
			}
		}
		public int Count
		{
			get {return this.list.Count;}
		}
		public FundsItem this[int i]
		{get {return (FundsItem)list[i];}}
		public void Clear()
		{
			this.list.Clear();
		}
		/// <summary>
		/// Totals every item's CashOut for the same index a, so flat premiums and stream values are
		/// added together.
		/// </summary>
		public decimal CashOut (int a)
		{
			decimal n			= 0;
			for (int c = list.Count, i = 0; i < c; i++)
			{
				FundsItem o	= (FundsItem)list[i];
				n				+= o.CashOut(a);
			}
			return n;
		}
		public decimal CashIn (int a)
		{
			decimal n			= 0;
			for (int c = list.Count, i = 0; i < c; i++)
			{
				FundsItem o	= (FundsItem)list[i];
				n				+= o.CashIn(a);
			}
			return n;
		}
		/// <summary>
		/// Empty text is skipped and any parse failure is swallowed. Existing items are never
		/// cleared, so repeated calls append rather than replace.
		/// </summary>
		public void MarkupIn (string t)
		{
			if (t.Length > 0)
			{
				try 
				{
					XmlDocument d		= new XmlDocument();
					d.LoadXml(t);
					MarkupIn(d);
				}
				catch 
				{
				}
			}
		}
		/// <summary>
		/// The root must be named FundsList, compared case-insensitively, or nothing is read. Only
		/// direct element children named FundsItem, in any case, become items, added in document
		/// order.
		/// </summary>
		public void MarkupIn (XmlDocument d)
		{
			XmlElement e_root = d.DocumentElement;
			if (e_root != null)
			{
				if (String.Compare(e_root.Name, "FundsList", true) == 0)
				{
					for (int i = 0; i < e_root.ChildNodes.Count; i++)
					{
						if (e_root.ChildNodes[i].NodeType == XmlNodeType.Element)
						{
							if (String.Compare(e_root.ChildNodes[i].Name, "FundsItem", true) == 0)
							{
								XmlElement e_item = (XmlElement)e_root.ChildNodes[i];
								FundsItem o			= new FundsItem();
								o.MarkupIn(e_item);
								this.list.Add(o);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Serializes items in list order under a FundsList root and returns the element text
		/// without an XML declaration; an empty list gives "&lt;FundsList /&gt;".
		/// </summary>
		public string MarkupOut ()
		{
			string t						= String.Empty;
			XmlDocument d					= new XmlDocument();
			XmlElement e_root				= d.CreateElement("FundsList");
			for (int c = list.Count, i = 0; i < c; i++)
			{
				FundsItem o				= (FundsItem)list[i];
				o.MarkupOut(e_root);
			}
			d.AppendChild(e_root);
			t								= d.OuterXml;
			return t;
		}
	}
	#endregion

	#region ENUM ModuleAction
	public enum UIAction 
	{
		Menu,
		Add,
		Edit,
		Delete,
		Undelete,
		Cut,
		Paste,
		Log
	} 
	#endregion

	#region Glyph Draw

	#region class GlyphDraw
	/// <summary>
	/// Each method makes a new bitmap of scale times the given size and draws its shape inside the
	/// largest centered square; the caller owns the returned bitmap.
	/// </summary>
	public class GlyphDraw
	{
		public static Bitmap Menu(float scale, int x, int y)
		{
			// MAKE BITMAP
			int w					= (int)(scale * x);
			int h					= (int)(scale * y);
			Bitmap m				= new Bitmap(w, h);

			//MAKE GRAHPICS CONTEXT
			Graphics g				= Graphics.FromImage(m);
			g.SmoothingMode			= SmoothingMode.AntiAlias;
			g.InterpolationMode		= InterpolationMode.HighQualityBicubic;

			// Centers a square of side min(w, h). Example: w = 30 and h = 20 give z2 = 20, x2 = 5,
			// y2 = 0.
			int z2 					= Math.Min(w, h);
			int x2					= (w - z2) / 2;
			int y2					= (h - z2) / 2;

			// MENU
			GraphicsPath p2			= new GraphicsPath();
			// A filled triangle with points at (2/7, 1/8), (5/7, 1/2) and (2/7, 7/8) of the
			// square, pointing right.
			p2.StartFigure();
			p2.AddLine	(x2 + (z2 * 2 / 7f), y2 + (z2 * 1 / 8f), x2 + (z2 * 5 / 7f), y2 + (z2 * 4 / 8f));
			p2.AddLine	(x2 + (z2 * 5 / 7f), y2 + (z2 * 4 / 8f), x2 + (z2 * 2 / 7f), y2 + (z2 * 7 / 8f));
			p2.CloseFigure();
			g.FillPath	(Brushes.Black, p2);

			// RELEASE RESOURCES
			g.Dispose();

			return m;
		}
		public static Bitmap Move(float scale, int x, int y)
		{
			// MAKE BITMAP
			int w					= (int)(scale * x);
			int h					= (int)(scale * y);
			Bitmap m				= new Bitmap(w, h);

			//MAKE GRAHPICS CONTEXT
			Graphics g				= Graphics.FromImage(m);
			g.SmoothingMode			= SmoothingMode.AntiAlias;
			g.InterpolationMode		= InterpolationMode.HighQualityBicubic;
	
			int z2 					= Math.Min(w, h);
			int x2					= (w - z2) / 2;
			int y2					= (h - z2) / 2;

			// MOVE
			float stroke			= z2 / 6f;
			Pen pen2				= new Pen(Color.Black, stroke);
			g.DrawLine	(pen2, x2 + (z2 * 1 / 6f), y2 + (z2 * 1 / 6f), x2 + (z2 * 5 / 6f), y2 + (z2 * 5 / 6f));
			g.DrawLine	(pen2, x2 + (z2 * 1 / 6f), y2 + (z2 * 5 / 6f), x2 + (z2 * 5 / 6f), y2 + (z2 * 1 / 6f));

			// RELEASE RESOURCES
			pen2.Dispose();
			g.Dispose();

			return m;
		}
	}
	#endregion
	#region class GlyphHint
	/// <summary>
	/// Hint text plus a popup for one or more hooked controls. X and Y remember the last pointer
	/// position so that repeated moves at the same spot don't restart the popup; -1 marks "no
	/// position yet".
	/// </summary>
	public class GlyphHint 
	{
		public float Scale;
		public string Hint;

		// UI
		public Library.TipPopup Popup;
		public int Offset;
		public int On;
		public int Off;
		private int X;
		private int Y;

		public GlyphHint(float scale, string hint)
		{
			this.Scale			= scale;
			this.Hint			= hint;

			this.Popup			= new Library.TipPopup();
			// Offset is in pixels from the cursor on both axes; On and Off are passed unchanged to
			// TipPopup.DisplayTimer.
			this.Offset			= 24;
			this.On				= 10;
			this.Off			= 200;
			this.X				= -1;
			this.Y				= -1;
		}
		public static GlyphHint Menu(float scale)
		{
			string hint			= "Commonly used values";
			return new GlyphHint(scale, hint);
		}
		public static GlyphHint Move(float scale)
		{
			string hint			= "Transfer to the notes";
			return new GlyphHint(scale, hint);
		}
		#region Event Handlers

		/// <summary>
		/// Only subscribes and never unsubscribes; each hooked control shares this instance's popup
		/// and position state.
		/// </summary>
		public void Hook(Control the_control)
		{
			the_control.MouseLeave	+= new EventHandler(this.MouseLeave);
			the_control.MouseMove	+= new MouseEventHandler(this.MouseMove);
			the_control.MouseDown	+= new MouseEventHandler(this.MouseDown);
		}

		/// <summary>
		/// Hides the popup and resets the position so that the next move over any hooked control
		/// shows it again.
		/// </summary>
		private void MouseLeave(object sender, System.EventArgs e)
		{
			this.Popup.DisplayOff();
			this.X				= -1;
			this.Y				= -1;
		}
		private void MouseMove(object sender, MouseEventArgs e)
		{
			// OTHERWISE SAME COORDINATES, NO ACTIONS
			if (e.X != this.X || e.Y != this.Y)
			{
				// Position: Record
				this.X				= e.X;
				this.Y				= e.Y;
				// Position: Execute
				Form the_form		= ((Control)sender).FindForm();
				// The popup text is a directive string whose fields are separated by commas, and
				// any comma in the scale's text is written as "_,".
				string display		= "~Scale," + this.Scale.ToString().Replace(",", "_,") + "~" + "~Font,Microsoft Sans Serif,12,false,false,false~" + Hint;
				this.Popup.DisplayTimer(true, the_form, display, Cursor.Position.X + Offset, Cursor.Position.Y + Offset, this.On, this.Off);
			}
		}
		private void MouseDown(object sender, MouseEventArgs e)
		{
			this.Popup.DisplayOff();
			this.X				= -1;
			this.Y				= -1;
		}
		#endregion
	}
	#endregion

	#endregion

	#region Risk

	#region class ScoreItem
	/// <summary>
	/// One scored criterion: score out of total, an optional veto flag, and free-text comments
	/// stored as Base64 of their UTF-8 bytes in the element's text.
	/// </summary>
	public class ScoreItem
	{
		public string code;
		public string name;
		public int score;
		public int total;
		public bool veto;
		public string comments;
		public ScoreItem ()
		{
			this.code		= String.Empty;
			this.name		= String.Empty;
			this.score		= 0;
			this.total 		= 0;
			this.veto		= false;
			this.comments	= String.Empty;
		}
		public ScoreItem (string code, string name, int score, int total, bool veto, string comments)
		{
			this.code		= code;
			this.name		= name;
			this.score		= score;
			this.total 		= total;
			this.veto		= veto;
			this.comments	= comments;
		}
		public void MarkupIn (XmlElement e)
		{
			// GET Code
			if (e.HasAttribute("Code"))
			{
				this.code		= e.GetAttribute("Code");
			}
			// GET Name
			if (e.HasAttribute("Name"))
			{
				this.name		= e.GetAttribute("Name");
			}
			// GET Score
			if (e.HasAttribute("Score"))
			{
				try 
				{
					this.score	= System.Convert.ToInt32(e.GetAttribute("Score"));
				} 
				catch 
				{
				}
			}
			// GET Total
			if (e.HasAttribute("Total"))
			{
				try 
				{
					this.total	= System.Convert.ToInt32(e.GetAttribute("Total"));
				} 
				catch 
				{
				}
			}
			// GET Veto
			if (e.HasAttribute("Veto"))
			{
				try 
				{
					this.veto	= System.Convert.ToBoolean(e.GetAttribute("Veto"));
				} 
				catch 
				{
				}
			}
			// GET Comments
			string t			= String.Empty;
			foreach (XmlNode n in e.ChildNodes)
			{
				if (n.NodeType == XmlNodeType.Text)
				{
					t			= n.Value;
					break;
				}
			}
			if (t.Length > 0)
			{
				UTF8Encoding enc	= new UTF8Encoding();
				this.comments	= enc.GetString(Convert.FromBase64String(t));
			}
		}
		/// <summary>
		/// Score, Total and Veto are always written; Veto becomes "True" or "False", which
		/// Convert.ToBoolean reads back.
		/// </summary>
		public void MarkupOut (XmlElement e_root)
		{
			XmlElement e_item = e_root.OwnerDocument.CreateElement("ScoreItem");
			// DO Code
			if (this.code.Length > 0)
			{
				e_item.SetAttribute("Code", this.code);
			}
			// DO Name
			if (this.name.Length > 0)
			{
				e_item.SetAttribute("Name", this.name);
			}
			// DO Score
			e_item.SetAttribute("Score", this.score.ToString());
			// DO Total
			e_item.SetAttribute("Total", this.total.ToString());
			// DO Veto
			e_item.SetAttribute("Veto", this.veto.ToString());
			// DO Comments
			if (this.comments.Length > 0)
			{
				UTF8Encoding enc	= new UTF8Encoding();
				string t			= Convert.ToBase64String(enc.GetBytes(this.comments));
				XmlText e_text		= e_item.OwnerDocument.CreateTextNode(t);
				e_item.AppendChild(e_text);
			}
			e_root.AppendChild(e_item);
		}
	}
	#endregion
	#region class ScoreList
	/// <summary>
	/// A dated, versioned set of ScoreItem entries; the totals, percentage and veto flag are
	/// recomputed from the list on each read.
	/// </summary>
	public class ScoreList 
	{
		public DateTime date;
		public string version;
		public ArrayList list;
		public int score 
		{
			get 
			{ 
				int n			= 0;
				for (int c = list.Count, i = 0; i < c; i++)
				{
					ScoreItem o	= (ScoreItem)list[i];
					n			+= o.score;
				}
				return n;
			}
		}
		public int total 
		{
			get 
			{ 
				int n			= 0;
				for (int c = list.Count, i = 0; i < c; i++)
				{
					ScoreItem o	= (ScoreItem)list[i];
					n			+= o.total;
				}
				return n;
			}
		}
		/// <summary>
		/// Overall percentage from summed score over summed total, not an average of item
		/// percentages. Example: 3 of 4 and 1 of 6 give 4 * 100 / 10 = 40. It returns 0 when the
		/// total is 0, avoiding a division by zero.
		/// </summary>
		public decimal percent
		{
			get 
			{ 
				decimal n		= 0;
				int s			= 0;
				int t			= 0;
				for (int c = list.Count, i = 0; i < c; i++)
				{
					ScoreItem o	= (ScoreItem)list[i];
					s			+= o.score;
					t			+= o.total;
				}
				if (t > 0)
				{
					n			= s * 100 / (decimal)t;
				}
				return n;
			}
		}
		/// <summary>
		/// True if any single item carries a veto.
		/// </summary>
		public bool veto
		{
			get 
			{ 
				bool n			= false;
				for (int c = list.Count, i = 0; i < c; i++)
				{
					ScoreItem o	= (ScoreItem)list[i];
					n			|= o.veto;
				}
				return n;
			}
		}
		public int Count
		{
			get {return this.list.Count;}
		}
		public ScoreItem this[int i]
		{get {return (ScoreItem)list[i];}}
		public void Clear()
		{
			this.list.Clear();
		}
		public void MarkupIn (string t)
		{
			if (t.Length > 0)
			{
				try 
				{
					XmlDocument d		= new XmlDocument();
					d.LoadXml(t);
					MarkupIn(d);
				}
				catch 
				{
				}
			}
		}
		/// <summary>
		/// Date and Version are kept as they were when their attributes are absent; Date is parsed
		/// in the current culture, matching how MarkupOut writes it.
		/// </summary>
		public void MarkupIn (XmlDocument d)
		{
			XmlElement e_root = d.DocumentElement;
			if (e_root != null)
			{
				if (String.Compare(e_root.Name, "ScoreList", true) == 0)
				{
					// GET Date
					if (e_root.HasAttribute("Date"))
					{
						try 
						{
							this.date		= System.Convert.ToDateTime(e_root.GetAttribute("Date"));
						} 
						catch 
						{
						}
					}
					// GET Version
					if (e_root.HasAttribute("Version"))
					{
						this.version	= e_root.GetAttribute("Version");
					}
					// GET List
					for (int i = 0; i < e_root.ChildNodes.Count; i++)
					{
						if (e_root.ChildNodes[i].NodeType == XmlNodeType.Element)
						{
							if (String.Compare(e_root.ChildNodes[i].Name, "ScoreItem", true) == 0)
							{
								XmlElement e_item = (XmlElement)e_root.ChildNodes[i];
								ScoreItem o			= new ScoreItem();
								o.MarkupIn(e_item);
								this.list.Add(o);
							}
						}
					}
				}
			}
		}
		public string MarkupOut ()
		{
			string t						= String.Empty;
			XmlDocument d					= new XmlDocument();
			XmlElement e_root				= d.CreateElement("ScoreList");
			// DO Date
			if (this.date.Ticks > 0)
			{
				e_root.SetAttribute("Date", this.date.ToString());
			}
			// DO Version
			if (this.version.Length > 0)
			{
				e_root.SetAttribute("Version", this.version);
			}
			// DO List
			for (int c = list.Count, i = 0; i < c; i++)
			{
				ScoreItem o				= (ScoreItem)list[i];
				o.MarkupOut(e_root);
			}
			d.AppendChild(e_root);
			t								= d.OuterXml;
			return t;
		}
	}
	#endregion
	#region class ScoreUtil
	public class ScoreUtil
	{
		/// <summary>
		/// Draws a 240-degree ring of ten segments lit up to percent, with the rounded percentage
		/// in the middle, then layers a processed copy behind it. Sizes under 80 pixels are raised
		/// to 80.
		/// </summary>
		public static Bitmap MakeMeter (int size, decimal percent, Color c_text)
		{
			// MINIMUM
			int z_image			= 80;
			size				= Math.Max(size, z_image);

			// MARGIN
			int margin			= (int)(size * 250 / 100M / 100M);

			// MARKING
			int mark			= (int)(size * 250 / 100M / 100M);

			// BITMAP SIZE
			int z_circle		= (size - (margin + mark));
			int w				= z_circle / 2;
			int h				= z_circle / 2;

			Bitmap b_scale 		= new Bitmap(z_circle, z_circle);
			Graphics g_scale	= Graphics.FromImage(b_scale);
			g_scale.SmoothingMode		= SmoothingMode.AntiAlias;
			g_scale.InterpolationMode	= InterpolationMode.HighQualityBicubic;
			g_scale.TextRenderingHint	= System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;

			Brush brush_lit		= new SolidBrush(Color.FromArgb(96, 192, 255));
			Brush brush_shade	= new SolidBrush(Color.FromArgb(0, 64, 128));
			Brush brush_text	= new SolidBrush(c_text);

			float stroke		= size * 1.25f / 100;
			Pen pen_lit			= new Pen(Color.FromArgb(72, 144, 192), stroke);
			Pen pen_shade		= new Pen(Color.FromArgb(0, 0, 0), stroke);

			// SCALE: Background
			{
				// r comes from integer division; the inner radius is 70% of it, so each segment is
				// a band across the outer 30% of the radius.
				double r	 		= z_circle / 2;
				double r1	 		= (r * 70.0 / 100.0);
				for (int steps = 10, s = 0; s < steps; s++)
				{
					// A segment is lit when its upper bound (s + 1) * 10 does not exceed percent.
					// Example: percent 45 lights the segments at 10 to 40 and shades the ones at
					// 50 to 100; 100 lights all ten.
					decimal p		= (s + 1) * 100 / (decimal)steps;
					// Each segment spans 15 degrees with a 10-degree gap. With y pointing down,
					// angles turn clockwise: s = 0 covers 150 to 165 degrees at lower left, and s
					// = 9 covers 375 to 390 at lower right, passing over the top.
					int a1	 		= (150 + s * (25));
					int a2	 		= (a1 + 15);
			
					double t1 		= (System.Math.PI) * a1 / 180;
					double t2 		= (System.Math.PI) * a2 / 180;
			
					// from MATH functions, starts from "Due Ore". Y is inverted due to system
					Point[] points 	= new Point[4];
					points[0].X		= w + (int)(r1 * Math.Cos(t1)); 
					points[0].Y		= h + (int)(r1 * Math.Sin(t1));
					points[1].X		= w + (int)(r * Math.Cos(t1));
					points[1].Y		= h + (int)(r * Math.Sin(t1));

					points[2].X		= w + (int)(r * Math.Cos(t2));
					points[2].Y		= h + (int)(r * Math.Sin(t2));
					points[3].X		= w + (int)(r1 * Math.Cos(t2));
					points[3].Y		= h + (int)(r1 * Math.Sin(t2));

					Brush brush		= (p > percent) ? brush_shade : brush_lit;
					Pen pen			= (p > percent) ? pen_shade : pen_lit;
					g_scale.FillPolygon(brush, points);
					g_scale.DrawPolygon(pen, points);
				}
			}

			// TEXT
			String t			= System.Math.Round(percent, 0).ToString() + "%";
			float size_font		= size * 30.0F / 100.0F;
			Font font_fixed		= new Font("Arial Narrow", size_font, FontStyle.Bold, GraphicsUnit.Pixel);
			Size t_size			= g_scale.MeasureString(t, font_fixed).ToSize();

			g_scale.DrawString(t, font_fixed, brush_text, w - (t_size.Width / 2), h - (t_size.Height / 2));
			font_fixed.Dispose();

			pen_lit.Dispose();
			pen_shade.Dispose();
			brush_lit.Dispose();
			brush_shade.Dispose();
			brush_text.Dispose();
			g_scale.Dispose();
	
			// TICKS
			Bitmap b_ticks 		= new Bitmap(size, size);
			g_scale				= Graphics.FromImage(b_ticks);
			g_scale.DrawImage(b_scale, mark, mark);
			g_scale.Dispose();

			// SHADOW
			Imaging.Shadow(b_ticks);

			// OVERSAMPLE
			for (int n = 0; n < margin; n++)
			{
				Imaging.OverSample(b_ticks);
			}

			// WRAPPED
			Bitmap b_squeeze	= new Bitmap(size, size);
			Graphics g_squeeze	= Graphics.FromImage(b_squeeze);
			g_squeeze.DrawImage(b_ticks, 0, 0);
			b_ticks.Dispose();
			g_squeeze.DrawImage(b_scale, 0, 0);
			b_scale.Dispose();
			g_squeeze.Dispose();
			return b_squeeze;
		}
	}
	#endregion

	#endregion

	#region Module

	#region class AlertHint
	public enum AlertHintFormat
	{
		/// <summary>
		/// Short shows only a tooltip.
		/// </summary>
		Short,	// Tooltip 
		Long	// Tooltip + Bar 
	}
	#endregion

	#region Delegates
	/// <summary>
	/// Callback signatures through which modules reach their host, addressing modules by string ID,
	/// parent ID and type name.
	/// </summary>
	public delegate MyCategory			CallbackCategoryAdd(string Type, string Text);
	public delegate void				CallbackCategoryDelete(MyCategory Item);
	public delegate ArrayList			CallbackCategoryList(string Type);
	public delegate void				CallbackDefaultMenu(TextBox Input, string Type);
	public delegate object				CallbackEngineAction(string Command);
	public delegate ModuleData			CallbackGetData(string ID);
	public delegate ModuleDraw			CallbackGetDraw(Size BSize);
	public delegate string				CallbackGetID();
	public delegate object				CallbackMasterAction(string Type, string Command);
	public delegate object				CallbackModuleAction(string ID, string Command);
	public delegate string				CallbackModuleAdd(string IDParent, string Type, Packet DataNew);
	public delegate bool				CallbackModuleDelete(string ID);
	public delegate void				CallbackModuleEdit(string ID);
	public delegate string				CallbackModuleImport(string IDParent, string Type, string Markup);
	public delegate bool				CallbackModuleMove(string ID, string IDParent);
	public delegate void				CallbackSetData(ModuleData MyData);
	public delegate void				CallbackSetDraw(ModuleDraw MyDraw);
	public delegate object				CallbackSystemAction(string Command);
	public delegate void				CallbackUnloggedUpdate(ModuleData MyData);
	public delegate object				CallbackUserProfile(string Item);
	public delegate string[]			CallbackWhatCanAddTo(string Type);
	public delegate string				CallbackWhatIsType(string ID);
	public delegate string[]			CallbackWhoIsChild(string IDParent, string Type);
	public delegate string				CallbackWhoIsParent(string IDChild);
	#endregion

	#region Draw

	#region Enumerations

	#region enum DrawMatShape
	public enum DrawMatShape 
	{
		Rectangle,
		Ellipse,
		Rounded,
		/// <summary>
		/// An alias with the same value as Rectangle, so the two compare equal and cannot both
		/// appear as cases in one switch.
		/// </summary>
		RaisedRectangle = Rectangle
	} 
	#endregion
	#region enum DrawTextXAlign
	public enum DrawTextXAlign 
	{
		Left,
		Center,
		Right
	} 
	#endregion
	#region enum DrawTextYAlign
	public enum DrawTextYAlign 
	{
		Top,
		Center,
		Bottom
	} 
	#endregion
	#region enum ThumbLineCap
	public enum ThumbLineCap 
	{
		Flat,
		Round,
		Dot,
		Arrow
	} 
	#endregion
	#region enum ThumbOrient
	public enum ThumbOrient 
	{
		Vertical,
		Horizontal
	} 
	#endregion
	#region enum ThumbShape
	public enum ThumbShape 
	{
		Rectangle,
		Ellipse,
		Rounded
	} 
	#endregion
	#region enum ThumbXAlign
	public enum ThumbXAlign 
	{
		Left,
		Center,
		Right
	} 
	#endregion
	#region enum ThumbYAlign
	public enum ThumbYAlign 
	{
		Top,
		Center,
		Bottom
	} 
	#endregion
	#region enum IconRender
	public enum IconRender 
	{
		Button,
		Highlight
	} 
	#endregion

	#endregion


	#endregion

	#endregion

}
