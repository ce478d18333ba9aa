using System;

namespace Zalvazo.Exceptions
{
    /// <summary>
    /// A view could not be built from its skin.
    /// </summary>
    public class ViewFailedException : Exception
    {
        public ViewFailedException(string message) : base(message) { }
    }

    /// <summary>
    /// A view's skin file is not among the plug-in's resources.
    /// </summary>
    public class ViewConfigFileNotFoundException : Exception
    {
        public ViewConfigFileNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// A part of a skin (an image, a value) is missing or wrong.
    /// </summary>
    public class GeneralException : Exception
    {
        public GeneralException(string message) : base(message) { }
    }
}
