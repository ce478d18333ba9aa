using System.Windows.Forms;

namespace Zalvazo.ViewData
{
    /// <summary>
    /// The user's scrolling on the grid's scroll bars reaches OnScroll from here.
    /// </summary>
    public partial class ViewGrid : PInvoke.ScrollApi.IScrollTarget
    {
        void PInvoke.ScrollApi.IScrollTarget.Scroll(ScrollEventArgs se)
        {
            OnScroll(se);
        }
    }
}
