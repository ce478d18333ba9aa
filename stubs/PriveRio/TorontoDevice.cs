// Stand-in for the vendor protocol's device calls (PriveRio.TorontoDevice, as 045 HidHandle.cs uses
// them): these machines have no game controller. Alias and balias come from the "alias" and
// "balias" lines of the simulated device file (stubs/native/hid.c). The active profile is kept as
// the profile's path in the file beside it, "NAME.profile", so a run can read it back.
using System;
using System.IO;

namespace PriveRio
{
    public class TorontoDevice
    {
        private readonly string linkName;

        public TorontoDevice(Device d)
        {
            linkName = d.LinkName;
        }

        /// <summary>
        /// True when the device is there to take the mode.
        /// </summary>
        public bool StartCplMode()
        {
            return IsPresent;
        }

        public bool StopCplMode()
        {
            return IsPresent;
        }

        public Guid Alias
        {
            get { return ReadGuid("alias"); }
        }

        public Guid Balias
        {
            get { return ReadGuid("balias"); }
        }

        public bool IsProfileActive
        {
            get
            {
                CheckPresent();
                return File.Exists(ProfileFile) && new FileInfo(ProfileFile).Length > 0;
            }
        }

        public string Profile
        {
            get
            {
                CheckPresent();
                return File.Exists(ProfileFile) ? File.ReadAllText(ProfileFile) : String.Empty;
            }
            set
            {
                CheckPresent();
                File.WriteAllText(ProfileFile, value);
            }
        }

        public bool ClearProfile()
        {
            CheckPresent();
            File.Delete(ProfileFile);
            return true;
        }

        private bool IsPresent
        {
            get { return !String.IsNullOrEmpty(linkName) && File.Exists(linkName); }
        }

        private string ProfileFile
        {
            get { return Path.ChangeExtension(linkName, ".profile"); }
        }

        private void CheckPresent()
        {
            if (!IsPresent)
            {
                throw new DeviceException("No device at " + linkName);
            }
        }

        /// <summary>
        /// The GUID after "key" on its line of the description, which ends at the "input" line.
        /// </summary>
        private Guid ReadGuid(string key)
        {
            CheckPresent();
            try
            {
                using (StreamReader reader = new StreamReader(new FileStream(linkName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] words = line.Split('#')[0].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (words.Length == 0) continue;
                        if (words[0] == "input") break;
                        Guid guid;
                        if (words[0] == key && words.Length == 2 && Guid.TryParse(words[1], out guid))
                        {
                            return guid;
                        }
                    }
                }
            }
            catch (IOException e)
            {
                throw new DeviceException(e.Message);
            }
            throw new DeviceException("No " + key + " in " + linkName);
        }
    }
}
