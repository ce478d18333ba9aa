/*
 * Gathers the editor's notification channels behind one interface, each exposed as a get-only
 * property typed by the arguments its subscribers receive. Only getters are declared, so
 * implementers decide how the channel objects are created and held, and consumers just read them.
 */
using System;
using Zalvazo.CustomArgs;
using Zalvazo.Hid;

namespace Zalvazo.Interfaces
{
    /// <summary>
    /// The events the editor and its views exchange.
    /// </summary>
    [CLSCompliant(false)]
    public interface IProfileEvents
    {
        INotify<NewProfileDataArgs> NewProfileData { get; }
        INotify<ShiftStateAddedArgs> ShiftStateAdded { get; }
        INotify<ShiftStateDeletedArgs> ShiftStateDeleted { get; }
        INotify<ShiftStateDataChangeArgs> ShiftStateDataChange { get; }
        INotify<ShiftStateSelectionChangeArgs> ShiftStateSelectionChange { get; }
        INotify<ControlDataChangeArgs> ControlDataChange { get; }
        INotify<ControlSelectionChangeArgs> ControlSelectionChange { get; }
        /// <summary>
        /// Carries HidControlEventArgs, the same argument type the odd-control lookup takes to
        /// rebuild hat and aliased axis readings from raw IDs.
        /// </summary>
        INotify<HidControlEventArgs> ControlValueChanged { get; }
        INotify<NoArgs> LanguageChanged { get; }
        INotify<HidDeviceOpenedArgs> HidDeviceOpened { get; }
        INotify<HidDeviceClosedArgs> HidDeviceClosed { get; }
        /// <summary>
        /// Plug-in and removal share one argument type, so handlers tell them apart only by which
        /// channel fired.
        /// </summary>
        INotify<SaiDevice.DeviceChangeEventArgs> HidDevicePluggedIn { get; }
        INotify<SaiDevice.DeviceChangeEventArgs> HidDeviceRemoved { get; }
        INotify<SeedChangedArgs> SeedChanged { get; }
        INotify<EventArgs> EditorGotFocus { get; }
        INotify<EventArgs> EditorLostFocus { get; }
        INotify<ToolStripVisibleArgs> ToolStripVisible { get; }
        /// <summary>
        /// The command channels carry NoArgs, so a request holds no data and handlers must get what
        /// they need elsewhere.
        /// </summary>
        INotify<NoArgs> Command_SaveProfile { get; }
        INotify<NoArgs> Command_SaveasProfile { get; }
        INotify<NoArgs> Command_OpenProfile { get; }
        INotify<NoArgs> Command_TestProfile { get; }
        INotify<NoArgs> Command_NewProfile { get; }
        INotify<NoArgs> Command_ActivateProfile { get; }
        INotify<NoArgs> Command_PrintProfile { get; }
        INotify<NoArgs> Command_ViewPressed { get; }
        INotify<ProfileButtonActivatedChanged> ProfileButtonActivatedChanged { get; }
        INotify<ViewButtonActivatedChanged> ViewButtonActivatedChanged { get; }
        INotify<BrandingChanged> BrandingChanged { get; }
        INotify<SetViewByIdArgs> SetViewById { get; }
    }
}
