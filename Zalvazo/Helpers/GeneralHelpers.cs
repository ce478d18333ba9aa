/*
 * Finds an embedded resource by exact name in the given assembly and opens it as a stream; returns
 * null if the assembly is null or no name matches.
 */
using System.Reflection;
using System.IO;

namespace Zalvazo.Helpers
{
    public static class GeneralHelpers
    {
        public static Stream OpenAssemblyStream(string fileName, Assembly assembly)
        {
            Stream manifestResourceStream = null;

            if (assembly != null)
            {
                string[] manifestResourceNames = assembly.GetManifestResourceNames();

                foreach (string manifestResourceName in manifestResourceNames)
                {
                    // Culture-sensitive, case-sensitive comparison; the first matching resource
                    // name is opened.
                    if (string.Compare(manifestResourceName, fileName) == 0)
                    {
                        manifestResourceStream = assembly.GetManifestResourceStream(manifestResourceName);
                        break;
                    }
                }
            }

            return manifestResourceStream;
        }
    }
}
