/*
 * Supplies profile views, a display name and an image for a controller, choosing embedded
 * resources by skin ID. Views builds a resource prefix from the ID and falls back to the default
 * prefix if the assembly lacks it. GetName and GetImage1 match the lowercased ID against two known
 * IDs and otherwise use generic values.
 */
namespace CyborgEvo
{
    using Zalvazo;
    using Zalvazo.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.IO;
    using System.Reflection;

    public class Controller : ControllerBase, IProfileDevice
    {
        /// <summary>
        /// Resource-name suffix used when a skin ID is empty, unrecognised or has no embedded
        /// resources.
        /// </summary>
        private const string defaultSkinID = "_7c516467_75ae_4d8e_b52f_18db72b8d751";
        private const string Namespace = "CyborgEvo";

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            return this.Views(defaultSkinID);
        }

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> views = new List<IProfileView>();
            // The wrapper is made over the still-empty list, and since it wraps rather than
            // copies, views added below appear in the returned collection.
            ReadOnlyCollection<IProfileView> readOnlyViews = new ReadOnlyCollection<IProfileView>(views);
            // A non-empty ID gets an underscore prefix and hyphens become underscores, so "ab-cd"
            // becomes "CyborgEvo._ab_cd"; its case is kept.
            string resourceName = string.IsNullOrEmpty(skinID) ? Namespace + "." + defaultSkinID : Namespace + "._" + skinID.Replace('-', '_');
            ViewInterface viewInterface = new ViewInterface(Assembly.GetExecutingAssembly(), resourceName);
            // If no resource exists under that prefix, the default skin's prefix is used instead.
            if (!viewInterface.IsValidResource)
            {
                resourceName = Namespace + "." + defaultSkinID;
            }
            views.Clear();
            IProfileView item = Zalvazo.Helpers.ViewHelpers.GetInitializedView("BmpView.dll", resourceName, null, resourceName + ".AV8R.ico");
            // Each view is added only if it was created, so the result may hold zero, one or two
            // views.
            if (item != null)
            {
                item.BackColor = Color.Black;
                views.Add(item);
            }
            item = Zalvazo.Helpers.ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
            if (item != null)
            {
                views.Add(item);
            }
            return readOnlyViews;
        }

        public override string GetName(string skinID)
        {
            string name = string.Empty;
            // Matching is case-insensitive against the lowercase IDs below; skinID must not be
            // null, since ToLower is called on it.
            string key = skinID.ToLower();
            switch (key)
            {
                case "c0793304-7a8c-47d1-8ee2-975fff656c2f":
                    name = "Cyborg Evo Force";
                    break;
                case "fdb18f33-adc1-4f25-bb3a-7469f0cf5536":
                    name = "Cyborg Evo Wireless";
                    break;
                default:
                    name = "Cyborg Evo";
                    break;
            }
            return name;
        }

        public override Bitmap GetImage1(string skinID)
        {
            // The base image is returned unchanged when no embedded stream can be opened.
            Bitmap bitmap = base.GetImage1(skinID);
            string resourceNamespace = Namespace + "." + defaultSkinID;
            Stream stream;
            string key = skinID.ToLower();
            switch (key)
            {
                case "c0793304-7a8c-47d1-8ee2-975fff656c2f":
                    // Same prefix rule as Views, but built from the lowercased ID.
                    resourceNamespace = Namespace + "._" + key.Replace('-', '_');
                    stream = Zalvazo.Helpers.GeneralHelpers.OpenAssemblyStream(resourceNamespace + ".evo_Force_main.png", Assembly.GetExecutingAssembly());
                    break;
                case "fdb18f33-adc1-4f25-bb3a-7469f0cf5536":
                    resourceNamespace = Namespace + "._" + key.Replace('-', '_');
                    stream = Zalvazo.Helpers.GeneralHelpers.OpenAssemblyStream(resourceNamespace + ".evo_Wireless_main.png", Assembly.GetExecutingAssembly());
                    break;
                default:
                    stream = Zalvazo.Helpers.GeneralHelpers.OpenAssemblyStream(resourceNamespace + ".evo.png", Assembly.GetExecutingAssembly());
                    break;
            }
            if (stream != null)
            {
                bitmap = new Bitmap(stream);
            }
            return bitmap;
        }

        public override Bitmap GetImage2(string skinID)
        {
            // Both image slots show the same picture.
            return this.GetImage1(skinID);
        }
    }
}
