/*
 * Loads the device plug-ins as the editor does and checks the views each seed gets and the skin
 * its picture view shows. The first test copies every seed file from the folders beside bin/ into
 * a temporary seed folder reached through XDG_DATA_HOME, loads them through Seeds, and asks the
 * editor's private ViewManager.LoadViews for each seed's views. The second test builds plug-in
 * controllers directly to check how a skin id picks a skin. AssertShowsSkin finds the skin's
 * static image through its .BmpView.vue resource and compares it with the bitmap the view holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using SDFolders;
using Zalvazo.DeviceSeeds;
using Zalvazo.Interfaces;
using Xunit;

namespace ProfileEditor.Tests
{
    /// <summary>
    /// The device plug-ins as the editor loads them: each seed's plug-in gives its views, the
    /// picture view with the skin of the seed.
    /// </summary>
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// Plug-in DLLs are loaded from here, and the plug-in folders holding the seed files are
        /// looked for in its parent.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A fresh folder for each test instance. It exists only once a test has written into it,
        /// which is why Dispose checks for it first.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "plugintests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This is null when the variable was unset, and setting null in Dispose then removes the
        /// variable again.
        /// </summary>
        readonly string savedDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", savedDataHome);
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        /// <summary>
        /// The views the editor's ViewManager gets for the seed.
        /// </summary>
        static List<IProfileView> LoadViews(Seed seed)
        {
            // LoadViews is private and static, so it is reached by reflection and invoked with a
            // null target.
            MethodInfo load = typeof(MainForm).Assembly.GetType("ViewData.ViewManager").GetMethod("LoadViews", BindingFlags.NonPublic | BindingFlags.Static);
            return (List<IProfileView>)load.Invoke(null, new object[] { seed });
        }

        /// <summary>
        /// Asserts that the picture view shows the static image of the plug-in's skin whose
        /// folder is named after skinId.
        /// </summary>
        static void AssertShowsSkin(IProfileView view, Assembly plugin, string skinId)
        {
            // Underscores are dropped from the resource names and hyphens from the id, so both
            // come down to the same characters. Single fails the test when no skin matches, or
            // when more than one does.
            string vue = plugin.GetManifestResourceNames().Single(n => n.EndsWith(".BmpView.vue") && n.Replace("_", "").ToLower().Contains(skinId.Replace("-", "")));
            // For example, "Plugin.Skin.BmpView.vue" gives the prefix "Plugin.Skin", which is the
            // namespace of the skin's other resources.
            string prefix = vue.Substring(0, vue.Length - ".BmpView.vue".Length);
            string skin = new StreamReader(plugin.GetManifestResourceStream(vue)).ReadToEnd();
            // The static image's name is the text after "[static=" up to a ']' or whitespace in
            // the vue text. It is opened as a resource beside the vue.
            using (Bitmap expected = new Bitmap(plugin.GetManifestResourceStream(prefix + "." + Regex.Match(skin, @"\[static=([^\]\s]+)").Groups[1].Value)))
            {
                Bitmap shown = (Bitmap)view.GetType().GetField("bStaticPicture", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view);
                Assert.Equal(expected.Size, shown.Size);
                // Only every seventh pixel is checked in each direction: a 760 by 480 picture
                // gives 109 by 69 samples.
                for (int x = 0; x < shown.Width; x += 7)
                    for (int y = 0; y < shown.Height; y += 7)
                        Assert.Equal(expected.GetPixel(x, y), shown.GetPixel(x, y));
            }
        }

        [Fact]
        public void EveryPlugInGivesItsViewsWithTheSkinOfItsSeed()
        {
            // This is set before Folders.LocalSeed is read, so the seed folder is created and
            // filled inside the temporary folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(folder, "data"));
            Directory.CreateDirectory(Folders.LocalSeed);
            // Each plug-in's seeds lie in its folder, beside bin/.
            foreach (string plugin in Directory.GetDirectories(Path.GetFullPath(Path.Combine(Bin, ".."))))
                foreach (string seedFile in Directory.GetFiles(plugin, "*.seed"))
                    File.Copy(seedFile, Path.Combine(Folders.LocalSeed, Path.GetFileName(seedFile)));
            Seeds.Instance.InitEvents(null);
            Seeds.Instance.LoadSeeds();
            // This is the total of seed files found beside bin/, and it changes with every seed
            // added there or removed.
            Assert.Equal(32, Seeds.Instance.Count());

            foreach (Seed seed in Seeds.Instance)
            {
                List<IProfileView> views = LoadViews(seed);
                // Seeds of Default.dll get the grid view alone and have no skin to check.
                if (seed.Plugin == "Default.dll")
                {
                    Assert.Equal("GridView", views.Single().ViewName);
                    continue;
                }
                Assert.True(views.Count == 2, seed + " gives " + views.Count + " views");
                Assert.Equal(new[] { "Product View", "Grid View" }, views.Select(v => v.ViewName));
                Assert.NotNull(views[0].ViewIcon);
                // The seed's Guid serves as the skin id, and the plug-in is loaded from bin/ under
                // the file name the seed names.
                AssertShowsSkin(views[0], Assembly.LoadFrom(Path.Combine(Bin, seed.Plugin)), seed.Guid.ToString());
            }
        }

        [Fact]
        public void AVariantGetsItsOwnSkinAndAnUnknownSkinIdTheDefaultOne()
        {
            Assembly evo = Assembly.LoadFrom(Path.Combine(Bin, "CyborgEvo.dll"));
            IProfileDevice device = (IProfileDevice)Activator.CreateInstance(evo.GetType("CyborgEvo.Controller"));
            ReadOnlyCollection<IProfileView> views = device.Views("c0793304-7a8c-47d1-8ee2-975fff656c2f");
            AssertShowsSkin(views[0], evo, "c0793304-7a8c-47d1-8ee2-975fff656c2f");
            // A random id matches no skin, so the default skin checked below is used.
            views = device.Views(Guid.NewGuid().ToString());
            Assert.Equal(2, views.Count);
            AssertShowsSkin(views[0], evo, "7c516467-75ae-4d8e-b52f-18db72b8d751");

            Assembly quadrant = Assembly.LoadFrom(Path.Combine(Bin, "ThrottleQuadrant.dll"));
            device = (IProfileDevice)Activator.CreateInstance(quadrant.GetType("ThrottleQuadrant.Controller"));
            AssertShowsSkin(device.Views(Guid.NewGuid().ToString())[0], quadrant, "2b9d5817-37df-47e1-a1f9-3186682b4263");

            // No skin id gives the default skin, and a second call leaves the first call's views.
            Assembly mouse = Assembly.LoadFrom(Path.Combine(Bin, "CyborgMouse.dll"));
            device = (IProfileDevice)Activator.CreateInstance(mouse.GetType("CyborgMouse.Controller"));
            views = device.Views("");
            // Each call builds new views, so the views got for "" differ from those of the later
            // call with null.
            Assert.NotSame(device.Views(null)[0], views[0]);
            AssertShowsSkin(views[0], mouse, "2e6cec68-f3b2-4870-8e35-6ab2d817af9a");

            // The V.1 keyboard by its skin id: its own name, and no V.5 picture (it has none of its own).
            const string V1 = "a3acac5d-573c-412e-b7fe-42b1ee5437c2";
            Zalvazo.ControllerBase keyboard = (Zalvazo.ControllerBase)Activator.CreateInstance(Assembly.LoadFrom(Path.Combine(Bin, "Cyborg_V1_Keyboard.dll")).GetType("Cyborg_V1_Keyboard.Controller"));
            Assert.Equal("Cyborg V.1 Keyboard", keyboard.GetName(V1));
            Assert.NotNull(keyboard.GetImage1("bbdf3ded-f37c-4f35-b782-e532044f3129"));
            Assert.Null(keyboard.GetImage1(V1));
        }
    }
}
