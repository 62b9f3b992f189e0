/*
 * Defines an abstract base for modules: it holds descriptive fields and a set of callback
 * delegates that outside code assigns, and subclasses override virtual hooks with default
 * behaviour. The default DoImport, DoEdit and DoShow fetch a record through GetID and GetData (and
 * a drawing through GetDraw), let the subclass change it, then hand it back through SetData or
 * SetDraw. For that reason, those delegates must be assigned before the methods run. Static
 * helpers build and parse "table.extension" type strings and "system-prefix-identity" numbers, and
 * build a default hint markup string.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Library;

namespace RaldeVo
{

 public abstract class Module
 {
  // Class Delimeters

  public static string TypeDelimeter = ".";
  /// <summary>
  /// A table or extension equal to this marker matches any value in TypeCompare.
  /// </summary>
  public static string TypeGlobal = "*";

  /// <summary>
  /// Only the first character is used when BarSplit splits a number, so the delimiter should stay
  /// one character long.
  /// </summary>
  public static string BarDelimeter = "-";

  // Members

  public string RPath;
  public Packet Info;
  public string VNum;
  public string Comment;
  public string Company;
  public Int64 Code;
  public string Table;
  public string Extension;
  public ArrayList ListParent;
  public ArrayList ListData;
  public string[] SortBy;
  public string RootNode;
  public string RootStats;
  public string TreeNode;
  public float SizeRootIcon;
  public float SizeTreeIcon;
  public ArrayList ListMenu;
  public ArrayList ListFilter;

  // Delegates

  public CallbackGetID       GetID;
  public CallbackGetData     GetData;
  public CallbackSetData     SetData;
  public CallbackUnloggedUpdate     UnloggedUpdate;
  public CallbackGetDraw     GetDraw;
  public CallbackSetDraw     SetDraw;
  public CallbackDefaultMenu DefaultMenu;
  public CallbackCategoryList     CategoryList;
  public CallbackCategoryAdd      CategoryAdd;
  public CallbackCategoryDelete   CategoryDelete;
  public CallbackWhatIsType  WhatIsType;
  public CallbackWhatCanAddTo   WhatCanAddTo;
  public CallbackWhoIsParent WhoIsParent;
  public CallbackWhoIsChild  WhoIsChild;
  public CallbackModuleImport ModuleImport;
  public CallbackModuleAdd   ModuleAdd;
  public CallbackModuleEdit  ModuleEdit;
  public CallbackModuleDelete   ModuleDelete;
  public CallbackModuleMove  ModuleMove;
  public CallbackModuleAction ModuleAction;
  public CallbackMasterAction MasterAction;
  public CallbackEngineAction EngineAction;
  public CallbackSystemAction SystemAction;
  public CallbackUserProfile  UserProfile;

  // Construction

  public Module()
  {
   // Every reference field starts empty rather than null, so callers can read or append without
   // null checks. The delegates are not set here.
   RPath = String.Empty;
   Info = new Packet();
   VNum = String.Empty;
   Comment = String.Empty;
   Company = String.Empty;
   Code = 0;
   Table = String.Empty;
   Extension = String.Empty;
   ListParent = new ArrayList();
   ListData = new ArrayList();
   SortBy = new string[0];
   RootNode = String.Empty;
   RootStats = String.Empty;
   TreeNode = String.Empty;
   SizeRootIcon = 0.0f;
   SizeTreeIcon = 0.0f;
   ListMenu = new ArrayList();
   ListFilter = new ArrayList();
  }

 public string Type
 {
  // Table "Job" with Extension "Note" gives "Job.Note". This only splits back the same way if
  // Table has no ".", because TypeSplit cuts at the first one.
  get { return TypeJoin(Table , Extension); }
 }

 /// <returns>True if THIS(first param) is allowed in a THAT(second param)</returns>
 public static bool TypeCompare(string this_type , string that_type)
 {
  // Table and extension are matched separately, ignoring case, and a "*" on either side matches
  // anything. For example, "Job.*" against "job.Note" gives true, and "Job.Note" against
  // "Task.Note" gives false.
  string this_table = String.Empty , this_extension = String.Empty;
  string that_table = String.Empty , that_extension = String.Empty;
  bool flag = false;
  // A type with no delimiter makes TypeSplit throw, so invalid input raises an exception instead
  // of returning false.
  TypeSplit(this_type , ref this_table , ref this_extension);
  TypeSplit(that_type , ref that_table , ref that_extension);
  if (string.Compare(this_table , that_table , true) == 0 || this_table == Module.TypeGlobal || that_table == Module.TypeGlobal)
  {
   if (string.Compare(this_extension , that_extension , true) == 0 || this_extension == Module.TypeGlobal || that_extension == Module.TypeGlobal)
   {
    flag = true;
   }
  }
  return flag;
 }

 public static string TypeJoin(string my_table , string my_extension)
 {
  return my_table + Module.TypeDelimeter + my_extension;
 }

 public static void TypeSplit(string the_type , ref string my_table , ref string my_extension)
 {
  int i = the_type.IndexOf(Module.TypeDelimeter);

  if (i == -1)
  {
   throw new Exception("Module.TypeSplit - Invalid type \"" + the_type + "\" {Delimeter \"" + Module.TypeDelimeter + "\" not found}");
  }

  // The split happens at the first delimiter, so "A.B.C" gives table "A" and extension "B.C".
  my_table = the_type.Substring(0 , i);
  my_extension = the_type.Substring(i + 1);
 }

 public static string BarJoin(string the_system , string the_prefix , Int64 the_identity , int the_pad)
 {
  // The identity is zero-padded to the_pad digits and never truncated. BarJoin("S", "P", 42, 5)
  // gives "S-P-00042", and a pad smaller than the digit count leaves the number as it is.
  return the_system + Module.BarDelimeter + the_prefix + Module.BarDelimeter + the_identity.ToString().PadLeft(the_pad , '0');
 }

 public static void BarSplit(string the_number , ref string the_system , ref string the_prefix , ref Int64 the_identity)
 {
  string[] sub_string;

  try
  {
   if (the_number.Length > 0)
   {
    // There must be exactly three parts. A system or prefix containing the delimiter, or a
    // negative identity, adds parts and fails with "Invalid format".
    sub_string = the_number.Split(new char[] { Module.BarDelimeter[0] });
    if (sub_string.Length == 3)
    {
     // The system and prefix are assigned before the identity is parsed, so when parsing fails the
     // caller's system and prefix have already changed.
     the_system = sub_string[0].Trim();
     the_prefix = sub_string[1].Trim();
     try
     {
      the_identity = Int64.Parse(sub_string[2].Trim());
     }
     catch (Exception e)
     {
      throw new Exception("Cannot parse identity \"" + sub_string[2] + "\" {" + e.Message + "}");
     }
    }
    else
    {
     throw new Exception("Invalid format");
    }
   }
   else
   {
    throw new Exception("Empty");
   }
  }
  catch (Exception e)
  {
   // Every failure is wrapped again with the full input and the inner message, so the caller sees
   // a single exception type and prefix.
   throw new Exception("Module.BarSplit - Cannot parse number \"" + the_number + "\" {" + e.Message + "}");
  }
 }

 public static string DefaultHint(string the_tag , string d_create , string d_update)
 {
  // The hint is a string of "~Name,args~" tokens: a title line with the tag, rows for the created
  // and updated values aligned on two tab stops, two named bookmarks, and a two-line footer in its
  // own font.
  string theHint = String.Empty;
  string font_title = "~Font,Microsoft Sans Serif,14,true,false,false~";
  string font_main = "~Font,Microsoft Sans Serif,11,false,false,false~";
  string font_footer = "~Font,Microsoft Sans Serif,10,false,false,true~";
  string xtab_main = "~XTab,16~";
  string xtab_data = "~XTab,96~";

  theHint += font_title;
  theHint += the_tag;
  theHint += "~CRLF~";

  // Create/Update

  theHint += "~YTab,-2~";
  theHint += font_main;

  theHint += xtab_main;
  theHint += "Created:";
  theHint += xtab_data;
  theHint += d_create;
  theHint += "~CRLF~";

  theHint += xtab_main;
  theHint += "Last Updated:";
  theHint += xtab_data;
  theHint += d_update;
  theHint += "~CRLF~";

  // Alerts

  theHint += "~Bookmark,InsertHint~";
  theHint += "~Bookmark,InsertAlert~";

  // Footer

  string line_1 = "Left-click to edit";
  string line_2 = "Right-click for options";

  theHint += "~YTab,-8~";
  theHint += font_footer;
  theHint += line_1;
  theHint += "~CRLF~";
  theHint += line_2;
  theHint += "~CRLF~";

  return theHint;
 }

 // Polymorphic Functions

 public virtual string GetHint()
 {
  return String.Empty;
 }

 public virtual void GetAlert(AlertList Alerts)
 {
 }

 public virtual void DoRefresh()
 {
 }

 public virtual void DoImport(string Markup)
 {
  // The markup replaces whatever the fetched record held, and the record is written back without
  // further checks.
  ModuleData dbMD = GetData(GetID());
  dbMD.Markup = Markup;
  SetData(dbMD);
 }

 public virtual void DoAdd(Library.Packet DataNew)
 {
  // The default ignores DataNew and behaves like an edit of the current record.
  DoEdit();
 }

 public virtual void DoEdit()
 {
  ModuleData dbMD = GetData(GetID());
  // The record is written back only when OpenTheData returns true. The base OpenTheData returns
  // false, so the default edit never saves.
  if (OpenTheData(dbMD))
  {
   SetData(dbMD);
  }
 }

 public virtual void DoShow()
 {
  ModuleData dbMD = GetData(GetID());
  // GetDraw is given Size.Empty, and the subclass fills the result in MakeTheDraw before it is
  // handed to SetDraw.
  ModuleDraw dbMR = GetDraw(Size.Empty);
  MakeTheDraw(dbMD , dbMR);
  SetDraw(dbMR);
 }

 public virtual object DoAction(string Command)
 {
  return null;
 }

 public virtual bool DoSetup()
 {
  return false;
 }

 /// <summary>
 /// The Can* checks all return true by default, so every action is allowed unless a subclass
 /// refuses it.
 /// </summary>
 public virtual bool CanStart()
 {
  return true;
 }

 public virtual bool CanUI(UIAction Request)
 {
  return true;
 }

 public virtual bool CanDelete()
 {
  return true;
 }

 public virtual bool CanUndelete()
 {
  return true;
 }

 public virtual bool CanCut()
 {
  return true;
 }

 public virtual bool CanPaste()
 {
  return true;
 }

 public virtual void OnEnter()
 {
 }

 public virtual void OnExit()
 {
 }

 public virtual void OnTimer()
 {
 }

 public virtual void OnMouseOff()
 {
 }

 public virtual bool OnMouseOver(Point MPos)
 {
  return false;
 }

 public virtual bool OnMouseDown(Point MPos)
 {
  return false;
 }

 public virtual string OnMouseHint(Point MPos)
 {
  return String.Empty;
 }

 public virtual void OnNewSetup()
 {
  // Both new setup and new data just redraw through DoShow.
  DoShow();
 }

 public virtual void OnNewData()
 {
  DoShow();
 }

 public virtual void OnEventChild()
 {
 }

 public virtual string MakeRootHint(string Stats)
 {
  return String.Empty;
 }

 public virtual Bitmap MakeRootIcon(string Stats , int Height)
 {
  return null;
 }

 public virtual Bitmap MakeTreeIcon(ModuleData MyData , int Height)
 {
  return null;
 }

 public virtual string MakeTheTag(ModuleData MyData)
 {
  // The default tag is the module's Comment, whatever the record holds.
  return Comment;
 }

 public virtual void MakeTheDraw(ModuleData MyData , ModuleDraw MyDraw)
 {
 }

 public virtual Boolean OpenTheData(ModuleData MyData)
 {
  return false;
 }

 }

}
