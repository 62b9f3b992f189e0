/*
 * Runs the illustration form from start to finish and moves its data between the caller, a file
 * store and the on-screen controls. DoForm loads a per-user init file and picks the proxy, state
 * list and font size. Depending on the mode, it then runs a credential check and an update check,
 * and either one can end the call early with Cancel or Retry. Otherwise it sets up controls, menus
 * and store columns and fills the working packets DataPerson, DataIn and DataOptPrint, from saved
 * defaults in Evaluate and New mode or from the caller in Remote mode. It then shows the dialog
 * and, on OK, copies the packets, canvas and graphs back to the caller. The Store methods load and
 * save those packets through TheStore, with QuoteDirty marking unsaved edits, and PushDataPerson
 * writes DataPerson into the controls.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Library;

namespace StretchForm
{
    /// <summary>
    /// Stretch Illustration
    /// </summary>
    public partial class StretchForm : BaseForm
    {
        /// <summary>
        /// The caller's packets, canvas and graph list are both input and output. They are read
        /// into the form's own packets before the dialog opens. They are overwritten only when the
        /// dialog closes with OK, and any other result leaves them as they were. The method returns
        /// Cancel or Retry without showing anything when a credential or update step decides so.
        /// </summary>
        override public DialogResult DoForm
          (Form the_parent, BaseFormMode the_mode,
          Packet data_describe, Packet data_person, Packet data_in,
          Packet data_out, Packet data_optprint, Canvas my_canvas,
          ArrayList my_graphs, InitFile init_parent,
          ProxySetup proxy_setup, StateList the_states)
        {
            // None acts as the "keep going" marker. The steps below test it, and once it is set to
            // Cancel or Retry the setup and the dialog are skipped.
            DialogResult the_result = DialogResult.None;   // method result

            // The is-string test keeps a null or non-string Tag away from the cast. The comparison
            // ignores case, so a Tag of "splash" also hides the parent.
            if (the_parent.Tag is string && String.Compare((string)the_parent.Tag, "Splash", true) == 0)
                the_parent.Visible = false;

            Mode = the_mode;
            Init.Parent = init_parent;
            IPath = WorkPath.FolderBuild(WorkPathType.Personal24, ServiceGate, UpdateBuild);   // personal computer
            IName = "StretchForm.Init";

            // Creating the folder before the load means both this load and the save at the end of
            // DoForm have a folder to work in. CreateDirectory does nothing when the folder
            // already exists.
            Directory.CreateDirectory(IPath);
            Init.FileLoad(IPath + IName);                      // without file extension

            ResLoad rl = new ResLoad();

            if (proxy_setup == null)
                p_setup = new ProxySetup();
            else
                p_setup = proxy_setup;

            // A state list passed in by the caller is used as is. A locally built list reads
            // overrides from the StateList.Init resource, and any failure there is swallowed,
            // leaving the list as constructed. Default is set in both of those local cases.
            if (the_states == null)
            {
                s_list = new StateList();

                try
                {
                    InitFile init = new InitFile();

                    init.FileText(rl.LoadString(RName+"|StateList.Init"));
                    s_list.Override(init);
                }
                catch { }

                s_list.Default = DefaultState;
            }
            else
                s_list = the_states;

            // The font size is settled in order: a start-up value derived from MinimumSize, then
            // either the caller's answer to GetFontSize (used only if it is an Int32) or the saved
            // FontSize entry after validation. Only the non-Remote path builds the font size menu.
            font_size = FontSize.StartUp(this.MinimumSize);

            if (Mode == BaseFormMode.Remote)
            {
                Object obj;

                if (DoAction != null)
                {
                    obj = DoAction("GetFontSize");

                    if (obj is Int32)
                        font_size = (Int32)obj;
                }
            }
            else
            {
                if (Init.Exists("FontSize"))
                    font_size = FontSize.Validate(Init.GetInt32("FontSize"));

                FontSizeMenu();
            }

            // The activation label starts hidden and empty. It is shown only after a credential
            // check that returns OK with a non-empty record.
            LabelActivate.Visible = false;
            LabelActivate.Text = String.Empty;

            BetaRelease.Reset();

            // The beta markup is read only when its resource file is present. A read or parse
            // error is ignored, which leaves BetaRelease in its reset state.
            if (File.Exists(RPath+"BetaRelease.NETRes"))
            {
                try
                {
                    BetaRelease.MarkupIn(rl.LoadString(RPath+"BetaRelease.NETRes|BetaRelease.xml"), "Packet");
                }
                catch { }
            }

            switch (Mode)
            {
                case BaseFormMode.Evaluate:
                case BaseFormMode.New:
                    // Only OK and Cancel are acted on. Any other credential result leaves
                    // the_result at None, so the update check and the setup still run.
                    switch (DoCredential(the_parent))
                    {
                        case DialogResult.OK:
                            if (CRecord.data.Count > 0)
                            {
                                LabelActivate.Visible = true;
                                LabelActivate.Text = CHelp;
                            }

                            // Each agent field that the credential record supplies is locked.
                            // PushDataPerson fills these same fields from CRecord in preference to
                            // DataPerson, so the locked boxes always show the record's values.
                            if (CRecord.HasData("NameFirst"))
                                TextAgentNameFirst.Enabled = false;

                            if (CRecord.HasData("NameMiddle"))
                                TextAgentNameMiddle.Enabled = false;

                            if (CRecord.HasData("NameLast"))
                                TextAgentNameLast.Enabled = false;

                            if (CRecord.HasData("Agency"))
                                TextAgentAgency.Enabled = false;

                            if (CRecord.HasData("Address"))
                                TextAgentAddress.Enabled = false;

                            if (CRecord.HasData("City"))
                                TextAgentCity.Enabled = false;

                            if (CRecord.HasData("StateCode"))
                                DropAgentState.Enabled = false;

                            if (CRecord.HasData("Zip"))
                                TextAgentZip.Enabled = false;

                            if (CRecord.HasData("Phone"))
                                TextAgentPhone.Enabled = false;

                            if (CRecord.HasData("EMail"))
                                TextAgentEMail.Enabled = false;

                            if (CRecord.HasData("License"))
                                TextAgentLicense.Enabled = false;

                            break;

                        case DialogResult.Cancel:
                            the_result = DialogResult.Cancel;
                            break;
                    }

                    if (the_result == DialogResult.None)
                    {
                        // The stored last-update value feeds UpdateTest. A true return from
                        // StartUp.Run resets it to 0 and sets the AutoTutorial token, but a beta
                        // upgrade then forces -1 and overrides that reset.
                        UpdateLast = AppUpdate.LastGet(ServiceGate, UpdateBuild);

                        if (StartUp.Run(the_parent, RPath, Info, Init))
                        {
                            UpdateLast = 0L;
                            Init.TokenSet("AutoTutorial", true);
                        }

                        if (IsBetaUpgrade)      // beta version, disable product/version update
                            UpdateLast = -1L;   // no updates

                        // UpdateTest can change UpdateNext through the ref argument. Disable
                        // removes the update menu item and its separator. Update stores 0 before
                        // asking, so a declined or failed update leaves 0 saved, and only a
                        // successful DoInternetUpdate stores the current tick count. Any other
                        // action changes nothing here.
                        switch (AppUpdate.UpdateTest(UpdateDelay, UpdateLast, ref UpdateNext, UpdateLapse))
                        {
                            case UpdateAction.Disable:                                          // don't ask again
                                MainFile.MenuItems.Remove(MainFileUpdate);                      // turn off update
                                MainFile.MenuItems.Remove(MainFileLine4);
                                break;

                            case UpdateAction.Update:                                           // ask user if want to try to update
                                UpdateLast = 0L;
                                AppUpdate.LastSet(ServiceGate, UpdateBuild, UpdateLast);        // ask again

                                if (AppUpdate.UpdateAsk(the_parent, GetFontFactor(GetFontSize()), p_setup, true) == DialogResult.Yes)
                                {
                                    if (DoInternetUpdate(the_parent))
                                    {
                                        UpdateLast = System.DateTime.Now.Ticks;
                                        AppUpdate.LastSet(ServiceGate, UpdateBuild, UpdateLast);
                                    }

                                    // Retry is set whether or not the update succeeded, so an
                                    // accepted update offer always skips the form.
                                    the_result = DialogResult.Retry;        // no set up
                                }
                                else
                                    the_result = DialogResult.Cancel;

                                break;
                        }
                    }

                    break;

                case BaseFormMode.Remote:
                    // In Remote mode the caller reports its update state through GetUpdateLast.
                    // The values -1 and 0 are codes, and other Int64 values are used as a
                    // last-update tick count.
                    UpdateLast = -1L;              // turn off autoupdate until shown how to turn on

                    if (DoAction != null)
                    {
                        DialogResult dres;
                        Object uplast = DoAction("GetUpdateLast");

                        // Subtracting -1 maps the two codes onto the switch. An answer of -1 gives
                        // case 0 and updates stay off. An answer of 0 gives case 1, which means a
                        // credential check and then the same stored-value test as New mode. A
                        // positive Int64 takes the else-if branch. A value below -1, or an answer
                        // that is not an Int64, matches neither branch, so UpdateLast keeps -1.
                        if ((uplast is Int64) && (Int64)uplast <= 0 && (Int64)uplast >= -1)
                        {
                            switch ((Int64)uplast - (-1L))
                            {
                                case 0:    // not used
                                    UpdateLast = -1L;
                                    break;

                                case 1:    // Credential check needed
                                    dres = DoCredential(the_parent);

                                    if (dres == DialogResult.Cancel)
                                        the_result = DialogResult.Cancel;

                                    // This break leaves case 1 at once after a cancelled
                                    // credential check, so no update test runs.
                                    if (the_result != DialogResult.None)
                                        break;

                                    UpdateLast = AppUpdate.LastGet(ServiceGate, UpdateBuild);

                                    if (IsBetaUpgrade)      // beta version, disable product/version update
                                        UpdateLast = -1L;   // no updates

                                    if (AppUpdate.UpdateTest(UpdateDelay, UpdateLast, ref UpdateNext, UpdateLapse) == UpdateAction.Update)
                                    {
                                        UpdateLast = 0L;
                                        AppUpdate.LastSet(ServiceGate, UpdateBuild, UpdateLast);        // ask again

                                        if (AppUpdate.UpdateAsk(the_parent, GetFontFactor(GetFontSize()), p_setup, true) == DialogResult.Yes)
                                        {
                                            if (DoInternetUpdate(the_parent))
                                            {
                                                UpdateLast = System.DateTime.Now.Ticks;
                                                AppUpdate.LastSet(ServiceGate, UpdateBuild, UpdateLast);
                                                // After a successful update run from a sub form, the
                                                // caller is told to exit.
                                                DoAction("Exit");
                                            }

                                            the_result = DialogResult.Retry;        // no set up
                                        }
                                        else
                                            the_result = DialogResult.Cancel;
                                    }

                                    break;
                            }
                        }
                        else if (uplast is Int64)
                        {
                            // The caller's tick count is used as given and nothing is stored here.
                            // An accepted update is passed back to the caller as the
                            // InternetUpdate command instead of being run locally.
                            UpdateLast = (Int64)uplast;

                            if (IsBetaUpgrade)                                     // beta version, disable product/version update
                                UpdateLast = -1L;                                  // no updates

                            if (AppUpdate.UpdateTest(UpdateDelay, UpdateLast, ref UpdateNext, UpdateLapse) == UpdateAction.Update)
                            {
                                if (AppUpdate.UpdateAsk(the_parent, GetFontFactor(GetFontSize()), p_setup, true) == DialogResult.Yes)
                                {
                                    DoAction("InternetUpdate");
                                    the_result = DialogResult.Retry;           // no set up
                                }
                                else
                                    the_result = DialogResult.Cancel;
                            }
                        }
                    }

                    break;
            }

            if (the_result == DialogResult.None)         // start up
            {
                try
                {
                    // If date_off parses and falls before the same day next month, AutoExpire is
                    // set. For example, a date 20 days ahead sets it and one 40 days ahead does
                    // not. A missing or unparsable date throws inside the try, and AutoExpire is
                    // left unchanged.
                    DateTime dt = Convert.ToDateTime(CRecord.date_off);

                    if (dt < DateTime.Today.AddMonths(1))
                        AutoExpire = true;
                }
                catch { }

                String form_name = String.Empty;

                // form_name stays empty when there is no handler or the answer is not a string. It
                // later decides whether the life expectancy buttons show, what PresentSetup
                // receives and the Remote-mode layout.
                if (DoAction != null)
                {
                    Object obj = DoAction("WhoIsParent");

                    if (obj is String)
                        form_name = (String)obj;
                }

                // TheState takes its default from the state list before the three state drop lists
                // are filled from it.
                TheState.Default = s_list.Default;

                s_list.DropFill(DropAgentState);
                s_list.DropFill(DropBrokerState);
                s_list.DropFill(DropClientState);

                // Both birth date pickers accept 1900-01-01 through today, and each starts at
                // today, the latest date allowed.
                DateClientDOB.MinDate = new System.DateTime(1900, 1, 1);
                DateClientDOB.MaxDate = System.DateTime.Today;
                DateClientDOB.Value = System.DateTime.Today;
                DateSpouseDOB.MinDate = new System.DateTime(1900, 1, 1);
                DateSpouseDOB.MaxDate = System.DateTime.Today;
                DateSpouseDOB.Value = System.DateTime.Today;

                // Clearing first keeps a repeated call from adding the radio buttons twice. The
                // account and product buttons are kept in these fixed orders.
                ctrl_a_type.Clear();
                ctrl_a_type.Add(RadioAccountTradIRA);
                ctrl_a_type.Add(RadioAccountRothIRA);
                ctrl_a_type.Add(RadioAccountNonQualified);

                ctrl_p_type.Clear();
                ctrl_p_type.Add(RadioProductTradFixed);
                ctrl_p_type.Add(RadioProductFixedIndexed);
                ctrl_p_type.Add(RadioProductVariable);
                ctrl_p_type.Add(RadioProductMutualFund);
                ctrl_p_type.Add(RadioProductInvestment);

                // life expectancy button

                Boolean life_exp = true;

                // The estimate buttons are hidden when the form runs under VelmeRixForm or when the
                // quiz file is absent.
                if (String.Compare(form_name, "VelmeRixForm", true) == 0)
                    life_exp = false;
                else if (!File.Exists(RPath+"LifeExpQuiz.NETPresent"))
                    life_exp = false;

                if (!life_exp)
                {
                    PushClientEstimate.Visible = false;
                    PushSpouseEstimate.Visible = false;
                }

                PresentSetup(form_name);

                switch (Mode)
                {
                    case BaseFormMode.Evaluate:
                    case BaseFormMode.New:
                        // Evaluate mode also loses every storage entry of the File menu, including
                        // new, open, save, backup and restore, and their separators.
                        if (Mode == BaseFormMode.Evaluate)
                        {
                            MainFile.MenuItems.Remove(MainFileNew);
                            MainFile.MenuItems.Remove(MainFileLine0);
                            MainFile.MenuItems.Remove(MainFileOpen);
                            MainFile.MenuItems.Remove(MainFileLine1);
                            MainFile.MenuItems.Remove(MainFileSave);
                            MainFile.MenuItems.Remove(MainFileSaveDefault);
                            MainFile.MenuItems.Remove(MainFileLine2);
                            MainFile.MenuItems.Remove(MainFileBackup);
                            MainFile.MenuItems.Remove(MainFileRestore);
                            MainFile.MenuItems.Remove(MainFileLine3);
                        }

                        // Without the description page and the OK and Cancel buttons, the tab
                        // control is stretched over the client area with a 4-pixel margin. For
                        // example, a 600 by 400 client area gives bounds at (4, 4) with size 592
                        // by 392.
                        TabMain.TabPages.Remove(PageDescription);
                        Controls.Remove(PushOK);
                        Controls.Remove(PushCancel);
                        AcceptButton = null;        // off the form: Mono would activate them on Enter and Esc
                        CancelButton = null;

                        Rectangle rect = this.ClientRectangle;     // expand tab
                        rect.Inflate(-4, -4);
                        TabMain.Bounds = rect;
                        break;

                    // As a sub form, the window has no taskbar entry, no window buttons and no
                    // File or View menu. The agent and client pages are also removed, because
                    // their data comes from the caller's packets. The description page goes only
                    // when the caller answers NoDescription with true.
                    case BaseFormMode.Remote:
                        this.ShowInTaskbar = false;
                        this.MinimizeBox = false;
                        this.MaximizeBox = false;
                        this.ControlBox = false;
                        Menu.MenuItems.Remove(MainFile);
                        Menu.MenuItems.Remove(MainView);
                        TabMain.TabPages.Remove(PageAgent);
                        TabMain.TabPages.Remove(PageClient);

                        if (DoAction != null)
                        {
                            Object obj = DoAction("NoDescription");

                            if ((obj is Boolean) && (Boolean)obj)
                                TabMain.TabPages.Remove(PageDescription);
                        }

                        if (String.Compare(form_name, "VelmeRixForm", true) == 0)
                            GroupIllustration.Visible = false;

                        break;
                }

                // Path.Combine joins with the platform's separator: Mono's File.Exists misses a
                // relative path written with "\" even where MONO_IOMAP maps it.
                OnlineHelp = Path.Combine("Help", "Help_Stretch.html");
                OnlineTutor = Path.Combine("Help", "Tutor_Stretch.NETPresent");

                // The tutorial menu entry and its separator are removed when the tutorial file is
                // missing, matching the same file test in ShowTutorial.
                if (!File.Exists(RPath + OnlineTutor))
                {
                    MainHelp.MenuItems.Remove(MainHelpTutorial);
                    MainHelp.MenuItems.Remove(MainHelpLine1);
                }

                // Each column string joins a heading to a packet field named as tag/key, with an
                // optional third part. The Person and In tags are the ones StoreNew gives its
                // packets.
                TheStore.TheGate = ServiceGate;
                TheStore.TheBuild = UpdateBuild;
                TheStore.FileDir = "Storage";
                TheStore.Columns.Add("Name,Person/ClientNameReverse");
                TheStore.Columns.Add("Current Value,In/AccountValue,$0");
                TheStore.Columns.Add("Total Years,Out/TotalYrs,I");
                TheStore.Columns.Add("Total Income,Out/TotalInc,$0");
                StoreReset();
                
                // Each working packet is reset and then filled from the caller's copy. DataOut is
                // not taken from the caller. In Evaluate and New mode, StoreNew then imports
                // stored or built-in values on top of these.
                DataDescribe.Reset();
                DataDescribe.Import(data_describe);
                DataPerson.Reset();
                DataPerson.Import(data_person);
                DataIn.Reset();
                DataIn.Import(data_in);
                DataOptPrint.Reset();
                DataOptPrint.Import(data_optprint);

                switch (Mode)
                {
                    case BaseFormMode.Evaluate:
                    case BaseFormMode.New:
                        // A New-mode call also runs TheStore.Make. Both Evaluate and New then load
                        // the saved default arrangement, or built-in starting values, through
                        // StoreNew.
                        TheStore.MakeDef();            // for note display
                        
                        if (Mode == BaseFormMode.New)
                            TheStore.Make();           // open initial file

                        StoreNew();
                        break;

                    case BaseFormMode.Remote:
                        // The Remote path pushes the caller's packets straight into the controls.
                        // QuoteDirty is cleared afterwards, so the loaded data does not count as
                        // an unsaved change.
                        if (TabMain.TabPages.Contains(PageDescription))
                            TabMain.SelectedTab = PageDescription;
                        else
                            TabMain.SelectedTab = PageBeneficiaries;

                        NoValue();
                        TextDescription.Text = DataDescribe.GetString("Description");
                        PushDataPerson();
                        PushDataIn();
                        PushDataOptPrint();
                        QuoteDirty = false;
                        break;
                }

                SetCaption();

                // Retry from the dialog runs the update here. On success, the current tick count
                // is stored as the last update time.
                the_result = ShowDialog(the_parent);

                if (the_result == DialogResult.Retry)
                {
                    if (DoInternetUpdate(the_parent))
                    {
                        UpdateLast = System.DateTime.Now.Ticks;
                        AppUpdate.LastSet(ServiceGate, UpdateBuild, UpdateLast);
                    }
                }
                else if (the_result == DialogResult.OK)    // send
                {
                    // Each caller packet is reset before the import, so no stale fields from the
                    // caller's copy survive. DataOut is returned here even though it was never
                    // read from the caller.
                    data_describe.Reset();
                    data_describe.Import(DataDescribe);
                    data_person.Reset();
                    data_person.Import(DataPerson);
                    data_in.Reset();
                    data_in.Import(DataIn);
                    data_out.Reset();
                    data_out.Import(DataOut);
                    data_optprint.Reset();
                    data_optprint.Import(DataOptPrint);
                
                    my_canvas.Reset(String.Empty);
                    my_canvas.Import(TheCanvas);

                    my_graphs.Clear();

                    // GraphList holds graph names separated by commas. The length test matters
                    // because splitting an empty string would give one empty name. For example,
                    // "A,B" gives two Graph objects, each filled by GraphInvoke and added in that
                    // order.
                    String grlist = DataOut.GetString("GraphList");

                    var glist = new String[0];

                    if (grlist.Length > 0)
                        glist = grlist.Split(new char[] { ',' });

                    Int32 i0, ln;

                    for (ln = glist.Length, i0 = 0; i0 < ln; i0 ++)
                    {
                        var graph = new Graph();
                        
                        GraphInvoke(glist[i0], graph);
                        my_graphs.Add(graph);
                    }
                }
            }

            // The init file is saved on every result, including an early Cancel or Retry that
            // never showed the form.
            Init.FileSave(IPath + IName);

            return the_result;
        }

        /// <summary>
        /// Any command from the credential sub form is passed unchanged to this form's own handler.
        /// The result is null when no handler is set.
        /// </summary>
        public Object SubCredFormAction(String Command)
        {
            Object rtnobj = null;

            if (DoAction != null)
                rtnobj = DoAction(Command);

            return rtnobj;
        }

        /// <summary>
        /// Four commands are answered here, matched after trimming and upper-casing. For example, "
        /// whoisparent " returns "StretchForm". Every other command goes to this form's own
        /// handler, or gets null when there is none.
        /// </summary>
        public Object SubBaseFormAction(String Command)     // sub form calling
        {
            Object rtnobj = null;

            switch (Command.Trim().ToUpper())
            {
                case "WHOISPARENT":
                    rtnobj = "StretchForm";
                    break;

                case "GETUPDATELAST":   // how updated last
                    // This -1 is boxed as an Int32, not an Int64.
                    rtnobj = -1;        // not used
                    break;

                case "NODESCRIPTION":
                    rtnobj = true;      // don't show description tab
                    break;

                case "GETFONTSIZE":
                    rtnobj = GetFontSize();
                    break;

                default:
                    if (DoAction != null)
                        rtnobj = DoAction(Command);

                    break;
            }

            return rtnobj;
        }

        private void ShowHelpFile(String anchor)
        {
            // Nothing happens when the help page is missing.
            if (File.Exists(RPath + OnlineHelp))
            {
                String dest = RPath + OnlineHelp;
                String browser = "IExplore.exe";

                // Away from Windows there is no Internet Explorer: the desktop's own opener
                // (xdg-open) gets the page as a file URL, as it opens any page.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    browser = "xdg-open";
                    dest = new Uri(Path.GetFullPath(dest.Replace('\\', '/'))).AbsoluteUri;
                }

                if (anchor.Length > 0)
                    dest = dest + "#" + anchor;

                System.Diagnostics.Process.Start(browser, dest);
            }
        }

        private void ShowTutorial()
        {
            // The slide show shares this form's resource path and chains its init settings to this
            // form's Init before the tutorial file is loaded.
            if (File.Exists(RPath+OnlineTutor))
            {
                FormShow show_form = new FormShow();

                show_form.RPath = RPath;
                show_form.Init.Parent = Init;
                show_form.TheShow.FileIn(RPath + OnlineTutor);

                show_form.DoShow();
            }
        }

        /// <summary>
        /// Returns true when the current data may be dropped: there are no unsaved edits, the user
        /// answers No, or the user answers Yes and both DoValue and StoreSave succeed. It returns
        /// false on Cancel, on a failed DoValue, or on a save refused for a missing client name.
        /// </summary>
        private Boolean StoreResolve()
        {
            Boolean clean = true;

            if (QuoteDirty)
            {
                DialogResult drs = MessageBox.Show("Save changes?", "Confirm", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                switch (drs)
                {
                    case DialogResult.Cancel:
                        clean = false;
                        break;

                    case DialogResult.Yes:
                        if (DoValue())
                            clean = StoreSave();
                        else
                            clean = false;

                        break;
                }
            }

            return clean;
        }

        /// <summary>
        /// All six working packets are cleared, including DataOut and DataOptGraph, which
        /// StoreArrayIn never refills.
        /// </summary>
        private void StoreReset()
        {
            DataDescribe.Reset();
            DataPerson.Reset();
            DataIn.Reset();
            DataOut.Reset();
            DataOptPrint.Reset();
            DataOptGraph.Reset();
        }

        private void StoreNew()
        {
            // When no defaults have been saved, the empty list gets a built-in starting set: a
            // male client aged 55, both state codes at the list default, an account rate of 3.00
            // and an empty print-options packet. The tags are required because StoreArrayIn routes
            // packets by tag.
            ArrayList list = TheStore.LoadDef();           // restore last user settings if any

            if (list.Count == 0)
            {
                Packet data_person = new Packet();
                Packet data_in = new Packet();
                Packet data_options = new Packet();

                data_person.Tag = "Person";
                data_in.Tag = "In";
                data_options.Tag = "OptPrint";

                data_person["AgentStateCode"] = s_list.Default;
                data_person["ClientSex"] = 0;          // male
                data_person["ClientAge"] = 55;
                data_person["ClientStateCode"] = s_list.Default;

                data_in["AccountRate"] = 3.00m;

                list.Add(data_person);
                list.Add(data_in);
                list.Add(data_options);
            }

            StoreArrayIn(list);
        }

        private void StoreLoad()
        {
            // An empty result from Select means nothing was chosen, and the current data is kept.
            // Otherwise the working packets are cleared before the chosen file's packets are
            // imported.
            String result = TheStore.Select(this, Init, GetFontFactor(GetFontSize()));

            if (result.Length > 0)
            {
                StoreReset();
                ArrayList list = TheStore.Load(result);    // retrieve in out format
                StoreArrayIn(list);
            }
        }

        private Boolean StoreSave()
        {
            Boolean clean = true;
            // The file name is the filtered, trimmed ClientNameReverse. If that is empty, the
            // client page opens with focus on the first name, nothing is written and QuoteDirty
            // stays as it was.
            String client_name = FileStore.Filter(DataPerson.GetString("ClientNameReverse")).Trim();

            if (client_name.Length == 0)
            {
                TabMain.SelectedTab = PageClient;
                TextClientNameFirst.Focus();
                MessageBox.Show("Enter the client name", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                clean = false;
            }
            else
            {
                // The stored list holds the packets from StoreArrayOut, so the computed DataOut is
                // saved along with the inputs.
                TheStore.Save(StoreArrayOut(), client_name);
                QuoteDirty = false;
            }

            return clean;
        }

        private void StoreSaveDefault()
        {
            // store default arrangement

            Packet data_person = new Packet();
            // Importing into a new packet lets the client names be dropped without touching the
            // live DataPerson. Only New mode drops them, so Evaluate-mode defaults keep the
            // client's names.
            data_person.Tag = "Person";
            data_person.Import(DataPerson);

            if (Mode == BaseFormMode.New)
            {
                data_person.DropValue("ClientNameFirst");
                data_person.DropValue("ClientNameMiddle");
                data_person.DropValue("ClientNameLast");
                data_person.DropValue("ClientName");
                data_person.DropValue("ClientNameReverse");
            }

            ArrayList list = new ArrayList();
            list.Add(data_person);
            // DataIn and DataOptPrint go in as the live packets. DataOut is not part of the
            // default arrangement.
            list.Add(DataIn);
            list.Add(DataOptPrint);

            TheStore.SaveDef(list);
        }

        private void StoreArrayIn(ArrayList data)
        {
            Int32 ln, i0;

            // Items that are not packets, have a null tag or have an unknown tag are skipped. Tags
            // are matched trimmed and upper-cased, so "person " counts as PERSON. A second packet
            // with the same tag is imported on top of the first.
            for (ln = data.Count, i0 = 0; i0 < ln; i0++)
            {
                if (data[i0] is Packet)
                {
                    Packet pack = (Packet)data[i0];

                    if (pack.Tag == null)
                        continue;
                    else
                    {
                        switch (pack.Tag.ToString().Trim().ToUpper())
                        {
                            case "PERSON":
                                DataPerson.Import(pack, false);
                                break;

                            case "IN":
                                DataIn.Import(pack, false);
                                break;

                            case "OPTPRINT":
                                DataOptPrint.Import(pack, false);
                                break;
                        }
                    }
                }
            }

            // The agent page opens only when all three agent name boxes are editable and all three
            // stored names are blank. A credential record that supplies NameFirst disables that
            // box, so the client page opens instead.
            if (TextAgentNameFirst.Enabled && TextAgentNameMiddle.Enabled && TextAgentNameLast.Enabled && DataPerson.GetString("AgentNameFirst").Trim().Length == 0 &&
                DataPerson.GetString("AgentNameMiddle").Trim().Length == 0 && DataPerson.GetString("AgentNameLast").Trim().Length == 0)
                TabMain.SelectedTab = PageAgent;
            else
                TabMain.SelectedTab = PageClient;

            // The packets are pushed into the controls after NoValue. QuoteDirty is cleared last,
            // so freshly loaded data starts as unchanged.
            NoValue();
            PushDataPerson();
            PushDataIn();
            PushDataOptPrint();
            QuoteDirty = false;
        }

        private ArrayList StoreArrayOut()
        {
            // The live packets are returned, in the order Person, In, Out, OptPrint. Whatever
            // changes them later also changes this list.
            ArrayList data = new ArrayList();

            data.Add(DataPerson);
            data.Add(DataIn);
            data.Add(DataOut);
            data.Add(DataOptPrint);

            return data;
        }

        private void PullDataDescribe(Boolean mute)
        {
            // Resetting first leaves Description as the only field in DataDescribe.
            DataDescribe.Reset();
            DataDescribe["Description"] = TextDescription.Text.Trim();
        }

        private void PushDataPerson()
        {
            // A stored birth date takes priority over the stored age. Either way, TheAge supplies
            // the AgeLast shown in the summary label and in the age box.
            if (DataPerson.TestValue("ClientDOB"))
                TheAge.Changed(DataPerson.GetDateTime("ClientDOB"));
            else
                TheAge.Changed(DataPerson.GetInt32("ClientAge"));

            TheState.Changed(TheState.GetStateItem(DropClientState, DataPerson.GetString("ClientStateCode")));

            LabelBaseNameValue.Text = DataPerson.GetString("ClientName");
            LabelBaseAgeValue.Text = TextForm.SetInteger(TheAge.AgeLast);

            if (DataPerson.GetInt32("ClientSex") == 0)
                LabelBaseSexValue.Text = "Male";
            else
                LabelBaseSexValue.Text = "Female";

            LabelBaseStateValue.Text = TheState.StateCode;

            // For each agent field, a value in the credential record wins over the value in
            // DataPerson. These are the same fields DoForm locks, so a locked box always shows the
            // record's value.
            if (CRecord.HasData("NameFirst"))          // overide with predefine value
                TextAgentNameFirst.Text = CRecord.GetData("NameFirst");
            else
                TextAgentNameFirst.Text = DataPerson.GetString("AgentNameFirst");

            if (CRecord.HasData("NameMiddle"))
                TextAgentNameMiddle.Text = CRecord.GetData("NameMiddle");
            else
                TextAgentNameMiddle.Text = DataPerson.GetString("AgentNameMiddle");

            if (CRecord.HasData("NameLast"))
                TextAgentNameLast.Text = CRecord.GetData("NameLast");
            else
                TextAgentNameLast.Text = DataPerson.GetString("AgentNameLast");

            // ResolveBroker runs after the tax advisor box is set and before GroupBroker.Enabled
            // is read below.
            CheckTaxAdvisor.Checked = DataPerson.GetBoolean("AgentTaxAdvisor");
            ResolveBroker();

            if (CRecord.HasData("Agency"))
                TextAgentAgency.Text = CRecord.GetData("Agency");
            else
                TextAgentAgency.Text = DataPerson.GetString("AgentAgency");

            if (CRecord.HasData("Address"))
                TextAgentAddress.Text = CRecord.GetData("Address");
            else
                TextAgentAddress.Text = DataPerson.GetString("AgentAddress");

            if (CRecord.HasData("City"))
                TextAgentCity.Text = CRecord.GetData("City");
            else
                TextAgentCity.Text = DataPerson.GetString("AgentCity");

            if (CRecord.HasData("StateCode"))
                DropAgentState.SelectedItem = TheState.GetStateItem(DropAgentState, CRecord.GetData("StateCode"));
            else
                DropAgentState.SelectedItem = TheState.GetStateItem(DropAgentState, DataPerson.GetString("AgentStateCode"));

            if (CRecord.HasData("Zip"))
                TextAgentZip.Text = CRecord.GetData("Zip");
            else
                TextAgentZip.Text = DataPerson.GetString("AgentZip");

            if (CRecord.HasData("Phone"))
                TextAgentPhone.Text = CRecord.GetData("Phone");
            else
                TextAgentPhone.Text = DataPerson.GetString("AgentPhone");

            if (CRecord.HasData("EMail"))
                TextAgentEMail.Text = CRecord.GetData("EMail");
            else
                TextAgentEMail.Text = DataPerson.GetString("AgentEMail");

            if (CRecord.HasData("License"))
                TextAgentLicense.Text = CRecord.GetData("License");
            else
                TextAgentLicense.Text = DataPerson.GetString("AgentLicense");

            // Broker fields are filled only while the broker group is enabled. Otherwise the boxes
            // keep their previous contents.
            if (GroupBroker.Enabled)
            {
                TextBrokerName.Text = DataPerson.GetString("BrokerName");
                TextBrokerAddress.Text = DataPerson.GetString("BrokerAddress");
                TextBrokerCity.Text = DataPerson.GetString("BrokerCity");
                DropBrokerState.SelectedItem = TheState.GetStateItem(DropBrokerState, DataPerson.GetString("BrokerStateCode"));
                TextBrokerZip.Text = DataPerson.GetString("BrokerZip");
                TextBrokerPhone.Text = DataPerson.GetString("BrokerPhone");
            }

            TextClientNameFirst.Text = DataPerson.GetString("ClientNameFirst");
            TextClientNameMiddle.Text = DataPerson.GetString("ClientNameMiddle");
            TextClientNameLast.Text = DataPerson.GetString("ClientNameLast");
            TextClientAddress.Text = DataPerson.GetString("ClientAddress");
            TextClientCity.Text = DataPerson.GetString("ClientCity");
            DropClientState.SelectedItem = TheState.GetStateItem(DropClientState, DataPerson.GetString("ClientStateCode"));
            TextClientZip.Text = DataPerson.GetString("ClientZip");
            TextClientPhone.Text = DataPerson.GetString("ClientPhone");
            TextClientEMail.Text = DataPerson.GetString("ClientEMail");

            // The birth date check box reflects only whether a birth date is stored.
            // ResolveClientDOB then receives that state.
            if (DataPerson.TestValue("ClientDOB"))
            {
                DateClientDOB.Value = TheAge.DOB;
                TextClientAge.Text = TextForm.SetInteger(TheAge.AgeLast);
                CheckClientDOB.Checked = true;
            }
            else
            {
                TextClientAge.Text = TextForm.SetInteger(TheAge.AgeLast);
                CheckClientDOB.Checked = false;
            }

            ResolveClientDOB(CheckClientDOB.Checked);

            if (DataPerson.GetInt32("ClientSex") == 0)
                RadioClientSexMale.Checked = true;
            else
                RadioClientSexFemale.Checked = true;

            // The stored notes are raw bytes and are decoded as UTF-8 into client_notes.
            UTF8Encoding NewUTF8 = new UTF8Encoding();
            client_notes = NewUTF8.GetString(DataPerson.GetFile("Notes"));
        }
    }
}
