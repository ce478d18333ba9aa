/*
 * Runs a profile editor as a WinForms user control: a toolbar drives new, open, save, test, print
 * and help commands against a ProfileDoc, and HID readers for plugged-in devices feed control
 * changes back into the editor. Most wiring happens in OnLoad, which calls Initalise to build the
 * toolbar, loads the seeds, registers for device notifications and attaches the document, the view
 * manager, the shift-state manager and this form to one shared Events hub. Seed changes and device
 * arrival or removal open or close HidReadDevice readers kept in a static list. Each reader's
 * callback is marshalled to the UI thread, where it may select the matching control and then
 * broadcast ControlValueChanged. Commands broadcast through the hub end up in the same handlers as
 * toolbar clicks, and activation switches control panel mode on the readers and decides whether
 * device input is accepted.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using NorvaDor;
using Zalvazo;
using Zalvazo.OutputWindow;
using Zalvazo.CustomArgs;
using Zalvazo.DeviceSeeds;
using Zalvazo.Hid;
using Zalvazo.Interfaces;
using ProfileEditor;
using SDFolders;
using ViewData;
using SaiDevice;
using SaiDoc;
using SaiPrint;
using TorvavoDoc;
using BraveRia;
using BraveRia.Schema.SD;
using Pr0fileEditorForms;
using MutantRegistry;
using Zalvazo.ViewData;




namespace Zalvazo.ProfileEditor_Control
{
    public class MainForm : UserControl
    {
        /// <summary>
        /// Win32 window-message identifiers; WM_ERASEBKGND is the one matched by the message filter
        /// below.
        /// </summary>
        private const int WM_NCPAINT = 0x0085;
        private const int WM_SETTEXT = 0x000c;
        private const int WM_ACTIVATE = 0x0006;
        private const int WM_ACTIVATEAPP = 0x001c;
        private const int WM_NCACTIVATE = 0x0086;
        private const int WM_NCHITTEST = 0x0084;
        private const int WM_PAINT = 0x000f;
        private const int WM_ERASEBKGND = 0x0014;

        #region The design window panel
        private ProfileDoc docProfile;

        private ShiftStateManager ManagerShiftState;

        private ViewManager ManagerView;


        /// <summary>
        /// Both properties read straight through docProfile, so they throw a NullReferenceException
        /// until Initalise has created it, and they always reflect the document's current profile
        /// and controller.
        /// </summary>
        private Profile profileSDData { get { return docProfile.CurrentProfile; } }
        private Controller controllerSDData { get { return docProfile.CurrentController; } }

        /// <summary>
        /// Process-wide singleton; OnLoad reads the same instance again through a local variable.
        /// </summary>
        private Zalvazo.DeviceSeeds.Seeds seeds = Zalvazo.DeviceSeeds.Seeds.Instance;

        /// <summary>
        /// Debug sink written only through PR, which prefixes every line with "MainForm: ".
        /// </summary>
        private Zalvazo.OutputWindow.DebugOutput zalvazoDebug = new Zalvazo.OutputWindow.DebugOutput();

        /// <summary>
        /// Shared event hub; it is passed to ProfileDoc and to the seeds, and the view and
        /// shift-state managers register on it, so every broadcast from this form reaches all of
        /// them.
        /// </summary>
        private Events m_profileEvents = new Events();

        public Events ProfileEvents { get { return m_profileEvents; } }


        #endregion

        #region ToolStrip

        private ToolStripContainer ToolStripContainer
        {
            get
            {
                return this.m_toolStripContainer;
            }
        }

        private ToolStrip ToolStrip
        {
            get
            {
                return this.m_toolStrip;
            }
        }

        private ToolStripComboBox ComboBoxSeeds
        {
            get
            {
                return this.m_toolStripCombo;
            }
        }

        private ToolStripSplitButton ToolStripButtonHelp
        {
            get
            {
                return this.m_toolStripButtonHelp;
            }
        }

        #endregion
        #region Message Filter
        /// <summary>
        /// Installed for the whole application by the constructor, so it sees messages for every
        /// window pumped by the message loop, not only this control.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public class TestMessageFilter : IMessageFilter
        {
            /// <summary>
            /// Returning true drops the message before it is dispatched; every other message passes
            /// through unchanged.
            /// </summary>
            public bool PreFilterMessage(ref Message m)
            {
                bool bDiscardMessage = false;
                switch (m.Msg)
                {
                    case WM_ERASEBKGND:
                        bDiscardMessage = true;
                        break;
                    default:
                        break;
                }
                return bDiscardMessage;
            }
        }



        #endregion

        /// <summary>
        /// Swaps argument sets for the controls it recognises in SendControlValueChanged, and is
        /// given the new controller whenever the seed changes.
        /// </summary>
        OddControls QuirkyControls = new OddControls();

        /// <summary>
        /// Same signature as SendControlValueChanged, so Control.Invoke can marshal a call back to
        /// it on the UI thread.
        /// </summary>
        delegate void ControlValueChangedCallback(object sender, HidControlEventArgs args);

        /// <summary>
        /// Only the filter is set up here; the designer controls are not created until OnLoad calls
        /// Initalise. The filter stays installed until Dispose removes it.
        /// </summary>
        public MainForm()
        {
            filter = new TestMessageFilter();
            Application.EnableVisualStyles();
            Application.AddMessageFilter(filter);
        }

        /// <summary>
        /// Detaching from the Mutating event matters because the registry is a singleton, and its
        /// handler list would otherwise keep this disposed control reachable and keep calling into
        /// it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Application.RemoveMessageFilter(filter);
                MutantRegistry.SingletonMutantRegistry.Instance.Mutating -= new EventHandler(Instance_Mutating);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer controls, the ProfileDoc and the toolbar hooks; OnLoad calls it
        /// first, and everything after it relies on m_toolStrip and docProfile existing.
        /// </summary>
        public void Initalise()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.InitializeComponent();
            this.SuspendLayout();

            // HACK force the below set with the font we actually want
            this.Font = SystemFonts.DefaultFont;

            // Setting Font to null after applying resources makes the control take its font from
            // its parent again.
            this.AccessibleDescription = null;
            this.AccessibleName = null;
            resources.ApplyResources(this, "$this");
            this.BackgroundImage = null;
            this.Font = null;
            this.Name = "MainForm";
            this.ResumeLayout(false);

            // Create the ProfileDoc and associated classes
            docProfile = new ProfileDoc(m_profileEvents);

            // Stored so the worker-side call in SendControlValueChanged can re-invoke the same
            // method through Invoke.
            SendControlValueChangedCall = new ControlValueChangedCallback(SendControlValueChanged);

            ToolStrip.Layout += new System.Windows.Forms.LayoutEventHandler(Combo_Layout);
            // Index 4 follows the AddRange order in InitializeComponent (New, Open, Save, combo,
            // Views), so this hides the Views split button.
            ToolStrip.Items[4].Visible = false;

            ToolStrip.Renderer = new ProfileToolStripRenderer();

            // The help split button is handed to the registry before Mutating is subscribed, so
            // later language changes reach both the button and Instance_Mutating.
            MutantRegistry.SingletonMutantRegistry.Instance.Infect(this.ToolStripButtonHelp);
            MutantRegistry.SingletonMutantRegistry.Instance.Mutating += new EventHandler(Instance_Mutating);
        }

        /// <summary>
        /// Raised by the mutant registry when the language changes; the views are refreshed only
        /// once OnLoad has created ManagerView.
        /// </summary>
        private void Instance_Mutating(object sender, EventArgs e)
        {
            ProfileEvents.LanguageChanged.Broadcast(new NoArgs());

            //We need to trigger a seed change event so that all the controls will refresh (bang!).
            //For some reason this does not trigger when the language changes.
            if (ManagerView != null)
                ManagerView.SeedChanged(new SeedChangedArgs(seeds.CurSeed), true);

            // Toolbar texts are re-read after the broadcast so the buttons follow the new language
            // as well.
            ApplyLocalizationStrings();
            this.Resize_Toolstrip();
        }

        protected override void OnResize(EventArgs e)
        {
            this.Resize_Toolstrip();
            base.OnResize(e);
        }

        private void Resize_Toolstrip()
        {
        }



        /// <summary>
        /// Only a layout pass whose AffectedProperty is "Bounds" and that names an affected control
        /// leads to Resize_Toolstrip; every other layout pass is ignored.
        /// </summary>
        private void Combo_Layout(object sender, LayoutEventArgs e)
        {
            // Work round window procedure problem handler is called when
            // ToolStripcomboBox is resized with 'Bounds' set as AffectedProperty
            if (e == null)
                return;
    
            if( e.AffectedControl != null && 
                e.AffectedProperty != null && 
                e.AffectedProperty.ToString() == "Bounds")
                Resize_Toolstrip();
        }

        /// <summary>
        /// The order matters here: Initalise must run before any toolbar or document access, and
        /// the hub handlers are registered before SetInitialSeed so that the first seed change
        /// reaches the document, the views and ManageHidDevice.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {

            Initalise();

            // The control stays hidden while it is wired up. When seed loading fails, the early
            // return below leaves it hidden, with no views, no device registration and ManagerView
            // still null.
            this.Hide();

            base.OnLoad(e);

            m_toolStrip.Visible = false;

            Seeds seeds = Seeds.Instance;
            try
            {
                seeds.InitEvents(m_profileEvents);
                seeds.LoadSeeds();
            }
            catch (Exception)
            {
                return;
            }
            // Seed objects go straight into the combo, so their order matches seed indexes and
            // CurIndex can be used as an item index later on.
            this.ComboBoxSeeds.Items.Clear();
            foreach (Seed s in seeds)
            {
                this.ComboBoxSeeds.Items.Add(s);
            }
            this.ComboBoxSeeds.Visible = false;

            // Reading Handle makes sure a window handle exists; device notifications then arrive
            // as messages that WndProc forwards to DeviceList.WndProcHook.
            seeds.DeviceList.RegisterForChanges(Handle);
            seeds.DeviceList.EnumerateExistingDevices();
            seeds.DeviceList.OnDeviceAdded += new EventHandler<DeviceChangeEventArgs>(DeviceList_OnDeviceAdded);
            seeds.DeviceList.OnDeviceRemoved += new EventHandler<DeviceChangeEventArgs>(DeviceList_OnDeviceRemoved);
            // Event_ProfileButtonActivatedChanged is registered only further down, so a broadcast
            // from this first call does not reach this form's buttons; the second call after
            // SetInitialSeed does.
            EnableProfileButton();
            // The document's handlers are attached through the FirstHandler methods, while the
            // managers and this form use Register below.
            m_profileEvents.SeedChangedFirstHandler(new Handler<SeedChangedArgs>(docProfile.CurrentSeedChanged));
            m_profileEvents.ControlDataChangeFirstHandler(new Handler<ControlDataChangeArgs>(docProfile.DataChangeHandler));
            m_profileEvents.ShiftStateAddedFirstHandler(new Handler<ShiftStateAddedArgs>(docProfile.ShiftStateAddedHandler));
            m_profileEvents.ShiftStateDeletedFirstHandler(new Handler<ShiftStateDeletedArgs>(docProfile.ShiftStateDeletedHandler));
            m_profileEvents.HidDeviceOpenedFirstHandler(new Handler<HidDeviceOpenedArgs>(this.HidDeviceOpened_FirstHandler));
            m_profileEvents.ToolStripVisible.Register(new Handler<ToolStripVisibleArgs>(this.Event_ChangeToolStripVisible));

            docProfile.OnLoadForm(this, e);
            // Called directly, so allowInput is true and any open readers are put into control
            // panel mode before the views exist.
            MainForm_Activated(this, e);

            // Created only after docProfile.OnLoadForm, so InitData receives the controller and
            // profile the document has just loaded.
            ManagerView = new ViewManager(this, this.m_toolStripContainer, this.m_toolStrip);
            ManagerView.RegisterEvents(m_profileEvents);
            ManagerView.InitData(controllerSDData, profileSDData);


            ManagerShiftState = new ShiftStateManager();
            ManagerShiftState.RegisterEvents(m_profileEvents);

            m_profileEvents.SeedChanged.Register(new Handler<SeedChangedArgs>(ManageHidDevice));
            m_profileEvents.ControlDataChange.Register(new Handler<ControlDataChangeArgs>(ControlDataChange));
            m_profileEvents.NewProfileData.Register(new Handler<NewProfileDataArgs>(NewProfileData));

            // We need to do all these events to ensure the right thing happens when the user
            // hits the right button. Hence, we need two handlers for every event here - as
            // they effectively get to do something before and after the registration everything else is
            // done.
            m_profileEvents.Command_ActivateProfileFirstHandler(this.Event_ActivateProfile);
            m_profileEvents.Command_NewProfileFirstHandler(this.Event_NewProfile);
            m_profileEvents.Command_OpenProfileFirstHandler(this.Event_OpenProfile);
            m_profileEvents.Command_SaveasProfileFirstHandler(this.Event_SaveasProfile);
            m_profileEvents.Command_SaveProfileFirstHandler(this.Event_SaveProfile);
            m_profileEvents.Command_TestProfileFirstHandler(this.Event_TestProfile);

            m_profileEvents.ProfileButtonActivatedChanged.Register(this.Event_ProfileButtonActivatedChanged);

            seeds.SetInitialSeed();

            if (seeds.CurIndex >= 0)
            {
                // Setting SelectedItem raises SelectedIndexChanged, but
                // OnSeedComboSelectedIndexChanged returns at once because Seeds.CurIndex already
                // equals the new index.
                ComboBoxSeeds.SelectedItem = ComboBoxSeeds.Items[seeds.CurIndex];
            }

            if (seeds.CurSeed != null)
            {
                // Only do this when we know the seed as it requires one
                QuirkyControls.SetNewController(controllerSDData);
            }

            EnableProfileButton();

            SetTitle();



            this.Show();
            // With no seed the control is shown with an error and the method stops before
            // localization; seeds, devices and hub wiring are already in place.
            if (seeds.CurIndex < 0)
            {
                Zalvazo.MessageBox.RtlAwareMessageBox.Show(this, Localize.NoSeeds_Error, Localize.NoSeeds, MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button2, MessageBoxOptions.RightAlign);
                return; // cant do anything with no seed
            }

            ApplyLocalizationStrings();

            Resize_Toolstrip();
        }
        #region Startup
        /// <summary>
        /// Static: it needs no editor instance and shows the page only when ShowStartupPage is
        /// true.
        /// </summary>
        public static void DisplayStartupPage()
        {
            // SW16671 moved this here so the tips only live for the lifetime
            // of the editor.
            StartupPage startupPage = new StartupPage();
            if (startupPage.ShowStartupPage)
            {
                startupPage.Show();
            }
        }
        #endregion
        #region Title methods
        private void SetTitle()
        {
        }

        // Use localised filename for untitled profiles
        private string FileName
        {
            get
            {
                if (docProfile.Doc.Title.HasTitle)
                    return Path.GetFileNameWithoutExtension(docProfile.Doc.Title.Path);

                string profileName = Localize.Untitled;
                if (!string.IsNullOrEmpty(profileName))
                    return profileName;

                return "Untitled";
            }
        }
        #endregion

        #region Profile button management
        /// <summary>
        /// Reads and writes the Enabled flag of the profile button directly;
        /// Event_ProfileButtonActivatedChanged sets it together with EnableTest.
        /// </summary>
        public bool EnableProfile
        {
            get
            {
                return m_toolStripButtonPr0file.Enabled;
            }
            set
            {
                m_toolStripButtonPr0file.Enabled = value;
            }
        }

        public bool EnableTest
        {
            get
            {
                return toolStripTestButton.Enabled;
            }
            set
            {
                toolStripTestButton.Enabled = value;
            }
        }
        /// <summary>
        /// Broadcasts only when the button state differs from whether the current seed is plugged
        /// in. Example: the button is enabled and the seed is unplugged, so false is broadcast and
        /// both buttons are disabled; if they already match, nothing happens.
        /// </summary>
        private void EnableProfileButton()
        {
            if (EnableProfile != Seeds.Instance.CurSeedPluggedIn)
            {
                m_profileEvents.ProfileButtonActivatedChanged.Broadcast(new ProfileButtonActivatedChanged(Seeds.Instance.CurSeedPluggedIn));
            }
        }

        #endregion

        #region Event Handler to say?
        /// <summary>
        /// Any open in-place edit is closed first. When DocFileOps.Close returns false, views,
        /// readers and device registration are left untouched and false goes back to the caller.
        /// </summary>
        public bool AskForClose()
        {
            InplaceEditManager.Instance.Close(true);
            bool closed = DocFileOps.Close(docProfile);
            if (closed)
            {
                // gather up view status and save it off
                if (ManagerView != null)
                    ManagerView.SaveViewsStatus();
                CloseHidAllDevices();

                // Device notifications end here, matching RegisterForChanges in OnLoad.
                Seeds.Instance.DeviceList.UnregisterForChanges();
            }
            return closed;
        }

        /// <summary>
        /// The button state and the removal broadcast come before the readers are closed, so views
        /// hear about the removal while the reader still exists; the HidDeviceClosed broadcast
        /// follows.
        /// </summary>
        private void DeviceList_OnDeviceRemoved(object sender, DeviceChangeEventArgs e)
        {

            // The plugged in device list has changed
            if (e == null)
                return;

            // Update the plugin ui button
            EnableProfileButton();

            // broadcast the device has been removed to any of the view classes
            m_profileEvents.HidDeviceRemoved.Broadcast(e);

            CloseHidDevice(e.Device.LinkName);

            // CloseHidDevice already drops the first reader with this link name; this pass closes
            // and takes out any others with the same name.
            foreach (HidReadDevice hidReaderDevice in lDeviceReaders.ToArray())
            {
                if (hidReaderDevice.LinkName == e.Device.LinkName)
                {
                    hidReaderDevice.Close();
                    lDeviceReaders.Remove(hidReaderDevice);
                }
            }
        }

        /// <summary>
        /// OpenHidDevice opens a reader only if the new device has the same Balias as the
        /// plugged-in seed; other devices only update the button and the broadcast.
        /// </summary>
        private void DeviceList_OnDeviceAdded(object sender, DeviceChangeEventArgs e)
        {

            // The plugged in device list has changed
            if (e == null)
                return;

            // Update the plugin ui button
            EnableProfileButton();

            // broadcast the device has been plugged in to any of the view classes
            m_profileEvents.HidDevicePluggedIn.Broadcast(e);

            OpenHidDevice(e.Device.LinkName);

        }

        private void OnFileNew(object sender, EventArgs e)
        {
            DocFileOps.New(docProfile);
            SetTitle();
        }

        private void OnFileOpen(object sender, EventArgs e)
        {
            // We have changed profile
            DocFileOps.Open(docProfile);
            SetTitle();
        }

        private void OnFileSave(object sender, EventArgs e)
        {
            DocFileOps.Save(docProfile);
            SetTitle();
        }

        private void OnFileSaveAs(object sender, EventArgs e)
        {
            DocFileOps.SaveAs(docProfile);
            SetTitle();
        }

        /// <summary>
        /// The profile is applied only after a successful save and only when the saved path exists,
        /// so an untitled or cancelled save never reaches Seeds.Instance.Profile.
        /// </summary>
        private void OnPr0file(object sender, EventArgs e)
        {
            if (DocFileOps.Save(docProfile))
            {
                if (!string.IsNullOrEmpty(docProfile.Doc.Title.Path)
                    && File.Exists(docProfile.Doc.Title.Path))
                {
                    // Releases mouse capture held by this control before the profile call.
                    Capture = false;
                    Seeds.Instance.Profile(docProfile.Doc.Title.Path);
                }
                SetTitle();
            }
        }
        private void OnPrint(object sender, EventArgs e)
        {
            // With no printer installed the command does nothing at all.
            if (System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count > 0)
            {
                docProfile.Print(this);
            }

        }

        /// <summary>
        /// Process.Start opens the file with its shell association; a Win32Exception, such as when
        /// no application is registered for the file type, is swallowed without a message.
        /// </summary>
        private static void DisplayManual(string manualPath)
        {
            try
            {
                Process.Start(manualPath);
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
        }

        private void OnAbout(object sender, EventArgs e)
        {
            // Display the about window
            About about = new About();
            // ShowDialog does not dispose the form when it closes, so it is disposed explicitly
            // afterwards.
            about.ShowDialog(this);

            // Released all resources
            about.Dispose();
        }

        /// <summary>
        /// The equality check stops repeat work when the selection was set from code, as OnLoad
        /// does, and only a real user change moves the seed.
        /// </summary>
        private void OnSeedComboSelectedIndexChanged(object sender, EventArgs e)
        {
            // Nothing has changed then just return
            if (Seeds.Instance.CurIndex == this.ComboBoxSeeds.SelectedIndex)
            {
                return;
            }

            // Push the new stuff into the rest of the system
            Seeds.Instance.CurIndex = this.ComboBoxSeeds.SelectedIndex;

            SetTitle();
            EnableProfileButton();

            QuirkyControls.SetNewController(controllerSDData);

            Resize_Toolstrip();
        }

        /// <summary>
        /// Unlike DisplayStartupPage, this shows the page whatever ShowStartupPage says.
        /// </summary>
        private void displayTipsAtStartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartupPage startupPage = new StartupPage();
            startupPage.Show();
        }

        /// <summary>
        /// A split button's Click also fires for its arrow part, so the command is broadcast only
        /// when the main part was pressed.
        /// </summary>
        private void Views_Click(object sender, EventArgs e)
        {
            ToolStripSplitButton tss = sender as ToolStripSplitButton;

            if (tss != null && !tss.DropDownButtonPressed)
            {
                m_profileEvents.Command_ViewPressed.Broadcast(new NoArgs());
            }
        }

        /// <summary>
        /// <para> 1. Saves the profile to a temporary file
        /// <para> 2. Remembers the active profile of each open hid device
        /// <para> 3. Activates the profile being edited
        /// <para> 4. Starts dialog window
        /// <para> 5. Manually restores the profiles to whoever was active before testing started
        /// <para> 6. Changes back profile path
        /// <para> 7. Restores dirty state for the profile to user defined value
        ///
        /// </summary>
        private void OnTestProfile(object sender, EventArgs e)
        {

            // GetTempFileName creates the empty file at once, which is why it is deleted at the
            // end whatever the outcome.
            string temp_profile_path = Path.GetTempFileName();

            string original_profile_path = docProfile.Doc.Title.Path;
            string original_profile_sd = profileSDData.Name;

            bool dirty = docProfile.IsDirty;
            // write the doc profile here

            docProfile.OnSavingDoc(temp_profile_path);

            // We must save it as a .xml to use HID api
            docProfile.Doc.File.Save(temp_profile_path);

            if (File.Exists(temp_profile_path))
            {
                // Keys are reader link names; Dictionary.Add throws if two open readers share a
                // link name.
                Dictionary<string, string> hidDeviceList = new Dictionary<string, string>();
                foreach (HidReadDevice hidReaderDevice in lDeviceReaders)
                {
                    hidDeviceList.Add(hidReaderDevice.LinkName, HidHandle.GetActiveProfile(hidReaderDevice.LinkName));
                }

                // not using '\\?\' because this causes the reenumeration to fail.
                foreach (HidReadDevice hidReaderDevice in lDeviceReaders)
                {
                    Seeds.Instance.Profile(docProfile.Doc.Title.Path);
                }

                Testing dialog = new Testing();
                dialog.Focus();
                dialog.ShowDialog(this);
                dialog.Dispose();


                // restore profile now
                foreach (KeyValuePair<string, string> pair in hidDeviceList)
                {
                    // The stored profile string may carry trailing NUL characters; the trimmed
                    // copy is used for the existence check. Example: "C:\p.xml\0\0" is checked as
                    // "C:\p.xml".
                    string path = pair.Value.TrimEnd('\0');

                    if (!string.IsNullOrEmpty(pair.Value) && File.Exists(path))
                    {
                        HidHandle.SetActiveProfile(pair.Key, pair.Value);
                    }
                    else
                    {
                        // The ClearProfile result is only written to debug output, so a failure
                        // here does not stop the rest of the restore.
                        PR("ClearProfile: " + HidHandle.ClearProfile(pair.Key));
                    }
                }

                File.Delete(temp_profile_path);

                // restore the profile path here                    
                docProfile.Doc.Title.Path = original_profile_path;
                profileSDData.Name = original_profile_sd;

                // This only marks the document dirty again; a document that was clean before
                // testing is left as the save left it.
                if (dirty)
                    docProfile.SetDirty();
            }

        }


        #endregion

        /// <summary>
        /// Handed to each HidReadDevice as its callback. Off the UI thread it re-invokes itself
        /// synchronously through Invoke, and the UI-thread pass does all the work; Invoke errors
        /// are only logged.
        /// </summary>
        private void SendControlValueChanged(object sender, HidControlEventArgs args)
        {
            try
            {
                if (this == null)
                    return;

                if (this.InvokeRequired && this.Disposing == false)
                {
                    try
                    {
                        this.Invoke(this.SendControlValueChangedCall, new object[] { sender, args });
                    }
                    catch (ArgumentException exception)
                    {
                        PR("Argument Exception: " + exception.Message);
                    }
                    catch (InvalidOperationException inExp)
                    {
                        PR("Invalid Operation: " + inExp.Message);
                    }
                }
                else
                {


                    HidControlEventArgs hceaArgs = args;

                    // In-place edits are closed for every incoming report, even when input is
                    // currently ignored.
                    NorvaDor.InplaceEditManager.Instance.Close(false);

                    if (allowInput == false)
                        return;

                    if (args == null)
                        return;

                    if (lDeviceReaders == null)
                        return;

                    if (QuirkyControls.IsOddControl(hceaArgs.Id))
                    {
                        HidControl oddControl = QuirkyControls.GetOddControl(hceaArgs);
                        hceaArgs = new HidControlEventArgs(oddControl.Hid, oddControl.Value, oddControl);
                    }

                    // Example log line: id 0x30 with value 0xff is written as "Hid Device - 0x30 =
                    // 0xff".
                    PR("Hid Device - 0x" + hceaArgs.Id.ToString("x") + " = 0x" + hceaArgs.Value.ToString("x"));

                    // Now send the control value change to the control selected in the list.
                    bool changeSelected = false;

                    uint id = hceaArgs.Id;
                    // Only the first reader's button and value tables are checked. With no reader
                    // open this index throws ArgumentOutOfRangeException, which the outer catch
                    // logs.
                    HidReadDevice dev = lDeviceReaders[0];


                    HidControl control = sender as HidControl;
                    // The selection logic and the ControlValueChanged broadcast both need the
                    // sender to be a HidControl and the first reader to have both tables.
                    if( control != null && dev != null && dev.ControlButtons != null && dev.ControlValues != null)
                    {
                        if (dev.ControlButtons.ContainsKey(id))
                        {
                            // This is a control button
                            changeSelected = (control.Value > 0);

                        }

                        // Checked after buttons, so an id found in both tables follows this rule.
                        // The midpoint is (Max + 1) / 2 in integer math: with Max 255 it is 128,
                        // and only a value of exactly 128 leaves the selection alone.
                        if (dev.ControlValues.ContainsKey(id))
                        {
                            // this is a control value
                            changeSelected = !(control.Value == (control.Max + 1) / 2);
                        }
                        // The id is remembered even when nothing is selected, so repeated reports
                        // from one control select it at most once until another control reports.
                        if (iLastSelected == id)
                        {
                            // Do nothing
                            changeSelected = false;
                        }
                        else
                        {
                            iLastSelected = id;
                        }

                        if (changeSelected)
                        {
                            ControlList cControlList = (controllerSDData.FindChildRecursive(ControlList.StaticTag) as ControlList);
                            if (cControlList == null)
                            {
                                // Returning here also skips the ControlValueChanged broadcast
                                // below for this report.
                                return;
                            }

                            foreach (NodeControl cCurrentControl in cControlList.Controls)
                            {
                                if (cCurrentControl != null)
                                {
                                    // Ignore shift events - memory modifier controls are not currently flagged
                                    // as memory controls to SD as per proper Hid spec
                                    if (cCurrentControl.Hid == id && ManagerShiftState.IsShiftButton(cCurrentControl.Hid) == false)
                                    {
                                        // found a match on node control hid
                                        m_profileEvents.ControlSelectionChange.Broadcast(new ControlSelectionChangeArgs(cCurrentControl.Index));
                                        // Only the first matching non-shift control is selected.
                                        break;
                                    }
                                }
                            }
                        }

                        // Now we have done all possible checks on whats going on lets
                        // tell someone that stuff neets doing :)
                        m_profileEvents.ControlValueChanged.Broadcast(hceaArgs);
                    }
                }
            }

            catch (ObjectDisposedException)
            {
                PR("SendControlValuechanged referenced a disposed object. Cannot pass on the message");
            }
            catch (ArgumentOutOfRangeException argExc)
            {
                PR("Argument Exception: " + argExc.Message);
            }
        }

        /// <summary>
        /// Registered on SeedChanged. No plugged-in seed closes every reader; an empty reader list
        /// or a first reader with a different Balias from the plugged-in seed leads to a reopen,
        /// and a matching first reader keeps the existing connections.
        /// </summary>
        private void ManageHidDevice(SeedChangedArgs args)
        {
            Device PluggedInDevice = seeds.PluggedInSeed;
            bool recreateDevice = false;

            // No plugged in seed, close all existing hid connections
            if (PluggedInDevice == null)
            {
                // close all device connections as we cannot check the device list
                CloseHidAllDevices();
            }
            else
            {
                // A seed has been plugged in, check against any pre-existing HidReadDevices
                if (lDeviceReaders.Count == 0)
                {
                    recreateDevice = true;
                }
                else if (HidHandle.GetBalias(lDeviceReaders[0].LinkName) != HidHandle.GetBalias(PluggedInDevice.LinkName))
                {
                    // Blimey a new seed plugged in.
                    // close the old hid connection and go recreate
                    CloseHidAllDevices();
                    recreateDevice = true;
                }
            }

            if (recreateDevice == true)
            {
                try
                {
                    // OpenHidDevice skips devices whose Balias differs from the plugged-in seed. A
                    // HidException ends the loop, and readers opened before it stay open.
                    foreach (Device device in seeds.DeviceList.Devices)
                    {
                        OpenHidDevice(device.LinkName);
                    }
                }
                catch (HidException)
                {
                    // Seed may be being reversed.
                }
            }

            // Update the ui button if there is a seed to be plugged into a device

            EnableProfileButton();

        }

        /// <summary>
        /// A reader is opened only when a seed is plugged in, its Balias is not Guid.Empty, and the
        /// given link name has the same Balias.
        /// </summary>
        private void OpenHidDevice(string LinkName)
        {
            Device PluggedInDevice = seeds.PluggedInSeed;
            if (PluggedInDevice == null)
                return;

            Guid balias = HidHandle.GetBalias(PluggedInDevice.LinkName);
            if (balias == System.Guid.Empty)
                return;

            if ( balias == HidHandle.GetBalias(LinkName) )
            {

                HidReadDevice hidReaderDev = new HidReadDevice(LinkName, this.SendControlValueChanged);

                PR("Ailias: " + hidReaderDev.Alias);
                PR("Bailias: " + hidReaderDev.Balias);
                PR("Seed: " + Seeds.Instance.CurSeed.Guid);
                PR("Seed folder: " + Folders.LocalSeed);
                PR("Seed folder: " + Folders.CommonSeed);

                // A failure to enter control panel mode is only logged; the read thread still
                // starts and the reader is still added.
                if (hidReaderDev.StartCplMode() == false)
                {
                    PR("Failed to enter control panel mode");
                }
                // Kick start the hid to tell us things - InterrogateDevice
                hidReaderDev.StartReadThread();
                lDeviceReaders.Add(hidReaderDev);

                // Send event to say that we have opened a Hid connection - need to inform any views that will work off Hid connected events
                // - just the latched btton subsystem at the present time
                m_profileEvents.HidDeviceOpened.Broadcast(new HidDeviceOpenedArgs(hidReaderDev));
            }
        }

        private void HidDeviceOpened_FirstHandler(HidDeviceOpenedArgs args)
        {
            SetDeviceReaderButtonsLatchedState(args.HidDevice);
        }
        private void ControlDataChange(ControlDataChangeArgs args)
        {
            // This event arrives when an undo / redo was made. We need to ensure the latching/non-latching functionality is
            // adhered to after the do/undo has occurred
            SetDeviceReaderButtonsLatchedState(lDeviceReaders);
        }
        private void NewProfileData(NewProfileDataArgs args)
        {
            // This event arrives when a new profile has been loaded as multiple buttons could have the latch attribute set. Need to set the
            // buttons at that point. 
            SetDeviceReaderButtonsLatchedState(lDeviceReaders);
        }
        /// <summary>
        /// Looks up the control list once for one reader and does nothing when the controller has
        /// none.
        /// </summary>
        private void SetDeviceReaderButtonsLatchedState(HidReadDevice readDevice)
        {
            // Scan through the control list for ControlButtons
            ControlList cControlList = (controllerSDData.FindChildRecursive(ControlList.StaticTag) as ControlList);
            if (cControlList == null)
                return;

            SetDeviceReaderButtonsLatchedState(readDevice, cControlList);
        }
        /// <summary>
        /// Looks up the control list once and applies it to every reader in the given list, which
        /// here is the static reader list.
        /// </summary>
        private void SetDeviceReaderButtonsLatchedState(List<HidReadDevice> hidReadDeviceList)
        {
            // Scan through the control list for ControlButtons
            ControlList cControlList = (controllerSDData.FindChildRecursive(ControlList.StaticTag) as ControlList);
            if (cControlList == null)
                return;

            foreach (HidReadDevice hidReaderDev in hidReadDeviceList)
            {
                SetDeviceReaderButtonsLatchedState(hidReaderDev, cControlList);
            }
        }
        /// <summary>
        /// Only latchable ControlButtons are sent, each with its current Latched value; every other
        /// entry in the list is skipped.
        /// </summary>
        private void SetDeviceReaderButtonsLatchedState(HidReadDevice readDevice, ControlList controlList)
        {
            foreach (Base con in controlList)
            {
                ControlButton button = con as ControlButton;
                if (button != null && button.Latchable)
                {
                    // has latchable attribute
                    if (button.Latched)
                    {
                        readDevice.SetButtonLatchedState(button.Hid, true);
                    }
                    else
                    {
                        readDevice.SetButtonLatchedState(button.Hid, false);
                    }
                }
            }
        }


        /// <summary>
        /// Each reader is closed and announced in turn. If the list changes during the loop the
        /// rest are not closed, but the list is cleared either way.
        /// </summary>
        private void CloseHidAllDevices()
        {
            // Any devices ?
            try
            {
                foreach (HidReadDevice hidReaderDev in lDeviceReaders)
                {
                    hidReaderDev.Close();

                    m_profileEvents.HidDeviceClosed.Broadcast(new HidDeviceClosedArgs(hidReaderDev.LinkName));
                }
            }
            catch (System.InvalidOperationException)
            {
                // collection modified, nothing we can do about it
            }

            // Clear out the old hid device connection(s);
            lDeviceReaders.Clear();
        }
        /// <summary>
        /// The break right after Remove is required, since changing the list inside foreach would
        /// make the next step of the loop throw; only the first reader with this link name is
        /// handled here.
        /// </summary>
        private void CloseHidDevice(string LinkName)
        {
            // Any devices ?
            foreach (HidReadDevice hidReaderDev in lDeviceReaders)
            {
                if (hidReaderDev.LinkName == LinkName)
                {
                    hidReaderDev.Close();

                    m_profileEvents.HidDeviceClosed.Broadcast(new HidDeviceClosedArgs(hidReaderDev.LinkName));

                    lDeviceReaders.Remove(hidReaderDev);
                    
                    break;
                }
            }
        }

        /// <summary>
        /// Readers leave control panel mode and allowInput is cleared, so SendControlValueChanged
        /// drops reports until MainForm_Activated runs again.
        /// </summary>
        private void MainForm_Deactivate(object sender, EventArgs e)
        {
            PR("Deactivate");
            foreach (HidReadDevice hidReaderDev in lDeviceReaders)
            {
                // Restore platform back to normal HID reporting
                if (hidReaderDev.StopCplMode() == false)
                {
                    PR("Failed to leave control panel mode");
                }
            }
            m_profileEvents.EditorLostFocus.Broadcast(new EventArgs());
            allowInput = false;
        }
        /// <summary>
        /// The reverse of MainForm_Deactivate; OnLoad also calls it directly to enable input at
        /// startup.
        /// </summary>
        private void MainForm_Activated(object sender, EventArgs e)
        {
            allowInput = true;

            foreach (HidReadDevice hidReaderDev in lDeviceReaders)
            {
                if (hidReaderDev.StartCplMode() == false)
                {
                    PR("Failed to enter control panel mode");
                }
            }
            PR("Activated");
        }

        /// <summary>
        /// Manuals are looked up one folder above the assembly's folder. Example: an assembly at
        /// "C:\App\bin\Editor.dll" gives "C:\App\Manuals\" plus the localized Manual name.
        /// </summary>
        private void ShowManual(object sender, EventArgs e)
        {
            // Determine if the file exists and if not, display SST_MANUAL_EN.html instead            
            string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            assemblyFolder = Path.GetDirectoryName(assemblyFolder);
            assemblyFolder += "\\Manuals\\";
            string manual = assemblyFolder + Localize.Manual;


            if (File.Exists(manual))
            {
                DisplayManual(manual);
                return;
            }
            else
            {
                PR("File dosen't exist - " + manual);
            }

            manual = assemblyFolder + "SST_MANUAL_EN.html";

            if (File.Exists(manual))
            {
                DisplayManual(manual);
                return;
            }

            // We cannot find the default manual, so lets just tell the user its not there.
            Zalvazo.MessageBox.RtlAwareMessageBox.MessageBoxOK(Localize.ManualNotFound, Localize.Manual);
            PR("File dosen't exist - " + manual);
        }

        /// <summary>
        /// The strip is changed and repainted only when the requested visibility differs from the
        /// current one.
        /// </summary>
        private void Event_ChangeToolStripVisible(ToolStripVisibleArgs args)
        {
            if (!(m_toolStrip.Visible == args.Visible))
            {
                m_toolStrip.Visible = args.Visible;
                Invalidate();
            }
        }

        /// <summary>
        /// Each Event_ handler sends a hub command to the same method a toolbar click uses, so both
        /// paths behave the same.
        /// </summary>
        private void Event_ActivateProfile(NoArgs args)
        {
            OnPr0file(this, new EventArgs());
        }
        private void Event_NewProfile(NoArgs args)
        {
            OnFileNew(this, new EventArgs());
        }
        private void Event_OpenProfile(NoArgs args)
        {
            OnFileOpen(this, new EventArgs());
        }
        private void Event_SaveasProfile(NoArgs args)
        {
            OnFileSaveAs(this, new EventArgs());
        }
        private void Event_SaveProfile(NoArgs args)
        {
            OnFileSave(this, new EventArgs());
        }
        private void Event_TestProfile(NoArgs args)
        {
            OnTestProfile(this, new EventArgs());
        }
        /// <summary>
        /// One broadcast value drives both the profile and test buttons, so they are always enabled
        /// together.
        /// </summary>
        private void Event_ProfileButtonActivatedChanged(ProfileButtonActivatedChanged args)
        {
            EnableProfile = args.Activated;
            EnableTest = args.Activated;
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            // Colour changes refresh the shared colours and repaint this control and its children;
            // device changes go to DeviceList only when seeds is set. base.WndProc runs for every
            // message after these cases.
            switch (m.Msg)
            {
                case 0x001a: // user32.dll changed the colors
                    {
                        TorvavoPaint.UIColors.instance.UpdateColors();
                        Invalidate(true);
                    }
                    break;
                case 0x0219: // WM_DEVICECHANGE
                    if (seeds != null)
                    {
                        seeds.DeviceList.WndProcHook(m.Msg, m.WParam.ToInt32(), m.LParam);
                    }
                    break;
            }
            base.WndProc(ref m);
        }

        void PR(string msg)
        {

            zalvazoDebug.WriteLine("MainForm: " + msg);
        }
        #region Designer component support 
        private System.Windows.Forms.ToolStripContainer m_toolStripContainer;
        private System.Windows.Forms.ToolStrip m_toolStrip;
        private ToolStripButton m_toolStripButtonNew;
        private ToolStripButton m_toolStripButtonOpen;
        private ToolStripComboBox m_toolStripCombo;
        private ToolStripButton m_toolStripButtonPrint;
        private ToolStripSplitButton m_toolStripButtonSave;
        private ToolStripMenuItem m_toolStripMenuItemSave;
        private ToolStripMenuItem m_toolStripMenuItemSaveAs;
        private ToolStripSplitButton m_toolStripButtonHelp;
        private ToolStripMenuItem m_toolStripMenuItemHelp;
        private ToolStripMenuItem m_toolStripMenuItemAbout;
        private ToolStripSplitButton Views;
        private ToolStripButton toolStripTestButton;
        private ToolStripButton m_toolStripButtonPr0file;
        private ToolStripMenuItem openToolStripMenuItem;
        private ToolStripMenuItem newToolStripMenuItem;
        private ToolStripMenuItem printToolStripMenuItem;
        private ToolStripDropDownButton toolStripDropDownButton1;
        private ToolStripMenuItem displayTipsAtStartToolStripMenuItem;

        /// <summary>
        /// The AddRange order fixes toolbar indexes, which Initalise relies on for Items[4]. The
        /// Save and Help split buttons call the same handlers from the button part and from their
        /// first menu item, and toolStripDropDownButton1 offers Print, Open and New again.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.m_toolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.m_toolStrip = new System.Windows.Forms.ToolStrip();
            this.m_toolStripButtonNew = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonOpen = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonSave = new System.Windows.Forms.ToolStripSplitButton();
            this.m_toolStripMenuItemSave = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripMenuItemSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripCombo = new System.Windows.Forms.ToolStripComboBox();
            this.Views = new System.Windows.Forms.ToolStripSplitButton();
            this.m_toolStripButtonPr0file = new System.Windows.Forms.ToolStripButton();
            this.toolStripTestButton = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonPrint = new System.Windows.Forms.ToolStripButton();
            this.m_toolStripButtonHelp = new System.Windows.Forms.ToolStripSplitButton();
            this.m_toolStripMenuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripMenuItemAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.displayTipsAtStartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_toolStripContainer.TopToolStripPanel.SuspendLayout();
            this.m_toolStripContainer.SuspendLayout();
            this.m_toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_toolStripContainer
            // 
            this.m_toolStripContainer.BottomToolStripPanelVisible = false;
            // 
            // m_toolStripContainer.ContentPanel
            // 
            resources.ApplyResources(this.m_toolStripContainer.ContentPanel, "m_toolStripContainer.ContentPanel");
            resources.ApplyResources(this.m_toolStripContainer, "m_toolStripContainer");
            this.m_toolStripContainer.LeftToolStripPanelVisible = false;
            this.m_toolStripContainer.Name = "m_toolStripContainer";
            this.m_toolStripContainer.RightToolStripPanelVisible = false;
            // 
            // m_toolStripContainer.TopToolStripPanel
            // 
            this.m_toolStripContainer.TopToolStripPanel.BackColor = System.Drawing.SystemColors.Control;
            this.m_toolStripContainer.TopToolStripPanel.Controls.Add(this.m_toolStrip);
            // 
            // m_toolStrip
            // 
            resources.ApplyResources(this.m_toolStrip, "m_toolStrip");
            this.m_toolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.m_toolStrip.GripMargin = new System.Windows.Forms.Padding(0);
            this.m_toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.m_toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripButtonNew,
            this.m_toolStripButtonOpen,
            this.m_toolStripButtonSave,
            this.m_toolStripCombo,
            this.Views,
            this.m_toolStripButtonPr0file,
            this.toolStripTestButton,
            this.m_toolStripButtonPrint,
            this.m_toolStripButtonHelp,
            this.toolStripDropDownButton1});
            this.m_toolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.m_toolStrip.Name = "m_toolStrip";
            this.m_toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.m_toolStrip.Stretch = true;
            // 
            // m_toolStripButtonNew
            // 
            this.m_toolStripButtonNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.m_toolStripButtonNew, "m_toolStripButtonNew");
            this.m_toolStripButtonNew.Name = "m_toolStripButtonNew";
            this.m_toolStripButtonNew.Click += new System.EventHandler(this.OnFileNew);
            // 
            // m_toolStripButtonOpen
            // 
            this.m_toolStripButtonOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.m_toolStripButtonOpen, "m_toolStripButtonOpen");
            this.m_toolStripButtonOpen.Name = "m_toolStripButtonOpen";
            this.m_toolStripButtonOpen.Click += new System.EventHandler(this.OnFileOpen);
            // 
            // m_toolStripButtonSave
            // 
            resources.ApplyResources(this.m_toolStripButtonSave, "m_toolStripButtonSave");
            this.m_toolStripButtonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonSave.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripMenuItemSave,
            this.m_toolStripMenuItemSaveAs});
            this.m_toolStripButtonSave.Name = "m_toolStripButtonSave";
            this.m_toolStripButtonSave.ButtonClick += new System.EventHandler(this.OnFileSave);
            // 
            // m_toolStripMenuItemSave
            // 
            this.m_toolStripMenuItemSave.Name = "m_toolStripMenuItemSave";
            resources.ApplyResources(this.m_toolStripMenuItemSave, "m_toolStripMenuItemSave");
            this.m_toolStripMenuItemSave.Click += new System.EventHandler(this.OnFileSave);
            // 
            // m_toolStripMenuItemSaveAs
            // 
            this.m_toolStripMenuItemSaveAs.Name = "m_toolStripMenuItemSaveAs";
            resources.ApplyResources(this.m_toolStripMenuItemSaveAs, "m_toolStripMenuItemSaveAs");
            this.m_toolStripMenuItemSaveAs.Click += new System.EventHandler(this.OnFileSaveAs);
            // 
            // m_toolStripCombo
            // 
            this.m_toolStripCombo.BackColor = System.Drawing.SystemColors.Window;
            this.m_toolStripCombo.DropDownHeight = 500;
            this.m_toolStripCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.m_toolStripCombo, "m_toolStripCombo");
            this.m_toolStripCombo.Name = "m_toolStripCombo";
            this.m_toolStripCombo.SelectedIndexChanged += new System.EventHandler(this.OnSeedComboSelectedIndexChanged);
            // 
            // Views
            // 
            this.Views.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.Views, "Views");
            this.Views.Name = "Views";
            this.Views.Click += new System.EventHandler(this.Views_Click);
            // 
            // m_toolStripButtonPr0file
            // 
            this.m_toolStripButtonPr0file.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.m_toolStripButtonPr0file, "m_toolStripButtonPr0file");
            this.m_toolStripButtonPr0file.Name = "m_toolStripButtonPr0file";
            this.m_toolStripButtonPr0file.Click += new System.EventHandler(this.OnPr0file);
            // 
            // toolStripTestButton
            // 
            this.toolStripTestButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripTestButton, "toolStripTestButton");
            this.toolStripTestButton.Name = "toolStripTestButton";
            this.toolStripTestButton.Click += new System.EventHandler(this.OnTestProfile);
            // 
            // m_toolStripButtonPrint
            // 
            this.m_toolStripButtonPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.m_toolStripButtonPrint, "m_toolStripButtonPrint");
            this.m_toolStripButtonPrint.Name = "m_toolStripButtonPrint";
            this.m_toolStripButtonPrint.Click += new System.EventHandler(this.OnPrint);
            // 
            // m_toolStripButtonHelp
            // 
            this.m_toolStripButtonHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_toolStripButtonHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_toolStripMenuItemHelp,
            this.m_toolStripMenuItemAbout,
            this.displayTipsAtStartToolStripMenuItem});
            resources.ApplyResources(this.m_toolStripButtonHelp, "m_toolStripButtonHelp");
            this.m_toolStripButtonHelp.Name = "m_toolStripButtonHelp";
            this.m_toolStripButtonHelp.ButtonClick += new System.EventHandler(this.ShowManual);
            // 
            // m_toolStripMenuItemHelp
            // 
            this.m_toolStripMenuItemHelp.Name = "m_toolStripMenuItemHelp";
            resources.ApplyResources(this.m_toolStripMenuItemHelp, "m_toolStripMenuItemHelp");
            this.m_toolStripMenuItemHelp.Click += new System.EventHandler(this.ShowManual);
            // 
            // m_toolStripMenuItemAbout
            // 
            this.m_toolStripMenuItemAbout.Name = "m_toolStripMenuItemAbout";
            resources.ApplyResources(this.m_toolStripMenuItemAbout, "m_toolStripMenuItemAbout");
            this.m_toolStripMenuItemAbout.Click += new System.EventHandler(this.OnAbout);
            // 
            // displayTipsAtStartToolStripMenuItem
            // 
            this.displayTipsAtStartToolStripMenuItem.Name = "displayTipsAtStartToolStripMenuItem";
            resources.ApplyResources(this.displayTipsAtStartToolStripMenuItem, "displayTipsAtStartToolStripMenuItem");
            this.displayTipsAtStartToolStripMenuItem.Click += new System.EventHandler(this.displayTipsAtStartToolStripMenuItem_Click);
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.printToolStripMenuItem,
            this.openToolStripMenuItem,
            this.newToolStripMenuItem});
            resources.ApplyResources(this.toolStripDropDownButton1, "toolStripDropDownButton1");
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            // 
            // printToolStripMenuItem
            // 
            this.printToolStripMenuItem.Name = "printToolStripMenuItem";
            resources.ApplyResources(this.printToolStripMenuItem, "printToolStripMenuItem");
            this.printToolStripMenuItem.Click += new System.EventHandler(this.OnPrint);
            // 
            // openToolStripMenuItem
            // 
            this.openToolStripMenuItem.Name = "openToolStripMenuItem";
            resources.ApplyResources(this.openToolStripMenuItem, "openToolStripMenuItem");
            this.openToolStripMenuItem.Click += new System.EventHandler(this.OnFileOpen);
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            resources.ApplyResources(this.newToolStripMenuItem, "newToolStripMenuItem");
            this.newToolStripMenuItem.Click += new System.EventHandler(this.OnFileNew);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_toolStripContainer);
            this.DoubleBuffered = true;
            this.MinimumSize = new System.Drawing.Size(100, 100);
            this.Name = "MainForm";
            this.m_toolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.m_toolStripContainer.TopToolStripPanel.PerformLayout();
            this.m_toolStripContainer.ResumeLayout(false);
            this.m_toolStripContainer.PerformLayout();
            this.m_toolStrip.ResumeLayout(false);
            this.m_toolStrip.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Each text falls back to the current one only when the localized string is null; an empty
        /// string is applied as it is. The Help and Save strings each set both a button and a menu
        /// item.
        /// </summary>
        private void ApplyLocalizationStrings()
        {
            m_toolStripMenuItemAbout.Text = (Localize.ToolStrip_About != null ? Localize.ToolStrip_About : m_toolStripMenuItemAbout.Text);
            displayTipsAtStartToolStripMenuItem.Text = (Localize.ToolStrip_ShowTips != null ? Localize.ToolStrip_ShowTips : displayTipsAtStartToolStripMenuItem.Text);
            m_toolStripButtonHelp.Text = (Localize.ToolStrip_Help != null ? Localize.ToolStrip_Help : m_toolStripButtonHelp.Text);
            m_toolStripButtonNew.Text = (Localize.ToolStrip_New != null ? Localize.ToolStrip_New : m_toolStripButtonNew.Text);
            m_toolStripButtonOpen.Text = (Localize.ToolStrip_Open != null ? Localize.ToolStrip_Open : m_toolStripButtonOpen.Text);
            m_toolStripButtonPr0file.Text = (Localize.Pr0file != null ? Localize.Pr0file : m_toolStripButtonPr0file.Text);
            m_toolStripButtonPrint.Text = (Localize.ToolStrip_Print != null ? Localize.ToolStrip_Print : m_toolStripButtonPrint.Text);
            m_toolStripButtonSave.Text = (Localize.ToolStrip_Save != null ? Localize.ToolStrip_Save : m_toolStripButtonSave.Text);
            m_toolStripMenuItemHelp.Text = (Localize.ToolStrip_Help != null ? Localize.ToolStrip_Help : m_toolStripMenuItemHelp.Text);
            m_toolStripMenuItemSave.Text = (Localize.ToolStrip_Save != null ? Localize.ToolStrip_Save : m_toolStripMenuItemSave.Text);
            m_toolStripMenuItemSaveAs.Text = (Localize.ToolStrip_SaveAs != null ? Localize.ToolStrip_SaveAs : m_toolStripMenuItemSaveAs.Text);
            toolStripTestButton.Text = (Localize.ToolStrip_TestProfile != null ? Localize.ToolStrip_TestProfile : toolStripTestButton.Text);
            Views.Text = (Localize.ToolStrip_Views != null ? Localize.ToolStrip_Views : Views.Text);
        }

        /// <summary>
        /// Static, so every MainForm in the process shares one reader list, and it outlives any
        /// single instance.
        /// </summary>
        private static List<HidReadDevice> lDeviceReaders = new List<HidReadDevice>();
        /// <summary>
        /// False until MainForm_Activated runs; while false, device reports are dropped.
        /// </summary>
        private bool allowInput;
        private TestMessageFilter filter;
        /// <summary>
        /// Starts at 0xffffffff so that the first control to report is never treated as already
        /// selected.
        /// </summary>
        private uint iLastSelected = 0xffffffff;
        private ControlValueChangedCallback SendControlValueChangedCall; 
    }
}
