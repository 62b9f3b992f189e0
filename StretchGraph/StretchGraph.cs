/*
 * Defines a graph type built on Library.BaseGraph whose constructor fills the inherited version,
 * comment and path fields from the assembly's metadata.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using Library;

namespace StretchGraph
{
    public partial class StretchGraph : Library.BaseGraph
    {
        /// <summary>
        /// With no explicit values, the members take 0, 1 and 2 in declaration order, so reordering
        /// them changes their underlying numbers.
        /// </summary>
        protected enum MyAccount
        {
            TradIRA,
            RothIRA,
            NonQualified
        };

        public StretchGraph()
        {
            Library.AssemblyInfo iAssemblyInfo = new Library.AssemblyInfo(); // used to get version number, description and path

            VNum = iAssemblyInfo.Version.ToString();
            Comment = iAssemblyInfo.Description;
            this.RPath = iAssemblyInfo.RPath;

            VNum = "1";
        }
    }
}
