/*
 * Holds the fixed English user interface texts as static read-only properties that the forms read
 * when they build their controls. Each getter returns the same literal every time, whatever the
 * thread's UI culture is.
 */
namespace Pr0fileEditorForms
{
    /// <summary>
    /// The user interface texts (English).
    /// </summary>
    public static class Localize
    {
        public static string Activate => "Activate";
        public static string AllFiles => "All Files";
        public static string AlwaysCopyDefaultCommand => "Always copy default commands without asking";
        public static string Bands => "Bands";
        public static string BmpView => "Product View";
        /// <summary>
        /// The dialogs in this namespace use this for their Cancel button text.
        /// </summary>
        public static string Cancel => "Cancel";
        public static string Copy => "Copy";
        public static string DefaultCommand => "Default Command";
        /// <summary>
        /// This is a format template: {0} takes the command's name, so a command called "Jump"
        /// gives "\"Jump\" is a default command of this device...".
        /// </summary>
        public static string DefaultCommandText => "\"{0}\" is a default command of this device. A copy of it will be added to the profile's commands.";
        public static string DirectionalAxis => "Directional Axis";
        /// <summary>
        /// This is a format template whose single {0} is filled by string.Format with the name of
        /// the profile that has unsaved changes.
        /// </summary>
        public static string DoUWant2SaveChanges2 => "Do you want to save the changes to {0}?";
        public static string EditBands => "Edit Bands";
        public static string Fallback => "Fallback";
        public static string FileOpenFailed => "The profile could not be opened.";
        public static string FileSaveFailed => "The profile could not be saved.";
        public static string GridPlusView => "Grid View";
        public static string GridView => "Grid View";
        public static string LoadedProfile => "Loaded Profile";
        /// <summary>
        /// This is a file name, not text for display, so translating it would change which file is
        /// looked for.
        /// </summary>
        public static string Manual => "SST_MANUAL_EN.html";
        public static string ManualNotFound => "The manual could not be found.";
        public static string MouseX => "Mouse X";
        public static string MouseY => "Mouse Y";
        public static string NoSeeds => "No Devices";
        /// <summary>
        /// NoSeeds is the short caption, and this is the longer message used when no device types
        /// are found.
        /// </summary>
        public static string NoSeeds_Error => "No device types are installed, so the Profile Editor cannot start.";
        public static string Pr0file => "Profile";
        public static string PrintDocumentName => "Profile";
        public static string PrintMouseString => "Mouse";
        public static string PrintMouseXString => "Mouse X";
        public static string PrintMouseYString => "Mouse Y";
        /// <summary>
        /// {0} takes the page number, so string.Format(PrintPageNumberString, 3) gives "Page 3".
        /// </summary>
        public static string PrintPageNumberString => "Page {0}";
        public static string Profile => "Profile";
        public static string ProfileEditor => "Profile Editor";
        public static string Profiles => "Profiles";
        public static string RotationalView => "Rotational View";
        public static string SaveAs => "Save As";
        public static string Sensitivity => "Sensitivity";
        /// <summary>
        /// This is the name shown for a shift state that has no name of its own.
        /// </summary>
        public static string ShiftstateUnnamed => "Unnamed";
        public static string Test => "Test";
        public static string ToolStrip_About => "About";
        public static string ToolStrip_Help => "Help";
        public static string ToolStrip_New => "New";
        public static string ToolStrip_Open => "Open";
        public static string ToolStrip_Print => "Print";
        public static string ToolStrip_Save => "Save";
        public static string ToolStrip_SaveAs => "Save As";
        public static string ToolStrip_ShowTips => "Display tips at start";
        public static string ToolStrip_TestProfile => "Test Profile";
        public static string ToolStrip_Views => "Views";
        public static string Unprogrammed => "Unprogrammed";
        public static string Untitled => "Untitled";
    }
}
