/*
 * Plain data holders used by modules. MyParent pairs a type string with a list of MyAdd entries,
 * each holding a text label and a Packet. MyMenu pairs menu text with a command string, and
 * MyCategory pairs display text with an ID.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Library;

namespace RaldeVo
{
  public class MyParent
  {
   public string Type;
   public ArrayList ListAdd;

   public MyParent()
   {
    Type = String.Empty;
    ListAdd = new ArrayList();
   }

   /// <summary>
   /// This is a shortcut for a parent with one add entry whose Packet is new and empty.
   /// </summary>
   public MyParent(string Type , string Text)
   {
    this.Type = Type;
    ListAdd = new ArrayList();
    ListAdd.Add(new MyAdd(Text));
   }

   public MyParent(string Type , MyAdd Add)
   {
    this.Type = Type;
    ListAdd = new ArrayList();
    ListAdd.Add(Add);
   }

   public MyParent(string Type , ArrayList ListAdd)
   {
    this.Type = Type;
    // The list is stored as given and not copied, so later changes by the caller show through.
    this.ListAdd = ListAdd;
   }

  }

  public class MyAdd
  {
   public string Text;
   public Packet DataNew;

   public MyAdd()
   {
    Text = String.Empty;
    DataNew = new Packet();
   }

   public MyAdd(string Text)
   {
    this.Text = Text;
    DataNew = new Packet();
   }

   public MyAdd(string Text , Packet DataNew)
   {
    this.Text = Text;
    this.DataNew = DataNew;
   }
  }

 /// <summary>
 /// An item to appear in a popup menu
 /// </summary>
  public class MyMenu
  {
   public string Text;
   public string Command;

   public MyMenu()
   {
    Text = String.Empty;
    Command = String.Empty;
   }

   public MyMenu(string Text)
   {
    this.Text = Text;
    // Without a command, the item carries an empty Command string.
    Command = String.Empty;
   }

   public MyMenu(string Text , string Command)
   {
    this.Text = Text;
    this.Command = Command;
   }
  }

  public class MyCategory
  {
   public string Text;
   public string ID;

   public MyCategory()
   {
    Text = String.Empty;
    ID = String.Empty;
   }

   public MyCategory(string Text , string ID)
   {
    this.Text = Text;
    this.ID = ID;
   }

   /// <summary>
   /// Returning Text lets list controls that show items through ToString display the label rather
   /// than the type name.
   /// </summary>
   public override string ToString()
   {
    return Text;
   }
  }

}
