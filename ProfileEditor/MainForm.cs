/*
 * Hosts a profile document, the seed picker and the HID readers for the plugged-in seed, and
 * routes toolbar commands and device input through one shared Events hub. The constructor builds
 * the UI and creates the ProfileDoc. OnLoad loads the seeds, fills the combo, subscribes to device
 * notifications, registers handlers, creates the view and shift-state managers, and picks the
 * initial seed. WM_DEVICECHANGE reaches seeds.DeviceList through WndProc, and its add and remove
 * events open or close readers in the static lDeviceReaders list. Each reader reports control
 * changes to SendControlValueChanged, which moves them to the UI thread, may auto-select the
 * matching control, and rebroadcasts them. Activation and deactivation switch the readers in and
 * out of control panel mode and gate input.
 */
using System;

using System.Drawing;

using System.Text;

using System.Windows;

using System.Windows.Forms;


using System.Collections.Generic;

using System.Reflection;

using System.Security.Permissions;

using System.ComponentModel;

using System.Diagnostics;

using System.IO;



using SaiDevice;

using MutantRegistry;

using Zalvazo.CustomArgs;

using Zalvazo.Hid;

using Zalvazo.MessageBox;

using Zalvazo.OutputWindow;

using BraveRia;

using BraveRia.Schema.SD;

using Zalvazo.DeviceSeeds;

using TorvavoPaint;

using ViewData;

using NorvaDor;



namespace ProfileEditor

{
	public partial class MainForm : System.Windows.Forms.Form

	{

		/// <summary>
		/// Windows message ids matched in WndProc. Only WM_SETTINGCHANGE and WM_DEVICECHANGE get
		/// extra handling; the others are matched and then passed on unchanged.
		/// </summary>
		private const int WM_NCPAINT = 0x0085;

		private const int WM_SETTEXT = 0x0C;

		private const int WM_ACTIVATE = 0x06;

		private const int WM_ACTIVATEAPP = 0x1C;

		private const int WM_NCACTIVATE = 0x0086;

		private const int WM_NCHITTEST = 0x84;

    private const int WM_PAINT = 0x0F;

		private const int WM_SETTINGCHANGE = 0x1A;

		private const int WM_DEVICECHANGE = 0x0219;

		/// <summary>
		/// Static list of open readers. OpenHidDevice adds to it; CloseHidDevice,
		/// CloseHidAllDevices and the removal handler take readers out. Index 0 is the reader used
		/// for auto-select and for the balias comparison in ManageHidDevice.
		/// </summary>
		private static List<HidReadDevice> lDeviceReaders = new List<HidReadDevice>();

		/// <summary>
		/// Created in the constructor. The two properties below read through it on each access, so
		/// they always reflect the document's current profile and controller.
		/// </summary>
		private ProfileDoc docProfile;



		BraveRia.Schema.SD.Profile profileSDData { get { return docProfile.CurrentProfile; } }

		BraveRia.Schema.SD.Controller controllerSDData { get { return docProfile.CurrentController; } }



		/// <summary>
		/// Both managers are created in OnLoad and are null before it. Resize_Toolstrip checks
		/// ManagerView for null; Instance_Mutating relies on it being set.
		/// </summary>
		private ShiftStateManager ManagerShiftState;

		private ViewManager ManagerView;

		private WindowRestore WinRestore;



		Zalvazo.DeviceSeeds.Seeds seeds = Zalvazo.DeviceSeeds.Seeds.Instance;

		Zalvazo.OutputWindow.DebugOutput zalvazoDebug = new Zalvazo.OutputWindow.DebugOutput();

		/// <summary>
		/// Event hub shared with ProfileDoc, the seeds singleton and both managers. It is passed to
		/// the ProfileDoc constructor and to seeds.InitEvents.
		/// </summary>
		Events ProfileEvents = new Events();

		/// <summary>
		/// Rewrites the id and value of controls it flags as odd. It is given the current
		/// controller whenever the seed changes.
		/// </summary>
		OddControls QuirkyControls = new OddControls();



		/// <summary>
		/// Only an argument exactly equal to "-debugwindow" (case-sensitive) turns on the global
		/// debug output. This happens before any UI is built.
		/// </summary>
		public MainForm(string[] args)

		{

			foreach (string s in args)

			{

				if ("-debugwindow".Equals(s))

				{

					Zalvazo.OutputWindow.DebugOutput.ShowDebugOutput = true;

				}

			}



			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));



			// Must run before the ToolStrip property is used below, because it creates
			// m_toolStrip.
			this.InitializeComponent();

			this.DoubleBuffered = true;

			this.SuspendLayout();

			// 

			// MainForm

			// 

			this.AccessibleDescription = null;

			this.AccessibleName = null;

      resources.ApplyResources(this, "$this");



      this.BackgroundImage = null;

      this.Font = null;

      this.Name = "MainForm";

      this.ResumeLayout(false);



			// 

			// MainForm

			// 

			docProfile = new ProfileDoc(ProfileEvents);

			// Load is raised inside base.OnLoad in the OnLoad override. So docProfile.OnLoadForm
			// runs after Hide() and before the seeds are loaded.
			this.Load += new EventHandler(docProfile.OnLoadForm);

			this.Activated += new System.EventHandler(this.MainForm_Activated);

			this.Deactivate += new EventHandler(this.MainForm_Deactivate);

			// Cached so that Invoke in SendControlValueChanged calls back into the same method on
			// the UI thread.
			SendControlValueChangedCall = new ControlValueChangedCallback(SendControlValueChanged);



			ToolStrip.Layout += new LayoutEventHandler(this.Combo_Layout);

			// Given the order of the designer's AddRange (New, Open, Save, combo, Views), index 4
			// is the Views split button. Reordering the strip changes which item gets hidden.
			ToolStrip.Items[4].Visible = false;

			ToolStrip.Renderer = new ProfileToolStripRenderer();

			// The help button is passed to Infect, and the same singleton's Mutating event drives
			// Instance_Mutating.
			MutantRegistry.SingletonMutantRegistry.Instance.Infect(ToolStripButtonHelp);

			MutantRegistry.SingletonMutantRegistry.Instance.Mutating += new EventHandler(Instance_Mutating);

		}



		/// <summary>
		/// Re-sends the current seed to the view with the flag set to true, then rebuilds the
		/// title, the localized texts and the combo width. ManagerView must already exist.
		/// </summary>
		void Instance_Mutating(object sender, EventArgs e)

		{

			ManagerView.SeedChanged(new Zalvazo.CustomArgs.SeedChangedArgs(seeds.CurSeed), true);

			SetTitle();

			ApplyLocalizationStrings();

			Resize_Toolstrip();

		}



		/// <summary>
		/// Every form resize recomputes the hosted combo width.
		/// </summary>
		protected override void OnResize(EventArgs e)

		{

			base.OnResize(e);

			Resize_Toolstrip();

		}



		/// <summary>
		/// Each visible hosted control on the strip gets the strip width minus a reserve, with a
		/// minimum of 120. The reserve is 183, plus the Views text width and 17 more when the views
		/// sit on the toolbar. Example: a strip 800 wide without views gives 800-183=617, and a
		/// strip 250 wide gives 67, which is raised to 120.
		/// </summary>
		private void Resize_Toolstrip()

		{

			int nMinWidthCombo = 120;

			int nMaxWidthCombo = 183;

			if ((ManagerView != null) && ManagerView.ViewsOnTheToolbar)

			{

				nMaxWidthCombo += TextRenderer.MeasureText(Views.Text, SystemFonts.MenuFont).Width;

				nMaxWidthCombo += 17; // border

			}

			int newComboBoxWidth;

			foreach (Control CurrentControl in ToolStrip.Controls)

			{

				if (CurrentControl.Visible)

				{

					newComboBoxWidth = ToolStrip.Width - nMaxWidthCombo;



					if (newComboBoxWidth < nMinWidthCombo)

						newComboBoxWidth = nMinWidthCombo;



					CurrentControl.Width = newComboBoxWidth;

				}

			}



		}



		/// <summary>
		/// Only layout passes that name an affected control and the "Bounds" property trigger a
		/// resize. Null args are ignored.
		/// </summary>
		private void Combo_Layout(object sender, LayoutEventArgs e)

		{

			if (e == null)

				return;

			// This is for managing the size of the seeds drop down menu in relation to the window size.			

			if (e.AffectedControl != null && e.AffectedProperty != null && e.AffectedProperty.ToString() == "Bounds")

			{

				Resize_Toolstrip();

			}

		}



		//********************************************************************

		// OnLoad

		//********************************************************************

		protected override void OnLoad(EventArgs e)

		{

			// Keeps the form hidden until the seeds are loaded and the title is set; Show() below
			// makes it visible again.
			Hide();

			base.OnLoad(e);

      this.Size = new Size(801, 600);



			// WindowRestore receives a key path, this form, a default size of 800 by 600, and the
			// current location and state. OnClosing saves it again.
			WinRestore = new WindowRestore("Software\\Zalvazo\\ProfileEditor", this, new Size(800, 600), Location, WindowState);



			// Shadows the field, but refers to the same singleton.
			Zalvazo.DeviceSeeds.Seeds seeds = Zalvazo.DeviceSeeds.Seeds.Instance;

			// Any exception from InitEvents or LoadSeeds closes the form with no message, and the
			// rest of the load is skipped.
			try

			{

				seeds.InitEvents(ProfileEvents);

				seeds.LoadSeeds();

			}

			catch (Exception)

			{

				Close();

				return;

			}



			// populate the list of seeds

			ComboBoxSeeds.Items.Clear();

			// Combo items are added in seed order. The code relies on a combo index equalling
			// seeds.CurIndex, both when selecting Items[CurIndex] below and when assigning
			// CurIndex from SelectedIndex.
			foreach (Seed lseed in seeds)

			{

				ComboBoxSeeds.Items.Add(lseed);

			}



			// start listening for insert/remove events

			seeds.DeviceList.RegisterForChanges(Handle);

			// Find out about existing one's too

			seeds.DeviceList.EnumerateExistingDevices();

			// RegisterForChanges(Handle) above makes this window receive WM_DEVICECHANGE, which
			// WndProc forwards to DeviceList. The DeviceList then raises these two events.
			seeds.DeviceList.OnDeviceAdded += new EventHandler<DeviceChangeEventArgs>(DeviceList_OnDeviceAdded);

			seeds.DeviceList.OnDeviceRemoved += new EventHandler<DeviceChangeEventArgs>(DeviceList_OnDeviceRemoved);



			//actually we really do this in the SeedChanged where the seeds make sense

			EnableProfileButton();



			// docProfile's seed, data and shift-state handlers go in through the FirstHandler
			// methods, apart from the plain Register calls further down.
			ProfileEvents.SeedChangedFirstHandler(docProfile.CurrentSeedChanged);

			ProfileEvents.ControlDataChangeFirstHandler(docProfile.DataChangeHandler);

			ProfileEvents.ShiftStateAddedFirstHandler(docProfile.ShiftStateAddedHandler);

			ProfileEvents.ShiftStateDeletedFirstHandler(docProfile.ShiftStateDeletedHandler);

			ProfileEvents.HidDeviceOpenedFirstHandler(HidDeviceOpened_FirstHandler);

			ProfileEvents.ToolStripVisible.Register(Event_ChangeToolStripVisible);



			// Created after docProfile's handlers are in place. InitData reads the controller and
			// profile as they stand right now.
			ManagerView = new ViewManager(this, m_toolStripContainer, m_toolStrip);

			ManagerView.RegisterEvents(ProfileEvents);

			ManagerView.InitData(controllerSDData, profileSDData);



			ManagerShiftState = new ShiftStateManager();

			ManagerShiftState.RegisterEvents(ProfileEvents);

			// A seed change reopens or closes readers through ManageHidDevice.
			ProfileEvents.SeedChanged.Register(ManageHidDevice);

			ProfileEvents.ControlDataChange.Register(ControlDataChange);

			ProfileEvents.NewProfileData.Register(NewProfileData);



			ProfileEvents.Command_ActivateProfileFirstHandler(Event_ActivateProfile);

			ProfileEvents.Command_NewProfileFirstHandler(Event_NewProfile);

			ProfileEvents.Command_OpenProfileFirstHandler(Event_OpenProfile);

			ProfileEvents.Command_SaveasProfileFirstHandler(Event_SaveasProfile);

			ProfileEvents.Command_SaveProfileFirstHandler(Event_SaveProfile);

			ProfileEvents.Command_TestProfileFirstHandler(Event_TestProfile);

			ProfileEvents.ProfileButtonActivatedChanged.Register(Event_ProfileButtonActivatedChanged);



			// CurIndex below 0 means no seed. Setting SelectedItem raises
			// OnSeedComboSelectedIndexChanged, which returns at once because the indices already
			// match.
			seeds.SetInitialSeed();

			if (seeds.CurIndex >= 0)

			{

				ComboBoxSeeds.SelectedItem = ComboBoxSeeds.Items[seeds.CurIndex];

			}



			// The odd-control table gets a controller only when a seed exists.
			if (seeds.CurSeed != null)

			{

				QuirkyControls.SetNewController(controllerSDData);

			}

			EnableProfileButton();

			SetTitle();

			Show();



			// With no seed, the form is already visible when the error box appears. It then
			// closes, so localization and the startup page are skipped.
			if (seeds.CurIndex < 0)

			{

				RtlAwareMessageBox.Show(this,

				   Pr0fileEditorForms.Localize.NoSeeds_Error,

				   Pr0fileEditorForms.Localize.NoSeeds,

				   MessageBoxButtons.OK,

				   MessageBoxIcon.Hand,

				   MessageBoxDefaultButton.Button2,

				   MessageBoxOptions.RightAlign);

				Close();

				return;

			}



			ApplyLocalizationStrings();

			Resize_Toolstrip();

			DisplayStartupPage();

		}



		/// <summary>
		/// Shows the page modally only when its ShowStartupPage flag is set. The Help menu item
		/// shows it without checking.
		/// </summary>
		private static void DisplayStartupPage()

		{

		  StartupPage page = new StartupPage();

      if (page.ShowStartupPage)

      {

			  page.ShowDialog();

      }

		}



		/// <summary>
		/// fileName holds the application name here, while the FileName property holds the document
		/// name. Example: document "Race", seed text "Pad", application name "Profile Editor" and a
		/// dirty title give "Race - Pad - Profile Editor *". Every call also activates the form.
		/// </summary>
		private void SetTitle()

		{

			string fileName = Pr0fileEditorForms.Localize.ProfileEditor;

			if (string.IsNullOrEmpty(fileName))

				fileName = "Profile Editor";



			System.Text.StringBuilder name = new System.Text.StringBuilder();

			string seedName = Zalvazo.DeviceSeeds.Seeds.Instance.ToString();

			if (string.IsNullOrEmpty(seedName))

				name.AppendFormat(docProfile.Doc.Title.IsDirty ? "{0} - {1} *" : "{0} - {1}", FileName, fileName);

			else

				name.AppendFormat(docProfile.Doc.Title.IsDirty ? "{0} - {1} - {2} *" : "{0} - {1} - {2}", FileName, seedName, fileName);

			this.Text = name.ToString();

			this.Activate();



		}



		/// <summary>
		/// Tries in order: a non-empty profile Name, then the document file name without its
		/// extension when the title has a path, then the localized Untitled, then the literal.
		/// </summary>
		string FileName

		{

			get

			{

				if (profileSDData != null && profileSDData.Name != null && profileSDData.Name.Length > 0)

					return profileSDData.Name;



				if (docProfile.Doc.Title.HasTitle)

					return Path.GetFileNameWithoutExtension(docProfile.Doc.Title.Path);



				string ret = Pr0fileEditorForms.Localize.Untitled;

				if (!string.IsNullOrEmpty(ret))

					return ret;

				return "Untitled";

			}

		}



		/// <summary>
		/// Set together with EnableTest by Event_ProfileButtonActivatedChanged.
		/// </summary>
		public bool EnableProfile

		{

			get { return m_toolStripButtonPr0file.Enabled; }

			set { m_toolStripButtonPr0file.Enabled = value; }

		}



		public bool EnableTest

		{

			get { return toolStripTestButton.Enabled; }

			set { toolStripTestButton.Enabled = value; }

		}



		/// <summary>
		/// Broadcasts only when the button state differs from CurSeedPluggedIn. Example: button
		/// enabled and seed unplugged broadcasts false, and both buttons are disabled; repeat calls
		/// with no change broadcast nothing.
		/// </summary>
		private void EnableProfileButton()

		{

			//if called before Profile activate editor is in a 1/2 exec state and seeds are null at worse and

			// not right at best so only call this if thier boolean value differs

			if (EnableProfile != Zalvazo.DeviceSeeds.Seeds.Instance.CurSeedPluggedIn)

				ProfileEvents.ProfileButtonActivatedChanged.Broadcast(new Zalvazo.CustomArgs.ProfileButtonActivatedChanged(Zalvazo.DeviceSeeds.Seeds.Instance.CurSeedPluggedIn));

		}



		/// <summary>
		/// Stops the device notifications started in OnLoad.
		/// </summary>
		protected override void OnClosed(EventArgs e)

		{

			Zalvazo.DeviceSeeds.Seeds.Instance.DeviceList.UnregisterForChanges();

			base.OnClosed(e);

		}



		/// <summary>
		/// Updates the buttons, announces the removal, then closes the first reader with this link
		/// name. The loop drops any further readers with the same link name from the list. It walks
		/// a copy, so the list can change inside the loop.
		/// </summary>
		private void DeviceList_OnDeviceRemoved(object sender, DeviceChangeEventArgs e)

		{

			if (e == null)

				return;



			EnableProfileButton();



			ProfileEvents.HidDeviceRemoved.Broadcast(e);



			CloseHidDevice(e.Device.LinkName);

			foreach (HidReadDevice device in lDeviceReaders.ToArray())

			{

				if (device.LinkName == e.Device.LinkName)

				{

					lDeviceReaders.Remove(device);

				}

			}

		}



		/// <summary>
		/// OpenHidDevice opens the new link only when it shares a balias with the plugged-in seed.
		/// </summary>
		private void DeviceList_OnDeviceAdded(object sender, DeviceChangeEventArgs e)

		{

			if (e == null)

				return;



			EnableProfileButton();



			ProfileEvents.HidDevicePluggedIn.Broadcast(e);

			OpenHidDevice(e.Device.LinkName);

		}



		/// <summary>
		/// Each file command goes through DocFileOps, then refreshes the title so the name and the
		/// dirty marker match.
		/// </summary>
		private void OnFileNew(Object sender, EventArgs e)

		{

			TorvavoDoc.DocFileOps.New(docProfile);

			SetTitle();

		}



		private void OnFileOpen(Object sender, EventArgs e)

		{

			TorvavoDoc.DocFileOps.Open(docProfile);

			SetTitle();

		}



		private void OnFileSave(Object sender, EventArgs e)

		{

			TorvavoDoc.DocFileOps.Save(docProfile);

			SetTitle();

		}



		private void OnFileSaveAs(Object sender, EventArgs e)

		{

			TorvavoDoc.DocFileOps.SaveAs(docProfile);

			SetTitle();

		}



		/// <summary>
		/// Acts only when Save reports success. The seed is given the path only if the saved file
		/// exists, and the title is refreshed only after a successful save.
		/// </summary>
		private void OnPr0file(Object sender, EventArgs e)

		{

			if (TorvavoDoc.DocFileOps.Save(docProfile))

			{

				if (!string.IsNullOrEmpty(docProfile.Doc.Title.Path) && File.Exists(docProfile.Doc.Title.Path))

				{

					// Security - The editor cannot access controls when the dialog is up

					this.Capture = false;



					seeds.Profile(docProfile.Doc.Title.Path);

				}

				SetTitle();

			}

		}



		/// <summary>
		/// With no installed printer, the print request does nothing at all.
		/// </summary>
		private void OnPrint(Object sender, EventArgs e)

		{

			// Have no Printers => Dont show prompts

			if (System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count > 0)

				docProfile.Print(this);

		}



		/// <summary>
		/// Order matters. In-place editing is closed and the window placement is saved before
		/// asking the document, so both happen even if the close is then cancelled. Readers are
		/// closed only when DocFileOps.Close allows it.
		/// </summary>
		private void OnClosing(object sender, FormClosingEventArgs e)

		{

			if (e == null)

				return;



			InplaceEditManager.Instance.Close(true);



			WinRestore.Save();



			base.OnClosing(e);

			if (e.Cancel == false)

			{

				bool canClose = TorvavoDoc.DocFileOps.Close(docProfile);

        if (canClose == false)

        {

					e.Cancel = true;

          return;

        }



				if (ManagerView != null)
					ManagerView.SaveViewsStatus();

				CloseHidAllDevices();

			}

		}



		/// <summary>
		/// Process.Start opens the file with its associated program. A Win32Exception is swallowed,
		/// so nothing is shown in that case.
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



		/// <summary>
		/// Modal About box, disposed once it closes.
		/// </summary>
		private void OnAbout(Object sender, EventArgs e)

		{

			About aboutDlg = new About();

			aboutDlg.ShowDialog(this);

			aboutDlg.Dispose();

		}



		/// <summary>
		/// The guard ignores changes that already match CurIndex, such as the selection made during
		/// OnLoad. Otherwise it updates the seed index, title, buttons, odd-control table and combo
		/// width.
		/// </summary>
		private void OnSeedComboSelectedIndexChanged(object sender, EventArgs e)

		{

			if (seeds.CurIndex == ComboBoxSeeds.SelectedIndex)

				return;



			seeds.CurIndex = ComboBoxSeeds.SelectedIndex;

			SetTitle();



			EnableProfileButton();

			QuirkyControls.SetNewController(controllerSDData);

			Resize_Toolstrip();

		}



		/// <summary>
		/// Shows the startup page unconditionally, unlike DisplayStartupPage.
		/// </summary>
		private void displayTipsAtStartToolStripMenuItem_Click(object sender, EventArgs e)

		{

			StartupPage startupMessage = new StartupPage();

			startupMessage.ShowDialog();

		}



		/// <summary>
		/// Fires the view command only for a click on the button part, not on the drop-down arrow.
		/// </summary>
		private void Views_Click(object sender, EventArgs e)

		{

			ToolStripSplitButton button = sender as ToolStripSplitButton;

			if (button != null && button.DropDownButtonPressed == false)

			{

				ProfileEvents.Command_ViewPressed.Broadcast(new NoArgs());

			}

		}



		/// <summary>
		/// Saves the document to a temporary file for testing, keeping the path, profile name and
		/// dirty flag so they can be put back. Title.Path is read after that save, and it is reset
		/// to saveName once the test dialog closes.
		/// </summary>
		private void OnTestProfile(Object sender, EventArgs e)

		{

			string path = Path.GetTempFileName();

			string saveName = docProfile.Doc.Title.Path;
			string saveProfileName = profileSDData.Name;

			bool isDirty = docProfile.IsDirty;

			docProfile.OnSavingDoc(path);

			docProfile.Doc.File.Save(path);



			if (File.Exists(path))

			{

				//dictionary of which link name to which existing profile if exists

				Dictionary<string, string> resumeProfile = new Dictionary<string, string>();

				foreach (HidReadDevice r in lDeviceReaders)

				{

					// Records each reader's active profile by link name. Dictionary.Add throws if
					// two readers share a link name.
					resumeProfile.Add(r.LinkName, Zalvazo.Hid.HidHandle.GetActiveProfile(r.LinkName));

				}



				foreach (HidReadDevice r in lDeviceReaders)

				{

					seeds.Profile(docProfile.Doc.Title.Path);

				}



				// the profile was reloaded by the test started but it

				// might be saved to a temporary file and will be overwritten

				// if the user saves after testing the file, so we need to return it

				// to it's old value as well



				{

					// Modal test dialog. The restore below runs only after it closes.
					Testing test = new Testing();

					test.Focus();

					test.ShowDialog(this);

					test.Dispose();



					//restore the  seed loads

					foreach (KeyValuePair<string, string> profile in resumeProfile)

					{

						// Trailing NUL characters are trimmed for the existence check, but the
						// untrimmed value is handed back. An empty value or a missing file clears
						// the profile for that link, and the result is logged.
						var profileName = profile.Value.TrimEnd(new char[] { '\0' });

						if (!string.IsNullOrEmpty(profile.Value) && File.Exists(profileName))

							Zalvazo.Hid.HidHandle.SetActiveProfile(profile.Key, profile.Value);

						else

						{

							PR("ClearProfile: " + Zalvazo.Hid.HidHandle.ClearProfile(profile.Key));

						}

					}



					// The temporary file is removed only after the profiles are restored.
					File.Delete(path); // delete the temporary file



					docProfile.Doc.Title.Path = saveName; // reset the filename
					profileSDData.Name = saveProfileName; // and the profile name the save took from the temporary file

					// The dirty mark is set again only when the document was dirty before the
					// test.
					if (isDirty)

						docProfile.SetDirty();

				}

			}



		}



		//********************************************************************

		// Send Control Value Changed

		//********************************************************************

		private ControlValueChangedCallback	SendControlValueChangedCall;

		/// <summary>
		/// Same signature as SendControlValueChanged, so Invoke can marshal the call.
		/// </summary>
		private delegate void ControlValueChangedCallback(object sender, HidControlEventArgs args);

		/// <summary>
		/// Readers call this outside the UI thread, and it re-invokes itself on the UI thread with
		/// the same arguments. There, input is dropped while the form is inactive. Auto-select
		/// follows these rules: a button qualifies when its value is above 0, and a value control
		/// qualifies when it is off centre, (Max+1)/2. Example: Max 255 has centre 128, so a value
		/// of 128 does not select. A repeat of the last id never selects.
		/// </summary>
		private void SendControlValueChanged(object sender, HidControlEventArgs args)

		{

			try

			{

				if (this == null)

					return;



				if (this.InvokeRequired && !this.Disposing)

				{

					try

					{

						this.Invoke(SendControlValueChangedCall, new Object[] { sender, args });

					}

					catch (System.ArgumentException argexcp)

					{

						PR("Argument Exception: " + argexcp.Message);

					}

					catch (InvalidOperationException execp)

					{

						PR("Invalid Operation: " + execp.Message);

					}

					return;

				}

				// Only the args are rewritten for odd controls. The value checks below still read
				// the sender's HidControl, while the id comes from the rewritten args.
				HidControlEventArgs modifiableArgs = args;



				InplaceEditManager.Instance.Close(false);

				if (!allowInput) return;

				if (args == null) return;

				if (lDeviceReaders == null) return;



				// Do device specific changes to the control data

				if (QuirkyControls.IsOddControl(modifiableArgs.Id))

				{

					HidControl QuirkyControlData = QuirkyControls.GetOddControl(modifiableArgs);

					modifiableArgs = new HidControlEventArgs(QuirkyControlData.Hid, QuirkyControlData.Value, QuirkyControlData);

				}



				PR("Hid Device - 0x" + modifiableArgs.Id.ToString("x") + " = 0x" + modifiableArgs.Value.ToString("x"));



				HidControl hidControl;

				bool autoSelect = false;

				uint id = modifiableArgs.Id;

				// On an empty list this throws ArgumentOutOfRangeException. The handler at the
				// bottom logs it, and the event is not rebroadcast.
				HidReadDevice device = lDeviceReaders[0]; // only the first handle is used

				hidControl = sender as HidControl;

				if (hidControl == null) return;

				if (device == null) return;

				if (device.ControlButtons == null) return;

				if (device.ControlValues == null) return;



				if (device.ControlButtons.ContainsKey(id))

				{

					autoSelect = hidControl.Value > 0;

				}

				// For an id found in both tables, this value rule wins because it is checked
				// second.
				if (device.ControlValues.ContainsKey(id))

				{

					autoSelect = (hidControl.Value == (hidControl.Max + 1) / 2) ? false : true;

				}



				// iLastSelected is updated for any new id, even when autoSelect is false, such as
				// on a button release.
				if (iLastSelected == id)

					autoSelect = false;

				else

					iLastSelected = id;



				if (autoSelect)

				{

					// Selects the first control whose Hid matches and broadcasts its Index.
					ControlList cl = docProfile.CurrentController.FindChildRecursive(ControlList.StaticTag) as ControlList;

					if (cl == null)

						return;



					foreach (NodeControl ctl in cl.Controls)

					{

						if (ctl == null) continue;

						// The match uses the id after the odd-control rewrite, and shift buttons are
						// never auto-selected.
						if (ctl.Hid == id && !ManagerShiftState.IsShiftButton(ctl.Hid))

						{

							ProfileEvents.ControlSelectionChange.Broadcast(new Zalvazo.CustomArgs.ControlSelectionChangeArgs(ctl.Index));

							break;

						}



					}

				}





				// pass it on to the other objects that are watching for this event...

				ProfileEvents.ControlValueChanged.Broadcast(modifiableArgs);

			}

			catch (ObjectDisposedException)

			{

				PR("SendControlValuechanged referenced a disposed object. Cannot pass on the message");

				return;

			}

			catch (ArgumentOutOfRangeException rangeexcp)

			{

				PR("Argument Exception: " + rangeexcp.Message);

			}

		}



		/// <summary>
		/// With no plugged-in seed, every reader is closed. With no readers, or when the first
		/// reader's balias differs from the seed's, the readers are closed and reopened; otherwise
		/// they are kept.
		/// </summary>
		private void ManageHidDevice(Zalvazo.CustomArgs.SeedChangedArgs args)

		{

			//

			//if the biasis is different from this one to the new one, close all and rule out all.

			Device device = seeds.PluggedInSeed;

			bool reopenDevice = false;



			if (device == null)

			{

				CloseHidAllDevices();

				return;

			}



			if (lDeviceReaders.Count == 0)

			{

				reopenDevice = true;

			}

			else

				if (Zalvazo.Hid.HidHandle.GetBalias(lDeviceReaders[0].LinkName) != Zalvazo.Hid.HidHandle.GetBalias(device.LinkName))

				{

					CloseHidAllDevices();

					reopenDevice = true;

				}



			if (reopenDevice)

			{

				foreach (Device lDevice in seeds.DeviceList.Devices)

				{

					try

					{

						// A HidException on one device is swallowed so the remaining devices are
						// still tried. OpenHidDevice filters out links that do not match.
						OpenHidDevice(lDevice.LinkName);

					}

					catch (HidException)

					{

					}

				}

			}

		}



		/// <summary>
		/// Opens a reader only for a link that shares the plugged-in seed's non-empty balias. The
		/// reader reports to SendControlValueChanged.
		/// </summary>
		private void OpenHidDevice(string LinkName)

		{

			// This function is not 100% consistent with a broadcaster -- it is conditional broadcasting

			// Other classes who hook the hid event must be mindful of this and deal with only receiving

			// events for relevant seeds



			Device device = seeds.PluggedInSeed;	// We can't talk to devices that are not the plugged-in seed

			if (device == null)	return;



			// We can't talk to devices that do not have a hal alias

			Guid balias = Zalvazo.Hid.HidHandle.GetBalias(device.LinkName);

			if (balias == System.Guid.Empty) return;



			if (balias == Zalvazo.Hid.HidHandle.GetBalias(LinkName))

			{

				//open the device and store in the list of handlers

				HidReadDevice device_reader = new HidReadDevice(LinkName, new EventHandler<HidControlEventArgs>(SendControlValueChanged));

				PR("Ailias: " + device_reader.Alias);

				PR("Bailias: " + device_reader.Balias);

				PR("Seed: " + Zalvazo.DeviceSeeds.Seeds.Instance.CurSeed.Guid);

				PR("Seed folder: " + SDFolders.Folders.LocalSeed);

				PR("Seed folder: " + SDFolders.Folders.CommonSeed);



				// Failing to enter control panel mode is only logged. The read thread still starts
				// and the reader is still added.
				if (!device_reader.StartCplMode())

				{

					PR("Failed to enter control panel mode");

				}

				device_reader.StartReadThread();



				lDeviceReaders.Add(device_reader);



				ProfileEvents.HidDeviceOpened.Broadcast(new HidDeviceOpenedArgs(device_reader));

			}

		}



		// This is the first handler so it sets up the buttons state prior to updating the 

		// display 

		// A little finicky - If the updates are not setup before the next control change 

		// received this can break.

		private void HidDeviceOpened_FirstHandler(HidDeviceOpenedArgs args)

		{

		 // Pushes the document's latch states to the newly opened reader.
		 SetDeviceReaderButtonsLatchedState(args.HidDevice);

		}



		/// <summary>
		/// Re-syncs every reader's latch states and refreshes the title so the dirty marker
		/// appears.
		/// </summary>
		private void ControlDataChange(ControlDataChangeArgs args)

		{

			SetDeviceReaderButtonsLatchedState(lDeviceReaders);
			SetTitle();

		}



		private void NewProfileData(NewProfileDataArgs args)

		{

			SetDeviceReaderButtonsLatchedState(lDeviceReaders);

		}



		/// <summary>
		/// If the current controller has no ControlList, the overloads do nothing.
		/// </summary>
		private void SetDeviceReaderButtonsLatchedState(HidReadDevice readDevice)

		{

			ControlList ctrlList = docProfile.CurrentController.FindChildRecursive(ControlList.StaticTag) as ControlList;

			if (ctrlList == null)

				return;



			SetDeviceReaderButtonsLatchedState(readDevice, ctrlList);

		}



		private void SetDeviceReaderButtonsLatchedState(List<HidReadDevice> hidReadDeviceList)

		{

			ControlList ctrlList = docProfile.CurrentController.FindChildRecursive(ControlList.StaticTag) as ControlList;

			if (ctrlList == null)

				return;



			foreach (HidReadDevice readDevice in hidReadDeviceList)

			{

				SetDeviceReaderButtonsLatchedState(readDevice, ctrlList);

			}

		}



		/// <summary>
		/// Every latchable ControlButton sends an explicit true or false, so the reader's latch
		/// state ends up mirroring the document.
		/// </summary>
		private void SetDeviceReaderButtonsLatchedState(HidReadDevice readDevice, ControlList controlList)

		{

			foreach (Base nodeChild in controlList)

			{

				ControlButton bton = nodeChild as ControlButton;

				// Check for a bton first as we really only care about those

				if (bton != null && bton.Latchable == true)

				{

					// the reader knows about all devices so the following 2 calls should

					// be clever enough to know what a specific call should do...

					if (bton.Latched == true)

					{

						readDevice.SetButtonLatchedState(bton.Hid, true);

					}

					// we aren't being specific here because the UI check box doesn't

					// have a neutral state so we have to assume we should change it

					else

					{

						readDevice.SetButtonLatchedState(bton.Hid, false);

					}

				}

			}

		}



		//********************************************************************

		// Close all Hid devices

		//********************************************************************

		//

		private void CloseHidAllDevices()

		{

			// A reader whose Close throws is still announced, and the remaining readers are closed.
			foreach (HidReadDevice device in lDeviceReaders)

			{

				try

				{

					device.Close();

				}

				catch (InvalidOperationException)

				{

					// The device that we exited control panel mode could be closing, which will cause an exception

					// We would always request exit control panel mode, but now never response as the device is closing

				}

				ProfileEvents.HidDeviceClosed.Broadcast(new HidDeviceClosedArgs(device.LinkName));

			}

			// Cleared only after every reader has been closed and announced.
			lDeviceReaders.Clear();

		}



		/// <summary>
		/// Handles only the first match. The break is required because Remove changes the list
		/// inside the foreach, and continuing the loop would throw InvalidOperationException.
		/// </summary>
		private void CloseHidDevice(string LinkName)

		{

			foreach (HidReadDevice device in lDeviceReaders)

			{

				if (device.LinkName == LinkName)

				{

					device.Close();

					ProfileEvents.HidDeviceClosed.Broadcast(new HidDeviceClosedArgs(device.LinkName));

					lDeviceReaders.Remove(device);

					break;

				}

			}

		}



		/// <summary>
		/// Takes every reader out of control panel mode, announces the lost focus, and blocks
		/// SendControlValueChanged.
		/// </summary>
		private void MainForm_Deactivate(object sender, System.EventArgs e)

		{

			PR("Deactivate");

			foreach (HidReadDevice device in lDeviceReaders)

			{

				if (!device.StopCplMode())

				{

					PR("Failed to leave control panel mode");

				}

			}

			ProfileEvents.EditorLostFocus.Broadcast(new System.EventArgs());

			allowInput = false;

		}



		/// <summary>
		/// iLastSelected starts at 0. allowInput stays false until the first activation.
		/// </summary>
		uint iLastSelected;

		bool allowInput;

		/// <summary>
		/// Reverses Deactivate: input is allowed again and the readers re-enter control panel mode.
		/// </summary>
		private void MainForm_Activated(object sender, System.EventArgs e)

		{

			allowInput = true;

			foreach (HidReadDevice device in lDeviceReaders)

			{

				if (!device.StartCplMode())

				{

					PR("Failed to enter control panel mode");

				}

			}

			PR("Activated");

		}



		//

		// Event Callbacks

		//

		void Event_ChangeToolStripVisible(Zalvazo.CustomArgs.ToolStripVisibleArgs args)

		{

			if (m_toolStrip.Visible != args.Visible)

			{

				m_toolStrip.Visible = args.Visible;

			}

		}



		/// <summary>
		/// Command events reuse the toolbar handlers, passing this form as the sender.
		/// </summary>
		void Event_ActivateProfile(Zalvazo.CustomArgs.NoArgs args)

		{

			OnPr0file(this, new EventArgs());

		}



		void Event_NewProfile(Zalvazo.CustomArgs.NoArgs args)

		{

			OnFileNew(this, new EventArgs());

		}



		void Event_OpenProfile(Zalvazo.CustomArgs.NoArgs args)

		{

			OnFileOpen(this, new EventArgs());

		}



		void Event_SaveasProfile(Zalvazo.CustomArgs.NoArgs args)

		{

			OnFileSaveAs(this, new EventArgs());

		}



		void Event_SaveProfile(Zalvazo.CustomArgs.NoArgs args)

		{

			OnFileSave(this, new EventArgs());

		}



		void Event_TestProfile(Zalvazo.CustomArgs.NoArgs args)

		{

			OnTestProfile(this, new EventArgs());

		}



		void Event_ProfileButtonActivatedChanged(Zalvazo.CustomArgs.ProfileButtonActivatedChanged args)

		{

			EnableProfile = args.Activated;

			EnableTest = args.Activated;

		}



		/// <summary>
		/// Looks for the manual two levels above the assembly file. Example: an assembly at
		/// X\bin\ProfileEditor.exe gives X\Manuals\ plus the localized manual name. It falls back
		/// to the English file, then shows a not-found message.
		/// </summary>
		private void ShowManual(object sender, EventArgs e)

		{

			// The profile editor executable path

			string manualsPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);



			// The path to the application directory NOT the build directory...

			manualsPath = Path.GetDirectoryName(manualsPath);

			manualsPath += "\\Manuals\\";



			string manualPath = manualsPath + Pr0fileEditorForms.Localize.Manual;

			if (File.Exists(manualPath))

			{

				DisplayManual(manualPath);

				return;

			}

			PR("File dosen't exist - " + manualPath);



			// Fall back to the English manual

			manualPath = manualsPath + "SST_MANUAL_EN.html";

			if (File.Exists(manualPath))

			{

				DisplayManual(manualPath);

				return;

			}



			RtlAwareMessageBox.MessageBoxOK(Pr0fileEditorForms.Localize.ManualNotFound, Pr0fileEditorForms.Localize.Manual);

			PR("File dosen't exist - " + manualPath);

		}

		//********************************************************************

		// WndProc 	- Refreshes the colours on a settings change and passes

		//	hardware notifications on to the device list.

		//

		//	This is protected by a link demand permission set.

		//

		//********************************************************************

		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]

		protected override void WndProc(ref System.Windows.Forms.Message m)

		{

			// The listed messages are left as they are. Every message, handled or not, still
			// reaches base.WndProc at the end.
			switch (m.Msg)

			{

        case WM_ACTIVATE:

          break;

        case WM_SETTEXT:

          break;

				case WM_ACTIVATEAPP:

				case WM_NCACTIVATE:

				case WM_NCPAINT:

				case WM_NCHITTEST:

					break;

        case WM_SETTINGCHANGE:

					// Colours are refreshed and all child controls repainted when system settings
					// change.
					TorvavoPaint.UIColors.instance.UpdateColors();

					this.Invalidate(true);

					break;



				case WM_DEVICECHANGE:

					// Checking for null here, because WM_DEVICECHANGE can be received

					// before the form has completed its fun

					if (seeds != null)

						seeds.DeviceList.WndProcHook(m.Msg, m.WParam.ToInt32(), m.LParam);



					break;



			}



			base.WndProc(ref m);

		}





		//********************************************************************

		// Debug Writer

		//********************************************************************

		void PR(string msg)

		{

			// Every line carries a "MainForm: " prefix.
			zalvazoDebug.WriteLine("MainForm: " + msg);

		}

		//******************************************************************



		void ApplyLocalizationStrings()

		{

			// Each text is replaced only when its localized string is non-null; otherwise the
			// resource text stays. ToolStrip_Help and ToolStrip_Save each feed two items.
			m_toolStripMenuItemAbout.Text = Pr0fileEditorForms.Localize.ToolStrip_About != null ? Pr0fileEditorForms.Localize.ToolStrip_About : m_toolStripMenuItemAbout.Text;

			displayTipsAtStartToolStripMenuItem.Text = Pr0fileEditorForms.Localize.ToolStrip_ShowTips != null ? Pr0fileEditorForms.Localize.ToolStrip_ShowTips : displayTipsAtStartToolStripMenuItem.Text;

			m_toolStripButtonHelp.Text = Pr0fileEditorForms.Localize.ToolStrip_Help != null ? Pr0fileEditorForms.Localize.ToolStrip_Help : m_toolStripButtonHelp.Text;

			m_toolStripButtonNew.Text = Pr0fileEditorForms.Localize.ToolStrip_New != null ? Pr0fileEditorForms.Localize.ToolStrip_New : m_toolStripButtonNew.Text;

			m_toolStripButtonOpen.Text = Pr0fileEditorForms.Localize.ToolStrip_Open != null ? Pr0fileEditorForms.Localize.ToolStrip_Open : m_toolStripButtonOpen.Text;

			m_toolStripButtonPr0file.Text = Pr0fileEditorForms.Localize.Pr0file != null ? Pr0fileEditorForms.Localize.Pr0file : m_toolStripButtonPr0file.Text;

			m_toolStripButtonPrint.Text = Pr0fileEditorForms.Localize.ToolStrip_Print != null ? Pr0fileEditorForms.Localize.ToolStrip_Print : m_toolStripButtonPrint.Text;

			m_toolStripButtonSave.Text = Pr0fileEditorForms.Localize.ToolStrip_Save != null ? Pr0fileEditorForms.Localize.ToolStrip_Save : m_toolStripButtonSave.Text;

			m_toolStripMenuItemHelp.Text = Pr0fileEditorForms.Localize.ToolStrip_Help != null ? Pr0fileEditorForms.Localize.ToolStrip_Help : m_toolStripMenuItemHelp.Text;

			m_toolStripMenuItemSave.Text = Pr0fileEditorForms.Localize.ToolStrip_Save != null ? Pr0fileEditorForms.Localize.ToolStrip_Save : m_toolStripMenuItemSave.Text;

			m_toolStripMenuItemSaveAs.Text = Pr0fileEditorForms.Localize.ToolStrip_SaveAs != null ? Pr0fileEditorForms.Localize.ToolStrip_SaveAs : m_toolStripMenuItemSaveAs.Text;

			toolStripTestButton.Text = Pr0fileEditorForms.Localize.ToolStrip_TestProfile != null ? Pr0fileEditorForms.Localize.ToolStrip_TestProfile : toolStripTestButton.Text;

			Views.Text = Pr0fileEditorForms.Localize.ToolStrip_Views != null ? Pr0fileEditorForms.Localize.ToolStrip_Views : Views.Text;

		}



  private ToolStripMenuItem displayTipsAtStartToolStripMenuItem;

  /// <summary>
  /// This drop-down repeats Print, Open and New, wired in InitializeComponent to the same handlers
  /// as the buttons.
  /// </summary>
  private ToolStripDropDownButton toolStripDropDownButton1;

  private ToolStripMenuItem printToolStripMenuItem;

  private ToolStripMenuItem openToolStripMenuItem;

  private ToolStripMenuItem newToolStripMenuItem;

	}

}
