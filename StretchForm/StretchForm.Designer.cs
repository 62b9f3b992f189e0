namespace StretchForm {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Resources;
	using System.Windows.Forms;
	using Library;


	// Form class

	/// <summary>
	/// Stretch form
	/// </summary>

	public partial class StretchForm : BaseForm {
#region Private methods

		/// <summary>
		/// Initializes GUI
		/// </summary>

		private void InitializeComponent() {
			ResourceManager manager = new ResourceManager(typeof(StretchForm));

			PushCancel = new System.Windows.Forms.Button();
			PushOK = new System.Windows.Forms.Button();
			MenuMain = new System.Windows.Forms.MainMenu();
			MainFile = new System.Windows.Forms.MenuItem();
			MainFileNew = new System.Windows.Forms.MenuItem();
			MainFileLine0 = new System.Windows.Forms.MenuItem();
			MainFileOpen = new System.Windows.Forms.MenuItem();
			MainFileLine1 = new System.Windows.Forms.MenuItem();
			MainFileSave = new System.Windows.Forms.MenuItem();
			MainFileSaveDefault = new System.Windows.Forms.MenuItem();
			MainFileLine2 = new System.Windows.Forms.MenuItem();
			MainFileBackup = new System.Windows.Forms.MenuItem();
			MainFileRestore = new System.Windows.Forms.MenuItem();
			MainFileLine3 = new System.Windows.Forms.MenuItem();
			MainFileUpdate = new System.Windows.Forms.MenuItem();
			MainFileLine4 = new System.Windows.Forms.MenuItem();
			MainFileExit = new System.Windows.Forms.MenuItem();
			MainView = new System.Windows.Forms.MenuItem();
			MainViewSize = new System.Windows.Forms.MenuItem();
			MainViewSizeSmallest = new System.Windows.Forms.MenuItem();
			MainViewSizeSmall = new System.Windows.Forms.MenuItem();
			MainViewSizeMedium = new System.Windows.Forms.MenuItem();
			MainViewSizeLarge = new System.Windows.Forms.MenuItem();
			MainViewSizeLargest = new System.Windows.Forms.MenuItem();
			MainHelp = new System.Windows.Forms.MenuItem();
			MainHelpContents = new System.Windows.Forms.MenuItem();
			MainHelpLine0 = new System.Windows.Forms.MenuItem();
			MainHelpTutorial = new System.Windows.Forms.MenuItem();
			MainHelpLine1 = new System.Windows.Forms.MenuItem();
			MainHelpAbout = new System.Windows.Forms.MenuItem();
			TabMain = new System.Windows.Forms.TabControl();
			PageAgent = new System.Windows.Forms.TabPage();
			CheckTaxAdvisor = new System.Windows.Forms.CheckBox();
			GroupBroker = new System.Windows.Forms.GroupBox();
			TextBrokerPhone = new System.Windows.Forms.TextBox();
			LabelBrokerPhone = new System.Windows.Forms.Label();
			LabelBrokerZip = new System.Windows.Forms.Label();
			LabelBrokerState = new System.Windows.Forms.Label();
			TextBrokerZip = new System.Windows.Forms.TextBox();
			DropBrokerState = new System.Windows.Forms.ComboBox();
			TextBrokerCity = new System.Windows.Forms.TextBox();
			LabelBrokerCity = new System.Windows.Forms.Label();
			TextBrokerAddress = new System.Windows.Forms.TextBox();
			LabelBrokerAddress = new System.Windows.Forms.Label();
			TextBrokerName = new System.Windows.Forms.TextBox();
			LabelBrokerName = new System.Windows.Forms.Label();
			LabelActivate = new System.Windows.Forms.Label();
			TextAgentLicense = new System.Windows.Forms.TextBox();
			LabelAgentLicense = new System.Windows.Forms.Label();
			TextAgentEMail = new System.Windows.Forms.TextBox();
			LabelAgentEMail = new System.Windows.Forms.Label();
			TextAgentPhone = new System.Windows.Forms.TextBox();
			LabelAgentPhone = new System.Windows.Forms.Label();
			LabelAgentState = new System.Windows.Forms.Label();
			TextAgentZip = new System.Windows.Forms.TextBox();
			LabelAgentZip = new System.Windows.Forms.Label();
			DropAgentState = new System.Windows.Forms.ComboBox();
			TextAgentCity = new System.Windows.Forms.TextBox();
			LabelAgentCity = new System.Windows.Forms.Label();
			TextAgentAddress = new System.Windows.Forms.TextBox();
			LabelAgentAddress = new System.Windows.Forms.Label();
			TextAgentAgency = new System.Windows.Forms.TextBox();
			LabelAgentAgency = new System.Windows.Forms.Label();
			TextAgentNameLast = new System.Windows.Forms.TextBox();
			TextAgentNameMiddle = new System.Windows.Forms.TextBox();
			TextAgentNameFirst = new System.Windows.Forms.TextBox();
			LabelAgentName = new System.Windows.Forms.Label();
			LabelAgentNameLast = new System.Windows.Forms.Label();
			LabelAgentNameMiddle = new System.Windows.Forms.Label();
			LabelAgentNameFirst = new System.Windows.Forms.Label();
			PageClient = new System.Windows.Forms.TabPage();
			TextClientEMail = new System.Windows.Forms.TextBox();
			LabelClientEMail = new System.Windows.Forms.Label();
			TextClientPhone = new System.Windows.Forms.TextBox();
			LabelClientPhone = new System.Windows.Forms.Label();
			PushNotes = new System.Windows.Forms.Button();
			RadioClientSexFemale = new System.Windows.Forms.RadioButton();
			RadioClientSexMale = new System.Windows.Forms.RadioButton();
			LabelClientSex = new System.Windows.Forms.Label();
			TextClientAge = new System.Windows.Forms.TextBox();
			LabelClientAge = new System.Windows.Forms.Label();
			CheckClientDOB = new System.Windows.Forms.CheckBox();
			DateClientDOB = new CtrlDate();
			LabelClientDOB = new System.Windows.Forms.Label();
			TextClientZip = new System.Windows.Forms.TextBox();
			LabelClientZip = new System.Windows.Forms.Label();
			DropClientState = new System.Windows.Forms.ComboBox();
			LabelClientState = new System.Windows.Forms.Label();
			TextClientCity = new System.Windows.Forms.TextBox();
			LabelClientCity = new System.Windows.Forms.Label();
			TextClientAddress = new System.Windows.Forms.TextBox();
			LabelClientAddress = new System.Windows.Forms.Label();
			TextClientNameLast = new System.Windows.Forms.TextBox();
			TextClientNameMiddle = new System.Windows.Forms.TextBox();
			TextClientNameFirst = new System.Windows.Forms.TextBox();
			LabelClientName = new System.Windows.Forms.Label();
			LabelClientNameLast = new System.Windows.Forms.Label();
			LabelClientNameMiddle = new System.Windows.Forms.Label();
			LabelClientNameFirst = new System.Windows.Forms.Label();
			PageDescription = new System.Windows.Forms.TabPage();
			GroupPersonal = new System.Windows.Forms.GroupBox();
			LabelBaseStateValue = new System.Windows.Forms.Label();
			LabelBaseState = new System.Windows.Forms.Label();
			LabelBaseSexValue = new System.Windows.Forms.Label();
			LabelBaseSex = new System.Windows.Forms.Label();
			LabelBaseAgeValue = new System.Windows.Forms.Label();
			LabelBaseAge = new System.Windows.Forms.Label();
			LabelBaseNameValue = new System.Windows.Forms.Label();
			LabelBaseName = new System.Windows.Forms.Label();
			TextDescription = new System.Windows.Forms.TextBox();
			LabelDescription = new System.Windows.Forms.Label();
			PageAccount = new System.Windows.Forms.TabPage();
			GroupDeath = new System.Windows.Forms.GroupBox();
			PanelSpouseDeath = new System.Windows.Forms.Panel();
			LabelSpouseDeath = new System.Windows.Forms.Label();
			PushSpouseEstimate = new System.Windows.Forms.Button();
			TextSpouseDeath = new System.Windows.Forms.TextBox();
			PushClientEstimate = new System.Windows.Forms.Button();
			TextClientDeath = new System.Windows.Forms.TextBox();
			LabelClientDeath = new System.Windows.Forms.Label();
			GroupEstate = new System.Windows.Forms.GroupBox();
			TextEstateRate = new System.Windows.Forms.TextBox();
			TextEstateValue = new System.Windows.Forms.TextBox();
			LabelEstateValue = new System.Windows.Forms.Label();
			LabelEstateRate = new System.Windows.Forms.Label();
			GroupAccount = new System.Windows.Forms.GroupBox();
			LabelAccountGuarantee = new System.Windows.Forms.Label();
			GroupProductType = new System.Windows.Forms.GroupBox();
			RadioProductInvestment = new System.Windows.Forms.RadioButton();
			RadioProductMutualFund = new System.Windows.Forms.RadioButton();
			RadioProductVariable = new System.Windows.Forms.RadioButton();
			RadioProductFixedIndexed = new System.Windows.Forms.RadioButton();
			RadioProductTradFixed = new System.Windows.Forms.RadioButton();
			GroupAccountType = new System.Windows.Forms.GroupBox();
			RadioAccountNonQualified = new System.Windows.Forms.RadioButton();
			RadioAccountRothIRA = new System.Windows.Forms.RadioButton();
			RadioAccountTradIRA = new System.Windows.Forms.RadioButton();
			TextAccountGuarantee = new System.Windows.Forms.TextBox();
			TextAccountBonus = new System.Windows.Forms.TextBox();
			LabelAccountBonus = new System.Windows.Forms.Label();
			PushWithdrawals = new System.Windows.Forms.Button();
			PushDeposits = new System.Windows.Forms.Button();
			TextAccountRate = new System.Windows.Forms.TextBox();
			TextAccountValue = new System.Windows.Forms.TextBox();
			LabelAccountValue = new System.Windows.Forms.Label();
			LabelAccountRate = new System.Windows.Forms.Label();
			PageBeneficiaries = new System.Windows.Forms.TabPage();
			PanelHasSpouse = new System.Windows.Forms.Panel();
			TextSpouseGrowth = new System.Windows.Forms.TextBox();
			LabelSpouseGrowth = new System.Windows.Forms.Label();
			RadioSpouseSexFemale = new System.Windows.Forms.RadioButton();
			RadioSpouseSexMale = new System.Windows.Forms.RadioButton();
			LabelSpouseSex = new System.Windows.Forms.Label();
			TextSpouseAge = new System.Windows.Forms.TextBox();
			LabelSpouseAge = new System.Windows.Forms.Label();
			CheckSpouseDOB = new System.Windows.Forms.CheckBox();
			DateSpouseDOB = new CtrlDate();
			LabelSpouseDOB = new System.Windows.Forms.Label();
			TextSpouseNameLast = new System.Windows.Forms.TextBox();
			TextSpouseNameMiddle = new System.Windows.Forms.TextBox();
			TextSpouseNameFirst = new System.Windows.Forms.TextBox();
			LabelSpouseName = new System.Windows.Forms.Label();
			LabelSpouseNameLast = new System.Windows.Forms.Label();
			LabelSpouseNameMiddle = new System.Windows.Forms.Label();
			LabelSpouseNameFirst = new System.Windows.Forms.Label();
			CheckHasSpouse = new System.Windows.Forms.CheckBox();
			GroupUltimate = new System.Windows.Forms.GroupBox();
			GridUltimate = new CtrlLedger();
			PushUltDelete = new System.Windows.Forms.Button();
			PushUltEdit = new System.Windows.Forms.Button();
			PushUltAdd = new System.Windows.Forms.Button();
			PageGraph = new System.Windows.Forms.TabPage();
			LabelGraphText = new System.Windows.Forms.Label();
			GroupGraph = new System.Windows.Forms.GroupBox();
			TrackGraph = new System.Windows.Forms.TrackBar();
			DropGraph = new System.Windows.Forms.ComboBox();
			LabelGraphNote = new System.Windows.Forms.Label();
			PictureGraph = new System.Windows.Forms.PictureBox();
			PagePreview = new System.Windows.Forms.TabPage();
			GroupIllustration = new System.Windows.Forms.GroupBox();
			PushIllustration = new System.Windows.Forms.Button();
			PreviewPrint = new CtrlPreview();
			PushPDF = new System.Windows.Forms.Button();
			PushPrint = new System.Windows.Forms.Button();
			LabelPrinter = new System.Windows.Forms.Label();
			DropPrinter = new System.Windows.Forms.ComboBox();
			GroupPrint = new System.Windows.Forms.GroupBox();
			CheckPrintCompare = new System.Windows.Forms.CheckBox();
			CheckPrintDisclosure = new System.Windows.Forms.CheckBox();
			CheckPrintCover = new System.Windows.Forms.CheckBox();
			CheckPrintGraph = new System.Windows.Forms.CheckBox();
			CheckPrintReport = new System.Windows.Forms.CheckBox();
			PagePresent = new System.Windows.Forms.TabPage();
			RadioPresent0 = new System.Windows.Forms.RadioButton();
			RadioPresent2 = new System.Windows.Forms.RadioButton();
			RadioPresent1 = new System.Windows.Forms.RadioButton();
			PushPresentStart = new System.Windows.Forms.Button();
			TabMain.SuspendLayout();
			PageAgent.SuspendLayout();
			GroupBroker.SuspendLayout();
			PageClient.SuspendLayout();
			PageDescription.SuspendLayout();
			GroupPersonal.SuspendLayout();
			PageAccount.SuspendLayout();
			GroupDeath.SuspendLayout();
			PanelSpouseDeath.SuspendLayout();
			GroupEstate.SuspendLayout();
			GroupAccount.SuspendLayout();
			GroupProductType.SuspendLayout();
			GroupAccountType.SuspendLayout();
			PageBeneficiaries.SuspendLayout();
			PanelHasSpouse.SuspendLayout();
			GroupUltimate.SuspendLayout();
			PageGraph.SuspendLayout();
			GroupGraph.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(TrackGraph)).BeginInit();
			PagePreview.SuspendLayout();
			GroupIllustration.SuspendLayout();
			GroupPrint.SuspendLayout();
			PagePresent.SuspendLayout();
			this.SuspendLayout();

			//
			// PushCancel
			// 

			PushCancel.Anchor = (AnchorStyles.Bottom);
			PushCancel.DialogResult = DialogResult.Cancel;
			PushCancel.Location = new System.Drawing.Point(368, 507);
			PushCancel.Name = "PushCancel";
			PushCancel.Size = new System.Drawing.Size(64, 24);
			PushCancel.TabIndex = 4;
			PushCancel.Text = "Cancel";

			//
			// PushOK
			// 

			PushOK.Anchor = (AnchorStyles.Bottom);
			PushOK.DialogResult = DialogResult.OK;
			PushOK.Location = new System.Drawing.Point(272, 507);
			PushOK.Name = "PushOK";
			PushOK.Size = new System.Drawing.Size(64, 24);
			PushOK.TabIndex = 3;
			PushOK.Text = "OK";

			//
			// MenuMain
			// 

			MenuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.MainFile,
				this.MainView,
				this.MainHelp});

			//
			// MainFile
			// 

			MainFile.Index = 0;
			MainFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.MainFileNew,
				this.MainFileLine0,
				this.MainFileOpen,
				this.MainFileLine1,
				this.MainFileSave,
				this.MainFileSaveDefault,
				this.MainFileLine2,
				this.MainFileBackup,
				this.MainFileRestore,
				this.MainFileLine3,
				this.MainFileUpdate,
				this.MainFileLine4,
				this.MainFileExit});
			MainFile.Text = "File";

			//
			// MainFileNew
			// 

			MainFileNew.Index = 0;
			MainFileNew.Text = "New";
			MainFileNew.Click += new System.EventHandler(this.MainFileNew_Click);

			//
			// MainFileLine0
			// 

			MainFileLine0.Index = 1;
			MainFileLine0.Text = "-";
			MainFileOpen.Index = 2;

			//
			// MainFileOpen
			// 

			MainFileOpen.Text = "Open";
			MainFileOpen.Click += new System.EventHandler(this.MainFileOpen_Click);

			//
			// MainFileLine1
			// 

			MainFileLine1.Index = 3;
			MainFileLine1.Text = "-";
			MainFileSave.Index = 4;

			//
			// MainFileSave
			// 

			MainFileSave.Text = "Save";
			MainFileSave.Click += new System.EventHandler(this.MainFileSave_Click);
			MainFileSaveDefault.Index = 5;

			//
			// MainFileSaveDefault
			// 

			MainFileSaveDefault.Text = "Save as Default";
			MainFileSaveDefault.Click += new System.EventHandler(this.MainFileSaveDefault_Click);

			//
			// MainFileLine2
			// 

			MainFileLine2.Index = 6;
			MainFileLine2.Text = "-";

			//
			// MainFileBackup
			// 

			MainFileBackup.Index = 7;
			MainFileBackup.Text = "Backup";
			MainFileBackup.Click += new System.EventHandler(this.MainFileBackup_Click);
			MainFileRestore.Index = 8;

			//
			// MainFileRestore
			// 

			MainFileRestore.Text = "Restore";
			MainFileRestore.Click += new System.EventHandler(this.MainFileRestore_Click);

			//
			// MainFileLine3
			// 

			MainFileLine3.Index = 9;
			MainFileLine3.Text = "-";

			//
			// MainFileUpdate
			// 

			MainFileUpdate.Index = 10;
			MainFileUpdate.Text = "Internet Update";
			MainFileUpdate.Click += new System.EventHandler(this.MainFileUpdate_Click);

			//
			// MainFileLine4
			// 

			MainFileLine4.Index = 11;
			MainFileLine4.Text = "-";

			//
			// MainFileExit
			// 

			MainFileExit.Index = 12;
			MainFileExit.Text = "Exit";
			MainFileExit.Click += new System.EventHandler(this.MainFileExit_Click);

			//
			// MainView
			// 

			MainView.Index = 1;
			MainView.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.MainViewSize});
			MainView.Text = "View";

			//
			// MainViewSize
			// 

			MainViewSize.Index = 0;
			MainViewSize.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.MainViewSizeSmallest,
				this.MainViewSizeSmall,
				this.MainViewSizeMedium,
				this.MainViewSizeLarge,
				this.MainViewSizeLargest});
			MainViewSize.Text = "Font Size";

			//
			// MainViewSizeSmallest
			// 

			MainViewSizeSmallest.Index = 0;
			MainViewSizeSmallest.Text = "Smallest";
			MainViewSizeSmallest.Click += new System.EventHandler(this.MainViewSizeSmallest_Click);

			//
			// MainViewSizeSmall
			// 

			MainViewSizeSmall.Index = 1;
			MainViewSizeSmall.Text = "Small";
			MainViewSizeSmall.Click += new System.EventHandler(this.MainViewSizeSmall_Click);

			//
			// MainViewSizeMedium
			// 

			MainViewSizeMedium.Index = 2;
			MainViewSizeMedium.Text = "Medium";
			MainViewSizeMedium.Click += new System.EventHandler(this.MainViewSizeMedium_Click);

			//
			// MainViewSizeLarge
			// 

			MainViewSizeLarge.Index = 3;
			MainViewSizeLarge.Text = "Large";
			MainViewSizeLarge.Click += new System.EventHandler(this.MainViewSizeLarge_Click);

			//
			// MainViewSizeLargest
			// 

			MainViewSizeLargest.Index = 4;
			MainViewSizeLargest.Text = "Largest";
			MainViewSizeLargest.Click += new System.EventHandler(this.MainViewSizeLargest_Click);

			//
			// MainHelp
			// 

			MainHelp.Index = 2;
			MainHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.MainHelpContents,
				this.MainHelpLine0,
				this.MainHelpTutorial,
				this.MainHelpLine1,
				this.MainHelpAbout});
			MainHelp.Text = "Help";

			//
			// MainHelpContents
			// 

			MainHelpContents.Index = 0;
			MainHelpContents.Text = "Contents";
			MainHelpContents.Click += new System.EventHandler(this.MainHelpContents_Click);

			//
			// MainHelpLine0
			// 

			MainHelpLine0.Index = 1;
			MainHelpLine0.Text = "-";
			MainHelpTutorial.Index = 2;

			//
			// MainHelpTutorial
			// 

			MainHelpTutorial.Text = "Tutorial";
			MainHelpTutorial.Click += new System.EventHandler(MainHelpTutorial_Click);
			MainHelpLine1.Index = 3;

			//
			// MainHelpLine1
			// 

			MainHelpLine1.Text = "-";
			MainHelpAbout.Index = 4;

			//
			// MainHelpAbout
			// 

			MainHelpAbout.Text = "About";
			MainHelpAbout.Click += new System.EventHandler(MainHelpAbout_Click);

			//
			// TabMain
			// 

			TabMain.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom);
			TabMain.Controls.Add(this.PageAgent);
			TabMain.Controls.Add(this.PageClient);
			TabMain.Controls.Add(this.PageDescription);
			TabMain.Controls.Add(this.PageBeneficiaries);
			TabMain.Controls.Add(this.PageAccount);
			TabMain.Controls.Add(this.PageGraph);
			TabMain.Controls.Add(this.PagePreview);
			TabMain.Controls.Add(this.PagePresent);
			TabMain.Location = new System.Drawing.Point(4, 4);
			TabMain.Name = "TabMain";
			TabMain.SelectedIndex = 0;
			TabMain.Size = new System.Drawing.Size(696, 499);
			TabMain.TabIndex = 5;
			TabMain.SelectedIndexChanged += new System.EventHandler(TabMain_SelectedIndexChanged);

			//
			// PageAgent
			// 

			PageAgent.Controls.Add(this.CheckTaxAdvisor);
			PageAgent.Controls.Add(this.GroupBroker);
			PageAgent.Controls.Add(this.LabelActivate);
			PageAgent.Controls.Add(this.TextAgentLicense);
			PageAgent.Controls.Add(this.LabelAgentLicense);
			PageAgent.Controls.Add(this.TextAgentEMail);
			PageAgent.Controls.Add(this.LabelAgentEMail);
			PageAgent.Controls.Add(this.TextAgentPhone);
			PageAgent.Controls.Add(this.LabelAgentPhone);
			PageAgent.Controls.Add(this.LabelAgentState);
			PageAgent.Controls.Add(this.TextAgentZip);
			PageAgent.Controls.Add(this.LabelAgentZip);
			PageAgent.Controls.Add(this.DropAgentState);
			PageAgent.Controls.Add(this.TextAgentCity);
			PageAgent.Controls.Add(this.LabelAgentCity);
			PageAgent.Controls.Add(this.TextAgentAddress);
			PageAgent.Controls.Add(this.LabelAgentAddress);
			PageAgent.Controls.Add(this.TextAgentAgency);
			PageAgent.Controls.Add(this.LabelAgentAgency);
			PageAgent.Controls.Add(this.TextAgentNameLast);
			PageAgent.Controls.Add(this.TextAgentNameMiddle);
			PageAgent.Controls.Add(this.TextAgentNameFirst);
			PageAgent.Controls.Add(this.LabelAgentName);
			PageAgent.Controls.Add(this.LabelAgentNameLast);
			PageAgent.Controls.Add(this.LabelAgentNameMiddle);
			PageAgent.Controls.Add(this.LabelAgentNameFirst);
			PageAgent.Location = new System.Drawing.Point(4, 22);
			PageAgent.Name = "PageAgent";
			PageAgent.Size = new System.Drawing.Size(688, 473);
			PageAgent.TabIndex = 0;
			PageAgent.Text = "Advisor";

			//
			// CheckTaxAdvisor
			// 

			CheckTaxAdvisor.Location = new System.Drawing.Point(400, 28);
			CheckTaxAdvisor.Name = "CheckTaxAdvisor";
			CheckTaxAdvisor.Size = new System.Drawing.Size(140, 16);
			CheckTaxAdvisor.TabIndex = 7;
			CheckTaxAdvisor.Text = "Qualified Tax Advisor";
			CheckTaxAdvisor.CheckedChanged += new System.EventHandler(CheckTaxAdvisor_CheckedChanged);

			//
			// GroupBroker
			// 

			GroupBroker.Controls.Add(this.TextBrokerPhone);
			GroupBroker.Controls.Add(this.LabelBrokerPhone);
			GroupBroker.Controls.Add(this.LabelBrokerZip);
			GroupBroker.Controls.Add(this.LabelBrokerState);
			GroupBroker.Controls.Add(this.TextBrokerZip);
			GroupBroker.Controls.Add(this.DropBrokerState);
			GroupBroker.Controls.Add(this.TextBrokerCity);
			GroupBroker.Controls.Add(this.LabelBrokerCity);
			GroupBroker.Controls.Add(this.TextBrokerAddress);
			GroupBroker.Controls.Add(this.LabelBrokerAddress);
			GroupBroker.Controls.Add(this.TextBrokerName);
			GroupBroker.Controls.Add(this.LabelBrokerName);
			GroupBroker.Location = new System.Drawing.Point(4, 200);
			GroupBroker.Name = "GroupBroker";
			GroupBroker.Size = new System.Drawing.Size(400, 120);
			GroupBroker.TabIndex = 24;
			GroupBroker.TabStop = false;
			GroupBroker.Text = "Broker/Dealer";

			//
			// TextBrokerPhone
			// 

			TextBrokerPhone.Location = new System.Drawing.Point(60, 92);
			TextBrokerPhone.Name = "TextBrokerPhone";
			TextBrokerPhone.Size = new System.Drawing.Size(192, 20);
			TextBrokerPhone.TabIndex = 11;
			TextBrokerPhone.Text = "";
			TextBrokerPhone.TextChanged += new System.EventHandler(TextBrokerPhone_TextChanged);

			//
			// LabelBrokerPhone
			// 

			LabelBrokerPhone.Location = new System.Drawing.Point(4, 96);
			LabelBrokerPhone.Name = "LabelBrokerPhone";
			LabelBrokerPhone.Size = new System.Drawing.Size(56, 16);
			LabelBrokerPhone.TabIndex = 10;
			LabelBrokerPhone.Text = "Phone";

			//
			// LabelBrokerZip
			// 

			LabelBrokerZip.Location = new System.Drawing.Point(256, 72);
			LabelBrokerZip.Name = "LabelBrokerZip";
			LabelBrokerZip.Size = new System.Drawing.Size(56, 16);
			LabelBrokerZip.TabIndex = 8;
			LabelBrokerZip.Text = "Zip Code";

			//
			// LabelBrokerState
			// 

			LabelBrokerState.Location = new System.Drawing.Point(172, 72);
			LabelBrokerState.Name = "LabelBrokerState";
			LabelBrokerState.Size = new System.Drawing.Size(32, 16);
			LabelBrokerState.TabIndex = 6;
			LabelBrokerState.Text = "State";

			//
			// TextBrokerZip
			// 

			TextBrokerZip.Location = new System.Drawing.Point(316, 68);
			TextBrokerZip.Name = "TextBrokerZip";
			TextBrokerZip.Size = new System.Drawing.Size(76, 20);
			TextBrokerZip.TabIndex = 9;
			TextBrokerZip.Text = "";
			TextBrokerZip.TextChanged += new System.EventHandler(TextBrokerZip_TextChanged);

			//
			// DropBrokerState
			// 

			DropBrokerState.DropDownStyle = ComboBoxStyle.DropDownList;
			DropBrokerState.Location = new System.Drawing.Point(208, 68);
			DropBrokerState.Name = "DropBrokerState";
			DropBrokerState.Size = new System.Drawing.Size(44, 21);
			DropBrokerState.TabIndex = 7;
			DropBrokerState.SelectedIndexChanged += new System.EventHandler(DropBrokerState_SelectedIndexChanged);

			//
			// TextBrokerCity
			// 

			TextBrokerCity.Location = new System.Drawing.Point(60, 68);
			TextBrokerCity.Name = "TextBrokerCity";
			TextBrokerCity.Size = new System.Drawing.Size(108, 20);
			TextBrokerCity.TabIndex = 5;
			TextBrokerCity.Text = "";
			TextBrokerCity.TextChanged += new System.EventHandler(TextBrokerCity_TextChanged);

			//
			// LabelBrokerCity
			// 

			LabelBrokerCity.Location = new System.Drawing.Point(4, 72);
			LabelBrokerCity.Name = "LabelBrokerCity";
			LabelBrokerCity.Size = new System.Drawing.Size(56, 16);
			LabelBrokerCity.TabIndex = 4;
			LabelBrokerCity.Text = "City";

			//
			// TextBrokerAddress
			// 

			TextBrokerAddress.Location = new System.Drawing.Point(60, 44);
			TextBrokerAddress.Name = "TextBrokerAddress";
			TextBrokerAddress.Size = new System.Drawing.Size(332, 20);
			TextBrokerAddress.TabIndex = 3;
			TextBrokerAddress.Text = "";
			TextBrokerAddress.TextChanged += new System.EventHandler(TextBrokerAddress_TextChanged);

			//
			// LabelBrokerAddress
			// 

			LabelBrokerAddress.Location = new System.Drawing.Point(4, 48);
			LabelBrokerAddress.Name = "LabelBrokerAddress";
			LabelBrokerAddress.Size = new System.Drawing.Size(56, 16);
			LabelBrokerAddress.TabIndex = 2;
			LabelBrokerAddress.Text = "Address";

			//
			// TextBrokerName
			// 

			TextBrokerName.Location = new System.Drawing.Point(60, 20);
			TextBrokerName.Name = "TextBrokerName";
			TextBrokerName.Size = new System.Drawing.Size(332, 20);
			TextBrokerName.TabIndex = 1;
			TextBrokerName.Text = "";
			TextBrokerName.TextChanged += new System.EventHandler(TextBrokerName_TextChanged);

			//
			// LabelBrokerName
			// 

			LabelBrokerName.Location = new System.Drawing.Point(4, 24);
			LabelBrokerName.Name = "LabelBrokerName";
			LabelBrokerName.Size = new System.Drawing.Size(56, 16);
			LabelBrokerName.TabIndex = 0;
			LabelBrokerName.Text = "Name";

			//
			// LabelActivate
			// 

			LabelActivate.Location = new System.Drawing.Point(8, 332);
			LabelActivate.Name = "LabelActivate";
			LabelActivate.Size = new System.Drawing.Size(400, 100);
			LabelActivate.TabIndex = 25;

			//
			// TextAgentLicense
			// 

			TextAgentLicense.Location = new System.Drawing.Point(64, 168);
			TextAgentLicense.Name = "TextAgentLicense";
			TextAgentLicense.Size = new System.Drawing.Size(192, 20);
			TextAgentLicense.TabIndex = 23;
			TextAgentLicense.Text = "";
			TextAgentLicense.TextChanged += new System.EventHandler(TextAgentLicense_TextChanged);

			//
			// LabelAgentLicense
			// 

			LabelAgentLicense.Location = new System.Drawing.Point(8, 172);
			LabelAgentLicense.Name = "LabelAgentLicense";
			LabelAgentLicense.Size = new System.Drawing.Size(52, 16);
			LabelAgentLicense.TabIndex = 22;
			LabelAgentLicense.Text = "License";

			//
			// TextAgentEMail
			// 

			TextAgentEMail.Location = new System.Drawing.Point(64, 144);
			TextAgentEMail.Name = "TextAgentEMail";
			TextAgentEMail.Size = new System.Drawing.Size(192, 20);
			TextAgentEMail.TabIndex = 21;
			TextAgentEMail.Text = "";
			TextAgentEMail.TextChanged += new System.EventHandler(TextAgentEMail_TextChanged);

			//
			// LabelAgentEMail
			// 

			LabelAgentEMail.Location = new System.Drawing.Point(8, 148);
			LabelAgentEMail.Name = "LabelAgentEMail";
			LabelAgentEMail.Size = new System.Drawing.Size(56, 16);
			LabelAgentEMail.TabIndex = 20;
			LabelAgentEMail.Text = "EMail";

			//
			// TextAgentPhone
			// 

			TextAgentPhone.Location = new System.Drawing.Point(64, 120);
			TextAgentPhone.Name = "TextAgentPhone";
			TextAgentPhone.Size = new System.Drawing.Size(192, 20);
			TextAgentPhone.TabIndex = 19;
			TextAgentPhone.Text = "";
			TextAgentPhone.TextChanged += new System.EventHandler(TextAgentPhone_TextChanged);

			//
			// LabelAgentPhone
			// 

			LabelAgentPhone.Location = new System.Drawing.Point(8, 124);
			LabelAgentPhone.Name = "LabelAgentPhone";
			LabelAgentPhone.Size = new System.Drawing.Size(56, 16);
			LabelAgentPhone.TabIndex = 18;
			LabelAgentPhone.Text = "Phone";

			//
			// LabelAgentState
			// 

			LabelAgentState.Location = new System.Drawing.Point(176, 100);
			LabelAgentState.Name = "LabelAgentState";
			LabelAgentState.Size = new System.Drawing.Size(32, 16);
			LabelAgentState.TabIndex = 14;
			LabelAgentState.Text = "State";

			//
			// TextAgentZip
			// 

			TextAgentZip.Location = new System.Drawing.Point(320, 96);
			TextAgentZip.Name = "TextAgentZip";
			TextAgentZip.Size = new System.Drawing.Size(76, 20);
			TextAgentZip.TabIndex = 17;
			TextAgentZip.Text = "";
			TextAgentZip.TextChanged += new System.EventHandler(TextAgentZip_TextChanged);

			//
			// LabelAgentZip
			// 

			LabelAgentZip.Location = new System.Drawing.Point(260, 100);
			LabelAgentZip.Name = "LabelAgentZip";
			LabelAgentZip.Size = new System.Drawing.Size(56, 16);
			LabelAgentZip.TabIndex = 16;
			LabelAgentZip.Text = "Zip Code";

			//
			// DropAgentState
			// 

			DropAgentState.DropDownStyle = ComboBoxStyle.DropDownList;
			DropAgentState.Location = new System.Drawing.Point(212, 96);
			DropAgentState.Name = "DropAgentState";
			DropAgentState.Size = new System.Drawing.Size(44, 21);
			DropAgentState.TabIndex = 15;
			DropAgentState.SelectedIndexChanged += new System.EventHandler(DropAgentState_SelectedIndexChanged);

			//
			// TextAgentCity
			// 

			TextAgentCity.Location = new System.Drawing.Point(64, 96);
			TextAgentCity.Name = "TextAgentCity";
			TextAgentCity.Size = new System.Drawing.Size(108, 20);
			TextAgentCity.TabIndex = 13;
			TextAgentCity.Text = "";
			TextAgentCity.TextChanged += new System.EventHandler(TextAgentCity_TextChanged);

			//
			// LabelAgentCity
			// 

			LabelAgentCity.Location = new System.Drawing.Point(8, 100);
			LabelAgentCity.Name = "LabelAgentCity";
			LabelAgentCity.Size = new System.Drawing.Size(56, 16);
			LabelAgentCity.TabIndex = 12;
			LabelAgentCity.Text = "City";

			//
			// TextAgentAddress
			// 

			TextAgentAddress.Location = new System.Drawing.Point(64, 72);
			TextAgentAddress.Name = "TextAgentAddress";
			TextAgentAddress.Size = new System.Drawing.Size(332, 20);
			TextAgentAddress.TabIndex = 11;
			TextAgentAddress.Text = "";
			TextAgentAddress.TextChanged += new System.EventHandler(TextAgentAddress_TextChanged);

			//
			// LabelAgentAddress
			// 

			LabelAgentAddress.Location = new System.Drawing.Point(8, 76);
			LabelAgentAddress.Name = "LabelAgentAddress";
			LabelAgentAddress.Size = new System.Drawing.Size(56, 16);
			LabelAgentAddress.TabIndex = 10;
			LabelAgentAddress.Text = "Address";

			//
			// TextAgentAgency
			// 

			TextAgentAgency.Location = new System.Drawing.Point(64, 48);
			TextAgentAgency.Name = "TextAgentAgency";
			TextAgentAgency.Size = new System.Drawing.Size(332, 20);
			TextAgentAgency.TabIndex = 9;
			TextAgentAgency.Text = "";
			TextAgentAgency.TextChanged += new System.EventHandler(TextAgentAgency_TextChanged);

			//
			// LabelAgentAgency
			// 

			LabelAgentAgency.Location = new System.Drawing.Point(8, 52);
			LabelAgentAgency.Name = "LabelAgentAgency";
			LabelAgentAgency.Size = new System.Drawing.Size(56, 16);
			LabelAgentAgency.TabIndex = 8;
			LabelAgentAgency.Text = "Company";

			//
			// TextAgentNameLast
			// 

			TextAgentNameLast.Location = new System.Drawing.Point(288, 24);
			TextAgentNameLast.Name = "TextAgentNameLast";
			TextAgentNameLast.Size = new System.Drawing.Size(108, 20);
			TextAgentNameLast.TabIndex = 6;
			TextAgentNameLast.Text = "";
			TextAgentNameLast.TextChanged += new System.EventHandler(TextAgentNameLast_TextChanged);

			//
			// TextAgentNameMiddle
			// 

			TextAgentNameMiddle.Location = new System.Drawing.Point(176, 24);
			TextAgentNameMiddle.Name = "TextAgentNameMiddle";
			TextAgentNameMiddle.Size = new System.Drawing.Size(108, 20);
			TextAgentNameMiddle.TabIndex = 5;
			TextAgentNameMiddle.Text = "";
			TextAgentNameMiddle.TextChanged += new System.EventHandler(TextAgentNameMiddle_TextChanged);

			//
			// TextAgentNameFirst
			// 

			TextAgentNameFirst.Location = new System.Drawing.Point(64, 24);
			TextAgentNameFirst.Name = "TextAgentNameFirst";
			TextAgentNameFirst.Size = new System.Drawing.Size(108, 20);
			TextAgentNameFirst.TabIndex = 4;
			TextAgentNameFirst.Text = "";
			TextAgentNameFirst.TextChanged += new System.EventHandler(TextAgentNameFirst_TextChanged);

			//
			// LabelAgentName
			// 

			LabelAgentName.Location = new System.Drawing.Point(8, 28);
			LabelAgentName.Name = "LabelAgentName";
			LabelAgentName.Size = new System.Drawing.Size(56, 16);
			LabelAgentName.TabIndex = 3;
			LabelAgentName.Text = "Name";

			//
			// LabelAgentNameLast
			// 

			LabelAgentNameLast.Location = new System.Drawing.Point(292, 8);
			LabelAgentNameLast.Name = "LabelAgentNameLast";
			LabelAgentNameLast.Size = new System.Drawing.Size(44, 16);
			LabelAgentNameLast.TabIndex = 2;
			LabelAgentNameLast.Text = "Last";

			//
			// LabelAgentNameMiddle
			// 

			LabelAgentNameMiddle.Location = new System.Drawing.Point(180, 8);
			LabelAgentNameMiddle.Name = "LabelAgentNameMiddle";
			LabelAgentNameMiddle.Size = new System.Drawing.Size(44, 16);
			LabelAgentNameMiddle.TabIndex = 1;
			LabelAgentNameMiddle.Text = "Middle";

			//
			// LabelAgentNameFirst
			// 

			LabelAgentNameFirst.Location = new System.Drawing.Point(68, 8);
			LabelAgentNameFirst.Name = "LabelAgentNameFirst";
			LabelAgentNameFirst.Size = new System.Drawing.Size(44, 16);
			LabelAgentNameFirst.TabIndex = 0;
			LabelAgentNameFirst.Text = "First";

			//
			// PageClient
			// 

			PageClient.Controls.Add(this.TextClientEMail);
			PageClient.Controls.Add(this.LabelClientEMail);
			PageClient.Controls.Add(this.TextClientPhone);
			PageClient.Controls.Add(this.LabelClientPhone);
			PageClient.Controls.Add(this.PushNotes);
			PageClient.Controls.Add(this.RadioClientSexFemale);
			PageClient.Controls.Add(this.RadioClientSexMale);
			PageClient.Controls.Add(this.LabelClientSex);
			PageClient.Controls.Add(this.TextClientAge);
			PageClient.Controls.Add(this.LabelClientAge);
			PageClient.Controls.Add(this.CheckClientDOB);
			PageClient.Controls.Add(this.DateClientDOB);
			PageClient.Controls.Add(this.LabelClientDOB);
			PageClient.Controls.Add(this.TextClientZip);
			PageClient.Controls.Add(this.LabelClientZip);
			PageClient.Controls.Add(this.DropClientState);
			PageClient.Controls.Add(this.LabelClientState);
			PageClient.Controls.Add(this.TextClientCity);
			PageClient.Controls.Add(this.LabelClientCity);
			PageClient.Controls.Add(this.TextClientAddress);
			PageClient.Controls.Add(this.LabelClientAddress);
			PageClient.Controls.Add(this.TextClientNameLast);
			PageClient.Controls.Add(this.TextClientNameMiddle);
			PageClient.Controls.Add(this.TextClientNameFirst);
			PageClient.Controls.Add(this.LabelClientName);
			PageClient.Controls.Add(this.LabelClientNameLast);
			PageClient.Controls.Add(this.LabelClientNameMiddle);
			PageClient.Controls.Add(this.LabelClientNameFirst);
			PageClient.Location = new System.Drawing.Point(4, 22);
			PageClient.Name = "PageClient";
			PageClient.Size = new System.Drawing.Size(688, 473);
			PageClient.TabIndex = 1;
			PageClient.Text = "Client";

			//
			// TextClientEMail
			// 

			TextClientEMail.Location = new System.Drawing.Point(64, 120);
			TextClientEMail.Name = "TextClientEMail";
			TextClientEMail.Size = new System.Drawing.Size(192, 20);
			TextClientEMail.TabIndex = 18;
			TextClientEMail.Text = "";
			TextClientEMail.TextChanged += new System.EventHandler(TextClientEMail_TextChanged);

			//
			// LabelClientEMail
			// 

			LabelClientEMail.Location = new System.Drawing.Point(8, 124);
			LabelClientEMail.Name = "LabelClientEMail";
			LabelClientEMail.Size = new System.Drawing.Size(52, 16);
			LabelClientEMail.TabIndex = 17;
			LabelClientEMail.Text = "E-Mail";

			//
			// TextClientPhone
			// 

			TextClientPhone.Location = new System.Drawing.Point(64, 96);
			TextClientPhone.Name = "TextClientPhone";
			TextClientPhone.Size = new System.Drawing.Size(192, 20);
			TextClientPhone.TabIndex = 16;
			TextClientPhone.Text = "";
			TextClientPhone.TextChanged += new System.EventHandler(TextClientPhone_TextChanged);

			//
			// LabelClientPhone
			// 

			LabelClientPhone.Location = new System.Drawing.Point(8, 100);
			LabelClientPhone.Name = "LabelClientPhone";
			LabelClientPhone.Size = new System.Drawing.Size(52, 16);
			LabelClientPhone.TabIndex = 15;
			LabelClientPhone.Text = "Phone";

			//
			// PushNotes
			// 

			PushNotes.Location = new System.Drawing.Point(64, 208);
			PushNotes.Name = "PushNotes";
			PushNotes.Size = new System.Drawing.Size(64, 24);
			PushNotes.TabIndex = 27;
			PushNotes.Text = "Notes";
			PushNotes.Click += new System.EventHandler(PushNotes_Click);

			//
			// RadioClientSexFemale
			// 

			RadioClientSexFemale.Location = new System.Drawing.Point(72, 184);
			RadioClientSexFemale.Name = "RadioClientSexFemale";
			RadioClientSexFemale.Size = new System.Drawing.Size(60, 16);
			RadioClientSexFemale.TabIndex = 26;
			RadioClientSexFemale.Text = "Female";
			RadioClientSexFemale.CheckedChanged += new System.EventHandler(RadioClientSexFemale_CheckedChanged);

			//
			// RadioClientSexMale
			// 

			RadioClientSexMale.Location = new System.Drawing.Point(72, 168);
			RadioClientSexMale.Name = "RadioClientSexMale";
			RadioClientSexMale.Size = new System.Drawing.Size(60, 16);
			RadioClientSexMale.TabIndex = 25;
			RadioClientSexMale.Text = "Male";
			RadioClientSexMale.CheckedChanged += new System.EventHandler(RadioClientSexMale_CheckedChanged);

			//
			// LabelClientSex
			// 

			LabelClientSex.Location = new System.Drawing.Point(8, 176);
			LabelClientSex.Name = "LabelClientSex";
			LabelClientSex.Size = new System.Drawing.Size(52, 16);
			LabelClientSex.TabIndex = 24;
			LabelClientSex.Text = "Sex";

			//
			// TextClientAge
			// 

			TextClientAge.Location = new System.Drawing.Point(212, 144);
			TextClientAge.MaxLength = 2;
			TextClientAge.Name = "TextClientAge";
			TextClientAge.Size = new System.Drawing.Size(24, 20);
			TextClientAge.TabIndex = 23;
			TextClientAge.Text = "";
			TextClientAge.Leave += new System.EventHandler(TextClientAge_Leave);
			TextClientAge.TextChanged += new System.EventHandler(TextClientAge_TextChanged);

			//
			// LabelClientAge
			// 

			LabelClientAge.Location = new System.Drawing.Point(180, 148);
			LabelClientAge.Name = "LabelClientAge";
			LabelClientAge.Size = new System.Drawing.Size(28, 16);
			LabelClientAge.TabIndex = 22;
			LabelClientAge.Text = "Age";
			CheckClientDOB.Location = new System.Drawing.Point(64, 148);
			CheckClientDOB.Name = "CheckClientDOB";
			CheckClientDOB.Size = new System.Drawing.Size(16, 16);
			CheckClientDOB.TabIndex = 20;
			CheckClientDOB.CheckedChanged += new System.EventHandler(CheckClientDOB_CheckedChanged);
			DateClientDOB.AllowNull = false;
			DateClientDOB.CustomFormat = "MM/dd/yyyy";
			DateClientDOB.Location = new System.Drawing.Point(84, 144);
			DateClientDOB.MaxDate = new System.DateTime(2007, 5, 4, 0, 0, 0, 0);
			DateClientDOB.MinDate = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
			DateClientDOB.Name = "DateClientDOB";
			DateClientDOB.NullValue = false;
			DateClientDOB.Size = new System.Drawing.Size(88, 21);
			DateClientDOB.TabIndex = 21;
			DateClientDOB.TabStop = false;
			DateClientDOB.Value = new System.DateTime(2004, 1, 1, 0, 0, 0, 0);
			DateClientDOB.Leave += new System.EventHandler(DateClientDOB_Leave);
			DateClientDOB.ValueChanged += new System.EventHandler(DateClientDOB_ValueChanged);

			//
			// LabelClientDOB
			// 

			LabelClientDOB.Location = new System.Drawing.Point(8, 148);
			LabelClientDOB.Name = "LabelClientDOB";
			LabelClientDOB.Size = new System.Drawing.Size(52, 16);
			LabelClientDOB.TabIndex = 19;
			LabelClientDOB.Text = "Birthdate";

			//
			// TextClientZip
			// 

			TextClientZip.Location = new System.Drawing.Point(320, 72);
			TextClientZip.Name = "TextClientZip";
			TextClientZip.Size = new System.Drawing.Size(76, 20);
			TextClientZip.TabIndex = 14;
			TextClientZip.Text = "";
			TextClientZip.TextChanged += new System.EventHandler(TextClientZip_TextChanged);

			//
			// LabelClientZip
			// 

			LabelClientZip.Location = new System.Drawing.Point(260, 76);
			LabelClientZip.Name = "LabelClientZip";
			LabelClientZip.Size = new System.Drawing.Size(56, 16);
			LabelClientZip.TabIndex = 13;
			LabelClientZip.Text = "Zip Code";

			//
			// DropClientState
			// 

			DropClientState.DropDownStyle = ComboBoxStyle.DropDownList;
			DropClientState.Location = new System.Drawing.Point(212, 72);
			DropClientState.Name = "DropClientState";
			DropClientState.Size = new System.Drawing.Size(44, 21);
			DropClientState.TabIndex = 12;
			DropClientState.SelectedIndexChanged += new System.EventHandler(DropClientState_SelectedIndexChanged);

			//
			// LabelClientState
			// 

			LabelClientState.Location = new System.Drawing.Point(176, 76);
			LabelClientState.Name = "LabelClientState";
			LabelClientState.Size = new System.Drawing.Size(32, 16);
			LabelClientState.TabIndex = 11;
			LabelClientState.Text = "State";

			//
			// TextClientCity
			// 

			TextClientCity.Location = new System.Drawing.Point(64, 72);
			TextClientCity.Name = "TextClientCity";
			TextClientCity.Size = new System.Drawing.Size(108, 20);
			TextClientCity.TabIndex = 10;
			TextClientCity.Text = "";
			TextClientCity.TextChanged += new System.EventHandler(TextClientCity_TextChanged);

			//
			// LabelClientCity
			// 

			LabelClientCity.Location = new System.Drawing.Point(8, 76);
			LabelClientCity.Name = "LabelClientCity";
			LabelClientCity.Size = new System.Drawing.Size(52, 16);
			LabelClientCity.TabIndex = 9;
			LabelClientCity.Text = "City";

			//
			// TextClientAddress
			// 

			TextClientAddress.Location = new System.Drawing.Point(64, 48);
			TextClientAddress.Name = "TextClientAddress";
			TextClientAddress.Size = new System.Drawing.Size(332, 20);
			TextClientAddress.TabIndex = 8;
			TextClientAddress.Text = "";
			TextClientAddress.TextChanged += new System.EventHandler(TextClientAddress_TextChanged);

			//
			// LabelClientAddress
			// 

			LabelClientAddress.Location = new System.Drawing.Point(8, 52);
			LabelClientAddress.Name = "LabelClientAddress";
			LabelClientAddress.Size = new System.Drawing.Size(52, 16);
			LabelClientAddress.TabIndex = 7;
			LabelClientAddress.Text = "Address";

			//
			// TextClientNameLast
			// 

			TextClientNameLast.Location = new System.Drawing.Point(288, 24);
			TextClientNameLast.Name = "TextClientNameLast";
			TextClientNameLast.Size = new System.Drawing.Size(108, 20);
			TextClientNameLast.TabIndex = 6;
			TextClientNameLast.Text = "";
			TextClientNameLast.TextChanged += new System.EventHandler(TextClientNameLast_TextChanged);

			//
			// TextClientNameMiddle
			// 

			TextClientNameMiddle.Location = new System.Drawing.Point(176, 24);
			TextClientNameMiddle.Name = "TextClientNameMiddle";
			TextClientNameMiddle.Size = new System.Drawing.Size(108, 20);
			TextClientNameMiddle.TabIndex = 5;
			TextClientNameMiddle.Text = "";
			TextClientNameMiddle.TextChanged += new System.EventHandler(TextClientNameMiddle_TextChanged);

			//
			// TextClientNameFirst
			// 

			TextClientNameFirst.Location = new System.Drawing.Point(64, 24);
			TextClientNameFirst.Name = "TextClientNameFirst";
			TextClientNameFirst.Size = new System.Drawing.Size(108, 20);
			TextClientNameFirst.TabIndex = 4;
			TextClientNameFirst.Text = "";
			TextClientNameFirst.TextChanged += new System.EventHandler(TextClientNameFirst_TextChanged);

			//
			// LabelClientName
			// 

			LabelClientName.Location = new System.Drawing.Point(8, 28);
			LabelClientName.Name = "LabelClientName";
			LabelClientName.Size = new System.Drawing.Size(52, 16);
			LabelClientName.TabIndex = 3;
			LabelClientName.Text = "Name";

			//
			// LabelClientNameLast
			// 

			LabelClientNameLast.Location = new System.Drawing.Point(292, 8);
			LabelClientNameLast.Name = "LabelClientNameLast";
			LabelClientNameLast.Size = new System.Drawing.Size(44, 16);
			LabelClientNameLast.TabIndex = 2;
			LabelClientNameLast.Text = "Last";

			//
			// LabelClientNameMiddle
			// 

			LabelClientNameMiddle.Location = new System.Drawing.Point(180, 8);
			LabelClientNameMiddle.Name = "LabelClientNameMiddle";
			LabelClientNameMiddle.Size = new System.Drawing.Size(44, 16);
			LabelClientNameMiddle.TabIndex = 1;
			LabelClientNameMiddle.Text = "Middle";

			//
			// LabelClientNameFirst
			// 

			LabelClientNameFirst.Location = new System.Drawing.Point(68, 8);
			LabelClientNameFirst.Name = "LabelClientNameFirst";
			LabelClientNameFirst.Size = new System.Drawing.Size(44, 16);
			LabelClientNameFirst.TabIndex = 0;
			LabelClientNameFirst.Text = "First";

			//
			// PageDescription
			// 

			PageDescription.Controls.Add(this.GroupPersonal);
			PageDescription.Controls.Add(this.TextDescription);
			PageDescription.Controls.Add(this.LabelDescription);
			PageDescription.Location = new System.Drawing.Point(4, 22);
			PageDescription.Name = "PageDescription";
			PageDescription.Size = new System.Drawing.Size(688, 473);
			PageDescription.TabIndex = 2;
			PageDescription.Text = "Description";

			//
			// GroupPersonal
			// 

			GroupPersonal.Controls.Add(this.LabelBaseStateValue);
			GroupPersonal.Controls.Add(this.LabelBaseState);
			GroupPersonal.Controls.Add(this.LabelBaseSexValue);
			GroupPersonal.Controls.Add(this.LabelBaseSex);
			GroupPersonal.Controls.Add(this.LabelBaseAgeValue);
			GroupPersonal.Controls.Add(this.LabelBaseAge);
			GroupPersonal.Controls.Add(this.LabelBaseNameValue);
			GroupPersonal.Controls.Add(this.LabelBaseName);
			GroupPersonal.Location = new System.Drawing.Point(8, 8);
			GroupPersonal.Name = "GroupPersonal";
			GroupPersonal.Size = new System.Drawing.Size(336, 124);
			GroupPersonal.TabIndex = 0;
			GroupPersonal.TabStop = false;
			GroupPersonal.Text = "Personal Information";

			//
			// LabelBaseStateValue
			// 

			LabelBaseStateValue.BorderStyle = BorderStyle.Fixed3D;
			LabelBaseStateValue.Location = new System.Drawing.Point(76, 96);
			LabelBaseStateValue.Name = "LabelBaseStateValue";
			LabelBaseStateValue.Size = new System.Drawing.Size(28, 20);
			LabelBaseStateValue.TabIndex = 7;

			//
			// LabelBaseState
			// 

			LabelBaseState.Location = new System.Drawing.Point(8, 100);
			LabelBaseState.Name = "LabelBaseState";
			LabelBaseState.Size = new System.Drawing.Size(64, 16);
			LabelBaseState.TabIndex = 6;
			LabelBaseState.Text = "State";

			//
			// LabelBaseSexValue
			// 

			LabelBaseSexValue.BorderStyle = BorderStyle.Fixed3D;
			LabelBaseSexValue.Location = new System.Drawing.Point(76, 72);
			LabelBaseSexValue.Name = "LabelBaseSexValue";
			LabelBaseSexValue.Size = new System.Drawing.Size(56, 20);
			LabelBaseSexValue.TabIndex = 5;

			//
			// LabelBaseSex
			// 

			LabelBaseSex.Location = new System.Drawing.Point(8, 76);
			LabelBaseSex.Name = "LabelBaseSex";
			LabelBaseSex.Size = new System.Drawing.Size(64, 16);
			LabelBaseSex.TabIndex = 4;
			LabelBaseSex.Text = "Sex";

			//
			// LabelBaseAgeValue
			// 

			LabelBaseAgeValue.BorderStyle = BorderStyle.Fixed3D;
			LabelBaseAgeValue.Location = new System.Drawing.Point(76, 48);
			LabelBaseAgeValue.Name = "LabelBaseAgeValue";
			LabelBaseAgeValue.Size = new System.Drawing.Size(28, 20);
			LabelBaseAgeValue.TabIndex = 3;

			//
			// LabelBaseAge
			// 

			LabelBaseAge.Location = new System.Drawing.Point(8, 52);
			LabelBaseAge.Name = "LabelBaseAge";
			LabelBaseAge.Size = new System.Drawing.Size(64, 16);
			LabelBaseAge.TabIndex = 2;
			LabelBaseAge.Text = "Age";

			//
			// LabelBaseNameValue
			// 

			LabelBaseNameValue.BorderStyle = BorderStyle.Fixed3D;
			LabelBaseNameValue.Location = new System.Drawing.Point(76, 24);
			LabelBaseNameValue.Name = "LabelBaseNameValue";
			LabelBaseNameValue.Size = new System.Drawing.Size(252, 20);
			LabelBaseNameValue.TabIndex = 1;

			//
			// LabelBaseName
			// 

			LabelBaseName.Location = new System.Drawing.Point(8, 28);
			LabelBaseName.Name = "LabelBaseName";
			LabelBaseName.Size = new System.Drawing.Size(64, 16);
			LabelBaseName.TabIndex = 0;
			LabelBaseName.Text = "Name";

			//
			// TextDescription
			// 

			TextDescription.Location = new System.Drawing.Point(84, 140);
			TextDescription.Name = "TextDescription";
			TextDescription.Size = new System.Drawing.Size(252, 20);
			TextDescription.TabIndex = 2;
			TextDescription.Text = "";
			TextDescription.TextChanged += new System.EventHandler(TextDescription_TextChanged);

			//
			// LabelDescription
			// 

			LabelDescription.Location = new System.Drawing.Point(16, 144);
			LabelDescription.Name = "LabelDescription";
			LabelDescription.Size = new System.Drawing.Size(64, 16);
			LabelDescription.TabIndex = 1;
			LabelDescription.Text = "Description";

			//
			// PageAccount
			// 

			PageAccount.Controls.Add(this.GroupDeath);
			PageAccount.Controls.Add(this.GroupEstate);
			PageAccount.Controls.Add(this.GroupAccount);
			PageAccount.Location = new System.Drawing.Point(4, 22);
			PageAccount.Name = "PageAccount";
			PageAccount.Size = new System.Drawing.Size(688, 473);
			PageAccount.TabIndex = 7;
			PageAccount.Text = "Account";

			//
			// GroupDeath
			// 

			GroupDeath.Controls.Add(this.PanelSpouseDeath);
			GroupDeath.Controls.Add(this.PushClientEstimate);
			GroupDeath.Controls.Add(this.TextClientDeath);
			GroupDeath.Controls.Add(this.LabelClientDeath);
			GroupDeath.Location = new System.Drawing.Point(8, 260);
			GroupDeath.Name = "GroupDeath";
			GroupDeath.Size = new System.Drawing.Size(400, 80);
			GroupDeath.TabIndex = 1;
			GroupDeath.TabStop = false;
			GroupDeath.Text = "Life Expectancy";

			//
			// PanelSpouseDeath
			// 

			PanelSpouseDeath.Controls.Add(this.LabelSpouseDeath);
			PanelSpouseDeath.Controls.Add(this.PushSpouseEstimate);
			PanelSpouseDeath.Controls.Add(this.TextSpouseDeath);
			PanelSpouseDeath.Location = new System.Drawing.Point(4, 44);
			PanelSpouseDeath.Name = "PanelSpouseDeath";
			PanelSpouseDeath.Size = new System.Drawing.Size(312, 32);
			PanelSpouseDeath.TabIndex = 3;
			LabelSpouseDeath.Location = new System.Drawing.Point(4, 8);
			LabelSpouseDeath.Name = "LabelSpouseDeath";
			LabelSpouseDeath.Size = new System.Drawing.Size(180, 16);
			LabelSpouseDeath.TabIndex = 0;
			LabelSpouseDeath.Text = "Spouse Assumed Age at Death";
			PushSpouseEstimate.Location = new System.Drawing.Point(232, 4);
			PushSpouseEstimate.Name = "PushSpouseEstimate";
			PushSpouseEstimate.Size = new System.Drawing.Size(76, 23);
			PushSpouseEstimate.TabIndex = 2;
			PushSpouseEstimate.Text = "Estimate";
			PushSpouseEstimate.Click += new System.EventHandler(PushSpouseEstimate_Click);
			TextSpouseDeath.Location = new System.Drawing.Point(192, 4);
			TextSpouseDeath.MaxLength = 3;
			TextSpouseDeath.Name = "TextSpouseDeath";
			TextSpouseDeath.Size = new System.Drawing.Size(32, 20);
			TextSpouseDeath.TabIndex = 1;
			TextSpouseDeath.Text = "";
			TextSpouseDeath.TextAlign = HorizontalAlignment.Right;
			TextSpouseDeath.Enter += new System.EventHandler(TextSpouseDeath_Enter);
			TextSpouseDeath.Leave += new System.EventHandler(TextSpouseDeath_Leave);
			PushClientEstimate.Location = new System.Drawing.Point(236, 20);
			PushClientEstimate.Name = "PushClientEstimate";
			PushClientEstimate.Size = new System.Drawing.Size(76, 23);
			PushClientEstimate.TabIndex = 2;
			PushClientEstimate.Text = "Estimate";
			PushClientEstimate.Click += new System.EventHandler(PushClientEstimate_Click);
			TextClientDeath.Location = new System.Drawing.Point(196, 20);
			TextClientDeath.MaxLength = 3;
			TextClientDeath.Name = "TextClientDeath";
			TextClientDeath.Size = new System.Drawing.Size(32, 20);
			TextClientDeath.TabIndex = 1;
			TextClientDeath.Text = "";
			TextClientDeath.TextAlign = HorizontalAlignment.Right;
			TextClientDeath.Enter += new System.EventHandler(TextClientDeath_Enter);
			TextClientDeath.Leave += new System.EventHandler(TextClientDeath_Leave);
			LabelClientDeath.Location = new System.Drawing.Point(8, 24);
			LabelClientDeath.Name = "LabelClientDeath";
			LabelClientDeath.Size = new System.Drawing.Size(180, 16);
			LabelClientDeath.TabIndex = 0;
			LabelClientDeath.Text = "Client Assumed Age at Death";

			//
			// GroupEstate
			// 

			GroupEstate.Controls.Add(this.TextEstateRate);
			GroupEstate.Controls.Add(this.TextEstateValue);
			GroupEstate.Controls.Add(this.LabelEstateValue);
			GroupEstate.Controls.Add(this.LabelEstateRate);
			GroupEstate.Location = new System.Drawing.Point(8, 348);
			GroupEstate.Name = "GroupEstate";
			GroupEstate.Size = new System.Drawing.Size(400, 72);
			GroupEstate.TabIndex = 2;
			GroupEstate.TabStop = false;
			GroupEstate.Text = "Potential Estate Tax Liability";

			//
			// TextEstateRate
			// 

			TextEstateRate.Location = new System.Drawing.Point(180, 44);
			TextEstateRate.Name = "TextEstateRate";
			TextEstateRate.Size = new System.Drawing.Size(48, 20);
			TextEstateRate.TabIndex = 3;
			TextEstateRate.Text = "";
			TextEstateRate.TextAlign = HorizontalAlignment.Right;
			TextEstateRate.Enter += new System.EventHandler(TextEstateRate_Enter);
			TextEstateRate.Leave += new System.EventHandler(TextEstateRate_Leave);

			//
			// TextEstateValue
			// 

			TextEstateValue.Location = new System.Drawing.Point(140, 20);
			TextEstateValue.Name = "TextEstateValue";
			TextEstateValue.Size = new System.Drawing.Size(88, 20);
			TextEstateValue.TabIndex = 1;
			TextEstateValue.Text = "";
			TextEstateValue.TextAlign = HorizontalAlignment.Right;
			TextEstateValue.Enter += new System.EventHandler(TextEstateValue_Enter);
			TextEstateValue.Leave += new System.EventHandler(TextEstateValue_Leave);

			//
			// LabelEstateValue
			// 

			LabelEstateValue.Location = new System.Drawing.Point(8, 24);
			LabelEstateValue.Name = "LabelEstateValue";
			LabelEstateValue.Size = new System.Drawing.Size(132, 16);
			LabelEstateValue.TabIndex = 0;
			LabelEstateValue.Text = "Net Estate Value";

			//
			// LabelEstateRate
			// 

			LabelEstateRate.Location = new System.Drawing.Point(8, 48);
			LabelEstateRate.Name = "LabelEstateRate";
			LabelEstateRate.Size = new System.Drawing.Size(132, 16);
			LabelEstateRate.TabIndex = 2;
			LabelEstateRate.Text = "Growth Rate";

			//
			// GroupAccount
			// 

			GroupAccount.Controls.Add(this.LabelAccountGuarantee);
			GroupAccount.Controls.Add(this.GroupProductType);
			GroupAccount.Controls.Add(this.GroupAccountType);
			GroupAccount.Controls.Add(this.TextAccountGuarantee);
			GroupAccount.Controls.Add(this.TextAccountBonus);
			GroupAccount.Controls.Add(this.LabelAccountBonus);
			GroupAccount.Controls.Add(this.PushWithdrawals);
			GroupAccount.Controls.Add(this.PushDeposits);
			GroupAccount.Controls.Add(this.TextAccountRate);
			GroupAccount.Controls.Add(this.TextAccountValue);
			GroupAccount.Controls.Add(this.LabelAccountValue);
			GroupAccount.Controls.Add(this.LabelAccountRate);
			GroupAccount.Location = new System.Drawing.Point(8, 8);
			GroupAccount.Name = "GroupAccount";
			GroupAccount.Size = new System.Drawing.Size(400, 244);
			GroupAccount.TabIndex = 0;
			GroupAccount.TabStop = false;
			GroupAccount.Text = "Account Information";

			//
			// LabelAccountGuarantee
			// 

			LabelAccountGuarantee.Location = new System.Drawing.Point(8, 196);
			LabelAccountGuarantee.Name = "LabelAccountGuarantee";
			LabelAccountGuarantee.Size = new System.Drawing.Size(144, 16);
			LabelAccountGuarantee.TabIndex = 8;
			LabelAccountGuarantee.Text = "Guaranteed Rate of Return";

			//
			// GroupProductType
			// 

			GroupProductType.Controls.Add(this.RadioProductInvestment);
			GroupProductType.Controls.Add(this.RadioProductMutualFund);
			GroupProductType.Controls.Add(this.RadioProductVariable);
			GroupProductType.Controls.Add(this.RadioProductFixedIndexed);
			GroupProductType.Controls.Add(this.RadioProductTradFixed);
			GroupProductType.Location = new System.Drawing.Point(192, 20);
			GroupProductType.Name = "GroupProductType";
			GroupProductType.Size = new System.Drawing.Size(200, 108);
			GroupProductType.TabIndex = 1;
			GroupProductType.TabStop = false;
			GroupProductType.Text = "Product Type";

			//
			// RadioProductInvestment
			// 

			RadioProductInvestment.Location = new System.Drawing.Point(16, 84);
			RadioProductInvestment.Name = "RadioProductInvestment";
			RadioProductInvestment.Size = new System.Drawing.Size(176, 16);
			RadioProductInvestment.TabIndex = 4;
			RadioProductInvestment.Text = "Investment Portfolio";
			RadioProductInvestment.CheckedChanged += new System.EventHandler(RadioProductInvestment_CheckedChanged);

			//
			// RadioProductMutualFund
			// 

			RadioProductMutualFund.Location = new System.Drawing.Point(16, 68);
			RadioProductMutualFund.Name = "RadioProductMutualFund";
			RadioProductMutualFund.Size = new System.Drawing.Size(176, 16);
			RadioProductMutualFund.TabIndex = 3;
			RadioProductMutualFund.Text = "Mutual Fund Portfolio";
			RadioProductMutualFund.CheckedChanged += new System.EventHandler(RadioProductMutualFund_CheckedChanged);

			//
			// RadioProductVariable
			// 

			RadioProductVariable.Location = new System.Drawing.Point(16, 52);
			RadioProductVariable.Name = "RadioProductVariable";
			RadioProductVariable.Size = new System.Drawing.Size(176, 16);
			RadioProductVariable.TabIndex = 2;
			RadioProductVariable.Text = "Variable Annuity";
			RadioProductVariable.CheckedChanged += new System.EventHandler(RadioProductVariable_CheckedChanged);

			//
			// RadioProductFixedIndexed
			// 

			RadioProductFixedIndexed.Location = new System.Drawing.Point(16, 36);
			RadioProductFixedIndexed.Name = "RadioProductFixedIndexed";
			RadioProductFixedIndexed.Size = new System.Drawing.Size(176, 16);
			RadioProductFixedIndexed.TabIndex = 1;
			RadioProductFixedIndexed.Text = "Fixed Indexed Annuity";
			RadioProductFixedIndexed.CheckedChanged += new System.EventHandler(RadioProductFixedIndexed_CheckedChanged);

			//
			// RadioProductTradFixed
			// 

			RadioProductTradFixed.Location = new System.Drawing.Point(16, 20);
			RadioProductTradFixed.Name = "RadioProductTradFixed";
			RadioProductTradFixed.Size = new System.Drawing.Size(176, 16);
			RadioProductTradFixed.TabIndex = 0;
			RadioProductTradFixed.Text = "Traditional Fixed Annuity";
			RadioProductTradFixed.CheckedChanged += new System.EventHandler(RadioProductTradFixed_CheckedChanged);

			//
			// GroupAccountType
			// 

			GroupAccountType.Controls.Add(this.RadioAccountNonQualified);
			GroupAccountType.Controls.Add(this.RadioAccountRothIRA);
			GroupAccountType.Controls.Add(this.RadioAccountTradIRA);
			GroupAccountType.Location = new System.Drawing.Point(8, 20);
			GroupAccountType.Name = "GroupAccountType";
			GroupAccountType.Size = new System.Drawing.Size(176, 108);
			GroupAccountType.TabIndex = 0;
			GroupAccountType.TabStop = false;
			GroupAccountType.Text = "Account Type";

			//
			// RadioAccountNonQualified
			// 

			RadioAccountNonQualified.Location = new System.Drawing.Point(16, 52);
			RadioAccountNonQualified.Name = "RadioAccountNonQualified";
			RadioAccountNonQualified.Size = new System.Drawing.Size(152, 16);
			RadioAccountNonQualified.TabIndex = 2;
			RadioAccountNonQualified.Text = "Non-Qualified Annuity";
			RadioAccountNonQualified.CheckedChanged += new System.EventHandler(RadioAccountNonQualified_CheckedChanged);

			//
			// RadioAccountRothIRA
			// 

			RadioAccountRothIRA.Location = new System.Drawing.Point(16, 36);
			RadioAccountRothIRA.Name = "RadioAccountRothIRA";
			RadioAccountRothIRA.Size = new System.Drawing.Size(152, 16);
			RadioAccountRothIRA.TabIndex = 1;
			RadioAccountRothIRA.Text = "Roth IRA";
			RadioAccountRothIRA.CheckedChanged += new System.EventHandler(RadioAccountRothIRA_CheckedChanged);

			//
			// RadioAccountTradIRA
			// 

			RadioAccountTradIRA.Location = new System.Drawing.Point(16, 20);
			RadioAccountTradIRA.Name = "RadioAccountTradIRA";
			RadioAccountTradIRA.Size = new System.Drawing.Size(152, 16);
			RadioAccountTradIRA.TabIndex = 0;
			RadioAccountTradIRA.Text = "Traditional IRA";
			RadioAccountTradIRA.CheckedChanged += new System.EventHandler(RadioAccountTradIRA_CheckedChanged);

			//
			// TextAccountGuarantee
			// 

			TextAccountGuarantee.Location = new System.Drawing.Point(180, 192);
			TextAccountGuarantee.Name = "TextAccountGuarantee";
			TextAccountGuarantee.Size = new System.Drawing.Size(48, 20);
			TextAccountGuarantee.TabIndex = 9;
			TextAccountGuarantee.Text = "";
			TextAccountGuarantee.TextAlign = HorizontalAlignment.Right;
			TextAccountGuarantee.Enter += new System.EventHandler(TextAccountGuarantee_Enter);
			TextAccountGuarantee.Leave += new System.EventHandler(TextAccountGuarantee_Leave);

			//
			// TextAccountBonus
			// 

			TextAccountBonus.Location = new System.Drawing.Point(180, 216);
			TextAccountBonus.Name = "TextAccountBonus";
			TextAccountBonus.Size = new System.Drawing.Size(48, 20);
			TextAccountBonus.TabIndex = 11;
			TextAccountBonus.Text = "";
			TextAccountBonus.TextAlign = HorizontalAlignment.Right;
			TextAccountBonus.Enter += new System.EventHandler(TextAccountBonus_Enter);
			TextAccountBonus.Leave += new System.EventHandler(TextAccountBonus_Leave);

			//
			// LabelAccountBonus
			// 

			LabelAccountBonus.Location = new System.Drawing.Point(8, 220);
			LabelAccountBonus.Name = "LabelAccountBonus";
			LabelAccountBonus.Size = new System.Drawing.Size(144, 16);
			LabelAccountBonus.TabIndex = 10;
			LabelAccountBonus.Text = "Premium Bonus Rate";

			//
			// PushWithdrawals
			// 

			PushWithdrawals.Location = new System.Drawing.Point(316, 136);
			PushWithdrawals.Name = "PushWithdrawals";
			PushWithdrawals.Size = new System.Drawing.Size(76, 23);
			PushWithdrawals.TabIndex = 5;
			PushWithdrawals.Text = "Withdrawals";
			PushWithdrawals.Click += new System.EventHandler(PushWithdrawals_Click);

			//
			// PushDeposits
			// 

			PushDeposits.Location = new System.Drawing.Point(236, 136);
			PushDeposits.Name = "PushDeposits";
			PushDeposits.Size = new System.Drawing.Size(76, 23);
			PushDeposits.TabIndex = 4;
			PushDeposits.Text = "Deposits";
			PushDeposits.Click += new System.EventHandler(PushDeposits_Click);

			//
			// TextAccountRate
			// 

			TextAccountRate.Location = new System.Drawing.Point(180, 168);
			TextAccountRate.Name = "TextAccountRate";
			TextAccountRate.Size = new System.Drawing.Size(48, 20);
			TextAccountRate.TabIndex = 7;
			TextAccountRate.Text = "";
			TextAccountRate.TextAlign = HorizontalAlignment.Right;
			TextAccountRate.Enter += new System.EventHandler(TextAccountRate_Enter);
			TextAccountRate.Leave += new System.EventHandler(TextAccountRate_Leave);

			//
			// TextAccountValue
			// 

			TextAccountValue.Location = new System.Drawing.Point(140, 136);
			TextAccountValue.Name = "TextAccountValue";
			TextAccountValue.Size = new System.Drawing.Size(88, 20);
			TextAccountValue.TabIndex = 3;
			TextAccountValue.Text = "";
			TextAccountValue.TextAlign = HorizontalAlignment.Right;
			TextAccountValue.Enter += new System.EventHandler(TextAccountValue_Enter);
			TextAccountValue.Leave += new System.EventHandler(TextAccountValue_Leave);

			//
			// LabelAccountValue
			// 

			LabelAccountValue.Location = new System.Drawing.Point(8, 140);
			LabelAccountValue.Name = "LabelAccountValue";
			LabelAccountValue.Size = new System.Drawing.Size(132, 16);
			LabelAccountValue.TabIndex = 2;
			LabelAccountValue.Text = "Account Value";

			//
			// LabelAccountRate
			// 

			LabelAccountRate.Location = new System.Drawing.Point(8, 172);
			LabelAccountRate.Name = "LabelAccountRate";
			LabelAccountRate.Size = new System.Drawing.Size(144, 16);
			LabelAccountRate.TabIndex = 6;
			LabelAccountRate.Text = "Hypothetical Rate of Return";

			//
			// PageBeneficiaries
			// 

			PageBeneficiaries.Controls.Add(this.PanelHasSpouse);
			PageBeneficiaries.Controls.Add(this.CheckHasSpouse);
			PageBeneficiaries.Controls.Add(this.GroupUltimate);
			PageBeneficiaries.Location = new System.Drawing.Point(4, 22);
			PageBeneficiaries.Name = "PageBeneficiaries";
			PageBeneficiaries.Size = new System.Drawing.Size(688, 473);
			PageBeneficiaries.TabIndex = 6;
			PageBeneficiaries.Text = "Beneficiaries";

			//
			// PanelHasSpouse
			// 

			PanelHasSpouse.Controls.Add(this.TextSpouseGrowth);
			PanelHasSpouse.Controls.Add(this.LabelSpouseGrowth);
			PanelHasSpouse.Controls.Add(this.RadioSpouseSexFemale);
			PanelHasSpouse.Controls.Add(this.RadioSpouseSexMale);
			PanelHasSpouse.Controls.Add(this.LabelSpouseSex);
			PanelHasSpouse.Controls.Add(this.TextSpouseAge);
			PanelHasSpouse.Controls.Add(this.LabelSpouseAge);
			PanelHasSpouse.Controls.Add(this.CheckSpouseDOB);
			PanelHasSpouse.Controls.Add(this.DateSpouseDOB);
			PanelHasSpouse.Controls.Add(this.LabelSpouseDOB);
			PanelHasSpouse.Controls.Add(this.TextSpouseNameLast);
			PanelHasSpouse.Controls.Add(this.TextSpouseNameMiddle);
			PanelHasSpouse.Controls.Add(this.TextSpouseNameFirst);
			PanelHasSpouse.Controls.Add(this.LabelSpouseName);
			PanelHasSpouse.Controls.Add(this.LabelSpouseNameLast);
			PanelHasSpouse.Controls.Add(this.LabelSpouseNameMiddle);
			PanelHasSpouse.Controls.Add(this.LabelSpouseNameFirst);
			PanelHasSpouse.Location = new System.Drawing.Point(20, 24);
			PanelHasSpouse.Name = "PanelHasSpouse";
			PanelHasSpouse.Size = new System.Drawing.Size(396, 136);
			PanelHasSpouse.TabIndex = 1;

			//
			// TextSpouseGrowth
			// 

			TextSpouseGrowth.Location = new System.Drawing.Point(148, 112);
			TextSpouseGrowth.Name = "TextSpouseGrowth";
			TextSpouseGrowth.Size = new System.Drawing.Size(48, 20);
			TextSpouseGrowth.TabIndex = 16;
			TextSpouseGrowth.Text = "";
			TextSpouseGrowth.Enter += new System.EventHandler(TextSpouseGrowth_Enter);
			TextSpouseGrowth.Leave += new System.EventHandler(TextSpouseGrowth_Leave);

			//
			// LabelSpouseGrowth
			// 

			LabelSpouseGrowth.Location = new System.Drawing.Point(4, 116);
			LabelSpouseGrowth.Name = "LabelSpouseGrowth";
			LabelSpouseGrowth.Size = new System.Drawing.Size(144, 16);
			LabelSpouseGrowth.TabIndex = 15;
			LabelSpouseGrowth.Text = "Hypothetical Rate of Return";

			//
			// RadioSpouseSexFemale
			// 

			RadioSpouseSexFemale.Location = new System.Drawing.Point(68, 88);
			RadioSpouseSexFemale.Name = "RadioSpouseSexFemale";
			RadioSpouseSexFemale.Size = new System.Drawing.Size(60, 16);
			RadioSpouseSexFemale.TabIndex = 14;
			RadioSpouseSexFemale.Text = "Female";
			RadioSpouseSexFemale.CheckedChanged += new System.EventHandler(RadioSpouseSexFemale_CheckedChanged);

			//
			// RadioSpouseSexMale
			// 

			RadioSpouseSexMale.Location = new System.Drawing.Point(68, 72);
			RadioSpouseSexMale.Name = "RadioSpouseSexMale";
			RadioSpouseSexMale.Size = new System.Drawing.Size(60, 16);
			RadioSpouseSexMale.TabIndex = 13;
			RadioSpouseSexMale.Text = "Male";
			RadioSpouseSexMale.CheckedChanged += new System.EventHandler(RadioSpouseSexMale_CheckedChanged);

			//
			// LabelSpouseSex
			// 

			LabelSpouseSex.Location = new System.Drawing.Point(4, 80);
			LabelSpouseSex.Name = "LabelSpouseSex";
			LabelSpouseSex.Size = new System.Drawing.Size(52, 16);
			LabelSpouseSex.TabIndex = 12;
			LabelSpouseSex.Text = "Sex";

			//
			// TextSpouseAge
			// 

			TextSpouseAge.Location = new System.Drawing.Point(208, 48);
			TextSpouseAge.MaxLength = 2;
			TextSpouseAge.Name = "TextSpouseAge";
			TextSpouseAge.Size = new System.Drawing.Size(24, 20);
			TextSpouseAge.TabIndex = 11;
			TextSpouseAge.Text = "";
			TextSpouseAge.Enter += new System.EventHandler(TextSpouseAge_Enter);
			TextSpouseAge.Leave += new System.EventHandler(TextSpouseAge_Leave);
			TextSpouseAge.TextChanged += new System.EventHandler(TextSpouseAge_TextChanged);

			//
			// LabelSpouseAge
			// 

			LabelSpouseAge.Location = new System.Drawing.Point(176, 52);
			LabelSpouseAge.Name = "LabelSpouseAge";
			LabelSpouseAge.Size = new System.Drawing.Size(28, 16);
			LabelSpouseAge.TabIndex = 10;
			LabelSpouseAge.Text = "Age";
			CheckSpouseDOB.Location = new System.Drawing.Point(60, 52);
			CheckSpouseDOB.Name = "CheckSpouseDOB";
			CheckSpouseDOB.Size = new System.Drawing.Size(16, 16);
			CheckSpouseDOB.TabIndex = 8;
			CheckSpouseDOB.CheckedChanged += new System.EventHandler(CheckSpouseDOB_CheckedChanged);
			DateSpouseDOB.AllowNull = false;
			DateSpouseDOB.CustomFormat = "MM/dd/yyyy";
			DateSpouseDOB.Location = new System.Drawing.Point(80, 48);
			DateSpouseDOB.MaxDate = new System.DateTime(2007, 5, 4, 0, 0, 0, 0);
			DateSpouseDOB.MinDate = new System.DateTime(1900, 1, 1, 0, 0, 0, 0);
			DateSpouseDOB.Name = "DateSpouseDOB";
			DateSpouseDOB.NullValue = false;
			DateSpouseDOB.Size = new System.Drawing.Size(88, 21);
			DateSpouseDOB.TabIndex = 9;
			DateSpouseDOB.TabStop = false;
			DateSpouseDOB.Value = new System.DateTime(2004, 1, 1, 0, 0, 0, 0);
			DateSpouseDOB.Leave += new System.EventHandler(DateSpouseDOB_Leave);
			DateSpouseDOB.ValueChanged += new System.EventHandler(DateSpouseDOB_ValueChanged);

			//
			// LabelSpouseDOB
			// 

			LabelSpouseDOB.Location = new System.Drawing.Point(4, 52);
			LabelSpouseDOB.Name = "LabelSpouseDOB";
			LabelSpouseDOB.Size = new System.Drawing.Size(52, 16);
			LabelSpouseDOB.TabIndex = 7;
			LabelSpouseDOB.Text = "Birthdate";

			//
			// TextSpouseNameLast
			// 

			TextSpouseNameLast.Location = new System.Drawing.Point(284, 24);
			TextSpouseNameLast.Name = "TextSpouseNameLast";
			TextSpouseNameLast.Size = new System.Drawing.Size(108, 20);
			TextSpouseNameLast.TabIndex = 6;
			TextSpouseNameLast.Text = "";
			TextSpouseNameLast.TextChanged += new System.EventHandler(TextSpouseNameLast_TextChanged);

			//
			// TextSpouseNameMiddle
			// 

			TextSpouseNameMiddle.Location = new System.Drawing.Point(172, 24);
			TextSpouseNameMiddle.Name = "TextSpouseNameMiddle";
			TextSpouseNameMiddle.Size = new System.Drawing.Size(108, 20);
			TextSpouseNameMiddle.TabIndex = 5;
			TextSpouseNameMiddle.Text = "";
			TextSpouseNameMiddle.TextChanged += new System.EventHandler(TextSpouseNameMiddle_TextChanged);

			//
			// TextSpouseNameFirst
			// 

			TextSpouseNameFirst.Location = new System.Drawing.Point(60, 24);
			TextSpouseNameFirst.Name = "TextSpouseNameFirst";
			TextSpouseNameFirst.Size = new System.Drawing.Size(108, 20);
			TextSpouseNameFirst.TabIndex = 4;
			TextSpouseNameFirst.Text = "";
			TextSpouseNameFirst.TextChanged += new System.EventHandler(TextSpouseNameFirst_TextChanged);

			//
			// LabelSpouseName
			// 

			LabelSpouseName.Location = new System.Drawing.Point(4, 28);
			LabelSpouseName.Name = "LabelSpouseName";
			LabelSpouseName.Size = new System.Drawing.Size(52, 16);
			LabelSpouseName.TabIndex = 3;
			LabelSpouseName.Text = "Name";

			//
			// LabelSpouseNameLast
			// 

			LabelSpouseNameLast.Location = new System.Drawing.Point(288, 8);
			LabelSpouseNameLast.Name = "LabelSpouseNameLast";
			LabelSpouseNameLast.Size = new System.Drawing.Size(44, 16);
			LabelSpouseNameLast.TabIndex = 2;
			LabelSpouseNameLast.Text = "Last";

			//
			// LabelSpouseNameMiddle
			// 

			LabelSpouseNameMiddle.Location = new System.Drawing.Point(176, 8);
			LabelSpouseNameMiddle.Name = "LabelSpouseNameMiddle";
			LabelSpouseNameMiddle.Size = new System.Drawing.Size(44, 16);
			LabelSpouseNameMiddle.TabIndex = 1;
			LabelSpouseNameMiddle.Text = "Middle";

			//
			// LabelSpouseNameFirst
			// 

			LabelSpouseNameFirst.Location = new System.Drawing.Point(64, 8);
			LabelSpouseNameFirst.Name = "LabelSpouseNameFirst";
			LabelSpouseNameFirst.Size = new System.Drawing.Size(44, 16);
			LabelSpouseNameFirst.TabIndex = 0;
			LabelSpouseNameFirst.Text = "First";

			//
			// CheckHasSpouse
			// 

			CheckHasSpouse.Location = new System.Drawing.Point(8, 8);
			CheckHasSpouse.Name = "CheckHasSpouse";
			CheckHasSpouse.Size = new System.Drawing.Size(124, 16);
			CheckHasSpouse.TabIndex = 0;
			CheckHasSpouse.Text = "Spouse Beneficiary";
			CheckHasSpouse.CheckedChanged += new System.EventHandler(CheckHasSpouse_CheckedChanged);

			//
			// GroupUltimate
			// 

			GroupUltimate.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
			GroupUltimate.Controls.Add(this.GridUltimate);
			GroupUltimate.Controls.Add(this.PushUltDelete);
			GroupUltimate.Controls.Add(this.PushUltEdit);
			GroupUltimate.Controls.Add(this.PushUltAdd);
			GroupUltimate.Location = new System.Drawing.Point(8, 196);
			GroupUltimate.Name = "GroupUltimate";
			GroupUltimate.Size = new System.Drawing.Size(440, 244);
			GroupUltimate.TabIndex = 2;
			GroupUltimate.TabStop = false;
			GroupUltimate.Text = "Ultimate Beneficiaries";

			//
			// GridUltimate
			// 

			GridUltimate.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
			GridUltimate.AutoSelect = LedgerAutoSelect.Off;
			GridUltimate.CanScrollH = false;
			GridUltimate.CanScrollV = true;
			GridUltimate.CellAlignX = 0;
			GridUltimate.CellAlignY = 0;
			GridUltimate.Effects = false;
			GridUltimate.Font = new System.Drawing.Font("Microsoft Sans Serif", 12, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			GridUltimate.FootnoteSize = 0;
			GridUltimate.GridLines = LedgerGridLines.None;
			GridUltimate.HeadingSize = 0;
			GridUltimate.HotTracking = false;
			GridUltimate.Location = new System.Drawing.Point(8, 20);
			GridUltimate.Name = "GridUltimate";
			GridUltimate.SelectedX = (-1);
			GridUltimate.SelectedY = (-1);
			GridUltimate.Size = new System.Drawing.Size(340, 216);
			GridUltimate.TabIndex = 0;
			GridUltimate.TabStop = false;
			GridUltimate.TipActive = false;
			GridUltimate.FontChanged += new System.EventHandler(GridUltimate_FontChanged);
			GridUltimate.DoubleClick += new System.EventHandler(GridUltimate_DoubleClick);

			//
			// PushUltDelete
			// 

			PushUltDelete.Location = new System.Drawing.Point(356, 108);
			PushUltDelete.Name = "PushUltDelete";
			PushUltDelete.Size = new System.Drawing.Size(76, 23);
			PushUltDelete.TabIndex = 3;
			PushUltDelete.Text = "Delete";
			PushUltDelete.Click += new System.EventHandler(PushUltDelete_Click);

			//
			// PushUltEdit
			// 

			PushUltEdit.Location = new System.Drawing.Point(356, 80);
			PushUltEdit.Name = "PushUltEdit";
			PushUltEdit.Size = new System.Drawing.Size(76, 23);
			PushUltEdit.TabIndex = 2;
			PushUltEdit.Text = "Edit";
			PushUltEdit.Click += new System.EventHandler(PushUltEdit_Click);

			//
			// PushUltAdd
			// 

			PushUltAdd.Location = new System.Drawing.Point(356, 52);
			PushUltAdd.Name = "PushUltAdd";
			PushUltAdd.Size = new System.Drawing.Size(76, 23);
			PushUltAdd.TabIndex = 1;
			PushUltAdd.Text = "Add";
			PushUltAdd.Click += new System.EventHandler(PushUltAdd_Click);

			//
			// PageGraph
			// 

			PageGraph.Controls.Add(this.LabelGraphText);
			PageGraph.Controls.Add(this.GroupGraph);
			PageGraph.Controls.Add(this.LabelGraphNote);
			PageGraph.Controls.Add(this.PictureGraph);
			PageGraph.Location = new System.Drawing.Point(4, 22);
			PageGraph.Name = "PageGraph";
			PageGraph.Size = new System.Drawing.Size(688, 473);
			PageGraph.TabIndex = 3;
			PageGraph.Text = "Graph";

			//
			// LabelGraphText
			// 

			LabelGraphText.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left);
			LabelGraphText.BorderStyle = BorderStyle.Fixed3D;
			LabelGraphText.Location = new System.Drawing.Point(8, 116);
			LabelGraphText.Name = "LabelGraphText";
			LabelGraphText.Size = new System.Drawing.Size(188, 348);
			LabelGraphText.TabIndex = 1;

			//
			// GroupGraph
			// 

			GroupGraph.Controls.Add(this.TrackGraph);
			GroupGraph.Controls.Add(this.DropGraph);
			GroupGraph.Location = new System.Drawing.Point(8, 8);
			GroupGraph.Name = "GroupGraph";
			GroupGraph.Size = new System.Drawing.Size(188, 104);
			GroupGraph.TabIndex = 0;
			GroupGraph.TabStop = false;
			GroupGraph.Text = "Graph";

			//
			// TrackGraph
			// 

			TrackGraph.LargeChange = 1;
			TrackGraph.Location = new System.Drawing.Point(8, 52);
			TrackGraph.Name = "TrackGraph";
			TrackGraph.Size = new System.Drawing.Size(172, 45);
			TrackGraph.TabIndex = 1;
			TrackGraph.TickStyle = TickStyle.Both;
			TrackGraph.ValueChanged += new System.EventHandler(TrackGraph_ValueChanged);

			//
			// DropGraph
			// 

			DropGraph.DropDownStyle = ComboBoxStyle.DropDownList;
			DropGraph.Location = new System.Drawing.Point(8, 20);
			DropGraph.Name = "DropGraph";
			DropGraph.Size = new System.Drawing.Size(172, 21);
			DropGraph.TabIndex = 0;
			DropGraph.SelectedIndexChanged += new System.EventHandler(DropGraph_SelectedIndexChanged);

			//
			// LabelGraphNote
			// 

			LabelGraphNote.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			LabelGraphNote.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75f, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			LabelGraphNote.Location = new System.Drawing.Point(204, 8);
			LabelGraphNote.Name = "LabelGraphNote";
			LabelGraphNote.Size = new System.Drawing.Size(284, 20);
			LabelGraphNote.TabIndex = 2;
			LabelGraphNote.Text = "Click the graph to adjust the view";

			//
			// PictureGraph
			// 

			PictureGraph.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			PictureGraph.Location = new System.Drawing.Point(204, 32);
			PictureGraph.Name = "PictureGraph";
			PictureGraph.Size = new System.Drawing.Size(476, 435);
			PictureGraph.TabIndex = 17;
			PictureGraph.TabStop = false;
			PictureGraph.SizeChanged += new System.EventHandler(PictureGraph_SizeChanged);
			PictureGraph.MouseDown += new System.Windows.Forms.MouseEventHandler(PictureGraph_MouseDown);

			//
			// PagePreview
			// 

			PagePreview.Controls.Add(this.GroupIllustration);
			PagePreview.Controls.Add(this.PreviewPrint);
			PagePreview.Controls.Add(this.PushPDF);
			PagePreview.Controls.Add(this.PushPrint);
			PagePreview.Controls.Add(this.LabelPrinter);
			PagePreview.Controls.Add(this.DropPrinter);
			PagePreview.Controls.Add(this.GroupPrint);
			PagePreview.Location = new System.Drawing.Point(4, 22);
			PagePreview.Name = "PagePreview";
			PagePreview.Size = new System.Drawing.Size(688, 473);
			PagePreview.TabIndex = 4;
			PagePreview.Text = "Preview";

			//
			// GroupIllustration
			// 

			GroupIllustration.Controls.Add(this.PushIllustration);
			GroupIllustration.Location = new System.Drawing.Point(588, 4);
			GroupIllustration.Name = "GroupIllustration";
			GroupIllustration.Size = new System.Drawing.Size(76, 48);
			GroupIllustration.TabIndex = 5;
			GroupIllustration.TabStop = false;
			GroupIllustration.Text = "Illustration";

			//
			// PushIllustration
			// 

			PushIllustration.Location = new System.Drawing.Point(8, 20);
			PushIllustration.Name = "PushIllustration";
			PushIllustration.Size = new System.Drawing.Size(60, 23);
			PushIllustration.TabIndex = 0;
			PushIllustration.Text = "Launch";
			PushIllustration.Click += new System.EventHandler(PushIllustration_Click);

			//
			// PreviewPrint
			// 

			PreviewPrint.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			PreviewPrint.Location = new System.Drawing.Point(8, 116);
			PreviewPrint.Name = "PreviewPrint";
			PreviewPrint.Size = new System.Drawing.Size(676, 352);
			PreviewPrint.TabIndex = 6;
			PreviewPrint.TabStop = false;
			PreviewPrint.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 12, System.Drawing.FontStyle.Bold);
			PreviewPrint.SizeChanged += new System.EventHandler(PreviewPrint_SizeChanged);

			//
			// PushPDF
			// 

			PushPDF.Location = new System.Drawing.Point(516, 24);
			PushPDF.Name = "PushPDF";
			PushPDF.Size = new System.Drawing.Size(60, 23);
			PushPDF.TabIndex = 4;
			PushPDF.Text = "PDF";
			PushPDF.Click += new System.EventHandler(PushPDF_Click);

			//
			// PushPrint
			// 

			PushPrint.Location = new System.Drawing.Point(452, 24);
			PushPrint.Name = "PushPrint";
			PushPrint.Size = new System.Drawing.Size(60, 23);
			PushPrint.TabIndex = 3;
			PushPrint.Text = "Print";
			PushPrint.Click += new System.EventHandler(PushPrint_Click);

			//
			// LabelPrinter
			// 

			LabelPrinter.Location = new System.Drawing.Point(140, 28);
			LabelPrinter.Name = "LabelPrinter";
			LabelPrinter.Size = new System.Drawing.Size(48, 16);
			LabelPrinter.TabIndex = 1;
			LabelPrinter.Text = "Printer";

			//
			// DropPrinter
			// 

			DropPrinter.DropDownStyle = ComboBoxStyle.DropDownList;
			DropPrinter.Location = new System.Drawing.Point(192, 24);
			DropPrinter.Name = "DropPrinter";
			DropPrinter.Size = new System.Drawing.Size(256, 21);
			DropPrinter.TabIndex = 2;
			DropPrinter.SelectedIndexChanged += new System.EventHandler(DropPrinter_SelectedIndexChanged);

			//
			// GroupPrint
			// 

			GroupPrint.Controls.Add(this.CheckPrintCompare);
			GroupPrint.Controls.Add(this.CheckPrintDisclosure);
			GroupPrint.Controls.Add(this.CheckPrintCover);
			GroupPrint.Controls.Add(this.CheckPrintGraph);
			GroupPrint.Controls.Add(this.CheckPrintReport);
			GroupPrint.Location = new System.Drawing.Point(8, 8);
			GroupPrint.Name = "GroupPrint";
			GroupPrint.Size = new System.Drawing.Size(120, 104);
			GroupPrint.TabIndex = 0;
			GroupPrint.TabStop = false;
			GroupPrint.Text = "Output";

			//
			// CheckPrintCompare
			// 

			CheckPrintCompare.Location = new System.Drawing.Point(8, 52);
			CheckPrintCompare.Name = "CheckPrintCompare";
			CheckPrintCompare.Size = new System.Drawing.Size(104, 16);
			CheckPrintCompare.TabIndex = 2;
			CheckPrintCompare.Text = "Comparison";
			CheckPrintCompare.CheckedChanged += new System.EventHandler(CheckPrintCompare_CheckedChanged);

			//
			// CheckPrintDisclosure
			// 

			CheckPrintDisclosure.Location = new System.Drawing.Point(8, 36);
			CheckPrintDisclosure.Name = "CheckPrintDisclosure";
			CheckPrintDisclosure.Size = new System.Drawing.Size(104, 16);
			CheckPrintDisclosure.TabIndex = 1;
			CheckPrintDisclosure.Text = "Disclosure";
			CheckPrintDisclosure.CheckedChanged += new System.EventHandler(CheckPrintDisclosure_CheckedChanged);

			//
			// CheckPrintCover
			// 

			CheckPrintCover.Location = new System.Drawing.Point(8, 20);
			CheckPrintCover.Name = "CheckPrintCover";
			CheckPrintCover.Size = new System.Drawing.Size(104, 16);
			CheckPrintCover.TabIndex = 0;
			CheckPrintCover.Text = "Cover";
			CheckPrintCover.CheckedChanged += new System.EventHandler(CheckPrintCover_CheckedChanged);

			//
			// CheckPrintGraph
			// 

			CheckPrintGraph.Location = new System.Drawing.Point(8, 84);
			CheckPrintGraph.Name = "CheckPrintGraph";
			CheckPrintGraph.Size = new System.Drawing.Size(104, 16);
			CheckPrintGraph.TabIndex = 4;
			CheckPrintGraph.Text = "Graphs";
			CheckPrintGraph.CheckedChanged += new System.EventHandler(CheckPrintGraph_CheckedChanged);

			//
			// CheckPrintReport
			// 

			CheckPrintReport.Location = new System.Drawing.Point(8, 68);
			CheckPrintReport.Name = "CheckPrintReport";
			CheckPrintReport.Size = new System.Drawing.Size(104, 16);
			CheckPrintReport.TabIndex = 3;
			CheckPrintReport.Text = "Report";
			CheckPrintReport.CheckedChanged += new System.EventHandler(CheckPrintReport_CheckedChanged);

			//
			// PagePresent
			// 

			PagePresent.Controls.Add(this.RadioPresent0);
			PagePresent.Controls.Add(this.RadioPresent2);
			PagePresent.Controls.Add(this.RadioPresent1);
			PagePresent.Controls.Add(this.PushPresentStart);
			PagePresent.Location = new System.Drawing.Point(4, 22);
			PagePresent.Name = "PagePresent";
			PagePresent.Size = new System.Drawing.Size(688, 473);
			PagePresent.TabIndex = 5;
			PagePresent.Text = "Presentation";

			//
			// RadioPresent0
			// 

			RadioPresent0.Location = new System.Drawing.Point(8, 12);
			RadioPresent0.Name = "RadioPresent0";
			RadioPresent0.Size = new System.Drawing.Size(200, 16);
			RadioPresent0.TabIndex = 0;
			RadioPresent0.Tag = "Stretch_LeastFavoriteUncle";
			RadioPresent0.Text = "Your Least Favorite Uncle";

			//
			// RadioPresent2
			// 

			RadioPresent2.Location = new System.Drawing.Point(8, 44);
			RadioPresent2.Name = "RadioPresent2";
			RadioPresent2.Size = new System.Drawing.Size(200, 16);
			RadioPresent2.TabIndex = 2;
			RadioPresent2.Tag = "Risk";
			RadioPresent2.Text = "Risk Tolerance";

			//
			// RadioPresent1
			// 

			RadioPresent1.Location = new System.Drawing.Point(8, 28);
			RadioPresent1.Name = "RadioPresent1";
			RadioPresent1.Size = new System.Drawing.Size(200, 16);
			RadioPresent1.TabIndex = 1;
			RadioPresent1.Tag = "StretchConcept";
			RadioPresent1.Text = "Stretch IRA Overview";

			//
			// PushPresentStart
			// 

			PushPresentStart.Location = new System.Drawing.Point(216, 8);
			PushPresentStart.Name = "PushPresentStart";
			PushPresentStart.Size = new System.Drawing.Size(60, 23);
			PushPresentStart.TabIndex = 3;
			PushPresentStart.Text = "Start";
			PushPresentStart.Click += new System.EventHandler(PushPresentStart_Click);

			//
			// StretchForm
			// 

			this.AcceptButton = PushOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = PushCancel;
			this.ClientSize = new System.Drawing.Size(704, 537);
			this.Controls.Add(this.TabMain);
			this.Controls.Add(this.PushCancel);
			this.Controls.Add(this.PushOK);
			this.Icon = (System.Drawing.Icon)(manager.GetObject("$this.Icon"));
			this.Menu = MenuMain;
			this.MinimumSize = new System.Drawing.Size(712, 552);
			this.Name = "StretchForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Stretch IRA";
			this.Closing += new CancelEventHandler(StretchForm_Closing);
			this.Load += new System.EventHandler(StretchForm_Load);
			this.Activated += new System.EventHandler(StretchForm_Activated);
			TabMain.ResumeLayout(false);
			PageAgent.ResumeLayout(false);
			GroupBroker.ResumeLayout(false);
			PageClient.ResumeLayout(false);
			PageDescription.ResumeLayout(false);
			GroupPersonal.ResumeLayout(false);
			PageAccount.ResumeLayout(false);
			GroupDeath.ResumeLayout(false);
			PanelSpouseDeath.ResumeLayout(false);
			GroupEstate.ResumeLayout(false);
			GroupAccount.ResumeLayout(false);
			GroupProductType.ResumeLayout(false);
			GroupAccountType.ResumeLayout(false);
			PageBeneficiaries.ResumeLayout(false);
			PanelHasSpouse.ResumeLayout(false);
			GroupUltimate.ResumeLayout(false);
			PageGraph.ResumeLayout(false);
			GroupGraph.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(TrackGraph)).EndInit();
			PagePreview.ResumeLayout(false);
			GroupIllustration.ResumeLayout(false);
			GroupPrint.ResumeLayout(false);
			PagePresent.ResumeLayout(false);
			this.ResumeLayout(false);
		}

#endregion
	}
}
