using System.IO;

namespace Zalvazo.Views
{
    /// <summary>
    /// The editor's folders: Views is the folder of the view DLLs, beside the program's
    /// assemblies, ending with a separator.
    /// </summary>
    public class ProfileDirectory
    {
        private static readonly ProfileDirectory s_directory = new ProfileDirectory();
        private readonly string m_views;

        private ProfileDirectory()
        {
            string programFolder = Path.GetDirectoryName(typeof(ProfileDirectory).Assembly.Location);
            m_views = Path.Combine(programFolder, "Views") + Path.DirectorySeparatorChar;
        }

        public static ProfileDirectory Directory { get { return s_directory; } }

        public string Views { get { return m_views; } }
    }
}
