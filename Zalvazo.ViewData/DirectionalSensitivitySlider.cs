/*
 * Hands the base slider two delegates over one directional node: one reads its Sensitivity, the
 * other assigns a new uint value to it.
 */
using System.Drawing;
using System.Windows.Forms;
using BraveRia.Schema.SD;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// Sensitivity slider of a directional axis.
    /// </summary>
    public class DirectionalSensitivitySlider : SensitivitySlider
    {
        /// <summary>
        /// The node is captured by both delegates, so the slider works on that node alone.
        /// </summary>
        public DirectionalSensitivitySlider(Control parent, Rectangle rectangle, int min, int max, Directional node, Brush background)
            : base(parent, rectangle, min, max, background,
                delegate { return node.Sensitivity; },
                delegate (uint value) { node.Sensitivity = value; })
        {
        }
    }
}
