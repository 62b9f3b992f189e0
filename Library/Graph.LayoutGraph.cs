using System;
using System.Collections;

namespace Library {

	public partial class Graph {

		// === protected data -- layout of a whole chart

		protected partial class LayoutGraph {

			/// <summary>
			/// Lays the series out for drawing. X spans every column and every series index. Each
			/// series takes its own depth slot, except one with OptionStack, which shares the slot
			/// and the running base of the series before it, so it sits on top of it. Y spans zero
			/// (the base plate), every stacked end and every row, so bars start on the plate and
			/// the row labels stay inside the scale.
			/// </summary>
			public LayoutGraph(ArrayList l_column, ArrayList l_row, ArrayList l_data) {

				the_data = new ArrayList();

				// x range

				bool first = true;
				x_min = 0;
				x_max = 0;

				foreach (MyColumn c in l_column) {
					if (first || c.index < x_min) {
						x_min = c.index;
					}
					if (first || c.index > x_max) {
						x_max = c.index;
					}
					first = false;
				}

				foreach (MyData d in l_data) {
					if (first || d.index_min < x_min) {
						x_min = d.index_min;
					}
					if (first || d.index_max > x_max) {
						x_max = d.index_max;
					}
					first = false;
				}

				int n = x_max - x_min + 1;

				// y range from the stacked ends

				y_min = 0;
				y_max = 0;

				double[] b = null;
				foreach (MyData d in l_data) {
					if (b == null || (d.option & OptionStack) == 0) {
						b = new double[n];
					}
					for (int i = d.index_min; i <= d.index_max; i++) {
						b[i - x_min] += d.Get(i);
						y_min = Math.Min(y_min, b[i - x_min]);
						y_max = Math.Max(y_max, b[i - x_min]);
					}
				}

				foreach (MyRow r in l_row) {
					y_min = Math.Min(y_min, r.index);
					y_max = Math.Max(y_max, r.index);
				}

				// data layouts, one depth slot per unstacked series

				z_num = 0;
				b = null;
				foreach (MyData d in l_data) {
					if (b == null || (d.option & OptionStack) == 0) {
						b = new double[n];
						z_num++;
					}
					the_data.Add(new LayoutData(x_min, x_max, y_min, y_max, z_num, d, b));
				}

			}

		}

	}

}
