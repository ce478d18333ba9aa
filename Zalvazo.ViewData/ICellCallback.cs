/*
 * Names the requests a cell can raise, and pairs one request with the cell raising it in an
 * argument object.
 */
using BraveRia.Schema.SD;
using BraveRia;

namespace Zalvazo.ViewData
{
    public enum CallbackMessage
    { 
        AddShift,
        EditKeyPress,
        EditMacro,
        EditCommand,
        EditShiftTrigger,
        EditBand,
        EditDirection,
        EditBandCollection,
        ScrollToControl, HotTrack,
    }

    /// <summary>
    /// Both values are fixed at construction and exposed read-only.
    /// </summary>
    public class ICellCallbackArgs
    {
        private CallbackMessage iMessage;
        private ICell iCell;

        public ICellCallbackArgs(CallbackMessage message, ICell cell)
        {
            iMessage = message;
            iCell = cell;
        }

        public ICell Cell
        {
            get { return iCell; }
        }

        public CallbackMessage Message
        {
            get { return iMessage; }
        }
    }
}
