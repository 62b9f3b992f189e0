/*
 * Holds a conflict between two versions of a table row and wraps a table for batch markup.
 * CrashBasic parses each side's text into a BasicLogBook. Conflict then finds where the two logs
 * diverge and whether the second log's remaining entries allow a replace. MarkupOut writes that
 * state as tagged text, and MarkupIn reads it back through MarkupItem, which tracks its position
 * in a MarkupState. BatchBasic passes batch markup to and from its TableBasic, adding an optional
 * replace CRC and a limit list.
 */
namespace Library {
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Windows.Forms;

public class CrashBasic:Crash {
public 				BasicLogBook			this_log;
public 				BasicLogBook			that_log;
public				int						index;
public				bool					can_replace;
public				string					p_action;
public				string					p_signature;

public 				CrashBasic():
					base() {
this_log				= new BasicLogBook();
that_log				= new BasicLogBook();
index					= 0;
can_replace				= false;
p_action				= string.Empty;
p_signature				= string.Empty;
						}
public				CrashBasic(string table_name,object key_data,long this_crc,long that_crc,string this_text,string that_text):
					base(table_name,key_data,this_crc,that_crc) {
this_log				= new BasicLogBook(this_text);
that_log				= new BasicLogBook(that_text);
// Conflict runs after both logs are built, because it reads them to set index and can_replace.
Conflict();
p_action				= string.Empty;
p_signature				= string.Empty;
						}
public				CrashBasic(string table_name,object key_data,long this_crc,long that_crc,string this_text,string that_text,string p_action,string p_signature):
					base(table_name,key_data,this_crc,that_crc) {
this_log				= new BasicLogBook(this_text);
that_log				= new BasicLogBook(that_text);
Conflict();
this.p_action			= p_action;
this.p_signature		= p_signature;
						}
public override void	DoForm(Form parent_form,InitFile parent_init,float grow_rate,string description) {
FormCrashBasic		my_form=new FormCrashBasic(grow_rate,this);
my_form.Text			= description;
my_form.Init.Parent		= parent_init;
my_form.ShowDialog(parent_form);
						}
/// <summary>
/// The element names written here are the ones MarkupItem accepts when the text is read back.
/// </summary>
public override string MarkupOut() {
string					output=string.Empty;
output					+= "<" + MarkupRoot + ">\r\n";
output					+= BaseMarkup();
output					+= "\t<ThisLog>\r\n" + this_log.MarkupOut() + "\t</ThisLog>\r\n";
output					+= "\t<ThatLog>\r\n" + that_log.MarkupOut() + "\t</ThatLog>\r\n";
output					+= "\t<Index Data=\"" + index.ToString() + "\"/>\r\n";
output					+= "\t<CanReplace Data=\"" + can_replace.ToString() + "\"/>\r\n";
output					+= "\t<PendingAction Data=\"" + MyXMLEscape.Out(p_action) + "\"/>\r\n";
output					+= "\t<PendingSignature Data=\"" + MyXMLEscape.Out(p_signature) + "\"/>\r\n";
output					+= "</" + MarkupRoot + ">\r\n";
return					output;
						}
/// <summary>
/// Fields are not reset first, so any element missing from the text leaves that field's current
/// value.
/// </summary>
public override void 	MarkupIn(string t) {
MyXML					my_xml = new MyXML();
my_xml.FileText(t);
my_xml.Parse(new EventMyXMLItem(MarkupItem),new MarkupState(MarkupRoot));
						}
//--------　Code　------------------------------------------------------------------
private void			Conflict() {
// Example: with 5 entries in this_log, 7 in that_log and the first 3 pairs matching, index ends at
// 3 and entries 3 to 6 of that_log are checked for the lock bit.
index					= 0;
while((index<this_log.EntryCount) && (index<that_log.EntryCount) && (this_log[index].Match(that_log[index])==true)) ++index;
can_replace				= true;
int						iter=that_log.EntryCount;
// When that_log has no entries past index, nothing is scanned and can_replace stays true.
if(iter>index) for(int scan=index;scan<iter;++scan) if((that_log[scan].TheSecurity & BasicLogEntry.SecurityLock)!=0) {
can_replace				= false;
break;
						}
// A locked entry forces Merge; otherwise mode_resolve keeps whatever value it already had.
if(can_replace==false) mode_resolve = CrashModeResolve.Merge;
						}
private void			MarkupItem(Object user,Object item) {
MarkupState				m=(MarkupState)user;
// Until a start tag matching the root name (compared case-insensitively) arrives, only that tag is
// checked and any other item is ignored.
if(m.open) {
	switch(item) {
	case MyXMLTagStart o: {
		// While a log element is open, any further start or empty tag throws, so the next item
		// must be that log's stop tag.
		if(m.log) throw new Exception("Library.CrashBasic - Markup error {Unexpected element}");
		switch(o.name) {
		case "ThisLog":
		// The log book receives the element's parent object and reads its own entries from it.
		this_log.MarkupIn(o.parent);
		m.log = true;
		break;
		case "ThatLog":
		that_log.MarkupIn(o.parent);
		m.log = true;
		break;
		default:
		throw new Exception("Library.CrashBasic - Markup error {Unknown element \"" + o.name + "\"}");
		}
	} break;
	case MyXMLTagEmpty o: {
		if(m.log) throw new Exception("Library.CrashBasic - Markup error {Unexpected element}");
		switch(o.name) {
		case "Table":
		table_name = o.list.Get("Name",string.Empty,"String").GetString();
		break;
		case "Key":
		key_data = o.list.Get("Data",string.Empty,"Null").GetObject();
		break;
		case "ThisCRC":
		this_crc = o.list.Get("Data","0","Integer").GetInt64();
		break;
		case "ThatCRC":
		that_crc = o.list.Get("Data","0","Integer").GetInt64();
		break;
		case "Resolve":
		// A Resolve value other than 0 or 1 leaves mode_resolve unchanged.
		switch(o.list.Get("Data","0","Integer").GetInt32()) {
		case 0:
		mode_resolve = CrashModeResolve.Replace;
		break;
		case 1:
		mode_resolve = CrashModeResolve.Merge;
		break;
		}
		break;
		case "Index":
		index = o.list.Get("Data","0","Integer").GetInt32();
		break;
		case "CanReplace":
		can_replace = o.list.Get("Data","False","Boolean").GetBoolean();
		break;
		case "PendingAction":
		p_action = o.list.Get("Data",string.Empty,"String").GetString();
		break;
		case "PendingSignature":
		p_signature = o.list.Get("Data",string.Empty,"String").GetString();
		break;
		default:
		throw new Exception("Library.CrashBasic - Markup error {Unknown element \"" + o.name + "\"}");
		}
	} break;
	case MyXMLTagStop o: {
		// A stop tag closes an open log first; otherwise it closes the root, after which only a
		// new matching root start tag is accepted.
		if(m.log == true) {
		m.log		= false;
		break;
					} else {
		m.open	= false;
		break;
		}
	}
	}
} else {
switch(item) {
case MyXMLTagStart o:
if(string.Compare(o.name,m.root,true) == 0) {
m.open		= true;
break;
					} else {
throw new Exception("Library.CrashBasic - Markup error {Invalid root \"" + o.name + "\" (expected \"" + m.root + "\")}");
					}
}
						}
						}
/// <summary>
/// Per-parse cursor: root is the expected root name, open marks being inside it, and log marks
/// being inside ThisLog or ThatLog.
/// </summary>
protected class MarkupState { 
public					string					root;
public					bool					open;
public					bool					log;

public					MarkupState(string r) {
root					= r;
open					= false;
log						= false;
						}
						}
						}

/// <summary>
/// Pairs a table with the extra batch attributes, plus error, crash and chain slots that start
/// empty.
/// </summary>
public class BatchBasic {
//-------- Public  --------------------------------
public				string		my_error;
						// error signal
public				CrashBasic	my_crash;
						// my crash packet
public				TableBasic	my_table;
						// my table
public				long		crc_replace;
						// crc to force replace
public				ArrayList	limit_list;
						// optional limit list
public				BasicChainList	my_chain;
						// my chain
//-------- Code  ----------------------------------

public 				BatchBasic(TableBasic my_table) {
my_error				= string.Empty;
my_crash				= null;
this.my_table			= my_table;
crc_replace				= 0;
limit_list				= new ArrayList();
my_chain				= null;
						}

public 				BatchBasic(TableBasic my_table,long crc_replace) {
my_error				= string.Empty;
my_crash				= null;
this.my_table			= my_table;
this.crc_replace		= crc_replace;
limit_list				= new ArrayList();
my_chain				= null;
						}

public 		string	MyName {
get {
				return my_table.MyName;
					}
						}

public		string	MyGuid {
get {
				return my_table.MyGuid;
					}
						}

public		string	MarkupOut() {
string			limits=string.Empty;
// A crc_replace of 0 means no Replace attribute is written.
if(crc_replace!=0) limits+= " Replace=\"" + crc_replace.ToString() + "\"";
// The limit list text is UTF-8 encoded and then Base64 encoded so it can sit inside an attribute
// value; an empty list writes no Limit attribute.
if(limit_list.Count>0) limits+= " Limit=\"" + Convert.ToBase64String(new UTF8Encoding().GetBytes(TableLimit.ListOut(limit_list))) + "\"";
return			my_table.MarkupOut(TableModeMarkup.Batch,limits);
						}

public		void	MarkupIn(string t) {
// Only the table reads the text here; crc_replace and limit_list are not restored from it.
my_table.MarkupIn(TableModeMarkup.Batch,t);
						}
					}
}
