using Microsoft.Win32;

namespace Zalvazo.Helpers
{
    /// <summary>
    /// The editor's settings under HKEY_CURRENT_USER.
    /// </summary>
    public static class SaiRegistry
    {
        /// <summary>
        /// Opens the key at path below HKEY_CURRENT_USER, creating it (writable) when it does not
        /// exist yet.
        /// </summary>
        public static RegistryKey OpenKey(string path, bool writable)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(path, writable);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(path);
            }
            return key;
        }
    }
}
