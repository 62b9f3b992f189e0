namespace Library {

	/// <summary>
	/// A column of a graph as Graph.ColumnGet hands it out and ColumnSet takes it: its index on
	/// the X axis and its label.
	/// </summary>
	public class GraphColumn {

		public int			index;			// index
		public string		text;			// text

		public GraphColumn(int index, string text) {
			this.index = index;
			this.text = text;
		}

	}

	/// <summary>
	/// A row of a graph as Graph.RowGet hands it out and RowSet takes it: its value on the Y axis
	/// and its label.
	/// </summary>
	public class GraphRow {

		public double		index;			// index
		public string		text;			// text

		public GraphRow(double index, string text) {
			this.index = index;
			this.text = text;
		}

	}

}
