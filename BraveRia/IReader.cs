using System.IO;

namespace BraveRia
{
    /// <summary>
    /// Parses a document from the input and hands its elements to the handler. ErrorString holds
    /// the first error of the last Read, or null when it succeeded.
    /// </summary>
    public interface IReader
    {
        bool Read(StreamReader input, IElementHandler handler);
        string ErrorString { get; }
    }
}
