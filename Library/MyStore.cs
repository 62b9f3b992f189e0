using System.Collections;
using System.Windows.Forms;
using System.IO;
using Library;
namespace Library
{
    /// <summary>
	/// Class MyStore adds to FileStore, WorkPath, and Form.
	/// </summary>
	public class MyStore
	{
		// data:
		public string TheGate;
		public string TheBuild;
		public string FileDir;
		public string FilePrefix;
		public ArrayList Columns;
        // methods:
        /// <summary>
        /// MyStore constructor sets defaults.
        /// </summary>
        public MyStore()
        {
            TheGate = string.Empty;
            TheBuild = string.Empty;
            FileDir = string.Empty;
            FilePrefix = string.Empty;
            // All fields start empty rather than null, so the path getters and Length checks work
            // before setup, though on empty paths.
            Columns = new ArrayList();
        }
        /// <summary>
        /// PathToRoot is the default root folder.
        /// </summary>
		private string PathToRoot
		{
			get
			{
                string s = WorkPath.FolderRoot(WorkPathType.Default);
				return s;
			}
		}
		/// <summary>
		/// PathToBackup is the default backup folder.
		/// </summary>
		public string PathToBackup
		{
			get
			{
                string s = WorkPath.FolderRoot(WorkPathType.Default);
				// The backup folder sits under the root, not the build, so backups from every gate
				// and build share one folder.
				s += "Backup\\";
				return s;
			}
		}
		/// <summary>
		/// PathToBuild is the path to the main build folder.
		/// </summary>
		public string PathToBuild
		{
			get
			{
                // TheGate and TheBuild pick the folder; with both left empty the path rests only
                // on the root.
                string s = WorkPath.FolderBuild(WorkPathType.Default, TheGate, TheBuild);
				return s;
			}
		}
		/// <summary>
		/// PathToStore is the path from current build root to the inner store folder.
		/// </summary>
		public string PathToStore
		{
			get
			{
                string s = WorkPath.FolderBuild(WorkPathType.Default, TheGate, TheBuild);
				// With an empty FileDir this is the build folder plus a bare backslash, so set
				// FileDir before calling Make, Load or Save.
				s += FileDir + "\\";
				return s;
			}
		}
        /// <summary>
        /// Make ensures that the folders exist.
        /// </summary>
        public void Make()
        {
            // Store and backup folders are made here; MakeDef makes only the build folder.
            string s = PathToStore;
            Directory.CreateDirectory(s);
            string q = PathToBackup;
            Directory.CreateDirectory(q);
        }
        /// <summary>
        /// MakeDef makes the build folders.
        /// </summary>
        public void MakeDef()
        {
            string s = PathToBuild;
            Directory.CreateDirectory(s);
        }
        /// <summary>
        /// Now it moves the files in the path indicated that have the file prefix indicated.
        /// </summary>
        /// <param name="path">The path to check.</param>
        public void Move(string path)
        {
            try
            {
                // With no FileDir the old folder would be the path itself and its whole tree would
                // be deleted below, so nothing is moved.
                if (FileDir.Length > 0)
                {
                    string d = path + FileDir + "\\";
                    if (Directory.Exists(d))
                    {
                        string prefix = FilePrefix;
                        string t = PathToStore;
                        string sub = string.Empty;
                        // The pattern is built from FilePrefix; with an empty prefix every XML
                        // file in the old folder matches and is moved with its whole name.
                        foreach (string t_name in Directory.GetFiles(d, prefix + "*.XML"))
                        {
                            string name = Path.GetFileName(t_name);
                            // The prefix is cut from the name, so a file matched as prefix plus
                            // "A.XML" lands in the store as "A.XML".
                            name = name.Substring(prefix.Length);
                            string to_name = t + sub + name;
                            // An existing file in the store wins: the old copy is dropped, never
                            // written over, so a migration run twice changes nothing.
                            if (!File.Exists(to_name))
                            {
                                File.Move(t_name, to_name);
                            }
                            else
                            {
                                File.Delete(t_name);
                            }
                        }
                        // The old folder is removed only after every match has been moved or
                        // deleted, and the catch below hides any failure, so a locked file leaves
                        // the rest of the old folder in place.
                        Directory.Delete(d, true);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// MoveDef moves a file it it is in the old default folder instead of the file store.
        /// </summary>
        /// <param name="path">The path to the old default folder.</param>
        public void MoveDef(string path)
        {
            try
            {
                // With no FileDir the default name would be just ".XML", so nothing is moved.
                if (FileDir.Length > 0)
                {
                    string p = path;
                    string prefix = FilePrefix;
                    string name = FileDir + ".XML";
                    string f = p + prefix + name;
                    if (File.Exists(f))
                    {
                        string t = PathToBuild;
                        string sub = string.Empty;
                        // The moved file keeps FileDir plus ".XML" but loses the prefix, which is
                        // the name LoadDef and SaveDef hand to FileStore.
                        string to_f = t + sub + name;
                        if (!File.Exists(to_f))
                        {
                            File.Move(f, to_f);
                        }
                        else
                        {
                            // As in Move, an existing default file in the build folder wins and
                            // the old one is deleted.
                            File.Delete(f);
                        }
                    }
                }
            }
            catch { }
        }
		/// <summary>
		/// Select returns the file name selected from the current store.
		/// </summary>
		/// <param name="parent_form">The parent form for the popup dialog.</param>
		/// <param name="parent_init">The parent init file.</param>
		/// <param name="grow_rate">The grow rate of the parent form.</param>
		/// <returns>The result.</returns>
		public string Select(Form parent_form, InitFile parent_init, float grow_rate)
		{
            ArrayList columns = Columns;
            string path = PathToStore;
            string sub = string.Empty;
            string s = FileStore.Select(parent_form, parent_init, grow_rate, path, sub, columns);
            return s;
        }
        /// <summary>
        /// Load returns the data loaded from the specified file or an empty array list.
        /// </summary>
        /// <param name="f_name">The name of the file to load.</param>
        /// <returns>The result.</returns>
        public ArrayList Load(string f_name)
        {
            ArrayList ray = new ArrayList();
            try
            {
                // the path in parameter is the path from the build root to the inner XML folder.
                string p = PathToStore;
                string sub = string.Empty;
                ray = FileStore.Load(p, sub, f_name);
            }
            catch
            {
                // Load warns the user and returns an empty list, so callers get a list on failure
                // too.
                MessageBox.Show("Could not load the file.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return ray;
        }
        /// <summary>
        /// LoadDef returns the data loaded from the default file at the main build folder
        /// or it returns an empty array list.
        /// </summary>
        /// <returns>The result.</returns>
        public ArrayList LoadDef()
        {
            ArrayList ray = new ArrayList();
            try
            {
                string p = PathToBuild;
                string sub = string.Empty;
                string f_name = FileDir;
                ray = FileStore.Load(p, sub, f_name);
            }
            catch { }
            return ray;
        }
		/// <summary>
		/// Save sets the file passed in the current file store.
		/// </summary>
		/// <param name="data">The data to save.</param>
		/// <param name="f_name">The name of the file to save.</param>
		public void Save(ArrayList data, string f_name)
		{
            try
            {
                // the path in parameter is the path from the build root to the inner XML folder.
                string p = PathToStore;
                string sub = string.Empty;
                FileStore.Save(p, sub, f_name, data);
            }
            catch
            {
                MessageBox.Show("Could not save the file.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// SaveDef stores the data at the main build folder to the default file.
        /// </summary>
        /// <param name="data">The data to save.</param>
        public void SaveDef(ArrayList data)
        {
            try
            {
                string p = PathToBuild;
                string sub = string.Empty;
                string f_name = FileDir;
                FileStore.Save(p, sub, f_name, data);
            }
            catch { }
        }
        /// <summary>
        /// Backup saves the contents of the store folder to an archive in the backup folder.
        /// </summary>
        /// <param name="parent_form">The parent form of the control error.</param>
        /// <param name="parent_init">The parent init file.</param>
        /// <param name="grow_rate">The grow rate of the parent form.</param>
        public void Backup(Form parent_form, InitFile parent_init, float grow_rate)
        {
            try
            {
                string s_build = TheBuild;
                string s_bck = PathToStore;
                // An empty file name is passed on to FileStore, which decides the archive name.
                string f_name = string.Empty;
                string f_dest = PathToBackup;
                // TheBuild goes along with the store path and the backup folder.
                FileStore.Backup(parent_form, parent_init, grow_rate, s_build, s_bck, f_name, f_dest);
            }
            catch
            {
                MessageBox.Show("Could not backup.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// Restore restore the contents of an archive in the backup folder to the store folder.
        /// </summary>
        /// <param name="parent_form">The parent form of the control error.</param>
        /// <param name="parent_init">The parent init file.</param>
        /// <param name="grow_rate">The grow rate of the parent form.</param>
        public void Restore(Form parent_form, InitFile parent_init, float grow_rate)
        {
            try
            {
                string s_build = TheBuild;
                string s_bck = PathToStore;
                // As in Backup, an empty file name is passed and FileStore picks which archive to
                // read.
                string f_name = string.Empty;
                string f_src = PathToBackup;
                FileStore.Restore(parent_form, parent_init, grow_rate, s_build, s_bck, f_name, f_src);
            }
            catch
            {
                MessageBox.Show("Could not restore.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
    /// <summary>
    /// StoreWriteOver controls writing over a stored object.
    /// </summary>
    public enum StoreWriteOver
    {
        /// <summary>
        /// Choose is -1 and lies apart from the other values, which count up from 0.
        /// </summary>
        Choose = -1,
        Never = 0,
        Always = 1,
        Update = 2,
        Restore = 3
    }
}
