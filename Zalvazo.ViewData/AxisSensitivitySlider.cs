using System.Drawing;
using System.Windows.Forms;
using BraveRia.Schema.SD;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Sensitivity slider of a mouse axis (MouseX or MouseY node).
    /// </summary>
    public class AxisSensitivitySlider : SensitivitySlider
    {
        public AxisSensitivitySlider(Control parent, Rectangle rectangle, int min, int max, SensitivityNode node, Brush background)
            : base(parent, rectangle, min, max, background,
                delegate { return node.Sensitivity; },
                delegate (uint value) { node.Sensitivity = value; })
        {
        }
    }
}
