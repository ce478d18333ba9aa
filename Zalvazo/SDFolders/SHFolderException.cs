using System;
using System.Runtime.Serialization;

namespace SDFolders
{
    #region SHFolderException class

    #region Doc

    /// <summary>
    /// Exception thrown by Folders.
    /// </summary>

    #endregion Doc

    [Serializable()]
    public sealed class SHFolderException : Exception
    {
        #region constructor

        #region Doc

        /// <summary>
        /// Default constructor.
        /// </summary>

        #endregion Doc

        public SHFolderException()
            : base()
        {
        }

        #region Doc

        /// <summary>
        /// Constructor.
        /// </summary>
        ///
        /// <param name="msg">
        /// Message to print.
        /// </param>

        #endregion Doc

        public SHFolderException(string msg)
            : base(msg)
        {
        }

        #region Doc

        /// <summary>
        /// Constructor.
        /// </summary>
        ///
        /// <param name="msg">
        /// Message to print.
        /// </param>
        ///
        /// <param name="exception">
        /// Inner exception.
        /// </param>

        #endregion Doc

        public SHFolderException(string msg, Exception exception)
            : base(msg, exception)
        {
        }

        #region Doc

        /// <summary>
        /// Deserialization constructor.
        /// </summary>
        ///
        /// <param name="sInfo">
        /// Serialization data.
        /// </param>
        ///
        /// <param name="sContext">
        /// Streaming context.
        /// </param>

        #endregion Doc

        private SHFolderException(
            SerializationInfo sInfo,
            StreamingContext sContext)
            : base(sInfo, sContext)
        {
        }

        #endregion constructor
    }

    #endregion SHFolderException class
}
