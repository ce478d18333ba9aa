using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace SDFolders
{
    #region Folders class

    #region Doc

    /// <summary>
    /// Folders used in the Zalvazo Display Device Drivers applications.
    /// </summary>

    #endregion Doc

    public sealed class Folders
    {
        #region private constructor

        #region Doc

        /// <summary>
        /// Private constructor.
        /// </summary>

        #endregion Doc

        private Folders()
        {
        }

        #endregion private constructor

        #region public methods

        #region Doc

        /// <summary>
        /// Gets the path for a common application folder specified by a folder
        /// constant.
        /// </summary>
        ///
        /// <param name="folder">
        /// SD6 Folder.
        /// </param>
        ///
        /// <param name="suffix">
        /// Path suffix.
        /// </param>
        ///
        /// <returns>
        /// Selected folder.
        /// </returns>
        ///
        /// <exception cref="SDFolders.SHFolderException">
        /// Thrown when an error occurs.
        /// </exception>

        #endregion Doc

        public static String GetFolder(Int32 folder, String suffix)
        {
            string path = null;
            // The capacity is above the 260-character MAX_PATH that this API writes at most, so
            // the path is not truncated.
            StringBuilder buffer = new StringBuilder(512);
            int result = -1;

            try
            {
                // Passing a zero token resolves folders for the account the process runs under.
                // That makes LocalAppData differ per user, while the common IDs give machine-wide
                // paths. Flags of 0 ask for the current path, not the default one.
                result = SafeNativeMethods.SHGetFolderPathW(
                    IntPtr.Zero, folder, IntPtr.Zero, 0, buffer);
            }
            catch
            {
                // Any failure to load or call shell32 surfaces as a bare SHFolderException with no
                // message and no inner exception.
                throw new SHFolderException();
            }

            // Any non-negative code counts as success, so S_FALSE passes this check and its path
            // is used unchanged.
            if (result < 0)
            {
                throw new SHFolderException();
            }

            // A null or empty suffix returns the bare shell folder. This also keeps null away from
            // Path.Combine, which would throw on it.
            if (String.IsNullOrEmpty(suffix))
            {
                path = buffer.ToString();
            }
            else
            {
                // A rooted suffix would make Path.Combine return the suffix alone, ignoring the
                // shell folder. For example, CommonAppData with "Zalvazo\\SD6\\Cpls" gives that
                // root followed by \Zalvazo\SD6\Cpls.
                path = Path.Combine(buffer.ToString(), suffix);
            }

            return path;
        }

        #endregion public methods

        #region public properties

        #region Doc

        /// <summary>
        /// Gets the Pr0 file extension.
        /// </summary>

        #endregion Doc

        public static string Pr0fileExtension
        {
            get
            {
                // There is no leading dot, so callers add the separator themselves.
                return "pr0";
            }
        }

        #region Doc

        /// <summary>
        /// Gets software folder.
        /// </summary>

        #endregion Doc

        public static String Software
        {
            get
            {
                // Every read calls the shell again, and the folder is never created here.
                return GetFolder(ProgramFiles, "Zalvazo\\SD6\\Software");
            }
        }

        #region Doc

        /// <summary>
        /// Gets profiles' folder.
        /// </summary>

        #endregion Doc

        public static String Profile
        {
            get
            {
                // This is a single folder name directly under common documents, not part of the
                // nested Zalvazo\SD6 layout.
                return GetFolder(CommonDocuments, "Zalvazo SD6 Profiles");
            }
        }

        #region Doc

        /// <summary>
        /// Gets local seeds folder.
        /// </summary>

        #endregion Doc

        public static String LocalSeed
        {
            get
            {
                // The suffix is the same as CommonSeed's, so the per-user and machine-wide seed
                // folders differ only by root.
                return GetFolder(LocalAppData, "Zalvazo\\SD6\\Seeds");
            }
        }

        #region Doc

        /// <summary>
        /// Gets common seeds folder.
        /// </summary>

        #endregion Doc

        public static String CommonSeed
        {
            get
            {
                return GetFolder(CommonAppData, "Zalvazo\\SD6\\Seeds");
            }
        }

        #region Doc

        /// <summary>
        /// Gets CPLs folder.
        /// </summary>

        #endregion Doc

        public static String Cpl
        {
            get
            {
                // This is a sibling of the common seeds folder under the same CommonAppData root.
                return GetFolder(CommonAppData, "Zalvazo\\SD6\\Cpls");
            }
        }

        #endregion public properties

        #region public constants

        #region Doc

        /// <summary>
        /// AppData folder ID.
        /// </summary>

        #endregion Doc

        public const Int32 AppData = 26;

        #region Doc

        /// <summary>
        /// LocalAppData folder ID.
        /// </summary>

        #endregion Doc

        public const Int32 LocalAppData = 28;

        #region Doc

        /// <summary>
        /// CommonAppData folder ID.
        /// </summary>

        #endregion Doc

        public const Int32 CommonAppData = 35;

        #region Doc

        /// <summary>
        /// Program Files folder ID.
        /// </summary>

        #endregion Doc

        public const Int32 ProgramFiles = 38;

        #region Doc

        /// <summary>
        /// Common Documents folder ID.
        /// </summary>

        #endregion Doc

        public const Int32 CommonDocuments = 46;

        #endregion public constants
    }

    #endregion Folders class

    #region SafeNativeMethods class

    #region Doc

    /// <summary>
    /// Native methods.
    /// </summary>

    #endregion Doc

    internal sealed class SafeNativeMethods
    {
        #region private constructor

        #region Doc

        /// <summary>
        /// Private constructor.
        /// </summary>

        #endregion Doc

        private SafeNativeMethods()
        {
        }

        #endregion private constructor

        #region public methods

        #region Doc

        /// <summary>
        /// P/Invoke native code.
        /// </summary>
        ///
        /// <param name="hwndOwner">
        /// A reserved parameter that must be the NULL value.
        /// </param>
        ///
        /// <param name="nFolder">
        /// An integer value that represents a CSIDL value. It identifies the
        /// folder whose path is to be retrieved.
        /// </param>
        ///
        /// <param name="hToken">
        /// A handle to an access token that can be used to represent a
        /// particular user. If hToken is -1, the folder for the current user
        /// is being retrieved. This causes SHGetFolderPath to use impersonation
        /// to access the folder on a network. If hToken is 0, the folder for
        /// the user the code is running under is being retrieved.
        /// </param>
        ///
        /// <param name="dwFlags">
        /// Flags to specify which path is to be returned.
        /// </param>
        ///
        /// <param name="pszPath">
        /// Pointer to a null-terminated string that will receive the path.
        /// </param>
        ///
        /// <returns>
        /// Success is indicated by a positive value and failure is indicated by
        /// a negative value.
        ///
        /// A positive value can be:
        ///
        /// S_OK: The path is returned in pszPath.
        /// S_FALSE: The CSIDL is valid but the folder does not exist. The
        /// folder's parent is returned in pszPath.
        /// </returns>

        #endregion Doc

        [DllImport("shell32.dll", EntryPoint = "SHGetFolderPathW")]
        public static extern int SHGetFolderPathW(IntPtr hwndOwner, Int32 nFolder, IntPtr hToken, UInt32 dwFlags, [MarshalAs(UnmanagedType.LPTStr), Out()] StringBuilder pszPath);

        #endregion public methods
    }

    #endregion SafeNativeMethods class
}
