/*
 * Fills graphs through BaseGraphLoad from a case computed by CalcTests and checks their series
 * against that case's ledgers. It then tests Graph alone: a file written and read back, and a
 * drawing of series covering different years. MakeGraph passes the graph name and theme in an
 * option packet. A name the module does not offer is expected to raise an exception that quotes
 * it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Library;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The graphs as StretchForm and StretchPrint make them: BaseGraphLoad loads StretchGraph.DLL,
	/// which fills a Graph from the packets of a computed case.
	/// </summary>
	public class GraphTests
	{
		static Graph MakeGraph(Packet person, Packet data_in, Packet data_out, string name, int theme)
		{
			// The option packet names the graph and the theme and leaves Layout empty.
			Packet option = new Packet();
			option["Graph"] = name;
			option["Layout"] = string.Empty;
			option["Theme"] = theme;
			Graph g = new Graph();
			BaseGraphLoad.Invoke("", "StretchGraph", person, data_in, data_out, option, g);
			return g;
		}

		[Fact]
		public void GraphsOfAComputedCaseHoldTheSeriesOfItsLedgers()
		{
			Packet person = new Packet(), data_in = new Packet();
			CalcTests.MakeCase(person, data_in, new DateTime(1958, 5, 1), 40m);
			// Each test computes its case afresh, so every expected value below is read straight
			// from o.
			Packet o = CalcTests.Values(person, data_in);

			// The client's account by age, 70 to 84.
			Graph client = MakeGraph(person, data_in, o, "Client", 0);
			// Column 70 holds ledger entry 0 and column 84 holds entry 14, so client columns run
			// by age, with ledger index equal to age less 70.
			Assert.Equal((double)o.GetDecimal("ClientAccountValue", 0), client.GetValue("Account Value", 70));
			Assert.Equal((double)o.GetDecimal("ClientRMDAmount", 0), client.GetValue("Distributions", 70));
			Assert.Equal((double)o.GetDecimal("ClientDistToDate", 14), client.GetValue("Total Distributions", 84));
			ArrayList columns = client.ColumnGet();
			Assert.Equal(70, ((GraphColumn)columns[0]).index);
			Assert.Equal(84, ((GraphColumn)columns[columns.Count - 1]).index);
			Assert.Contains("Walter Case", client.Description);

			// A beneficiary's account by his own ages.
			Packet u = o.GetPacket("UltimateOut", 1);
			Graph paul = MakeGraph(person, data_in, o, "Ultimate_1", 0);
			// The beneficiary's graph is indexed by that beneficiary's own age, column 60 holding
			// ledger entry 0.
			Assert.Equal((double)u.GetDecimal("RMDAmount", 0), paul.GetValue("Distributions", 60));

			// Every year: the owners' accounts stacked and the distributions of all of them.
			Graph all = MakeGraph(person, data_in, o, "All", 0);
			// The All graph is indexed by calendar year. The client's series is zero in a later
			// year where the spouse's carries its first entry. Distributions sum both
			// beneficiaries' first entries, compared to six places.
			Assert.Equal((double)o.GetDecimal("ClientAccountValue", 0), all.GetValue("Walter Case", 2025));
			Assert.Equal(0, all.GetValue("Walter Case", 2040));
			Assert.Equal((double)o.GetDecimal("SpouseAccountValue", 0), all.GetValue("Helen Case", 2040));
			Assert.Equal((double)(u.GetDecimal("AccountValue", 0)), all.GetValue("Paul Case", 2048));
			Assert.Equal((double)(u.GetDecimal("RMDAmount", 0) + o.GetPacket("UltimateOut", 0).GetDecimal("RMDAmount", 0)),
				all.GetValue("Distributions", 2048), 6);

			// The four options side by side: after-tax income, federal tax stacked on it.
			Graph compare = MakeGraph(person, data_in, o, "Comparison", 1);
			// Comparison has four columns, one per option, with column 4 carrying the fourth
			// option's totals.
			Assert.Equal((double)o.GetDecimal("Pit4Total"), compare.GetValue("After-Tax Income", 4));
			Assert.Equal((double)o.GetDecimal("Pit4Federal"), compare.GetValue("Federal Tax", 4));
			Assert.Equal(4, compare.ColumnGet().Count);

			// StretchPrint's page size.
			Bitmap b = compare.Draw(512, 384);
			Assert.Equal(new Size(512, 384), b.Size);
		}

		[Fact]
		public void AGraphNotInTheListIsAnError()
		{
			Packet person = new Packet(), data_in = new Packet();
			CalcTests.MakeCase(person, data_in, new DateTime(1958, 5, 1), 40m);
			Packet o = CalcTests.Values(person, data_in);

			// Ultimate_2 is expected not to be offered for this case, and the message must quote
			// the name.
			Exception e = Assert.ThrowsAny<Exception>(() => MakeGraph(person, data_in, o, "Ultimate_2", 0));
			Assert.Contains("Unknown graph \"Ultimate_2\"", e.Message);
		}

		[Fact]
		public void GraphFileRoundTrip()
		{
			Graph g = new Graph();
			g.DataAdd("Value", 2025, 2030, Color.Green, 1);
			// Two series cover the same six years, the second drawn with Graph.OptionStack.
			g.DataAdd("Paid", 2025, 2030, Color.Gold, 1, Graph.OptionStack);
			for (int y = 2025; y <= 2030; y++)
			{
				g.SetValue("Value", y, 1000.5 * (y - 2020));
				g.SetValue("Paid", y, 50.25 * (y - 2024));
			}
			g.AutoColumn();
			g.RowAdd(0, "$0");
			g.RowAdd(10000, "$10,000");
			g.TitleText(new string[] { "Line one", "Line two" }, 0.08f);
			g.Layout = "View(-10.0,15.0)|Light(30.0,-40.0)|Title(0.40,0.20)|Legend(0.70,0.30)";
			g.Description = "A description\r\non two lines";
			// Clipping is set before writing. The read-back then compares values, layout, the
			// two-line description, column count and row labels.
			g.ClippingOn(0, 2028);

			// The temporary file is deleted in finally even if an assertion fails.
			string file = Path.GetTempFileName();
			try
			{
				g.FileOut(file);
				Graph h = new Graph();
				h.FileIn(file);

				for (int y = 2025; y <= 2030; y++)
				{
					Assert.Equal(g.GetValue("Value", y), h.GetValue("Value", y));
					Assert.Equal(g.GetValue("Paid", y), h.GetValue("Paid", y));
				}
				Assert.Equal(g.Layout, h.Layout);
				Assert.Equal(g.Description, h.Description);
				Assert.Equal(g.ColumnGet().Count, h.ColumnGet().Count);
				ArrayList rows = h.RowGet();
				Assert.Equal(2, rows.Count);
				Assert.Equal("$10,000", ((GraphRow)rows[1]).text);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void SeriesOfDifferentYearsAreDrawnTogether()
		{
			Graph g = new Graph();
			g.DataAdd("Client", 2025, 2030, Color.Green, 1);
			// The two series overlap in only part of their years. Each value is set within its own
			// series' range, and the drawing must still come out at the requested size.
			g.DataAdd("Heir", 2028, 2035, Color.Gold, 1);
			for (int y = 2025; y <= 2035; y++)
			{
				if (y <= 2030) g.SetValue("Client", y, 1000.0 * (y - 2020));
				if (y >= 2028) g.SetValue("Heir", y, 500.0 * (y - 2020));
			}
			g.AutoColumn();
			g.RowAdd(0, "$0");
			g.RowAdd(10000, "$10,000");
			using (Bitmap b = g.Draw(400, 300))
				Assert.Equal(new Size(400, 300), b.Size);
		}
	}
}
