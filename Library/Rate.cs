using System;
using System.Collections;

namespace Library {

	/// <summary>
	/// Rate tables for the calculation plug-ins: named columns of decimal rates, each indexed by
	/// age (or any whole number) over its own range. RMDCalc builds the uniform lifetime column in
	/// code (MakeColumn, then the indexer) and merges the single-life and joint tables from
	/// RMDCalc.NETRes (MarkupIn); LifeExpQuiz reads the Annuity 2000 rates with GetRate.
	///
	/// Markup, the same form Packet writes for its arrays: under the root element, one element per
	/// column, holding one element "_NN" per index with the rate in its Data attribute:
	///   &lt;Rate&gt;
	///     &lt;SingleLifeExpectancy&gt;
	///       &lt;_0 Data="82.4"/&gt;
	///       ...
	///     &lt;/SingleLifeExpectancy&gt;
	///   &lt;/Rate&gt;
	/// A column spans its lowest to highest index; an index left out inside that span reads 0.
	/// </summary>
	public class Rate {

		protected class MyColumn {

			public int			index_min;		// index minimum
			public int			index_max;		// index maximum
			public decimal[]	data;			// rate values

			public MyColumn(int index_min, int index_max) {
				this.index_min = index_min;
				this.index_max = index_max;
				data = new decimal[index_max - index_min + 1];
			}

		}

		// Column names ignore case, as the markup's element names do.
		private Hashtable	columns;

		public Rate() {
			columns = new Hashtable(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Makes (or makes again, emptied) a column for index_min..index_max, every rate 0.
		/// </summary>
		public void MakeColumn(string name, int index_min, int index_max) {
			if (index_max < index_min) {
				throw new Exception("Library.Rate - Invalid index range for \"" + name + "\"");
			}
			columns[name] = new MyColumn(index_min, index_max);
		}

		/// <summary>
		/// The rate of a column at an index. An unknown column or an index outside the column's
		/// range throws: a table that stops short must not read as a zero rate.
		/// </summary>
		public decimal this[string name, int index] {
			get {
				MyColumn c = GetColumn(name, index);
				return c.data[index - c.index_min];
			}
			set {
				MyColumn c = GetColumn(name, index);
				c.data[index - c.index_min] = value;
			}
		}

		public decimal GetRate(string name, int index) {
			return this[name, index];
		}

		/// <summary>
		/// Merges the columns of a markup text under the given root element. A column already
		/// present under the same name is replaced by the one read.
		/// </summary>
		public void MarkupIn(string text, string root) {

			Packet p = new Packet();
			p.MarkupIn(text, root);

			foreach (string name in p.ListArray()) {

				// The packet keeps an array from index 0 (or its lowest negative index) up, with
				// gaps empty: the column spans the lowest to the highest index given.
				int b = p.BaseArray(name);
				int n = p.SizeArray(name);
				int lo = b + n;
				int hi = b - 1;
				for (int i = b; i < b + n; i++) {
					if (p.GetData(name, i) != null) {
						lo = Math.Min(lo, i);
						hi = i;
					}
				}
				if (hi < lo) {
					continue;
				}

				MyColumn c = new MyColumn(lo, hi);
				for (int i = lo; i <= hi; i++) {
					c.data[i - lo] = p.GetDecimal(name, i);
				}
				columns[name] = c;

			}

		}

		private MyColumn GetColumn(string name, int index) {
			MyColumn c = (MyColumn)columns[name];
			if (c == null) {
				throw new Exception("Library.Rate - No rate table \"" + name + "\"");
			}
			if (index < c.index_min || index > c.index_max) {
				throw new Exception("Library.Rate - Index " + index.ToString() + " is outside rate table \"" + name + "\"");
			}
			return c;
		}

	}

}
