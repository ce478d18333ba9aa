/*
 * Carries the data of profile, device, view and shift events as small payload classes. Each class
 * that holds data takes its values once in the constructor, keeps them in readonly fields and
 * hands them out through get-only properties, so a payload cannot change after it is built. The
 * classes without fields carry nothing and serve only as type arguments. No constructor checks its
 * argument, so a null passed in comes back out unchanged.
 */
using System;
using BraveRia.Schema.SD;
using Zalvazo.DeviceSeeds;
using Zalvazo.Hid;

namespace Zalvazo.CustomArgs
{
    /// <summary>
    /// The arguments of the events in Zalvazo.Interfaces.IProfileEvents.
    /// </summary>
    public class NoArgs
    {
    }

    public class SeedChangedArgs
    {
        private readonly Seed m_seed;
        public SeedChangedArgs(Seed seed) { m_seed = seed; }
        public Seed Seed { get { return m_seed; } }
    }

    [CLSCompliant(false)]
    public class HidDeviceOpenedArgs
    {
        private readonly HidReadDevice m_device;
        public HidDeviceOpenedArgs(HidReadDevice device) { m_device = device; }
        public HidReadDevice HidDevice { get { return m_device; } }
    }

    /// <summary>
    /// Holds only the link name string, unlike HidDeviceOpenedArgs, so a closed device is
    /// identified by that name alone and not by a HidReadDevice object.
    /// </summary>
    public class HidDeviceClosedArgs
    {
        private readonly string m_linkName;
        public HidDeviceClosedArgs(string linkName) { m_linkName = linkName; }
        public string LinkName { get { return m_linkName; } }
    }

    public class ProfileButtonActivatedChanged
    {
        private readonly bool m_activated;
        public ProfileButtonActivatedChanged(bool activated) { m_activated = activated; }
        public bool Activated { get { return m_activated; } }
    }

    public class ViewButtonActivatedChanged
    {
        private readonly bool m_activated;
        public ViewButtonActivatedChanged(bool activated) { m_activated = activated; }
        public bool Activated { get { return m_activated; } }
    }

    /// <summary>
    /// The id is kept exactly as given; a null or empty string is not rejected here.
    /// </summary>
    public class SetViewByIdArgs
    {
        private readonly string m_id;
        public SetViewByIdArgs(string id) { m_id = id; }
        public string Id { get { return m_id; } }
    }

    public class ToolStripVisibleArgs
    {
        private readonly bool m_visible;
        public ToolStripVisibleArgs(bool visible) { m_visible = visible; }
        public bool Visible { get { return m_visible; } }
    }

    [CLSCompliant(false)]
    public class ShiftStateSelectionChangeArgs
    {
        private readonly Shift m_shift;
        public ShiftStateSelectionChangeArgs(Shift shift) { m_shift = shift; }
        public Shift ShiftState { get { return m_shift; } }
    }

    [CLSCompliant(false)]
    public class ShiftStateAddedArgs
    {
        private readonly Shift m_shift;
        public ShiftStateAddedArgs(Shift shift) { m_shift = shift; }
        public Shift ShiftState { get { return m_shift; } }
    }

    /// <summary>
    /// A deletion carries only the shift's Guid, whereas the selection and addition payloads above
    /// carry the Shift object itself.
    /// </summary>
    public class ShiftStateDeletedArgs
    {
        private readonly Guid m_shift;
        public ShiftStateDeletedArgs(Guid shift) { m_shift = shift; }
        public Guid ShiftState { get { return m_shift; } }
    }

    /// <summary>
    /// Data is whatever changed, usually the SD node; both ends know what it holds.
    /// </summary>
    public class ControlDataChangeArgs
    {
        private readonly object m_data;
        public ControlDataChangeArgs(object data) { m_data = data; }
        public object Data { get { return m_data; } }
    }

    /// <summary>
    /// No range is enforced on the index; any int, negative ones included, passes through to the
    /// handler.
    /// </summary>
    public class ControlSelectionChangeArgs
    {
        private readonly int m_index;
        public ControlSelectionChangeArgs(int index) { m_index = index; }
        public int Index { get { return m_index; } }
    }

    /// <summary>
    /// Pairs a profile with a controller in one payload; both are stored as given, and either may
    /// be null.
    /// </summary>
    [CLSCompliant(false)]
    public class NewProfileDataArgs
    {
        private readonly Profile m_profile;
        private readonly Controller m_controller;
        public NewProfileDataArgs(Profile profile, Controller controller) { m_profile = profile; m_controller = controller; }
        public Profile Profile { get { return m_profile; } }
        public Controller Controller { get { return m_controller; } }
    }

    /// <summary>
    /// Type argument of an event that nothing raises yet.
    /// </summary>
    public class ShiftStateDataChangeArgs
    {
    }

    /// <summary>
    /// Type argument of an event that nothing raises yet.
    /// </summary>
    public class BrandingChanged
    {
    }
}
