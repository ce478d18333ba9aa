using System.Drawing;

namespace Zalvazo
{
    /// <summary>
    /// Base of device plug-ins that describe their skins: a name and pictures per skin id. The
    /// base knows no skin, so it gives an empty name and no pictures.
    /// </summary>
    public class ControllerBase
    {
        public virtual string GetName(string skinID)
        {
            return string.Empty;
        }

        public virtual Bitmap GetImage1(string skinID)
        {
            return null;
        }

        public virtual Bitmap GetImage2(string skinID)
        {
            return null;
        }
    }
}
