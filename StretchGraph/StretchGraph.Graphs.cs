using System;
using System.Collections;
using System.Drawing;
using Library;

namespace StretchGraph
{
    public partial class StretchGraph : Library.BaseGraph
    {
        // Series colours: the client, the spouse, then the beneficiaries in turn.
        private static readonly Color ColorClient = Color.FromArgb(0, 176, 80);
        private static readonly Color ColorSpouse = Color.FromArgb(0, 112, 224);
        private static readonly Color[] ColorUltimate = new Color[]
        {
            Color.FromArgb(255, 140, 0),
            Color.FromArgb(168, 72, 200),
            Color.FromArgb(0, 176, 176),
            Color.FromArgb(216, 40, 72),
            Color.FromArgb(200, 176, 0),
            Color.FromArgb(160, 96, 48),
            Color.FromArgb(232, 104, 176),
            Color.FromArgb(128, 128, 0)
        };
        private static readonly Color ColorValue = Color.FromArgb(0, 176, 80);
        private static readonly Color ColorDist = Color.FromArgb(255, 200, 0);
        private static readonly Color ColorTotal = Color.FromArgb(224, 48, 48);
        private static readonly Color ColorNet = Color.FromArgb(0, 176, 80);
        private static readonly Color ColorTax = Color.FromArgb(224, 48, 48);

        // Diagram types of Library.Graph: columns (stepped area), daubs (bars), lines.
        private const int TypeArea = 1;
        private const int TypeBar = 2;
        private const int TypeLine = 3;

        /// <summary>
        /// Builds the graph named in DataOption "Graph", one of the names StretchCalc lists in
        /// DataOut "GraphList": Comparison (the four distribution options side by side), Client,
        /// Spouse, Ultimate_n (one owner's account by age) and All (the account through every
        /// owner by year). DataOption "Layout" is the view kept for that graph, "Theme" 0 for the
        /// screen and 1 for print.
        /// </summary>
        public override void DoGraph(Packet DataPerson, Packet DataIn, Packet DataOut, Packet DataOption, Graph TheGraph)
        {
            TheGraph.Reset();

            string name = DataOption.GetString("Graph");

            if (name == "Comparison")
            {
                MakeComparison(DataPerson, DataIn, DataOut, TheGraph);
            }
            else if (name == "Client")
            {
                MakePerson(TheGraph, DataOut, "Client", NameOf(DataPerson.GetString("ClientName"), "[client]"), true);
            }
            else if (name == "Spouse")
            {
                if (!DataOut.GetBoolean("UseSpouse"))
                {
                    throw new Exception("The spouse has no years of the account in this illustration");
                }
                MakePerson(TheGraph, DataOut, "Spouse", NameOf(DataIn.GetString("SpouseName"), "[spouse]"), true);
            }
            else if (name.StartsWith("Ultimate_"))
            {
                int pos = -1;
                try
                {
                    pos = Convert.ToInt32(name.Substring(name.IndexOf('_') + 1));
                }
                catch
                {
                }
                if (pos < 0 || !DataOut.TestArray("UltimateOut") || pos >= DataOut.SizeArray("UltimateOut"))
                {
                    throw new Exception("Unknown graph \"" + name + "\"");
                }
                Packet u = DataOut.GetPacket("UltimateOut", pos);
                MakePerson(TheGraph, u, string.Empty, UltimateName(DataIn, pos), false);
            }
            else if (name == "All")
            {
                MakeAll(DataPerson, DataIn, DataOut, TheGraph);
            }
            else
            {
                throw new Exception("Unknown graph \"" + name + "\"");
            }

            if (DataOption.GetInt32("Theme") == 1)
            {
                // Print: black on white. The mask (what the renderer leaves see-through) is the
                // white of the page, so the black labels stay and their edges blend into it.
                TheGraph.BackdropSolid(Color.White);
                TheGraph.ColorOfMask = Color.White;
                TheGraph.ColorOfLabel = Color.Black;
                TheGraph.ColorOfTitle = Color.Black;
                TheGraph.ColorOfLegend = Color.Black;
                TheGraph.ColorOfPlate = Color.FromArgb(224, 224, 224);
            }

            // The legend sits under the title's line unless a kept layout places it.
            TheGraph.LegendY = 0.22f;

            string layout = DataOption.GetString("Layout");
            if (layout.Length > 0)
            {
                TheGraph.Layout = layout;
            }
        }

        /// <summary>
        /// The four ways the account can pass (StretchCalc's PIT figures), each a bar of the
        /// after-tax income with the federal tax on top: 1, the spouse takes a lump sum (only
        /// when the spouse has account years); 2, the spouse takes RMDs, then the beneficiaries a
        /// lump sum; 3, the beneficiaries stretch on the eldest one's life expectancy; 4, each
        /// beneficiary stretches on his own.
        /// </summary>
        private void MakeComparison(Packet DataPerson, Packet DataIn, Packet DataOut, Graph g)
        {
            bool spouse = DataOut.GetBoolean("UseSpouse");

            double[] net = new double[5];
            double[] tax = new double[5];
            net[1] = (double)DataOut.GetDecimal("Pit1Total");
            tax[1] = (double)DataOut.GetDecimal("SpouseLumpTax");
            for (int i = 2; i <= 4; i++)
            {
                net[i] = (double)DataOut.GetDecimal("Pit" + i.ToString() + "Total");
                tax[i] = (double)DataOut.GetDecimal("Pit" + i.ToString() + "Federal");
            }

            int first = spouse ? 1 : 2;

            g.DataAdd("After-Tax Income", 1, 4, ColorNet, TypeBar);
            g.DataAdd("Federal Tax", 1, 4, ColorTax, TypeBar, Graph.OptionStack);
            double top = 0;
            for (int i = first; i <= 4; i++)
            {
                g.SetValue("After-Tax Income", i, net[i]);
                g.SetValue("Federal Tax", i, tax[i]);
                top = Math.Max(top, net[i] + tax[i]);
            }

            for (int i = first; i <= 4; i++)
            {
                g.ColumnAdd(i, "Option " + i.ToString());
            }
            AddRows(g, 0, top);

            g.TitleText(new string[] { "Comparison of Distribution Options" }, 0.06f);

            string[] what = new string[]
            {
                string.Empty,
                "Option 1: the spouse takes the account as a lump sum",
                "Option 2: the spouse takes RMDs, then the beneficiaries take a lump sum",
                "Option 3: the beneficiaries stretch over the eldest beneficiary's life expectancy",
                "Option 4: each beneficiary stretches over his or her own life expectancy"
            };
            string text = "After-tax income and federal income tax of each way the account can pass ("
                + DataOut.GetString("TextStretchMap") + ").";
            for (int i = first; i <= 4; i++)
            {
                text += "\r\n" + what[i] + ": " + TextForm.SetDollar(net[i], 0) + " after " + TextForm.SetDollar(tax[i], 0) + " federal tax.";
            }
            g.Description = text;
        }

        /// <summary>
        /// One owner's years: the account value at each year end, the year's distributions and
        /// the distributions to date, by age. The client's and spouse's keys carry their prefix;
        /// a beneficiary's are in its own packet without one.
        /// </summary>
        private void MakePerson(Graph g, Packet p, string prefix, string name, bool withdrawal)
        {
            int yrs = p.GetInt32(prefix + "Yrs");
            if (yrs <= 0)
            {
                throw new Exception(name + " has no years of the account in this illustration");
            }

            int age_min = p.GetInt32(prefix + "LedgerAge", 0);
            int age_max = p.GetInt32(prefix + "LedgerAge", yrs - 1);

            g.DataAdd("Distributions", age_min, age_max, ColorDist, TypeBar);
            g.DataAdd("Total Distributions", age_min, age_max, ColorTotal, TypeLine);
            g.DataAdd("Account Value", age_min, age_max, ColorValue, TypeArea);

            double top = 0;
            for (int b = 0; b < yrs; b++)
            {
                int age = p.GetInt32(prefix + "LedgerAge", b);
                double dist = (double)p.GetDecimal(prefix + "RMDAmount", b);
                if (withdrawal)
                {
                    dist += (double)p.GetDecimal(prefix + "Withdrawal", b);
                }
                double total = (double)p.GetDecimal(prefix + "DistToDate", b);
                double value = (double)p.GetDecimal(prefix + "AccountValue", b);
                g.SetValue("Distributions", age, dist);
                g.SetValue("Total Distributions", age, total);
                g.SetValue("Account Value", age, value);
                top = Math.Max(top, Math.Max(dist, Math.Max(total, value)));
            }

            foreach (int age in g.PeekColumn(age_min, age_max))
            {
                g.ColumnAdd(age, age.ToString());
            }
            AddRows(g, 0, top);

            g.TitleText(new string[] { name, "Account by Age" }, 0.06f);

            int year_min = p.GetInt32(prefix + "LedgerYear", 0);
            int year_max = p.GetInt32(prefix + "LedgerYear", yrs - 1);
            g.Description = "The account of " + name + " from age " + age_min.ToString() + " in " + year_min.ToString()
                + " to age " + age_max.ToString() + " in " + year_max.ToString() + ": the value at each year end, the year's distributions and the distributions to date."
                + "\r\nBeginning balance " + TextForm.SetDollar(p.GetDecimal(prefix + "BegBalance"), 0)
                + ", total distributions " + TextForm.SetDollar(p.GetDecimal(prefix + "TotalDist"), 0)
                + ", ending balance " + TextForm.SetDollar(p.GetDecimal(prefix + "EndBalance"), 0) + ".";
        }

        /// <summary>
        /// Every year of the illustration: the account value held by each owner in turn (the
        /// client, the spouse, then the beneficiaries' shares stacked), and the distributions of
        /// the year from all owners together.
        /// </summary>
        private void MakeAll(Packet DataPerson, Packet DataIn, Packet DataOut, Graph g)
        {
            ArrayList owners = new ArrayList();

            if (DataOut.GetInt32("ClientYrs") > 0)
            {
                owners.Add(new Owner(DataOut, "Client", NameOf(DataPerson.GetString("ClientName"), "[client]"), ColorClient, true));
            }
            if (DataOut.GetBoolean("UseSpouse") && DataOut.GetInt32("SpouseYrs") > 0)
            {
                owners.Add(new Owner(DataOut, "Spouse", NameOf(DataIn.GetString("SpouseName"), "[spouse]"), ColorSpouse, true));
            }
            if (DataOut.TestArray("UltimateOut"))
            {
                int count = DataOut.SizeArray("UltimateOut");
                for (int i = 0; i < count; i++)
                {
                    Packet u = DataOut.GetPacket("UltimateOut", i);
                    if (u != null && u.GetInt32("Yrs") > 0)
                    {
                        owners.Add(new Owner(u, string.Empty, UltimateName(DataIn, i), ColorUltimate[i % ColorUltimate.Length], false));
                    }
                }
            }
            if (owners.Count == 0)
            {
                throw new Exception("The illustration has no years of the account");
            }

            int year_min = int.MaxValue;
            int year_max = int.MinValue;
            foreach (Owner o in owners)
            {
                year_min = Math.Min(year_min, o.YearFirst);
                year_max = Math.Max(year_max, o.YearLast);
            }

            // Every series spans all the years (zero outside its owner's), as the graph wants each
            // series to cover every column. Legend names must differ, so a repeated name is
            // numbered.
            g.DataAdd("Distributions", year_min, year_max, ColorDist, TypeBar);
            Hashtable used = new Hashtable(StringComparer.OrdinalIgnoreCase);
            used["Distributions"] = 1;
            bool stack = false;
            foreach (Owner o in owners)
            {
                string id = o.Name;
                for (int n = 2; used.ContainsKey(id); n++)
                {
                    id = o.Name + " (" + n.ToString() + ")";
                }
                used[id] = 1;
                o.ID = id;
                g.DataAdd(id, year_min, year_max, o.Color, TypeArea, stack ? Graph.OptionStack : 0);
                stack = true;
            }

            double[] dist = new double[year_max - year_min + 1];
            double[] held = new double[year_max - year_min + 1];
            foreach (Owner o in owners)
            {
                for (int b = 0; b < o.Yrs; b++)
                {
                    int year = o.Data.GetInt32(o.Prefix + "LedgerYear", b);
                    double value = (double)o.Data.GetDecimal(o.Prefix + "AccountValue", b);
                    double d = (double)o.Data.GetDecimal(o.Prefix + "RMDAmount", b);
                    if (o.Withdrawal)
                    {
                        d += (double)o.Data.GetDecimal(o.Prefix + "Withdrawal", b);
                    }
                    g.SetValue(o.ID, year, value);
                    dist[year - year_min] += d;
                    held[year - year_min] += value;
                }
            }

            double top = 0;
            for (int year = year_min; year <= year_max; year++)
            {
                g.SetValue("Distributions", year, dist[year - year_min]);
                top = Math.Max(top, Math.Max(dist[year - year_min], held[year - year_min]));
            }

            foreach (int year in g.PeekColumn(year_min, year_max))
            {
                g.ColumnAdd(year, year.ToString());
            }
            AddRows(g, 0, top);

            g.TitleText(new string[] { "All Years", "Account by Owner" }, 0.06f);

            g.Description = "The account from " + year_min.ToString() + " to " + year_max.ToString() + ", "
                + DataOut.GetString("TextStretchMap") + ": the value at each year end held by each owner, and the distributions of each year."
                + "\r\nTotal distributions " + TextForm.SetDollar(DataOut.GetDecimal("TotalInc"), 0)
                + " over " + DataOut.GetInt32("TotalYrs").ToString() + " years.";
        }

        // The rows of a scale from low to high, labelled in dollars.
        private void AddRows(Graph g, double low, double high)
        {
            if (high <= low)
            {
                return;
            }
            foreach (double v in g.PeekRow(low, high))
            {
                g.RowAdd(v, TextForm.SetDollar(v, 0));
            }
        }

        private static string NameOf(string name, string blank)
        {
            name = name.Trim();
            return name.Length == 0 ? blank : name;
        }

        private static string UltimateName(Packet DataIn, int pos)
        {
            string name = string.Empty;
            if (DataIn.TestArray("UltimateIn") && pos < DataIn.SizeArray("UltimateIn"))
            {
                Packet u = DataIn.GetPacket("UltimateIn", pos);
                if (u != null)
                {
                    name = u.GetString("Name");
                }
            }
            return NameOf(name, "[ultimate beneficiary " + pos.ToString() + "]");
        }

        // One owner's ledger in the out packet (or a beneficiary's own packet).
        private class Owner
        {
            public Packet Data;
            public string Prefix;
            public string Name;
            public string ID;
            public Color Color;
            public bool Withdrawal;
            public int Yrs;
            public int YearFirst;
            public int YearLast;

            public Owner(Packet data, string prefix, string name, Color color, bool withdrawal)
            {
                Data = data;
                Prefix = prefix;
                Name = name;
                ID = name;
                Color = color;
                Withdrawal = withdrawal;
                Yrs = data.GetInt32(prefix + "Yrs");
                YearFirst = data.GetInt32(prefix + "LedgerYear", 0);
                YearLast = data.GetInt32(prefix + "LedgerYear", Yrs - 1);
            }
        }
    }
}
