/*
 * Sets up a form by creating its controls, then reading an embedded initialization resource whose
 * entries, where present, replace built-in defaults for naming, service connection, update checks,
 * disabled-mode text, the illustration list and the link list. The final values are copied into
 * the inherited Info table so later code sees one settled set. Empty data packets, each tagged
 * with a section name, are created for the form's other code to fill. Printer controls are
 * switched off when the canvas reports no printer list. A read-only property tests the
 * beta-release packet for an upgrade type, and Dispose releases the designer container before the
 * base form.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Library;
namespace StretchForm {
public partial class StretchForm : BaseForm {
	private System.Windows.Forms.Button PushCancel;
	private System.Windows.Forms.Button PushOK;
	private System.Windows.Forms.MainMenu MenuMain;
	private System.Windows.Forms.MenuItem MainFile;
		private System.Windows.Forms.MenuItem MainView;
		private System.Windows.Forms.MenuItem MainHelp;
	private System.Windows.Forms.MenuItem MainHelpContents;
	private System.Windows.Forms.MenuItem MainHelpLine0;
	private System.Windows.Forms.MenuItem MainHelpAbout;
	private System.Windows.Forms.MenuItem MainViewSize;
		private System.Windows.Forms.MenuItem MainViewSizeSmallest;
		private System.Windows.Forms.MenuItem MainViewSizeSmall;
		private System.Windows.Forms.MenuItem MainViewSizeMedium;
		private System.Windows.Forms.MenuItem MainViewSizeLarge;
		private System.Windows.Forms.MenuItem MainViewSizeLargest;
	private System.Windows.Forms.MenuItem MainFileNew;
	private System.Windows.Forms.MenuItem MainFileLine0;
	private System.Windows.Forms.MenuItem MainFileOpen;
	private System.Windows.Forms.MenuItem MainFileLine1;
	private System.Windows.Forms.MenuItem MainFileSave;
	private System.Windows.Forms.MenuItem MainFileSaveDefault;
	private System.Windows.Forms.MenuItem MainFileUpdate;
	private System.Windows.Forms.MenuItem MainFileExit;

	private TabControl TabMain;
	private System.Windows.Forms.TabPage PageAgent;
	private System.Windows.Forms.TabPage PageClient;
	private System.Windows.Forms.TabPage PageDescription;
	private System.Windows.Forms.TabPage PageGraph;
	private System.Windows.Forms.TabPage PagePreview;
	private System.Windows.Forms.TabPage PagePresent;

	private System.Windows.Forms.Label LabelActivate;
	private System.Windows.Forms.TextBox TextAgentLicense;
	private System.Windows.Forms.Label LabelAgentLicense;
	private System.Windows.Forms.TextBox TextAgentEMail;
	private System.Windows.Forms.Label LabelAgentEMail;
	private System.Windows.Forms.TextBox TextAgentPhone;
	private System.Windows.Forms.Label LabelAgentPhone;
	private System.Windows.Forms.Label LabelAgentState;
	private System.Windows.Forms.TextBox TextAgentZip;
	private System.Windows.Forms.Label LabelAgentZip;
	private System.Windows.Forms.ComboBox DropAgentState;
	private System.Windows.Forms.TextBox TextAgentCity;
	private System.Windows.Forms.Label LabelAgentCity;
	private System.Windows.Forms.TextBox TextAgentAddress;
	private System.Windows.Forms.Label LabelAgentAddress;
	private System.Windows.Forms.TextBox TextAgentAgency;
	private System.Windows.Forms.Label LabelAgentAgency;
	private System.Windows.Forms.TextBox TextAgentNameLast;
	private System.Windows.Forms.TextBox TextAgentNameMiddle;
	private System.Windows.Forms.TextBox TextAgentNameFirst;
	private System.Windows.Forms.Label LabelAgentName;
	private System.Windows.Forms.Label LabelAgentNameLast;
	private System.Windows.Forms.Label LabelAgentNameMiddle;
	private System.Windows.Forms.Label LabelAgentNameFirst;
	private System.Windows.Forms.TextBox TextClientEMail;
	private System.Windows.Forms.Label LabelClientEMail;
	private System.Windows.Forms.TextBox TextClientPhone;
	private System.Windows.Forms.Label LabelClientPhone;
	private System.Windows.Forms.Button PushNotes;
	private System.Windows.Forms.RadioButton RadioClientSexFemale;
	private System.Windows.Forms.RadioButton RadioClientSexMale;
	private System.Windows.Forms.Label LabelClientSex;
	private System.Windows.Forms.TextBox TextClientAge;
	private System.Windows.Forms.Label LabelClientAge;
	private System.Windows.Forms.CheckBox CheckClientDOB;
	private CtrlDate DateClientDOB;
	private System.Windows.Forms.Label LabelClientDOB;
	private System.Windows.Forms.TextBox TextClientZip;
	private System.Windows.Forms.Label LabelClientZip;
	private System.Windows.Forms.ComboBox DropClientState;
	private System.Windows.Forms.Label LabelClientState;
	private System.Windows.Forms.TextBox TextClientCity;
	private System.Windows.Forms.Label LabelClientCity;
	private System.Windows.Forms.TextBox TextClientAddress;
	private System.Windows.Forms.Label LabelClientAddress;
	private System.Windows.Forms.TextBox TextClientNameLast;
	private System.Windows.Forms.TextBox TextClientNameMiddle;
	private System.Windows.Forms.TextBox TextClientNameFirst;
	private System.Windows.Forms.Label LabelClientName;
	private System.Windows.Forms.Label LabelClientNameLast;
	private System.Windows.Forms.Label LabelClientNameMiddle;
	private System.Windows.Forms.Label LabelClientNameFirst;
	private System.Windows.Forms.GroupBox GroupPersonal;
	private System.Windows.Forms.Label LabelBaseStateValue;
	private System.Windows.Forms.Label LabelBaseState;
	private System.Windows.Forms.Label LabelBaseSexValue;
	private System.Windows.Forms.Label LabelBaseSex;
	private System.Windows.Forms.Label LabelBaseAgeValue;
	private System.Windows.Forms.Label LabelBaseAge;
	private System.Windows.Forms.Label LabelBaseNameValue;
	private System.Windows.Forms.Label LabelBaseName;
	private System.Windows.Forms.TextBox TextDescription;
	private System.Windows.Forms.Label LabelDescription;
	private System.Windows.Forms.Label LabelGraphText;
	private System.Windows.Forms.GroupBox GroupGraph;
	private System.Windows.Forms.Label LabelGraphNote;
	private System.Windows.Forms.PictureBox PictureGraph;
	internal System.Windows.Forms.Button PushPDF;
	internal System.Windows.Forms.Button PushPrint;
	internal Label LabelPrinter;
	internal ComboBox DropPrinter;
	private GroupBox GroupPrint;
	private CheckBox CheckPrintGraph;
	private CheckBox CheckPrintReport;
	private CtrlPreview PreviewPrint;
	private string RName;
	private Sizer TheSizer;
	private string IPath;
	private string IName;
	private InitFile Init;
	private BaseFormMode Mode;
	private Packet DataDescribe;
	private Packet DataPerson;
	private Packet DataIn;
	private Packet DataOut;
	private Packet DataFind;
	private Packet DataOptPrint;
	private Packet DataOptGraph;
	private Graph TheGraph;
	private Canvas TheCanvas;
	private MyAge TheAge;
	private MyState TheState;
	private MyStore TheStore;
	/// <summary>
	/// Set in the constructor from the ModeModule entry: a value of 0, or no entry at all, gives
	/// None, and any other integer gives Module.
	/// </summary>
	private ProxyMode p_mode;
	private ProxySetup p_setup;
	private StateList s_list;
	private string NameCompany;
	private string NameProduct;
	private string DefaultState;
	private string ServiceURL;
	private int ServiceTimeout;
	private string ServiceGate;
	private string ServiceKey;
	private string UpdateBuild;
	private string UpdateDelay;
	private long UpdateLast;
	private long UpdateLapse;
	private string UpdateNext;
	private string DisabledHead;
	private string DisabledBody;
	/// <summary>
	/// Null when the resource has no Illustration entry, in which case the illustration group is
	/// also hidden. An empty array when the entry exists but is empty. Otherwise it holds the
	/// comma-separated parts.
	/// </summary>
	private string[] Illustration;
	/// <summary>
	/// Each entry is a "label,target" string. A CompanyLink resource entry replaces the built-in
	/// entries entirely rather than adding to them.
	/// </summary>
	private ArrayList CompanyLink;
	private Button PushPresentStart;
	private int font_size;
	private CredRecord CRecord;
	private string CHelp;
	private Packet BetaRelease;
	private TabPage PageBeneficiaries;
	private TabPage PageAccount;
	private GroupBox GroupUltimate;
	private Button PushUltAdd;
	private Button PushUltEdit;
	private Button PushUltDelete;
	private GroupBox GroupAccount;
	private GroupBox GroupEstate;
	private TextBox TextEstateRate;
	private TextBox TextEstateValue;
	private Label LabelEstateValue;
	private Label LabelEstateRate;
	private TextBox TextAccountRate;
	private TextBox TextAccountValue;
	private Label LabelAccountValue;
	private Label LabelAccountRate;
	private bool AutoExpire;
	private CtrlLedger GridUltimate;
	private string OnlineHelp;
	private string OnlineTutor;
	private CheckBox CheckHasSpouse;
	private RadioButton RadioSpouseSexFemale;
	private RadioButton RadioSpouseSexMale;
	private Label LabelSpouseSex;
	private TextBox TextSpouseAge;
	private Label LabelSpouseAge;
	private CheckBox CheckSpouseDOB;
	private CtrlDate DateSpouseDOB;
	private Label LabelSpouseDOB;
	private TextBox TextSpouseNameLast;
	private TextBox TextSpouseNameMiddle;
	private TextBox TextSpouseNameFirst;
	private Label LabelSpouseName;
	private Label LabelSpouseNameLast;
	private Label LabelSpouseNameMiddle;
	private Label LabelSpouseNameFirst;
	private Panel PanelHasSpouse;
	private TextBox TextSpouseGrowth;
	private Label LabelSpouseGrowth;
	private GroupBox GroupDeath;
	private TextBox TextClientDeath;
	private Label LabelClientDeath;
	private Panel PanelSpouseDeath;
	private TextBox TextSpouseDeath;
	private Label LabelSpouseDeath;

	private bool ValidValue;
	private bool ValidGraphMake;
	private bool ValidGraphShow;
	private bool ValidOutput;
	private bool ValidPreview;

	private bool QuoteDirty;

	private Button PushClientEstimate;
	private Button PushSpouseEstimate;
	private string client_notes;
	private Packet life_exp_client;
	private Packet life_exp_spouse;
	private ComboBox DropGraph;
	private TrackBar TrackGraph;
	private ArrayList list_ultimate;
	/// <summary>
	/// Set to 10 in the constructor, beside the empty list_ultimate it goes with.
	/// </summary>
	private int list_ultimate_max;
	private Button PushDeposits;
	private GroupBox GroupBroker;
	private TextBox TextBrokerPhone;
	private Label LabelBrokerPhone;
	private Label LabelBrokerZip;
	private Label LabelBrokerState;
	private TextBox TextBrokerZip;
	private ComboBox DropBrokerState;
	private TextBox TextBrokerCity;
	private Label LabelBrokerCity;
	private TextBox TextBrokerAddress;
	private Label LabelBrokerAddress;
	private TextBox TextBrokerName;
	private Label LabelBrokerName;
	internal CheckBox CheckPrintDisclosure;
	internal System.Windows.Forms.CheckBox CheckPrintCover;
	private System.Windows.Forms.GroupBox GroupIllustration;
	private System.Windows.Forms.Button PushIllustration;
	private System.Windows.Forms.MenuItem MainFileLine3;
	private System.Windows.Forms.MenuItem MainFileLine4;
	private System.Windows.Forms.MenuItem MainFileLine2;
	private System.Windows.Forms.MenuItem MainFileBackup;
	private System.Windows.Forms.MenuItem MainFileRestore;
	private System.Windows.Forms.Button PushWithdrawals;
	private System.Windows.Forms.CheckBox CheckTaxAdvisor;
	private System.Windows.Forms.MenuItem MainHelpTutorial;
	private System.Windows.Forms.MenuItem MainHelpLine1;
	internal System.Windows.Forms.CheckBox CheckPrintCompare;
	private System.Windows.Forms.TextBox TextAccountBonus;
	private System.Windows.Forms.Label LabelAccountBonus;
	private System.Windows.Forms.GroupBox GroupAccountType;
	private System.Windows.Forms.GroupBox GroupProductType;
	private System.Windows.Forms.RadioButton RadioAccountTradIRA;
	private System.Windows.Forms.RadioButton RadioAccountRothIRA;
	private System.Windows.Forms.RadioButton RadioProductTradFixed;
	private System.Windows.Forms.RadioButton RadioProductFixedIndexed;
	private System.Windows.Forms.RadioButton RadioProductVariable;
	private System.Windows.Forms.RadioButton RadioProductMutualFund;
	private System.Windows.Forms.RadioButton RadioProductInvestment;
	private System.Windows.Forms.TextBox TextAccountGuarantee;
	private System.Windows.Forms.Label LabelAccountGuarantee;
	private System.Windows.Forms.RadioButton RadioAccountNonQualified;
	private System.Windows.Forms.RadioButton RadioPresent2;
	private System.Windows.Forms.RadioButton RadioPresent1;
	private System.Windows.Forms.RadioButton RadioPresent0;

	private System.Collections.Hashtable Clipping;

	private System.Collections.ArrayList ctrl_a_type;
	private System.Collections.ArrayList ctrl_p_type;

	private Packet risk_present;
	/// Required designer variable.
	private System.ComponentModel.Container components = null;

	/// <summary>
	/// Both arrays are allocated with 116 entries at construction and start at zero.
	/// </summary>
	private decimal[] MD = new decimal[116];
	private decimal[] MW = new decimal[116];

	private int Debug = 0;
	/// <summary>
	/// InitializeComponent has to run first because later steps read and change designer controls
	/// (DropPrinter, PushPrint, PushPDF, GroupIllustration), which would still be null before it.
	/// </summary>
	public StretchForm() {
		InitializeComponent();

		// The assembly supplies the version number and the description text kept in Comment.
		AssemblyInfo myAssembly = new AssemblyInfo();
		VNum = myAssembly.Version.ToString();
		Comment = myAssembly.Description;

		RPath = myAssembly.RPath;
		// VNum ends up as "3", replacing the assembly version string assigned two lines above.
		// Comment still holds the assembly description.
		VNum="3";
		// RName joins the resource path with the resource name. It is used below both to load
		// "|Initialize.Init" and, reduced to its file name, as Info["ResourceFile"].
		RName = RPath + "StretchForm.NETRes";

		TheSizer = new Sizer(this);

		Init = new InitFile();

		DataDescribe   = new Packet(); DataDescribe.Tag   = "Describe";
		DataPerson     = new Packet(); DataPerson.Tag     = "Person";
		DataIn         = new Packet(); DataIn.Tag         = "In";
		DataOut        = new Packet(); DataOut.Tag        = "Out";
		DataFind       = new Packet(); DataFind.Tag       = "Find";
		DataOptPrint   = new Packet(); DataOptPrint.Tag   = "OptPrint";
		DataOptGraph   = new Packet(); DataOptGraph.Tag    = "OptGraph";

		TheGraph   = new Graph();
		TheCanvas  = new Canvas();

		// A null printer list turns off the printer drop-down and both print buttons. A non-null
		// but empty list leaves them enabled with nothing to choose.
		string[] printers = TheCanvas.Printers;
		if(printers==null) {
			DropPrinter.Enabled = false;
			PushPrint.Enabled = false;
			PushPDF.Enabled = false;
		} else {
			for(int i=0,n=printers.Length; i<n; ++i)
				DropPrinter.Items.Add(printers[i]);
		}

		TheAge     = new MyAge();
		TheState   = new MyState();
		TheStore   = new MyStore();

		// Both helpers are local because the resource settings are needed only while the
		// constructor copies them into fields and Info.
		ResLoad RRec = new ResLoad();
		InitFile RInit = new InitFile();
		// The empty catch means a missing or unreadable resource leaves RInit empty. Every Exists
		// check below then fails, and all the built-in defaults stay in force.
		try {
			RInit.FileText(RRec.LoadString(RName + "|Initialize.Init"));
		} catch {
		}
		// The default is set before the check so that a resource without ModeModule still yields
		// None. For example, ModeModule=2 gives Module.
		p_mode = ProxyMode.None;
		if(RInit.Exists("ModeModule")) {
			if(RInit.GetInt32("ModeModule")==0) {
				p_mode = ProxyMode.None;
			} else {
				p_mode = ProxyMode.Module;
			}
		}
		// The setup proxy and state list start null and are not built by this constructor.
		p_setup    = null;
		s_list     = null;

		// The same pattern repeats for each setting group below: assign a default, then overwrite
		// it only when the resource has an entry with that exact key.
		NameCompany = "TelnoVio, Inc.";
		NameProduct = "Stretch IRA Calculator";
		if(RInit.Exists("NameCompany")) NameCompany = RInit.GetString("NameCompany");
		if(RInit.Exists("NameProduct")) NameProduct = RInit.GetString("NameProduct");
		DefaultState = "CA";
		if(RInit.Exists("DefaultState")) DefaultState = RInit.GetString("DefaultState");

		// ServiceURL, like the timeout, gate and key read next, keeps this value unless the
		// resource names its own.
		ServiceURL     = "http://telnovio.example/Service/Service.asmx";
		ServiceTimeout = 15000;
		ServiceGate    = "SSL";
		ServiceKey     = "SSL";
		if(RInit.Exists("ServiceURL"))     ServiceURL     = RInit.GetString("ServiceURL");
		if(RInit.Exists("ServiceTimeout")) ServiceTimeout = RInit.GetInt32("ServiceTimeout");
		if(RInit.Exists("ServiceGate"))    ServiceGate    = RInit.GetString("ServiceGate");
		if(RInit.Exists("ServiceKey"))     ServiceKey     = RInit.GetString("ServiceKey");

		// UpdateDelay is kept as raw "key=value" text. It is not parsed here and is passed to Info
		// unchanged.
		UpdateBuild    = "SSL_Stretch";
		UpdateDelay    = "DayCount=30";
		if(RInit.Exists("UpdateBuild")) UpdateBuild = RInit.GetString("UpdateBuild");
		if(RInit.Exists("UpdateDelay")) UpdateDelay = RInit.GetString("UpdateDelay");
		// Update timing starts cleared, with zero counters and an empty next value, no matter what
		// the resource holds.
		UpdateLast     = 0;
		UpdateLapse    = 0;
		UpdateNext     = String.Empty;

		// Both disabled-mode texts stay empty unless the resource provides them.
		DisabledHead   = String.Empty;
		DisabledBody   = String.Empty;
		if(RInit.Exists("DisabledHead")) DisabledHead = RInit.GetString("DisabledHead");
		if(RInit.Exists("DisabledBody")) DisabledBody = RInit.GetString("DisabledBody");

		Illustration   = null;
		// Worked example: "A,B" gives ["A","B"], while an empty entry gives a zero-length array
		// and leaves the group visible. Only a missing entry hides GroupIllustration. Split does
		// not trim, so "A, B" gives "A" and " B".
		if(RInit.Exists("Illustration")) {
			string temp = RInit.GetString("Illustration");
			if(temp.Length>0) Illustration = temp.Split(new char[] { ',' });
			else              Illustration = new string[0];
		} else {
			GroupIllustration.Visible = false;
		}

		CompanyLink = new ArrayList();
		// These three entries are used only when the resource has no CompanyLink key.
		CompanyLink.Add("www.telnovio.example,http://www.telnovio.example");
		CompanyLink.Add("Order,https://telnovio.example/sales/mall/productpage.aspx");
		CompanyLink.Add("Support,mailto:tech.support@telnovio.example");
		if(RInit.Exists("CompanyLink")) {
			// Clearing happens as soon as the key exists, so an empty or whitespace-only
			// CompanyLink leaves no links at all.
			CompanyLink.Clear();
			string text = RInit.GetString("CompanyLink").Trim();
			if(text.Length>0) {
				// Items are split on '|' and each is trimmed, so "X,1 | Y,2" gives "X,1" and
				// "Y,2". The comma inside an item is kept for whoever reads the list.
				string[] list = text.Split(new char[] { '|' });
				foreach(string item in list) {
					CompanyLink.Add(item.Trim());
				}
			}
		}

		// Info is filled after every override has been applied, so it reflects the final values
		// and not the built-in defaults.
		Info["NameCompany"]    = NameCompany;
		Info["NameProduct"]    = NameProduct;
		Info["ServiceURL"]     = ServiceURL;
		Info["ServiceTimeout"] = ServiceTimeout;
		Info["ServiceGate"]    = ServiceGate;
		Info["ServiceKey"]     = ServiceKey;
		Info["UpdateBuild"]    = UpdateBuild;
		Info["UpdateDelay"]    = UpdateDelay;
		Info["ResourceFile"]   = Path.GetFileName(RName);
		Info["About"]          = "About.BMP";
		// The two underscore-prefixed keys are added to Info only when the resource defines them.
		// Otherwise they are simply absent rather than empty.
		if(RInit.Exists("_Comment"))   Info["_Comment"]   = RInit.GetString("_Comment");
		if(RInit.Exists("_Extension")) Info["_Extension"] = RInit.GetString("_Extension");

		// Zero here is the starting font size value until something else sets it.
		font_size    = 0;

		// The credential record, help text and beta packet start empty. While BetaRelease is
		// empty, IsBetaUpgrade depends on what GetString returns for a missing key.
		CRecord = new CredRecord();
		CHelp = String.Empty;
		BetaRelease  = new Packet();

		AutoExpire   = false;

		// Notes and both life-expectancy packets start empty for the client and the spouse.
		client_notes = String.Empty;
		life_exp_client = new Packet();
		life_exp_spouse = new Packet();

		list_ultimate     = new ArrayList();
		list_ultimate_max = 10;

		// The risk packet, clipping table and both control-type lists are created empty so later
		// code can add to them without null checks.
		risk_present = new Packet();

		Clipping = new Hashtable();

		ctrl_a_type = new ArrayList();
		ctrl_p_type = new ArrayList();
	}

	/// <summary>
	/// True exactly when BetaType matches "Upgrade" ignoring case: "UPGRADE" counts, but "Upgrades"
	/// or "Upgrade " (with a trailing space) do not.
	/// </summary>
	private bool IsBetaUpgrade { get {
		return (0==String.Compare(BetaRelease.GetString("BetaType"),"Upgrade",true));
	} }

		/// Clean up any resources being used.
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only when disposing is true. base.Dispose runs in
			// both cases so the inherited form still cleans up.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
}
}
