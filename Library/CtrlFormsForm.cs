/*
 * Models a form document made of pages (IFormsPage) plus form-level settings, script handlers and
 * custom properties, and saves and loads it as a versioned binary file. FileOut writes a header, a
 * layout byte of 10 and length-prefixed UTF-8 fields, then one record per page. FileIn first
 * resets every field to its default, then reads the same sequence, skipping fields that lower
 * layout numbers lack. Most other members walk the shared page list to gather scripts, render,
 * print, find data or count signatures. Host behaviour comes in through the Execute, Status and
 * Signature callbacks, and IFormsStatus carries the first data problem a page reports.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Library;

namespace Library
{
    /// <summary>
    /// Holds one form: its saved settings, its runtime state and its pages. The constructor, FileIn
    /// and Import all apply the same default values, so a field missing from an older file keeps
    /// the constructor's value.
    /// </summary>
    public class IFormsForm
    {
        /// <summary>
        /// FileName, Path and Name are not written by FileOut. They are derived from the path
        /// passed to FileOut or FileIn.
        /// </summary>
        public string FileName;
        public string Path;
        public string Name;
        public string Ver;
        public string Title;
        /// <summary>
        /// Saved only in layout 8 and above. FileIn reads it only when the layout byte is greater
        /// than 7.
        /// </summary>
        public string Tree;
        /// <summary>
        /// The six On* handler texts are each wrapped as a Sub block by Scripts. They are saved
        /// with 32-bit length prefixes, unlike the 16-bit prefixes used for most other strings.
        /// </summary>
        public string OnLoadFile;
        public string OnLoadData;
        public string OnSetup;
        public string OnEntry;
        public string OnExit;
        public string OnStatus;
        public string Notes;
        /// <summary>
        /// Index is not written by FileOut. When it has the form {name}, SortBy and FullTitle show
        /// the value of the data field with that name instead of the literal text.
        /// </summary>
        public string Index;
        /// <summary>
        /// Not saved to the file. It can only be changed through PropSet, which marks the form
        /// dirty.
        /// </summary>
        public bool AutoRecur;
        public string FontName;
        /// <summary>
        /// Both font sizes are stored as 16-bit values and are read back only for layouts above 2.
        /// </summary>
        public int FontSizeMin;
        public int FontSizeMax;
        public Color ColorOfData;
        public Color ColorOfSig;
        public string ImageType;
        public string PrintPack;
        public string Contract;
        public bool NoPrint;
        public bool NoPartial;
        /// <summary>
        /// Holds extra named properties that PropGet and PropSet fall back to when a name is not
        /// built in. It is saved as the text produced by Custom.TextOut.
        /// </summary>
        public Packet Custom;
        public string LangKey;

        /// <summary>
        /// Holds IFormsPage objects. Every loop in this class casts its items to that type, so
        /// nothing else should be added.
        /// </summary>
        public ArrayList List;
        /// <summary>
        /// Appended as "#n" by FullTitle and FullName only when above zero. It is not saved and is
        /// reset to 0 by FileIn and Import.
        /// </summary>
        public int Number;

        /// <summary>
        /// Set by PropSet when a value actually changes. Clean reports it and resets it.
        /// </summary>
        public bool Dirty;
        public bool Design;

        /// <summary>
        /// These callbacks are optional. DoScript, Clean and SignatureGet check each one for null
        /// and skip the call when it is not set.
        /// </summary>
        public CallbackExecute Execute;
        public CallbackStatus Status;
        public CallbackSignature Signature;

        // Constructors/Destructor:

        public IFormsForm()
        {
            FileName = String.Empty;
            Path = String.Empty;
            Name = String.Empty;
            Ver = "1";          // Zero is for old file format
            Title = String.Empty;
            Tree = String.Empty;
            OnLoadFile = String.Empty;
            OnLoadData = String.Empty;
            OnSetup = String.Empty;
            OnEntry = String.Empty;
            OnExit = String.Empty;
            OnStatus = String.Empty;
            Notes = String.Empty;
            Index = String.Empty;
            AutoRecur = false;
            // Defaults:
            FontName = "Microsoft Sans Serif";
            FontSizeMin = 8;
            FontSizeMax = 11;
            ColorOfData = Color.Black;
            ColorOfSig = Color.Black;
            ImageType = "BMP";
            PrintPack = String.Empty;
            Contract = String.Empty;
            NoPrint = false;
            NoPartial = false;
            Custom = new Packet();
            LangKey = "en-us";

            List = new ArrayList();
            Number = 0;

            Dirty = false;
            Design = false;

            Execute = null;
            Status = null;
            Signature = null;
        }

        /// <summary>
        /// The finalizer calls Free on every page still in List.
        /// </summary>
        ~IFormsForm()
        {
            this.Free();
        }

        // Properties:

        public string Scripts
        { 
            // Builds one script text in a fixed order: LoadFile, LoadData, Setup, Entry, Exit,
            // Status, then each page's Scripts in list order. A handler that is empty or
            // whitespace-only adds nothing. For example, if only OnSetup is "x=1", the result is
            // "\r\n\r\nSub Setup    {}\r\nx=1\r\nEndSub\r\n" followed by the page scripts.
            get 
            {
                string s = String.Empty;
                s += OnLoadFile.Trim().Length == 0 ? String.Empty : "\r\n\r\nSub LoadFile {}\r\n" + OnLoadFile + "\r\nEndSub\r\n";
                s += OnLoadData.Trim().Length == 0 ? String.Empty : "\r\n\r\nSub LoadData {}\r\n" + OnLoadData + "\r\nEndSub\r\n";
                s += OnSetup.Trim().Length == 0 ? String.Empty : "\r\n\r\nSub Setup    {}\r\n" + OnSetup + "\r\nEndSub\r\n";
                s += OnEntry.Trim().Length == 0 ? String.Empty : "\r\n\r\nSub Entry    {}\r\n" + OnEntry + "\r\nEndSub\r\n";
                s += OnExit.Trim().Length  == 0 ? String.Empty : "\r\n\r\nSub Exit     {}\r\n" + OnExit + "\r\nEndSub\r\n";
                s += OnStatus.Trim().Length == 0 ? String.Empty : "\r\n\r\nSub Status   {}\r\n" + OnStatus + "\r\nEndSub\r\n";

                int c = List.Count;
                for (int i = 0; i < c; i++)
                {
                    IFormsPage tp = (IFormsPage)List[i];
                    s += tp.Scripts;
                }

                return s;
            } 
        }
        public string SortBy    
        { 
            // Returns Title + Index, and when Index is braced it also adds the named data field's
            // ToString value. For example, Title "Bill" with Index "{Cust}" and field Cust showing
            // "Ann" gives "Bill{Cust}Ann". If the field is not found, nothing is added after the
            // braces.
            get 
            { 
                string s = String.Empty;
                s += Title;
                s += Index;

                // Check if index string has name encoding:
                if (Index.StartsWith("{") && Index.EndsWith("}"))
                {
                    string t = String.Empty;
                    // The braces are stripped and the inner name is trimmed, so "{ Cust }" looks
                    // up "Cust". GetData then returns the first match found across all pages.
                    IFormsData td = this.GetData(Index.Substring(1, Index.Length - 2).Trim());
                    if (td != null)
                    {
                        t = td.ToString();
                    }
                    s += t;
                }

                return s;
            } 
        }
        public string RootTitle 
        { 
            // Returns Title, or "Unknown" when Title is empty, with a plain Index added in
            // parentheses. For example, Title "Bill" and Index "7" give "Bill (7)". A braced Index
            // is left out entirely rather than resolved.
            get 
            {
                string s = String.Empty;
                if (Title.Length > 0)
                {
                    s += Title;
                }
                else
                {
                    s += "Unknown";
                }
                // Append index only if it's not {name encoded}:
                if (Index.Length > 0)
                {
                    if (!Index.StartsWith("{") || !Index.EndsWith("}"))
                    {
                        s += " (" + Index + ")";
                    }
                }
                return s;
            } 
        }
        public string RootName
        { 
            // Returns Name with any Index appended in parentheses with no space, for example
            // "tax(7)". Unlike RootTitle, a braced Index is included literally.
            get 
            {
                string s = String.Empty;
                s += Name;
                if (Index.Length > 0)
                {
                    s += "(" + Index + ")";
                }
                return s;
            } 
        }
        public string FullTitle 
        { 
            // Returns Title, or "Unknown" when Title is empty. A plain Index is added as "
            // (Index)" and Number as " #n". For example, "Bill", "7" and 3 give "Bill (7) #3". A
            // braced Index is replaced by the field's value, or by "()" if the field is missing,
            // and in that case Number is not shown.
            get 
            {
                string s = String.Empty;
                if (Title.Length > 0)
                {
                    s += Title;
                }
                else
                {
                    s += "Unknown";
                }
                bool no = true;
                if (Index.Length > 0)
                {
                    // Check if index string has name encoding:
                    if (Index.StartsWith("{") && Index.EndsWith("}"))
                    {
                        string t = String.Empty;
                        IFormsData td = this.GetData(Index.Substring(1, Index.Length - 2).Trim());
                        if (td != null)
                        {
                            t = td.ToString();
                        }
                        s += " (" + t + ")";
                        no = false;
                    }
                    else
                    {
                        s += " (" + Index + ")";
                    }
                }
                if (no == true)
                {
                    if (Number > 0)
                    {
                        s += " #" + Number.ToString();
                    }
                }
                return s;
            } 
        }
        public string FullName  
        { 
            // Returns Name, then "(Index)", then "#Number" when Number > 0, all with no spaces.
            // For example, "tax", "7" and 2 give "tax(7)#2".
            get 
            {
                string s = String.Empty;
                s += Name;
                if (Index.Length > 0)
                {
                    s += "(" + Index + ")";
                }
                if (Number > 0)
                {
                    s += "#" + Number.ToString();
                }
                return s;
            } 
        }

        // Methods:

        public void Free()
        {
            // Calls Free on each page but leaves them in List. FileIn and Import clear the list
            // themselves right after calling Free.
            int c = List.Count;
            for (int i = 0; i < c; i++)
            {
                IFormsPage tp = (IFormsPage)List[i];
                tp.Free();
            }
        }
        public void FileOut(string fname)
        {
            // FileMode.Create replaces any existing file. Fields must be written in exactly the
            // order that FileIn and GetTitle read them.
            FileStream fs = new FileStream(fname, FileMode.Create, FileAccess.Write);
            IFormsHead fh = new IFormsHead();
            fh.Write(fs);

            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] data;
            int count;

            // Layout number 10 makes FileIn read every optional field below, since every version
            // check in FileIn is "greater than" a value up to 9.
            ByteStream.PutByte(fs, 10);      // Encoding of file layout

            data = utf8.GetBytes(Ver);
            count = data.Length;
            // Ver, Title and Tree get 16-bit length prefixes, written as a short cast of the UTF-8
            // byte count, not the character count.
            ByteStream.PutInt16(fs, (short)count);
            fs.Write(data, 0, count);

            data = utf8.GetBytes(Title);
            count = data.Length;
            ByteStream.PutInt16(fs, (short)count);
            fs.Write(data, 0, count);

            data = utf8.GetBytes(Tree);
            count = data.Length;
            ByteStream.PutInt16(fs, (short)count);
            fs.Write(data, 0, count);

            data = utf8.GetBytes(OnLoadFile);
            count = data.Length;
            // Handler scripts get 32-bit length prefixes, so long script text keeps its full byte
            // count.
            ByteStream.PutInt32(fs, count);
            fs.Write(data, 0, count);

            data = utf8.GetBytes(OnLoadData);
            count = data.Length;
            ByteStream.PutInt32(fs, count);
            fs.Write(data, 0, count);

            data = utf8.GetBytes(OnSetup);
            count = data.Length;
            ByteStream.PutInt32(fs, count);
            fs.Write(data, 0, count);

            data = utf8.GetBytes(OnEntry);
            count = data.Length;
            ByteStream.PutInt32(fs, count);
            fs.Write(data, 0, count);

            data = utf8.GetBytes(OnExit);
            count = data.Length;
            ByteStream.PutInt32(fs, count);
            fs.Write(data, 0, count);

            data = utf8.GetBytes(OnStatus);
            count = data.Length;
            ByteStream.PutInt32(fs, count);
            fs.Write(data, 0, count);

            data = utf8.GetBytes(Notes);
            count = data.Length;
            ByteStream.PutInt16(fs, (short)count);
            fs.Write(data, 0, count);

            data = utf8.GetBytes(FontName);
            count = data.Length;
            ByteStream.PutInt16(fs, (short)count);
            fs.Write(data, 0, count);

            ByteStream.PutInt16(fs, (short)FontSizeMin);
            ByteStream.PutInt16(fs, (short)FontSizeMax);

            // Colors are stored as 32-bit ARGB values and restored with Color.FromArgb.
            ByteStream.PutInt32(fs, ColorOfData.ToArgb());
            ByteStream.PutInt32(fs, ColorOfSig.ToArgb());

            data = utf8.GetBytes(ImageType);
            count = data.Length;
            ByteStream.PutInt16(fs, (short)count);
            fs.Write(data, 0, count);

            data = utf8.GetBytes(PrintPack);
            count = data.Length;
            ByteStream.PutInt16(fs, (short)count);
            fs.Write(data, 0, count);

            data = utf8.GetBytes(Contract);
            count = data.Length;
            ByteStream.PutInt16(fs, (short)count);
            fs.Write(data, 0, count);

            // Flags are written as 255 for true and 0 for false. FileIn treats any nonzero byte as
            // true.
            if (NoPrint == true)
            {
                ByteStream.PutByte(fs, 255);
            }
            else
            {
                ByteStream.PutByte(fs, 0);
            }

            if (NoPartial == true)
            {
                ByteStream.PutByte(fs, 255);
            }
            else
            {
                ByteStream.PutByte(fs, 0);
            }

            string s = Custom.TextOut();
            data = utf8.GetBytes(s);
            count = data.Length;
            ByteStream.PutInt16(fs, (short)count);
            fs.Write(data, 0, count);

            data = utf8.GetBytes(LangKey);
            count = data.Length;
            ByteStream.PutInt16(fs, (short)count);
            fs.Write(data, 0, count);

            // Each page is written as marker byte 1 followed by the page's own data. Marker 0 ends
            // the list, and FileIn rejects any other marker.
            count = List.Count;
            for (int i = 0; i < count; i++)
            {
                IFormsPage tp = (IFormsPage)List[i];
                ByteStream.PutByte(fs, 1);
                tp.FileOut(fs);
            }

            ByteStream.PutByte(fs, 0);

            fs.Close();

            // The file identity fields are updated only after the stream is closed, so a write
            // that throws leaves them unchanged.
            FileName = fname;
            Path = GetPath(fname);
            Name = GetName(fname);
        }
        /// <summary>
        /// Empties the form and restores defaults before checking that the file exists. A missing
        /// file therefore leaves an empty form and then throws.
        /// </summary>
        public void FileIn(string fname)
        {
            this.Free();
            List.Clear();

            FileName = String.Empty;
            Path = String.Empty;
            Name = String.Empty;
            Ver = "1";          // Zero is for old file format
            Title = String.Empty;
            Tree = String.Empty;
            OnLoadFile = String.Empty;
            OnLoadData = String.Empty;
            OnSetup = String.Empty;
            OnEntry = String.Empty;
            OnExit = String.Empty;
            OnStatus = String.Empty;
            Notes = String.Empty;
            Index = String.Empty;
            AutoRecur = false;
            // Defaults:
            FontName = "Microsoft Sans Serif";
            FontSizeMin = 8;
            FontSizeMax = 11;
            ColorOfData = Color.Black;
            ColorOfSig = Color.Black;
            ImageType = "BMP";
            PrintPack = String.Empty;
            Contract = String.Empty;
            NoPrint = false;
            NoPartial = false;
            Custom = new Packet();
            LangKey = "en-us";
            Number = 0;
            Dirty = false;

            if (System.IO.File.Exists(fname))
            {
                FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read);
                IFormsHead fh = new IFormsHead();
                // The header is passed to Test before the layout byte is read, so the stream
                // position is past the header at that point.
                fh.Test(fs);

                FileName = fname;
                Path = GetPath(fname);
                Name = GetName(fname);

                UTF8Encoding utf8 = new UTF8Encoding();
                byte[] data;
                int count;

                // The layout byte decides which fields are present. Each "ov > k" check reads a
                // field only from files whose layout is at least k+1. For example, with ov = 5,
                // Ver, Tree, OnLoadFile, OnLoadData, Custom and LangKey are skipped and keep their
                // defaults, but both flags are read.
                int ov = ByteStream.GetByte(fs);         // Encoding of file layout
                if (ov > 8)
                {
                    count = ByteStream.GetInt16(fs);
                    // Every length is checked by NewBuffer against the bytes left in the file
                    // before a buffer is allocated.
                    data = NewBuffer(fs, count);
                    fs.Read(data, 0, count);
                    Ver = utf8.GetString(data, 0, count);
                }

                count = ByteStream.GetInt16(fs);
                data = NewBuffer(fs, count);
                fs.Read(data, 0, count);
                Title = utf8.GetString(data, 0, count);

                if (ov > 7)
                {
                    count = ByteStream.GetInt16(fs);
                    data = NewBuffer(fs, count);
                    fs.Read(data, 0, count);
                    Tree = utf8.GetString(data, 0, count);
                }

                if (ov > 9)
                {
                    count = ByteStream.GetInt32(fs);
                    data = NewBuffer(fs, count);
                    fs.Read(data, 0, count);
                    OnLoadFile = utf8.GetString(data, 0, count);

                    count = ByteStream.GetInt32(fs);
                    data = NewBuffer(fs, count);
                    fs.Read(data, 0, count);
                    OnLoadData = utf8.GetString(data, 0, count);
                }

                // OnSetup, OnEntry, OnExit, OnStatus and Notes are present in every layout, so
                // they are read without a version check.
                count = ByteStream.GetInt32(fs);
                data = NewBuffer(fs, count);
                fs.Read(data, 0, count);
                OnSetup = utf8.GetString(data, 0, count);

                count = ByteStream.GetInt32(fs);
                data = NewBuffer(fs, count);
                fs.Read(data, 0, count);
                OnEntry = utf8.GetString(data, 0, count);

                count = ByteStream.GetInt32(fs);
                data = NewBuffer(fs, count);
                fs.Read(data, 0, count);
                OnExit = utf8.GetString(data, 0, count);

                count = ByteStream.GetInt32(fs);
                data = NewBuffer(fs, count);
                fs.Read(data, 0, count);
                OnStatus = utf8.GetString(data, 0, count);

                count = ByteStream.GetInt16(fs);
                data = NewBuffer(fs, count);
                fs.Read(data, 0, count);
                Notes = utf8.GetString(data, 0, count);

                // FontName and the two font sizes share the same layout threshold as PrintPack (ov
                // > 2), but they come earlier in the stream, before the colors.
                if (ov > 2)
                {
                    count = ByteStream.GetInt16(fs);
                    data = NewBuffer(fs, count);
                    fs.Read(data, 0, count);
                    FontName = utf8.GetString(data, 0, count);

                    FontSizeMin = ByteStream.GetInt16(fs);
                    FontSizeMax = ByteStream.GetInt16(fs);
                }

                if (ov > 0)
                {
                    ColorOfData = Color.FromArgb(ByteStream.GetInt32(fs));
                    ColorOfSig = Color.FromArgb(ByteStream.GetInt32(fs));
                }

                if (ov > 1)
                {
                    count = ByteStream.GetInt16(fs);
                    data = NewBuffer(fs, count);
                    fs.Read(data, 0, count);
                    ImageType = utf8.GetString(data, 0, count);
                }

                if (ov > 2)
                {
                    count = ByteStream.GetInt16(fs);
                    data = NewBuffer(fs, count);
                    fs.Read(data, 0, count);
                    PrintPack = utf8.GetString(data, 0, count);
                }

                if (ov > 3)
                {
                    count = ByteStream.GetInt16(fs);
                    data = NewBuffer(fs, count);
                    fs.Read(data, 0, count);
                    Contract = utf8.GetString(data, 0, count);
                }

                if (ov > 4)
                {
                    if (ByteStream.GetByte(fs) == 0)
                    {
                        NoPrint = false;
                    }
                    else
                    {
                        NoPrint = true;
                    }
                    if (ByteStream.GetByte(fs) == 0)
                    {
                        NoPartial = false;
                    }
                    else
                    {
                        NoPartial = true;
                    }
                }

                if (ov > 5)
                {
                    count = ByteStream.GetInt16(fs);
                    data = NewBuffer(fs, count);
                    fs.Read(data, 0, count);
                    Custom.TextIn(utf8.GetString(data, 0, count));
                }

                if (ov > 6)
                {
                    count = ByteStream.GetInt16(fs);
                    data = NewBuffer(fs, count);
                    fs.Read(data, 0, count);
                    LangKey = utf8.GetString(data, 0, count);
                }

                // Reads page records until marker 0. Each new page gets Parent set before its
                // FileIn runs, so it can refer back to this form while loading.
                bool done = false;
                while (!done)
                {
                    switch (ByteStream.GetByte(fs))
                    {
                        case 0:
                            {
                                done = true;
                                break;
                            }
                        case 1:
                            {
                                IFormsPage tp = new IFormsPage();
                                tp.Parent = this;
                                tp.FileIn(fs);
                                List.Add(tp);
                                break;
                            }
                        default:
                            {
                                throw new Exception("Library.IFormsForm.FileIn - Unknown record type");
                            }
                    }
                }

                fs.Close();
            }
            else
            {
                throw new Exception("Library.IFormsForm.FileIn - File \"" + fname + "\" not found.");
            }
        }
        /// <summary>
        /// Matches names after trimming and ignoring case, so " title " finds Title. Any other name
        /// is looked up in Custom with its original case after trimming. It throws if the name is
        /// in neither place.
        /// </summary>
        public virtual object PropGet(string n)
        {
            object val = null;
            string na = "Property \"" + n.Trim() + "\"";
            switch (n.Trim().ToUpper())
            {
                case "NAME":
                    {
                        val = this.Name;
                        break;
                    }
                case "VERSION":
                    {
                        val = this.Ver;
                        break;
                    }
                case "TITLE":
                    {
                        val = this.Title;
                        break;
                    }
                case "INDEX":
                    {
                        val = this.Index;
                        break;
                    }
                case "AUTORECUR":
                    {
                        val = this.AutoRecur;
                        break;
                    }
                default:
                    {
                        string p = n.Trim();
                        if (Custom.TestValue(p))
                        {
                            val = Custom[p];
                        }
                        else
                        {
                            throw new Exception(na + " not found");
                        }
                        break;
                    }
            }
            return val;
        }
        public virtual bool PropSet(string n, object data)
        {
            // Returns true only for a successful Index or AutoRecur change. The Custom branch
            // stores the value but leaves the result false. Name, Title and Version always throw.
            bool flag = false;
            string na = "Property \"" + n.Trim() + "\"";
            switch (n.Trim().ToUpper())
            {
                case "NAME":
                case "TITLE":
                case "VERSION":
                    {
                        throw new Exception(na + " is read-only");
                    }
                case "INDEX":
                    {
                        // A null value becomes an empty string. Dirty is set only when the new
                        // value differs, so setting the same Index twice marks the form dirty at
                        // most once.
                        if (data == null)
                        {
                            data = String.Empty;
                        }
                        if (data is string)
                        {
                            string t = (string)data;
                            if (Index != t)
                            {
                                Index = t;
                                Dirty = true;
                            }
                            flag = true;
                        }
                        else
                        {
                            throw new Exception(na + " type mismatch");
                        }
                        break;
                    }
                case "AUTORECUR":
                    {
                        // A null value becomes false. Any non-bool value, such as the string
                        // "true", throws a type mismatch.
                        if (data == null)
                        {
                            data = false;
                        }
                        if (data is bool)
                        {
                            bool te = (bool)data;
                            if (AutoRecur != te)
                            {
                                AutoRecur = te;
                                Dirty = true;
                            }
                            flag = true;
                        }
                        else
                        {
                            throw new Exception(na + " type mismatch");
                        }
                        break;
                    }
                default:
                    {
                        string p = n.Trim();
                        if (Custom.TestValue(p))
                        {
                            Custom[p] = data;
                        }
                        else
                        {
                            throw new Exception(na + " not found");
                        }
                        break;
                    }
            }
            return flag;
        }
        /// <summary>
        /// Turns this form into a copy of f. The form is reset to defaults first, then every saved
        /// field is copied and each page is rebuilt with Parent set to this form. Number and Dirty
        /// are left at 0 and false, and the callbacks and Design are not touched.
        /// </summary>
        public void Import(IFormsForm f)
        {
            this.Free();
            List.Clear();

            // Fields are reset before copying.
            FileName = String.Empty;
            Path = String.Empty;
            Name = String.Empty;
            Ver = "1";          // Zero is for old file format
            Title = String.Empty;
            Tree = String.Empty;
            OnLoadFile = String.Empty;
            OnLoadData = String.Empty;
            OnSetup = String.Empty;
            OnEntry = String.Empty;
            OnExit = String.Empty;
            OnStatus = String.Empty;
            Notes = String.Empty;
            Index = String.Empty;
            AutoRecur = false;
            // Defaults:
            FontName = "Microsoft Sans Serif";
            FontSizeMin = 8;
            FontSizeMax = 11;
            ColorOfData = Color.Black;
            ColorOfSig = Color.Black;
            ImageType = "BMP";
            PrintPack = String.Empty;
            Contract = String.Empty;
            NoPrint = false;
            NoPartial = false;
            Custom = new Packet();
            LangKey = "en-us";
            Number = 0;
            Dirty = false;
            
            FileName = String.Copy(f.FileName);
            Path = String.Copy(f.Path);
            Name = String.Copy(f.Name);
            Ver = String.Copy(f.Ver);
            Title = String.Copy(f.Title);
            Tree = String.Copy(f.Tree);
            OnLoadFile = String.Copy(f.OnLoadFile);
            OnLoadData = String.Copy(f.OnLoadData);
            OnSetup = String.Copy(f.OnSetup);
            OnEntry = String.Copy(f.OnEntry);
            OnExit = String.Copy(f.OnExit);
            OnStatus = String.Copy(f.OnStatus);
            Notes = String.Copy(f.Notes);
            Index = String.Copy(f.Index);
            AutoRecur = f.AutoRecur;
            FontName = String.Copy(f.FontName);
            FontSizeMin = f.FontSizeMin;
            FontSizeMax = f.FontSizeMax;
            ColorOfData = f.ColorOfData;
            ColorOfSig = f.ColorOfSig;
            ImageType = String.Copy(f.ImageType);
            PrintPack = String.Copy(f.PrintPack);
            Contract = String.Copy(f.Contract);
            NoPrint = f.NoPrint;
            NoPartial = f.NoPartial;
            Custom.Reset();
            // Custom is copied by writing f's packet as markup, wrapping it in a Packet element
            // and reading it back. This gives this form its own Packet object rather than sharing
            // f's.
            Custom.MarkupIn("<Packet>" + f.Custom.MarkupOut(false) + "</Packet>", "Packet");
            LangKey = String.Copy(f.LangKey);

            int i, c = f.List.Count;
            for (i = 0; i < c; i++)
            {
                IFormsPage tp = new IFormsPage();
                tp.Parent = this;
                tp.Import((IFormsPage)f.List[i]);
                List.Add(tp);
            }
        }

        /// <summary>
        /// Renders each page to a new bitmap added to i, in page order. MakePage gives a bitmap at
        /// resolution rx by ry, and a blank bitmap of the same size is passed with it to DrawData.
        /// The MakePage bitmap is disposed afterwards, while the bitmaps in i belong to the caller.
        /// </summary>
        public void ToImage(ArrayList i, int rx, int ry)
        {
            int c = List.Count;
            for (int n = 0; n < c; n++)
            {
                IFormsPage tp = (IFormsPage)List[n];
                Bitmap tb = tp.MakePage(rx, ry);
                Bitmap bi = new Bitmap(tb.Width, tb.Height);
                tp.DrawData(tb, bi, rx, ry);
                i.Add(bi);
                tb.Dispose();
            }
        }

        public void ToCanvas(Canvas c)
        {
            // Resets the canvas style to this form's data color and font before any page draws, so
            // one page's leftover settings do not carry into the first page.
            c.ColorOfText = ColorOfData;
            c.ColorOfLine = ColorOfData;
            c.FontName = FontName;
            c.FontBold = false;
            c.FontItalic = false;
            c.FontUnder = false;
            c.FontSub = false;
            c.FontSuper = false;

            int i, n = List.Count;
            for (i = 0; i < n; i++)
            {
                IFormsPage tp = (IFormsPage)List[i];
                // Pages whose Visible is false are skipped here, though ToImage and Print still
                // process them.
                if (tp.Visible == true)
                {
                    tp.ToCanvas(c);
                }
            }
        }

        public IFormsStatus DataStatus()
        {
            // Returns the first non-null status in page order, with pnum set to that page's
            // zero-based index. It returns null when no page reports anything or the list is
            // empty.
            IFormsStatus s = null;
            int i, c = List.Count;
            for (i = 0; i < c; i++)
            {
                IFormsPage tp = (IFormsPage)List[i];
                s = tp.DataStatus();
                if (s != null)
                {
                    s.pnum = i;
                    break;
                }
            }
            return s;
        }
        public object DoScript(string s, string n)
        {
            // Returns null without calling Execute when the script is blank or no Execute callback
            // is set. Otherwise it returns whatever the callback returns for script s and name n.
            object o = null;
            if (s.Trim().Length > 0)
            {
                if (Execute != null)
                {
                    o = Execute(s, n);
                }
            }
            return o;
        }
        public bool Clean()
        {
            // The Status callback, if set, receives the dirty flag and may change the value
            // returned. Dirty is reset to false in every case, so a second call returns false
            // unless something marked the form dirty again.
            bool on = Dirty;
            if (Status != null)
            {
                on = Status(on);
            }
            Dirty = false;
            return on;
        }
        public IFormsPage GetPage(string name)
        {
            // Matches the trimmed name against page names, ignoring case, and returns the first
            // match. A blank name returns null without searching.
            IFormsPage tp = null;
            string s = name.Trim();
            if (s.Length > 0)
            {
                int i,             c = List.Count;
                for (i = 0; i < c; i++)
                {
                    IFormsPage ti = (IFormsPage)List[i];
                    if (String.Compare(s, ti.Name, true) == 0)
                    {
                        tp = ti;
                        break;
                    }
                }
            }
            return tp;
        }
        public IFormsData GetData(string name)
        {
            // Asks each page in order and returns the first field found. The name is passed
            // through without trimming, unlike GetPage.
            IFormsData td = null;
            int i,         c = List.Count;
            for (i = 0; i < c; i++)
            {
                IFormsPage tp = (IFormsPage)List[i];
                IFormsData found = tp.GetData(name);
                if (found != null)
                {
                    td = found;
                    break;
                }
            }
            return td;
        }
        public Bitmap SignatureGet(float r, float b)
        {
            // Returns null when no Signature callback is set. Otherwise r and b are passed
            // straight to the callback.
            Bitmap bi = null;
            if (Signature != null)
            {
                bi = Signature(r, b);
            }
            return bi;
        }
        public int SignatureStatus()
        {
            // Counts only signature fields that are enabled, required and complete. A field is
            // counted in have if it is signed and in miss if it is not.
            int miss = 0;
            int have = 0;

            int i, c = List.Count;
            for (i = 0; i < c; i++)
            {
                IFormsPage tp = (IFormsPage)List[i];
                foreach (IFormsData d in tp.List)
                {
                    if (d is IFormsDataSig)
                    {
                        IFormsDataSig s = (IFormsDataSig)d;
                        if (s.Enable == true)
                        {
                            if (s.Require == true)
                            {
                                if (s.Complete == true)
                                {
                                    if (s.Signed == true)
                                    {
                                        have++;
                                    }
                                    else
                                    {
                                        miss++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The result is -1 when no field was counted, 0 when none are signed, 1 when some but
            // not all are signed, and 2 when all are signed. For example, have = 3 and miss = 1
            // gives 1, and have = 0 and miss = 2 gives 0.
            int r = -1;
            if (miss > 0 || have > 0)
            {
                r = 0;
                if (have > 0)
                {
                    r = 1;
                    if (miss == 0)
                    {
                        r = 2;
                    }
                }
            }
            return r;
        }
        public void SignatureClear()
        {
            // Clears Signed on every enabled, complete signature field, whether or not it is
            // required. This is wider than the set counted by SignatureStatus.
            int i, c = List.Count;
            for (i = 0; i < c; i++)
            {
                IFormsPage tp = (IFormsPage)List[i];
                foreach (IFormsData d in tp.List)
                {
                    if (d is IFormsDataSig)
                    {
                        IFormsDataSig s = (IFormsDataSig)d;
                        if (s.Complete == true)
                        {
                            if (s.Enable == true)
                            {
                                s.Signed = false;
                            }
                        }
                    }
                }
            }
        }
        public decimal MeasureWidth()
        {
            // Takes the widest Paper.Width among all pages and divides it by Canvas.Twips as a
            // decimal. An empty list gives 0.
            int w = 0;
            int i, c = List.Count;
            for (i = 0; i < c; i++)
            {
                IFormsPage tp = (IFormsPage)List[i];
                if (w < tp.Paper.Width)
                {
                    w = tp.Paper.Width;
                }
            }
            return ((decimal)w / Canvas.Twips);
        }
        public int GetResolution(CtrlPreview c)
        {
            // Returns 0 for a form with no pages. Otherwise it asks the preview for pixels per
            // inch based on MeasureWidth.
            int r = 0;
            if (List.Count > 0)
            {
                r = c.PixelPerInch(this.MeasureWidth());
            }
            return r;
        }
        public void AppendImage(Bitmap TheBitmap, Point DrawPoint, Size DrawSize, Size PageSize)
        {
            // Adds one page titled "Image" at the end of List. Its canvas is reset to PageSize,
            // then the bitmap is placed at DrawPoint, scaled to DrawSize.
            IFormsPage f = new IFormsPage();
            f.Parent = this;
            f.Title = "Image";
            f.Paper = PageSize;
            f.TheCanvas.Reset(String.Empty, PageSize);
            f.TheCanvas.PutImage(DrawPoint, DrawSize, TheBitmap, false);
            List.Add(f);
        }
        public void AppendTemplate(global::Library.Canvas TheCanvas)
        {
            // Adds one page per source page, numbered from 1. Each new page imports the whole
            // source canvas before Delete runs with the negated page number. For example, a
            // three-page source gives pages "Page 1" to "Page 3" with Delete calls of -1, -2 and
            // -3. A source with zero pages adds nothing.
            int c = TheCanvas.PageTotal;
            if (c > 0)
            {
                int i;
                for (i = 0; i < c; i++)
                {
                    int q = i + 1;
                    IFormsPage f = new IFormsPage();
                    f.Parent = this;
                    f.Title = "Page " + q.ToString();
                    f.Paper = TheCanvas.GetPageSize(q);
                    f.TheCanvas.Reset(String.Empty, f.Paper);
                    f.TheCanvas.Import(TheCanvas);
                    f.TheCanvas.Delete(-q);
                    List.Add(f);
                }
            }
        }
        public void Print(string printer)
        {
            // Sends every page, visible or not, to the named printer in list order.
            int i, c = List.Count;
            if (c > 0)
            {
                for (i = 0; i < c; i++)
                {
                    IFormsPage p = (IFormsPage)List[i];
                    p.Print(printer);
                }
            }
        }

        // Static:

        public static string GetTitle(string fname)
        {
            string t = String.Empty;
            if (File.Exists(fname))
            {
                FileStream fs = new FileStream(fname, FileMode.Open, FileAccess.Read);
                IFormsHead fh = new IFormsHead();
                fh.Test(fs);

                UTF8Encoding utf8 = new UTF8Encoding();
                byte[] data;
                int count;

                int ov = ByteStream.GetByte(fs);         // Encoding of file layout
                if (ov > 8)
                {
                    count = ByteStream.GetInt16(fs);
                    data = NewBuffer(fs, count);
                    fs.Read(data, 0, count);
                    // The version string is decoded but discarded. Reading it only moves the
                    // stream past it so that Title is read from the right place.
                    utf8.GetString(data, 0, count);
                }

                count = ByteStream.GetInt16(fs);
                data = NewBuffer(fs, count);
                fs.Read(data, 0, count);
                t = utf8.GetString(data, 0, count);

                fs.Close();
            }
            else
            {
                throw new Exception("Library.IFormsForm.GetTitle - File \"" + fname + "\" not found.");
            }
            return t;
        }

        // Private:

        private string GetPath(string fname)
        {
            // Keeps everything up to and including the last backslash. For example,
            // "C:\\f\\tax.frm" gives "C:\\f\\". A name with no backslash gives an empty string,
            // since a is -1.
            int a = fname.LastIndexOf('\\');
            string s = fname.Substring(0, a + 1);
            return s;
        }
        private string GetName(string fname)
        {
            // Returns the file name without its folder, ending at the first '!' after the last
            // backslash, or else at the first '.', or else at the end. For example,
            // "C:\\f\\tax!x.frm" gives "tax", and "a.b.frm" gives "a".
            int a = fname.LastIndexOf('\\');
            int b = fname.IndexOf('!', a + 1);
            if (b == -1)
            {
                b = fname.IndexOf('.', a + 1);
                if (b == -1)
                {
                    b = fname.Length;
                }
            }
            string s = fname.Substring(a + 1, b - a - 1);
            return s;
        }
        /// <summary>
        /// Rejects a negative length or one larger than the bytes left in the stream, so a damaged
        /// length field throws instead of allocating a large buffer or reading past the end.
        /// </summary>
        private static byte[] NewBuffer(FileStream fs, int count)
        {
            if (count < 0 || count > fs.Length - fs.Position)
            {
                throw new Exception("Library.IFormsForm - Invalid record length");
            }
            return new byte[count];
        }
    }

    /// <summary>
    /// Supplies the header that FileOut writes and that FileIn and GetTitle pass to Test. The
    /// header values come from the FileHead base constructor.
    /// </summary>
    public class IFormsHead : FileHead
    {
        public IFormsHead()
            : base("IForms", 1, 0)
        {
        }
    }

    /// <summary>
    /// Carries one status report. pnum is the zero-based page index, which IFormsForm.DataStatus
    /// sets, and dnum and text come from the page that produced the report.
    /// </summary>
    public class IFormsStatus
    {
        public int pnum;
        public int dnum;
        public string text;

        public IFormsStatus()
        {
            pnum = 0;
            dnum = 0;
            text = String.Empty;
        }
        public IFormsStatus(int pnum, int dnum, string text)
        {
            this.pnum = pnum;
            this.dnum = dnum;
            this.text = text;
        }
    }
}
