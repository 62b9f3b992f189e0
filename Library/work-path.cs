using System;


namespace Library
{
    public enum WorkPathType
    {
        Local,      //로컬 상자
        Common,     //모두
        // The callers' names for the user's own folder: the case store (Default), what the
        // first-run package writes (Committed) and the settings the form reads (Personal24)
        // must meet in one place.
        Default = Local,
        Committed = Local,
        Personal24 = Local
    };

    public class WorkPath
    {
        //최상위 작업 폴더
        public static string FolderRoot(WorkPathType the_type)
        {
            string folder = string.Empty;

            switch(the_type)
            {
                case WorkPathType.Local:
                    folder = folder + Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\";
                    break;
                case WorkPathType.Common:
                    folder = folder + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\";
                    break;
            }

            // Any enum value other than Local or Common leaves folder empty, so the result is just
            // "TelnoVio\", a relative path.
            folder = folder + "TelnoVio" + "\\";

            return folder;
        }

        //최상위 작업 폴더 + 게이트 폴더 + 빌드 폴더
        public static string FolderBuild(WorkPathType the_type, string the_gate, string the_build)
        {
            string folder = FolderRoot(the_type);

            // Gate and build names are appended as given, so an empty name yields a doubled
            // separator.
            folder = folder + the_gate + "\\";
            folder = folder + the_build + "\\";

            return folder;
        }       

                
        //사용자 바탕 화면
        public static string Desktop(WorkPathType the_type)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\";

            switch(the_type)
            {
                case WorkPathType.Common:
                    {
                        // Only a "\Desktop\" segment with a folder before it is rewritten; any
                        // other layout returns the user's desktop unchanged.
                        int start = path.LastIndexOf("\\Desktop\\");
                        if (start > 0)
                        {
                            string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                            int end = path.StartsWith(profile + "\\", StringComparison.OrdinalIgnoreCase)
                                ? profile.LastIndexOf("\\")
                                : path.LastIndexOf("\\", start - 1);

                            if (end > 0)
                            {
                                // Replaces the user-name segment, e.g. "C:\Users\kim\Desktop\"
                                // becomes "C:\Users\All Users\Desktop\".
                                path = path.Substring(0, end + 1) + "All Users" + path.Substring(start);
                            }
                        }
                    }
                    break;
            }

            return path;
        }
    }
}
