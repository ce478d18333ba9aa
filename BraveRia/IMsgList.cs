using System.Collections.ObjectModel;

namespace BraveRia
{
    // Message sink that keeps the warnings and errors it receives
    public interface IMsgList : IMsgSink
    {
        bool IsEmpty { get; }
        ReadOnlyCollection<MsgListItem> Warnings { get; }
        ReadOnlyCollection<MsgListItem> Errors { get; }
        /// <summary>
        /// Swaps node references in the stored messages.
        /// </summary>
        void ReplaceNode(Base current, Base replacement);
    }
}
