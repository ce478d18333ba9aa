/*
 * Acts as a central set of notification channels for the profile editor by implementing
 * IProfileEvents. Each of its 29 events is backed by a private Notifier<T> field and exposed
 * through a get-only property typed as INotify<T>, so consumers work with the interface rather
 * than the concrete notifier. For 14 of those events, a companion method named ...FirstHandler
 * stores a handler in that notifier's OptionalFirstHandler property. The class keeps no other
 * state and contains no code that raises any event.
 */
using System;
using Zalvazo.Interfaces;
using Zalvazo.CustomArgs;
using Zalvazo.Hid;
using SaiDevice;

namespace ProfileEditor
{
    // This is the implementation of the event interface
    public class Events : Zalvazo.Interfaces.IProfileEvents
    {
        /// <summary>
        /// Returns the same notifier instance on every call, because the backing field is assigned
        /// only by its initializer.
        /// </summary>
        public INotify<NewProfileDataArgs> NewProfileData
        {
            get { return nNewProfileData; }
        }
        /// <summary>
        /// The field is initialized inline, so it exists before any constructor code runs and the
        /// property above never returns null. NewProfileData has no first-handler setter.
        /// </summary>
        Notifier<NewProfileDataArgs> nNewProfileData = new Notifier<NewProfileDataArgs>();

        public INotify<ShiftStateAddedArgs> ShiftStateAdded
        {
            get { return nShiftStateAdded; }
        }
        Notifier<ShiftStateAddedArgs> nShiftStateAdded = new Notifier<ShiftStateAddedArgs>();

        /// <summary>
        /// Assigns the handler to OptionalFirstHandler on the ShiftStateAdded notifier. A second
        /// call assigns again with the newer handler.
        /// </summary>
        public void ShiftStateAddedFirstHandler(Handler<ShiftStateAddedArgs> handler)
        {
            nShiftStateAdded.OptionalFirstHandler = handler;
        }

        public INotify<ShiftStateDeletedArgs> ShiftStateDeleted
        {
            get { return nShiftStateDeleted; }
        }
        Notifier<ShiftStateDeletedArgs> nShiftStateDeleted = new Notifier<ShiftStateDeletedArgs>();

        public void ShiftStateDeletedFirstHandler(Handler<ShiftStateDeletedArgs> handler)
        {
            nShiftStateDeleted.OptionalFirstHandler = handler;
        }

        /// <summary>
        /// ShiftStateDataChange and ShiftStateSelectionChange have no first-handler setter, so
        /// callers reach them only through the INotify&lt;T&gt; that these properties return.
        /// </summary>
        public INotify<ShiftStateDataChangeArgs> ShiftStateDataChange
        {
            get { return nShiftStateDataChange; }
        }
        Notifier<ShiftStateDataChangeArgs> nShiftStateDataChange = new Notifier<ShiftStateDataChangeArgs>();

        public INotify<ShiftStateSelectionChangeArgs> ShiftStateSelectionChange
        {
            get { return nShiftStateSelectionChange; }
        }
        Notifier<ShiftStateSelectionChangeArgs> nShiftStateSelectionChange = new Notifier<ShiftStateSelectionChangeArgs>();

        public INotify<ControlDataChangeArgs> ControlDataChange
        {
            get { return nControlDataChange; }
        }
        Notifier<ControlDataChangeArgs> nControlDataChange = new Notifier<ControlDataChangeArgs>();

        /// <summary>
        /// Follows the same pattern as the shift-state setters. The handler goes to the
        /// control-data notifier only, not to ControlSelectionChange or ControlValueChanged, which
        /// have no setter of their own.
        /// </summary>
        public void ControlDataChangeFirstHandler(Handler<ControlDataChangeArgs> handler)
        {
            nControlDataChange.OptionalFirstHandler = handler;
        }

        public INotify<ControlSelectionChangeArgs> ControlSelectionChange
        {
            get { return nControlSelectionChange; }
        }
        Notifier<ControlSelectionChangeArgs> nControlSelectionChange = new Notifier<ControlSelectionChangeArgs>();

        public INotify<HidControlEventArgs> ControlValueChanged
        {
            get { return nControlValueChanged; }
        }
        /// <summary>
        /// Carries HidControlEventArgs, the same argument type from which OddControls reads Id and
        /// Value when it maps extra controls.
        /// </summary>
        Notifier<HidControlEventArgs> nControlValueChanged = new Notifier<HidControlEventArgs>();

        public INotify<NoArgs> LanguageChanged
        {
            get { return nLanguageChanged; }
        }
        /// <summary>
        /// Uses NoArgs, like the command notifications further down, so raising it passes no
        /// payload.
        /// </summary>
        Notifier<NoArgs> nLanguageChanged = new Notifier<NoArgs>();

        public INotify<HidDeviceOpenedArgs> HidDeviceOpened
        {
            get { return nHidDeviceOpened; }
        }
        Notifier<HidDeviceOpenedArgs> nHidDeviceOpened = new Notifier<HidDeviceOpenedArgs>();

        /// <summary>
        /// Among the device events, only HidDeviceOpened has a first-handler setter.
        /// HidDeviceClosed, HidDevicePluggedIn and HidDeviceRemoved do not.
        /// </summary>
        public void HidDeviceOpenedFirstHandler(Handler<HidDeviceOpenedArgs> handler)
        {
            nHidDeviceOpened.OptionalFirstHandler = handler;
        }

        public INotify<HidDeviceClosedArgs> HidDeviceClosed
        {
            get { return nHidDeviceClosed; }
        }
        Notifier<HidDeviceClosedArgs> nHidDeviceClosed = new Notifier<HidDeviceClosedArgs>();

        public INotify<SaiDevice.DeviceChangeEventArgs> HidDevicePluggedIn
        {
            get { return nHidDevicePluggedIn; }
        }
        /// <summary>
        /// HidDevicePluggedIn and HidDeviceRemoved share the argument type
        /// SaiDevice.DeviceChangeEventArgs, but they are backed by two separate Notifier instances.
        /// </summary>
        Notifier<SaiDevice.DeviceChangeEventArgs> nHidDevicePluggedIn = new Notifier<SaiDevice.DeviceChangeEventArgs>();

        public INotify<SaiDevice.DeviceChangeEventArgs> HidDeviceRemoved
        {
            get { return nHidDeviceRemoved; }
        }
        Notifier<SaiDevice.DeviceChangeEventArgs> nHidDeviceRemoved = new Notifier<SaiDevice.DeviceChangeEventArgs>();

        public INotify<SeedChangedArgs> SeedChanged
        {
            get { return nSeedChanged; }
        }
        Notifier<SeedChangedArgs> nSeedChanged = new Notifier<SeedChangedArgs>();

        public void SeedChangedFirstHandler(Handler<SeedChangedArgs> handler)
        {
            nSeedChanged.OptionalFirstHandler = handler;
        }

        public INotify<System.EventArgs> EditorGotFocus
        {
            get { return nEditorGotFocus; }
        }
        /// <summary>
        /// EditorGotFocus and EditorLostFocus both use plain System.EventArgs, with one notifier
        /// each.
        /// </summary>
        Notifier<System.EventArgs> nEditorGotFocus = new Notifier<System.EventArgs>();

        public INotify<System.EventArgs> EditorLostFocus
        {
            get { return nEditorLostFocus; }
        }
        Notifier<System.EventArgs> nEditorLostFocus = new Notifier<System.EventArgs>();

        public INotify<ToolStripVisibleArgs> ToolStripVisible
        {
            get { return nToolStripVisible; }
        }
        Notifier<ToolStripVisibleArgs> nToolStripVisible = new Notifier<ToolStripVisibleArgs>();

        public INotify<NoArgs> Command_SaveProfile
        {
            get { return nCommand_SaveProfile; }
        }
        /// <summary>
        /// Each Command_ notifier carries NoArgs. All seven command events from save through print
        /// pair their notifier with a first-handler setter.
        /// </summary>
        Notifier<NoArgs> nCommand_SaveProfile = new Notifier<NoArgs>();

        public void Command_SaveProfileFirstHandler(Handler<NoArgs> handler)
        {
            nCommand_SaveProfile.OptionalFirstHandler = handler;
        }

        public INotify<NoArgs> Command_SaveasProfile
        {
            get { return nCommand_SaveasProfile; }
        }
        Notifier<NoArgs> nCommand_SaveasProfile = new Notifier<NoArgs>();

        public void Command_SaveasProfileFirstHandler(Handler<NoArgs> handler)
        {
            nCommand_SaveasProfile.OptionalFirstHandler = handler;
        }

        public INotify<NoArgs> Command_OpenProfile
        {
            get { return nCommand_OpenProfile; }
        }
        Notifier<NoArgs> nCommand_OpenProfile = new Notifier<NoArgs>();

        public void Command_OpenProfileFirstHandler(Handler<NoArgs> handler)
        {
            nCommand_OpenProfile.OptionalFirstHandler = handler;
        }

        public INotify<NoArgs> Command_TestProfile
        {
            get { return nCommand_TestProfile; }
        }
        Notifier<NoArgs> nCommand_TestProfile = new Notifier<NoArgs>();

        public void Command_TestProfileFirstHandler(Handler<NoArgs> handler)
        {
            nCommand_TestProfile.OptionalFirstHandler = handler;
        }

        public INotify<NoArgs> Command_NewProfile
        {
            get { return nCommand_NewProfile; }
        }
        Notifier<NoArgs> nCommand_NewProfile = new Notifier<NoArgs>();

        public void Command_NewProfileFirstHandler(Handler<NoArgs> handler)
        {
            nCommand_NewProfile.OptionalFirstHandler = handler;
        }

        public INotify<NoArgs> Command_ActivateProfile
        {
            get { return nCommand_ActivateProfile; }
        }
        Notifier<NoArgs> nCommand_ActivateProfile = new Notifier<NoArgs>();

        public void Command_ActivateProfileFirstHandler(Handler<NoArgs> handler)
        {
            nCommand_ActivateProfile.OptionalFirstHandler = handler;
        }

        public INotify<NoArgs> Command_PrintProfile
        {
            get { return nCommand_PrintProfile; }
        }
        Notifier<NoArgs> nCommand_PrintProfile = new Notifier<NoArgs>();

        public void Command_PrintProfileFirstHandler(Handler<NoArgs> handler)
        {
            nCommand_PrintProfile.OptionalFirstHandler = handler;
        }
        
        /// <summary>
        /// The argument type has the same name as the property. Inside the generic argument, C#
        /// reads that name as the type. This event has no first-handler setter.
        /// </summary>
        public INotify<ProfileButtonActivatedChanged> ProfileButtonActivatedChanged
        {
            get
            {
                return nProfileButtonActivatedChanged;
            }
        }
        Notifier<ProfileButtonActivatedChanged> nProfileButtonActivatedChanged = new Notifier<ProfileButtonActivatedChanged>();

        #region Views

        public INotify<NoArgs> Command_ViewPressed
        {
            get { return nCommand_ViewPressed; }
        }
        Notifier<NoArgs> nCommand_ViewPressed = new Notifier<NoArgs>();

        /// <summary>
        /// Command_ViewPressed is the only event in the Views region with a first-handler setter.
        /// ViewButtonActivatedChanged below has none.
        /// </summary>
        public void Command_ViewPressedFirstHandler(Handler<NoArgs> handler)
        {
            nCommand_ViewPressed.OptionalFirstHandler = handler;
        }


        public INotify<ViewButtonActivatedChanged> ViewButtonActivatedChanged
        {
            get
            {
                return nViewButtonActivatedChanged;
            }
        }
        Notifier<ViewButtonActivatedChanged> nViewButtonActivatedChanged = new Notifier<ViewButtonActivatedChanged>();
        #endregion

        public INotify<BrandingChanged> BrandingChanged
        {
            get
            {
                return nBrandingChanged;
            }
        }
        Notifier<BrandingChanged> nBrandingChanged = new Notifier<BrandingChanged>();

        public INotify<SetViewByIdArgs> SetViewById
        {
            get
            {
                return nSetViewById;
            }
        }
        Notifier<SetViewByIdArgs> nSetViewById = new Notifier<SetViewByIdArgs>();

        /// <summary>
        /// Completes the fourteenth first-handler setter. BrandingChanged, just above, has none.
        /// </summary>
        public void SetViewByIdFirstHandler(Handler<SetViewByIdArgs> handler)
        {
            nSetViewById.OptionalFirstHandler = handler;
        }
    }
}
