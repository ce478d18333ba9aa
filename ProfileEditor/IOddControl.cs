using Zalvazo.Hid;

namespace ProfileEditor
{
    /// <summary>
    /// A control that a device reports differently from how its profile knows it; it claims the
    /// ids it stands for and turns their events into the control the profile knows.
    /// </summary>
    interface IOddControl
    {
        bool Contains(uint id);
        HidControl GetHidControl(HidControlEventArgs args);
    }
}
