/*
 * Tests the device side against simulated devices. Each test gets its own temporary folder named
 * by SIMULATED_DEVICES. A file ending in .device there counts as a plugged-in device: its text
 * describes the device, and bytes appended to it are its input reports. Plug writes the
 * description to a .part file and then renames it, so a watcher never picks up half a description,
 * and deleting the file unplugs the device. Environment changes go through SetEnvironment, which
 * records the first value it replaces so Dispose can put it back. The tests cover Folders,
 * DeviceList events, HidReadDevice reports, latched buttons, and Seeds loading and profile
 * handoff.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SaiDevice;
using SDFolders;
using BraveRia.Schema.SD;
using Zalvazo.DeviceSeeds;
using Zalvazo.Hid;
using Xunit;

// Environment variables are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProfileEditor.Tests
{
    public class DeviceTests : IDisposable
    {
        // Buttons 9:1..9:8 in byte 1, X (1:0x30, 0..255) in byte 2 (stubs/native/hid.c).
        const string Stick = "balias 5d2c4f3e-0c1b-4a6e-9b1d-2f3a4b5c6d7e\nalias 0a1b2c3d-4e5f-4061-8273-94a5b6c7d8e9\n"
            + "button 9 1 8\nvalue 1 0x30 0 255 8\ninput\n";

        /// <summary>
        /// A fresh, uniquely named folder for each test instance, so devices plugged by one test
        /// are never seen by another.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "devicetests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Original values by variable name; a variable that was unset is stored as null.
        /// </summary>
        readonly Dictionary<string, string> saved = new Dictionary<string, string>();

        public DeviceTests()
        {
            Directory.CreateDirectory(folder);
            SetEnvironment("SIMULATED_DEVICES", folder);
        }

        public void Dispose()
        {
            // Setting a variable back to a null value removes it, so variables that were unset
            // before the test are unset again.
            foreach (KeyValuePair<string, string> variable in saved)
                Environment.SetEnvironmentVariable(variable.Key, variable.Value);
            // Recursive, so plugged devices and seed folders made by a test go with it.
            Directory.Delete(folder, true);
        }

        void SetEnvironment(string name, string value)
        {
            // Only the first replaced value is kept, so setting the same variable twice in one
            // test still restores the value from before the test.
            if (!saved.ContainsKey(name)) saved.Add(name, Environment.GetEnvironmentVariable(name));
            Environment.SetEnvironmentVariable(name, value);
        }

        string Plug(string name, string description)
        {
            // The rename happens only once the whole description is written, so the device appears
            // in one step.
            string link = Path.Combine(folder, name + ".device");
            File.WriteAllText(link + ".part", description);
            File.Move(link + ".part", link);
            return link;
        }

        static void Send(string link, params byte[] report)
        {
            // Appending adds a report after those already sent. The sharing flags let other
            // handles read, write or delete the file while this one is open.
            using (FileStream stream = new FileStream(link, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                stream.Write(report, 0, report.Length);
        }

        [Fact]
        public void FoldersGiveExistingWritableFoldersOfThisMachine()
        {
            // Folders is expected to follow XDG_DOCUMENTS_DIR for profiles and XDG_DATA_HOME for
            // local seeds.
            string documents = Path.Combine(folder, "documents"), data = Path.Combine(folder, "data");
            SetEnvironment("XDG_DOCUMENTS_DIR", documents);
            SetEnvironment("XDG_DATA_HOME", data);

            string profiles = Folders.Profile;
            Assert.StartsWith(documents, profiles);
            // The profile folder lies under documents but may not exist yet, so the test makes it
            // before writing.
            Directory.CreateDirectory(profiles);
            File.WriteAllText(Path.Combine(profiles, "a.pr0"), "x");
            Assert.Equal("x", File.ReadAllText(Path.Combine(profiles, "a.pr0")));

            // Unlike the profile folder, the data folder is expected to exist once LocalSeed has
            // been read.
            Assert.StartsWith(data, Folders.LocalSeed);
            Assert.True(Directory.Exists(data));
            File.WriteAllText(Path.Combine(data, "b"), "y");
            // An unknown folder number throws SHFolderException rather than returning a path.
            Assert.Throws<SHFolderException>(() => Folders.GetFolder(12345, null));
        }

        [Fact]
        public void PluggingAndUnpluggingRaiseTheDeviceListEventsOnTheWindowThread()
        {
            // Plugged before the list enumerates, so this device is in the list from the start and
            // raises no event.
            string before = Plug("before", Stick);
            using (Form form = new Form())
            {
                DeviceList list = new DeviceList();
                // Changes are reported to this form's window, so the events are expected on the
                // thread that owns the form.
                list.RegisterForChanges(form.Handle);
                list.EnumerateExistingDevices();
                List<string> heard = new List<string>();
                int uiThread = Thread.CurrentThread.ManagedThreadId;
                // Each entry records whether the handler ran on the test's own thread; both
                // expected entries start with True.
                list.OnDeviceAdded += (s, e) => heard.Add((Thread.CurrentThread.ManagedThreadId == uiThread) + " added " + e.Device.LinkName);
                list.OnDeviceRemoved += (s, e) => heard.Add((Thread.CurrentThread.ManagedThreadId == uiThread) + " removed " + e.Device.LinkName);
                try
                {
                    Assert.Equal(new[] { before }, EnumerateLinks(list));
                    string stick = Plug("stick", Stick);
                    // PumpUntil processes window messages while waiting, which is what lets the
                    // add event arrive on this thread.
                    Assert.True(EditorTests.PumpUntil(() => heard.Count == 1));
                    File.Delete(stick);
                    Assert.True(EditorTests.PumpUntil(() => heard.Count == 2));
                    Assert.Equal(new[] { "True added " + stick, "True removed " + stick }, heard);
                    // After the unplug, only the device plugged before enumeration is left.
                    Assert.Equal(new[] { before }, EnumerateLinks(list));
                }
                finally
                {
                    // Runs even when an assertion fails, and before the using block disposes the
                    // form the list was reporting to.
                    list.UnregisterForChanges();
                }
            }
        }

        static List<string> EnumerateLinks(DeviceList list)
        {
            List<string> links = new List<string>();
            foreach (Device device in list.Devices) links.Add(device.LinkName);
            return links;
        }

        [Fact]
        public void ReadDeviceTurnsReportsIntoControlValues()
        {
            string stick = Plug("stick", Stick);
            List<string> heard = new List<string>();
            // The callback can run on the device's read thread, so heard is locked both here and
            // where the count is checked.
            HidReadDevice device = new HidReadDevice(stick, (s, e) =>
            {
                lock (heard) heard.Add(((HidControl)s).Hid.ToString("x") + "=" + e.Value);
            });
            Func<int, bool> heardCount = n => { lock (heard) return heard.Count == n; };
            try
            {
                Assert.Equal(Guid.Parse("5d2c4f3e-0c1b-4a6e-9b1d-2f3a4b5c6d7e"), device.Balias);
                Assert.Equal(8, device.ControlButtons.Count);
                Assert.Equal(new uint[] { 0x10030 }, device.ControlValues.Keys);
                // The button is latched before the read thread starts, so every report for button
                // 2 already toggles.
                device.SetButtonLatchedState(0x90002, true);
                device.StartReadThread();

                Send(stick, 0, 0x01, 100);   // button 1 down; X's first value only initializes it
                Assert.True(EditorTests.PumpUntil(() => heardCount(1)));
                Send(stick, 0, 0x00, 200);   // button 1 up, X moves
                Assert.True(EditorTests.PumpUntil(() => heardCount(3)));
                // Three reports in one write. A latched button changes only on a press: the first
                // press turns it on (1), the release is ignored, and the second press turns it off
                // (0). That takes the count from 3 to 5.
                Send(stick, 0, 0x02, 200, 0, 0x00, 200, 0, 0x02, 200);   // latched button 2: press, release, press
                Assert.True(EditorTests.PumpUntil(() => heardCount(5)));
                // Waits past the fifth event so that any extra event would show up in the exact
                // list below.
                Thread.Sleep(100);
                Assert.Equal(new[] { "90001=1", "90001=0", "10030=200", "90002=1", "90002=0" }, heard);
            }
            finally
            {
                device.Close();
            }
        }

        [Fact]
        public void LatchedButtonTogglesAtTheReportResolutionHeardOrNot()
        {
            // No read thread and no report callback; the button is driven by setting Value
            // directly.
            HidReadDevice device = new HidReadDevice(Plug("stick", Stick), null);
            try
            {
                device.SetButtonLatchedState(0x90002, true);
                HidControl button = device.ControlButtons[0x90002];
                button.ReportResolution = Resolution.Bits8;
                // The button starts off, so this press toggles it on, and at 8-bit report
                // resolution its on value is read back as 128.
                button.Value = 1;
                Assert.Equal(128, button.Value);
                List<int> heard = new List<int>();
                button.ValueChanged += (s, e) => heard.Add(e.Value);
                // Trace: 0 is a release and is ignored; 1 toggles off and is heard as 0; 0 is
                // ignored; 1 toggles on and is heard as 128.
                foreach (int value in new[] { 0, 1, 0, 1 }) button.Value = value;
                Assert.Equal(new[] { 0, 128 }, heard);
            }
            finally
            {
                device.Close();
            }
        }

        Seeds LoadSeeds()
        {
            // Seeds are expected under Zalvazo/SD6/Seeds in the data folder that XDG_DATA_HOME
            // names.
            string seeds = Path.Combine(folder, "data", "Zalvazo", "SD6", "Seeds");
            SetEnvironment("XDG_DATA_HOME", Path.Combine(folder, "data"));
            Directory.CreateDirectory(seeds);
            // One valid seed whose guid equals the Stick description's balias, next to a seed with
            // an unknown tag and a file whose root is a profile; loading must still yield the
            // Stick seed.
            File.WriteAllText(Path.Combine(seeds, "stick.seed"), "[seed guid=5d2c4f3e-0c1b-4a6e-9b1d-2f3a4b5c6d7e name=Stick plugin=Stick.dll"
                + " [commands [action guid=1b4e28ba-2fa1-11d2-883f-0016d3cca427 name=Fire]]"
                + " [controller guid=5d2c4f3e-0c1b-4a6e-9b1d-2f3a4b5c6d7e name=Stick [controls [button hid=0x00090001 name=Trigger role=Bands]]"
                + " [shifts [shift guid=9e107d9d-372b-b682-6b67-a6e4c6d7ef21 name=Normal]]]]");
            File.WriteAllText(Path.Combine(seeds, "broken.seed"), "[seed [bogus]]");
            File.WriteAllText(Path.Combine(seeds, "profile.seed"), "[profile name=x]");
            // Seeds is a process-wide singleton; events are initialized before the seeds are
            // loaded.
            Seeds.Instance.InitEvents(null);
            Seeds.Instance.LoadSeeds();
            return Seeds.Instance;
        }

        [Fact]
        public void SeedFileLoadsAndAddsItsControllerToAProfileOnce()
        {
            Seed seed = new List<Seed>(LoadSeeds()).Find(s => s.ToString() == "Stick");
            Assert.Equal("Fire", seed.CommandList.GetCommand(Guid.Parse("1b4e28ba-2fa1-11d2-883f-0016d3cca427")).Name);
            Profile profile = new Profile(null);
            Controller controller = seed.AddTo(profile);
            // Adding the same seed twice returns the controller from the first call, and the
            // profile's controller list holds it only once.
            Assert.Same(controller, seed.AddTo(profile));
            Assert.Equal(1, profile.FindChild(Controllers.StaticTag).NChildren);
            Assert.Equal(seed.Guid, controller.Guid);
            Assert.NotNull(controller.FindChild(ControlList.StaticTag).FindChild(ControlButton.StaticTag));
            // The added controller's Save flag is expected to be off.
            Assert.False(controller.Save);
        }

        [Fact]
        public void PluggedInDeviceMakesItsSeedCurrentAndTakesTheProfile()
        {
            Seeds seeds = LoadSeeds();
            // This device's balias is altered so that it matches no seed, which leaves the Stick
            // device as the only one with a seed.
            string other = Plug("other", Stick.Replace("5d2c4f3e", "6e3d5f4f"));
            string stick = Plug("stick", Stick);
            // Devices are enumerated first so that SetInitialSeed can pick the seed of the device
            // that is plugged in.
            seeds.DeviceList.EnumerateExistingDevices();
            seeds.SetInitialSeed();
            Assert.Equal("Stick", seeds.ToString());
            Assert.Equal(stick, seeds.PluggedInSeed.LinkName);

            // Sets the active profile only on the device of the current seed; the other device
            // keeps an empty one until ClearProfile, which empties it again.
            Assert.True(seeds.Profile("/profiles/race.pr0"));
            Assert.Equal("/profiles/race.pr0", HidHandle.GetActiveProfile(stick));
            Assert.Equal("", HidHandle.GetActiveProfile(other));
            Assert.True(HidHandle.ClearProfile(stick));
            Assert.Equal("", HidHandle.GetActiveProfile(stick));

            // After an unplug and a fresh enumeration, the seed no longer counts as plugged in,
            // and setting a profile fails.
            File.Delete(stick);
            seeds.DeviceList.EnumerateExistingDevices();
            Assert.False(seeds.CurSeedPluggedIn);
            Assert.False(seeds.Profile("/profiles/race.pr0"));
        }
    }
}
