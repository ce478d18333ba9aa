using System.Collections.Generic;

namespace BraveRia
{
    /// <summary>
    /// Receives the elements a reader finds, in document order: StartElement when an element
    /// opens (after its attributes are read), EndElement when it closes.
    /// </summary>
    public interface IElementHandler
    {
        void Starting();
        bool StartElement(string tag, Dictionary<string, string> attributes);
        bool EndElement();
        void Finished();
    }
}
