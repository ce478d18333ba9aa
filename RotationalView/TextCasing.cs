/*
 * Lists the text casing choices: unchanged, upper or lower.
 */
using System.Windows.Forms;

namespace RotationalView
{
    public enum TextCasing
    {
        NONE,
        UPPER,
        LOWER
    }

}
