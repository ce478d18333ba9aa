// Stand-in for the Windows Script Host's shell object (IWshRuntimeLibrary, a Windows COM library):
// these machines have no Windows and no .lnk shortcuts, so a shortcut is its own target.
namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string path);
    }

    public interface WshShortcut
    {
        string TargetPath { get; }
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string path)
        {
            return new Shortcut(path);
        }

        private class Shortcut : WshShortcut
        {
            private readonly string targetPath;

            public Shortcut(string path)
            {
                targetPath = path;
            }

            public string TargetPath
            {
                get { return targetPath; }
            }
        }
    }
}
