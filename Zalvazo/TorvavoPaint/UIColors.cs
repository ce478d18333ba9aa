/*
 * Keeps the editor's colours and brushes in static fields, filled by UpdateColors from the current
 * system colours and read through the static getters. Creating the single instance runs
 * UpdateColors, so the values are already there at the first read.
 */
using System.Drawing;

namespace TorvavoPaint
{
    /// <summary>
    /// The editor's colours, derived from the system colours. UpdateColors derives them again
    /// after the user changes the system colours.
    /// </summary>
    public class UIColors
    {
        public static UIColors instance = new UIColors();

        /// <summary>
        /// These fields have no initializers, so the constructor's values are not overwritten by
        /// initializers that run after instance.
        /// </summary>
        private static Color s_toolStripLight, s_toolStripDark, s_cellFrame, s_cellHeaderColor;
        private static Brush s_cellHeader, s_cellBackground, s_windowBlendBrush, s_windowBlendBrushLess;

        private UIColors()
        {
            UpdateColors();
        }

        public void UpdateColors()
        {
            // Halfway between Control and Window. For example, 240 and 255 give 240 + 15 × 0.5 =
            // 247.5, which truncates to 247.
            s_toolStripLight = Blend(SystemColors.Control, SystemColors.Window, 0.5f);
            s_toolStripDark = SystemColors.Control;
            s_cellFrame = SystemColors.ControlDark;
            // A quarter of the way toward ControlDark. For example, 240 and 160 give 240 − 80 ×
            // 0.25 = 220.
            s_cellHeaderColor = Blend(SystemColors.Control, SystemColors.ControlDark, 0.25f);
            // New brushes are created on every call, so a caller that kept an old brush keeps the
            // old colour.
            s_cellHeader = new SolidBrush(s_cellHeaderColor);
            s_cellBackground = new SolidBrush(SystemColors.Window);
            // These are Window-coloured brushes at alpha 160 and alpha 80 out of 255, so whatever
            // is drawn beneath shows through, and more of it shows through with the second brush.
            s_windowBlendBrush = new SolidBrush(Color.FromArgb(160, SystemColors.Window));
            s_windowBlendBrushLess = new SolidBrush(Color.FromArgb(80, SystemColors.Window));
        }

        /// <summary>
        /// amount 0 gives from, 1 gives to.
        /// </summary>
        private static Color Blend(Color from, Color to, float amount)
        {
            // An amount between 0 and 1 keeps each channel within 0–255. The int cast truncates,
            // and alpha is always 255.
            return Color.FromArgb(
                (int)(from.R + (to.R - from.R) * amount),
                (int)(from.G + (to.G - from.G) * amount),
                (int)(from.B + (to.B - from.B) * amount));
        }

        public static Color ToolStripLight { get { return s_toolStripLight; } }
        public static Color ToolStripDark { get { return s_toolStripDark; } }
        public static Color CellFrame { get { return s_cellFrame; } }
        public static Color CellHeaderColor { get { return s_cellHeaderColor; } }
        public static Brush CellHeader { get { return s_cellHeader; } }
        public static Brush CellBackground { get { return s_cellBackground; } }
        public static Brush WindowBlendBrush { get { return s_windowBlendBrush; } }
        public static Brush WindowBlendBrushLess { get { return s_windowBlendBrushLess; } }
    }
}
