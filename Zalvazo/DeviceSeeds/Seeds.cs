using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BraveRia;
using BraveRia.Schema;
using BraveRia.Schema.SD;
using Zalvazo.CustomArgs;
using Zalvazo.Hid;
using Zalvazo.Interfaces;

namespace Zalvazo.DeviceSeeds
{
    /// <summary>
    /// The installed device types (seeds) and the current one. Setting the current seed
    /// broadcasts SeedChanged.
    /// </summary>
    [CLSCompliant(false)]
    public class Seeds : IEnumerable<Seed>
    {
        private static readonly Seeds s_instance = new Seeds();

        private readonly List<Seed> m_seeds = new List<Seed>();
        private readonly SaiDevice.DeviceList m_deviceList = new SaiDevice.DeviceList();
        private IProfileEvents m_events;
        private int m_curIndex = -1;

        private Seeds() { }

        public static Seeds Instance { get { return s_instance; } }

        public SaiDevice.DeviceList DeviceList { get { return m_deviceList; } }

        public void InitEvents(IProfileEvents events)
        {
            m_events = events;
        }

        /// <summary>
        /// Reads the seed files (*.seed) of the local seed folder, then of the common one; a
        /// device type found in both is taken from the local folder. Files that are no seed are
        /// skipped. Seeds are ordered by name.
        /// </summary>
        public void LoadSeeds()
        {
            m_seeds.Clear();
            m_curIndex = -1;
            foreach (string folder in new string[] { SDFolders.Folders.LocalSeed, SDFolders.Folders.CommonSeed })
            {
                if (!Directory.Exists(folder)) continue;
                string[] files = Directory.GetFiles(folder, "*.seed");
                Array.Sort(files, StringComparer.Ordinal);
                foreach (string file in files)
                {
                    GenericSchemaReader reader = new GenericSchemaReader(BraveRia.Schema.SD.Schema.Instance);
                    DeviceSeed node = null;
                    try
                    {
                        if (reader.Open(file)) node = reader.Root as DeviceSeed;
                    }
                    catch (Exception e)
                    {
                        if (!(e is IOException || e is ArgumentException || e is FormatException || e is UnauthorizedAccessException)) throw;
                    }
                    if (node != null && !m_seeds.Exists(s => s.Guid == node.Guid))
                    {
                        m_seeds.Add(new Seed(node));
                    }
                }
            }
            m_seeds.Sort((a, b) => string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture));
        }

        /// <summary>
        /// Makes current the seed of a plugged-in device, else the first seed.
        /// </summary>
        public void SetInitialSeed()
        {
            int index = m_seeds.Count > 0 ? 0 : -1;
            foreach (SaiDevice.Device device in m_deviceList.Devices)
            {
                int found = m_seeds.FindIndex(s => s.Guid == HidHandle.GetBalias(device.LinkName));
                if (found >= 0)
                {
                    index = found;
                    break;
                }
            }
            CurIndex = index;
        }

        /// <summary>
        /// Index of the current seed, -1 for none.
        /// </summary>
        public int CurIndex
        {
            get { return m_curIndex; }
            set
            {
                m_curIndex = value;
                if (m_events != null)
                {
                    m_events.SeedChanged.Broadcast(new SeedChangedArgs(CurSeed));
                }
            }
        }

        public Seed CurSeed
        {
            get { return m_curIndex >= 0 ? m_seeds[m_curIndex] : null; }
        }

        /// <summary>
        /// A plugged-in device of the current seed's type, or null.
        /// </summary>
        public SaiDevice.Device PluggedInSeed
        {
            get
            {
                Seed seed = CurSeed;
                if (seed == null) return null;
                foreach (SaiDevice.Device device in m_deviceList.Devices)
                {
                    if (HidHandle.GetBalias(device.LinkName) == seed.Guid) return device;
                }
                return null;
            }
        }

        public bool CurSeedPluggedIn
        {
            get { return PluggedInSeed != null; }
        }

        /// <summary>
        /// Makes the profile file active on every plugged-in device of the current seed's type;
        /// true when at least one took it.
        /// </summary>
        public bool Profile(string path)
        {
            bool activated = false;
            Seed seed = CurSeed;
            if (seed == null) return false;
            foreach (SaiDevice.Device device in m_deviceList.Devices)
            {
                if (HidHandle.GetBalias(device.LinkName) != seed.Guid) continue;
                HidHandle.SetActiveProfile(device.LinkName, path);
                activated |= HidHandle.GetActiveProfile(device.LinkName).TrimEnd('\0') == path;
            }
            return activated;
        }

        /// <summary>
        /// Marks for saving each controller of the profile that is written (the current seed's,
        /// and any other already marked to be saved), with its controls, its shifts and what its
        /// seed gives each shift, so the saved file describes each device it programs and opens
        /// with the seed's shift buttons and assignments.
        /// </summary>
        public void EnsureControllerMarkedAsSave(Base root)
        {
            foreach (Seed seed in m_seeds)
            {
                Controller controller = FindController(root, seed);
                if (controller != null && (seed == CurSeed || controller.Save)) MarkControllerAsSave(controller, seed);
            }
        }

        private static void MarkControllerAsSave(Controller controller, Seed seed)
        {
            controller.UpSaveFlag(true);
            Base controls = controller.FindChild(ControlList.StaticTag);
            if (controls != null) controls.DownSaveFlag(true);
            ShiftList shifts = controller.FindChild(ShiftList.StaticTag) as ShiftList;
            if (shifts == null) return;
            shifts.Save = true;
            ShiftList seedShifts = seed.Template.FindChild(ShiftList.StaticTag) as ShiftList;
            foreach (Base child in shifts)
            {
                Shift shift = child as Shift;
                if (shift == null) continue;
                shift.Save = true;
                Shift seedShift = (seedShifts == null) ? null : seedShifts.FindShift(shift.Guid);
                if (seedShift != null) MarkSeedPartsAsSave(seedShift, shift);
            }
        }

        /// <summary>
        /// Marks for saving the parts of the shift that the seed's shift gives: its selection set
        /// and other parts, and of its assignments only the controls the seed assigns.
        /// </summary>
        private static void MarkSeedPartsAsSave(Shift seedShift, Shift shift)
        {
            foreach (Base part in seedShift)
            {
                if (!(part is AssignmentList))
                {
                    Base own = shift.FindChild(part.Tag);
                    if (own != null) own.DownSaveFlag(true);
                    continue;
                }
                foreach (Base b in part)
                {
                    NodeControl seedControl = b as NodeControl;
                    NodeControl control = (seedControl == null) ? null : shift.FindControl(seedControl.Hid);
                    if (control == null) continue;
                    control.DownSaveFlag(true);
                    control.UpSaveFlag(true);
                }
            }
        }

        /// <summary>
        /// Copies into the profile's command list, marked for saving, each built-in command that
        /// a written controller's assignments use, from that controller's own seed, and marks the
        /// used commands of the profile for saving.
        /// </summary>
        public void EnsureAssignedSeedCommandsAreSavedToCommandList(Base root)
        {
            Base controllers = (root == null) ? null : root.FindChild(Controllers.StaticTag);
            if (controllers == null) return;
            CommandList commands = root.FindChild(CommandList.StaticTag) as CommandList;
            if (commands == null)
            {
                commands = CommandList.CreateNode(root);
            }
            foreach (Base node in controllers)
            {
                Controller controller = node as Controller;
                if (controller == null) continue;
                Seed seed = m_seeds.Find(s => s.Guid == controller.Guid);
                List<Guid> used = new List<Guid>();
                CollectCommands(controller, used);
                foreach (Guid guid in used)
                {
                    Command command = commands.GetCommand(guid);
                    if (command == null && seed != null && seed.CommandList != null)
                    {
                        Command builtIn = seed.CommandList.GetCommand(guid);
                        if (builtIn != null) command = (Command)builtIn.CloneEnsureSave(commands);
                    }
                    if (command != null) command.UpSaveFlag(true);
                }
            }
        }

        private static void CollectCommands(Base node, List<Guid> used)
        {
            if (!node.Save) return;
            Band band = node as Band;
            Directional directional = node as Directional;
            ShiftCommand shiftCommand = node as ShiftCommand;
            if (band != null) used.Add(band.Command);
            if (directional != null) { used.Add(directional.Up); used.Add(directional.Down); }
            if (shiftCommand != null) used.Add(shiftCommand.Command);
            foreach (Base child in node) CollectCommands(child, used);
        }

        private static Controller FindController(Base root, Seed seed)
        {
            if (root == null) return null;
            Controllers controllers = root.FindChild(Controllers.StaticTag) as Controllers;
            return controllers == null ? null : controllers.FindController(seed.Guid);
        }

        /// <summary>
        /// The current seed's name, or an empty string.
        /// </summary>
        public override string ToString()
        {
            return CurSeed == null ? string.Empty : CurSeed.ToString();
        }

        public IEnumerator<Seed> GetEnumerator()
        {
            return m_seeds.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
