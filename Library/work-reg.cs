using System;
using Microsoft.Win32;


namespace Library
{
    // The program keeps ONE registry store, under Software\TelnoVio of the current user (on
    // Mono a folder of files). The callers name it in several ways and meet there: the launcher
    // writes Install under User and Integrate lists it under Machine; Credential writes Activate
    // under LocalMachine and the crash report reads it under User. So every name is the same
    // value. The current user's key needs no administrator rights to write.
    public enum WorkRegType
    {
        User,
        Machine = User,
        LocalMachine = User,
        Hard = User,
        System = User,
        CodeName = User
    };

    // Read opens existing keys only, read-only; Write opens them writable and creates the
    // missing ones (a first run has none).
    public enum WorkRegMode
    {
        Read,
        ReadOnly = Read,
        Write,
        WriteOnly = Write,
        WriteCreate = Write
    };

    //열린 레지스트리 키 하나: WorkReg 로 열고 StepIn 으로 내려간다
    public class WorkRegKey
    {
        private WorkRegType the_type;
        private WorkRegMode the_mode;
        private string the_path;
        private RegistryKey the_key;

        public WorkRegKey(WorkRegType the_type, WorkRegMode the_mode)
        {
            this.the_type = the_type;
            this.the_mode = the_mode;
            this.the_path = string.Empty;
            this.the_key = null;
        }

        // The open key (null until WorkReg opened one).
        public RegistryKey Key
        {
            get { return the_key; }
        }

        // Path of the open key below the hive, e.g. "Software\TelnoVio\Gate\Build".
        public string Path
        {
            get { return the_path; }
        }

        public WorkRegMode Mode
        {
            get { return the_mode; }
        }

        private RegistryKey Hive
        {
            get { return Registry.CurrentUser; }
        }

        private bool Writable
        {
            get { return the_mode == WorkRegMode.Write; }
        }

        // Opens the_path (below the hive) in place of the current key; false when it is missing
        // (read) or cannot be opened or created.
        internal bool Open(string path)
        {
            Close();

            RegistryKey k = null;
            try
            {
                if (Writable)
                    k = Hive.CreateSubKey(path);
                else
                    k = Hive.OpenSubKey(path, false);
            }
            catch
            {
                k = null;
            }

            if (k != null)
            {
                the_key = k;
                the_path = path;
            }
            return k != null;
        }

        //하위 키로 이동
        public bool StepIn(string name)
        {
            if (the_key == null || name == null || name.Length == 0)
                return false;

            return Open(the_path + "\\" + name);
        }

        public void Close()
        {
            Close(false);
        }

        // Close(true) also deletes the open key with its subkeys, then the parents this left
        // empty, up to the program's root: the record is gone, not just emptied. A key opened
        // for reading is only closed.
        public void Close(bool delete)
        {
            if (the_key != null)
            {
                the_key.Close();
                the_key = null;
            }

            if (delete && Writable && the_path.Length > 0)
            {
                try
                {
                    Hive.DeleteSubKeyTree(the_path, false);

                    string root = WorkReg.PathToRoot();
                    string path = the_path;
                    int cut = path.LastIndexOf('\\');
                    while (cut > 0)
                    {
                        path = path.Substring(0, cut);
                        if (path.Length <= root.Length)
                            break;
                        RegistryKey k = Hive.OpenSubKey(path, false);
                        if (k == null)
                            break;
                        bool empty = k.SubKeyCount == 0 && k.ValueCount == 0;
                        k.Close();
                        if (!empty)
                            break;
                        Hive.DeleteSubKey(path, false);
                        cut = path.LastIndexOf('\\');
                    }
                }
                catch
                {
                    // A key that cannot be deleted stays; the caller has cleared its values.
                }
            }

            the_path = string.Empty;
        }
    }

    //레지스트리 작업 위치: WorkPath 의 레지스트리 짝
    public class WorkReg
    {
        // Root of the program's keys below the hive.
        public static string PathToRoot()
        {
            return "Software" + "\\" + "TelnoVio";
        }

        // Key of a gate and build below Software, as KeyPath takes it: "TelnoVio\Gate\Build".
        // Empty names are left out rather than making an empty key name.
        public static string PathToBuild(string the_gate, string the_build)
        {
            string path = "TelnoVio";

            if (the_gate != null && the_gate.Length > 0)
                path = path + "\\" + the_gate;
            if (the_build != null && the_build.Length > 0)
                path = path + "\\" + the_build;

            return path;
        }

        //최상위 키
        public static bool KeyRoot(WorkRegKey the_key)
        {
            return the_key.Open(PathToRoot());
        }

        // the_path is below Software, as PathToBuild gives it.
        public static bool KeyPath(WorkRegKey the_key, string the_path)
        {
            string path = (the_path == null) ? string.Empty : the_path.Trim('\\');
            if (path.Length == 0)
                return false;

            return the_key.Open("Software" + "\\" + path);
        }

        //최상위 키 + 게이트 키 + 빌드 키
        public static bool KeyBuild(WorkRegKey the_key, string the_gate, string the_build)
        {
            return KeyPath(the_key, PathToBuild(the_gate, the_build));
        }
    }

    // Value helpers for an open key.
    public class RegKeyUtil
    {
        // Deletes every value of the key (named and default); subkeys stay.
        public static void ValueClear(RegistryKey k)
        {
            if (k == null)
                return;

            foreach (string name in k.GetValueNames())
            {
                k.DeleteValue(name, false);
            }
        }

        // Copies every value with its kind; a value the target already has is replaced only
        // when overwrite is set.
        public static void ValueCopy(RegistryKey from, RegistryKey to, bool overwrite)
        {
            if (from == null || to == null)
                return;

            foreach (string name in from.GetValueNames())
            {
                if (!overwrite && to.GetValue(name) != null)
                    continue;

                object data = from.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                if (data == null)
                    continue;

                RegistryValueKind kind = RegistryValueKind.Unknown;
                try
                {
                    kind = from.GetValueKind(name);
                }
                catch
                {
                }

                if (kind == RegistryValueKind.Unknown)
                    to.SetValue(name, data);
                else
                    to.SetValue(name, data, kind);
            }
        }
    }
}
