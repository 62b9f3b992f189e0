    /*
     * Abstract base for root objects that read and write markup and fill a result list from a
     * database; its helper joins a table and guid into one step string.
     */
    using System.Collections;
    using System.Windows.Forms;

    namespace Library {
        public abstract class BasicRoot {
            // variables
            public string root_guid;
            public bool keep_deleted;
            public ArrayList result;

            // functions
            public abstract void MarkupIn(RootModeMarkup m, string t);
            public abstract string MarkupOut(RootModeMarkup m);

            public abstract void GetResult(Database d);

            // constructor
            public BasicRoot() {
                // Fields start empty or false, and the result list is created here.
                this.root_guid = string.Empty;
                this.keep_deleted = false;
                this.result = new ArrayList();
            }

            // helper functions
            protected string NextStep(string next_table, string next_guid) {
                string s = string.Empty;

                // Both arguments must be non-null; ("a","1") gives "a,1", but ("a","") gives "".
                if (next_table.Length > 0 && next_guid.Length > 0)
                    s = next_table + "," + next_guid;

                return s;
            }
        }
    }
