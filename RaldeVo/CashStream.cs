/*
 * Holds a 100-slot decimal series indexed by age, plus a per-year frequency, and converts it to
 * and from a "Stream" XML element whose children are named "_" plus the index. MarkupIn parses
 * text and passes the root to XmlIn, MarkupOut wraps XmlOut in a new document, and the other
 * methods combine or read slots.
 */
namespace RaldeVo {
	using System;
	using System.Globalization;
	using System.IO;
	using System.Xml;

	public class CashStream {
		public object Tag;
		public int PerYear;
		public decimal[] Data;

		public CashStream() {
			Data = new decimal [100];
			Reset();
		}
		/// <summary>
		/// True as soon as any slot is nonzero, so a freshly reset stream is invalid.
		/// </summary>
		public bool IsValid {
			get {
				bool b_result = false;
				for (int i=0; i<Data.Length; i++) {
					if (Data[i] != 0) {
						b_result = true;
						break;
					}
				}
				return b_result;
			}
		}
		public void Reset() {
			Tag = null;
			PerYear = 12;
			for (int i=0; i<Data.Length; i++) {
				Data[i] = 0;
			}
		}
		/// <summary>
		/// Tag is not copied, so the clone's Tag stays null.
		/// </summary>
		public CashStream Clone() {
			CashStream o_result = new CashStream();
			o_result.PerYear = PerYear;
			for (int i=0; i<Data.Length; i++) {
				o_result.Data[i] = Data[i];
			}
			return o_result;
		}
		/// <summary>
		/// An empty string or malformed XML leaves the stream with its previous values.
		/// </summary>
		public void MarkupIn(string t) {
			if (t.Length > 0) {
				try {
					XmlDocument xd = new XmlDocument();
					xd.LoadXml(t);
					MarkupIn(xd);
				} catch {
				}
			}
		}
		public void MarkupIn(XmlDocument d) {
			XmlElement e_root = d.DocumentElement;
			// The root name is matched ignoring case, so "stream" also loads.
			if (e_root != null && string.Compare(e_root.Name, "Stream",true) == 0) {
				XmlIn(e_root);
			}
		}
		public string MarkupOut() {
			string s_result = string.Empty;
			XmlDocument d = new XmlDocument();
			XmlElement e_root = d.CreateElement("Stream");
			XmlOut(e_root);
			d.AppendChild(e_root);
			s_result = d.OuterXml;
			return s_result;
		}
		/// <summary>
		/// Reports whether PerYear or any slot differed; Tag is left alone.
		/// </summary>
		public bool Refresh(CashStream that) {
			bool b_result = false;
			if (this.PerYear != that.PerYear) {
				this.PerYear = that.PerYear;
				b_result = true;
			}
			for (int i=0; i<Data.Length; i++) {
				if (Data[i] != that.Data[i]) {
					Data[i] = that.Data[i];
					b_result = true;
				}
			}
			return b_result;
		}
		/// <summary>
		/// A monthly 100 at PerYear 12 becomes 1200 at PerYear 1; a second call does nothing.
		/// </summary>
		public void Annualize() {
			if (PerYear != 1) {
				for (int i=0; i<Data.Length; i++) {
					Data[i] = Data[i] * PerYear;
				}
				PerYear = 1;
			}
		}
		public void Accumulate(CashStream that) {
			if (this.PerYear != that.PerYear) {
				// Thrown before any slot changes.
				throw new System.Exception("\"PerYear\" mismatch");
			}
			for (int i=0; i<Data.Length; i++) {
				Data[i] = Data[i] + that.Data[i];
			}
		}
		public decimal GetData(DateTime d_birth) {
			return GetData(d_birth,DateTime.Today);
		}
		public decimal GetData(DateTime d_birth, DateTime d_today) {
			int i_age = Library.PersonAge.CalcAgeLast(d_birth,d_today);
			return GetData(i_age);
		}
		/// <summary>
		/// Ages outside 0 to 99 return 0 rather than throwing.
		/// </summary>
		public decimal GetData(int i_age) {
			decimal d_result = 0;
			int i_min = 0;
			int i_max = Data.Length - 1;
			if (i_age >= i_min && i_age <= i_max) {
				d_result = Data[i_age];
			}
			return d_result; 
		}
		public decimal GetRate(DateTime d_birth) {
			return GetRate(d_birth,DateTime.Today);
		}
		public decimal GetRate(DateTime d_birth, DateTime d_today) {
			int i_age = Library.PersonAge.CalcAgeLast(d_birth,d_today);
			return GetRate(i_age);
		}
		/// <summary>
		/// Percentage growth to the next age, with the ratio rounded to four places first: 100 then
		/// 103.5 gives 1.035, so 3.5. Gives 0 when either value is not positive, including at age
		/// 99.
		/// </summary>
		public decimal GetRate(int i_age) {
			decimal d_result = 0;
			decimal d_now = GetData(i_age);
			decimal d_nxt = GetData(i_age+1);
			if (d_now > 0 && d_nxt > 0) {
				d_result = (Math.Round(d_nxt / d_now, 4) - 1) * 100;
			}
			return d_result;
		}
		public void XmlIn(XmlElement e_root) {
			// PerYear falls back to 1 when absent or unparsable and is clamped to 1 through 52;
			// slots not named in the XML keep their current values.
			PerYear = 1;
			if (e_root.HasAttribute("PerYear")) {
				try {
					PerYear = Math.Max(1,Math.Min(52,Convert.ToInt32(e_root.GetAttribute("PerYear"))));
				} catch {
				}
			}
			for (int i=0; i<e_root.ChildNodes.Count; i++) {
				if (e_root.ChildNodes[i].NodeType == XmlNodeType.Element) {
					XmlElement e_data = (XmlElement) e_root.ChildNodes[i];
					if (e_data.Name.StartsWith("_")) {
						int i_index = -1;
						try {
							// A name such as "_x" fails to parse, leaves -1 and is skipped.
							i_index = Convert.ToInt32(e_data.Name.Substring(1));
						} catch {
						}
						if (i_index >= 0 && i_index <= (Data.Length-1) && e_data.HasAttribute("Data")) {
							try {
								Data[i_index] = Convert.ToDecimal(e_data.GetAttribute("Data"), CultureInfo.InvariantCulture);
							} catch {
							}
						}
					}
				}
			}
		}
		public void XmlOut(XmlElement e_root) {
			e_root.SetAttribute("PerYear",PerYear.ToString());
			for (int i=0; i<Data.Length; i++) {
				// Zero slots are not written, so they read back as whatever the target already
				// holds.
				if (Data[i] != 0) {
					string s_name = "_" + i.ToString();
					string s_data = Data[i].ToString(CultureInfo.InvariantCulture);
					// Whole numbers get ".0", so 5 is written as "5.0".
					if (s_data.IndexOf(".") == -1) {
						s_data += ".0";
					}
					XmlElement e_data = e_root.OwnerDocument.CreateElement(s_name);
					e_data.SetAttribute("Data",s_data);
					e_root.AppendChild(e_data);
				}
			}
		}
	}
}
