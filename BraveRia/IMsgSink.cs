namespace BraveRia
{
    // Receives warnings and errors about nodes
    public interface IMsgSink
    {
        /// <summary>
        /// Clears the collected messages.
        /// </summary>
        void Reset();
        void AppendWarning(Base node, string msg);
        void AppendError(Base node, string msg);
    }
}
