/*
 * Supplies the profile views, display name and picture for two keyboard skins that share one
 * controller. Views turns a skin ID into an embedded-resource prefix and falls back to the default
 * prefix when ViewInterface reports that resource as invalid. It then builds a bitmap view from
 * that prefix and a grid view. GetName and GetImage1 recognise one hard-coded skin ID as V.1 and
 * treat every other ID as V.5. GetImage2 returns the same image as GetImage1.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Zalvazo.Interfaces;
using Zalvazo.Helpers;
using Zalvazo;
using System.Drawing;
using System.Reflection;
using System.IO;

namespace Cyborg_V1_Keyboard
{
    public class Controller : ControllerBase, IProfileDevice
    {
        /// <summary>
        /// Already in the resource-name form that Views builds (leading underscore, underscores
        /// instead of hyphens), so it is appended to the namespace unchanged.
        /// </summary>
        private const string defaultSkinID = "_bbdf3ded_f37c_4f35_b782_e532044f3129";
        private const string Namespace = "Cyborg_V1_Keyboard";

        /// <summary>
        /// Returns a picker and key bindings view for Zalvazo Cyborg V.1 and V.5 keyboards using the default skin.
        /// </summary>
        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            return this.Views(defaultSkinID);
        }

        /// <summary>
        /// Creates a picker and key bindings view for the Zalvazo Cyborg keyboards using the 
        /// supplied skin if defined otherwise defaults to the Zalvazo Cyborg V.5 keyboard.
        /// </summary>
        /// <param name="skinID">GUID of the required skin.</param>
        /// <returns>A read only collection of views.</returns>
        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> views = new List<IProfileView>();
            // The read-only wrapper is a view over the list, so views added below still show up in
            // the returned collection.
            ReadOnlyCollection<IProfileView> readonlyViews = new ReadOnlyCollection<IProfileView>(views);

            string resourceName;
            if (skinID == string.Empty || skinID == null)
            {
                resourceName = Namespace + "." + defaultSkinID;
            }
            else
            {
                // For example, "a3acac5d-573c-412e-b7fe-42b1ee5437c2" becomes
                // "Cyborg_V1_Keyboard._a3acac5d_573c_412e_b7fe_42b1ee5437c2".
                resourceName = Namespace + "._" + skinID.Replace('-', '_');
            }

            // Verify the resource extensions exists in our manifest
            ViewInterface viewInt = new ViewInterface(Assembly.GetExecutingAssembly(), resourceName);
            // If no embedded resource matches the skin, the default skin's resources are used
            // instead.
            if (!viewInt.IsValidResource)
            {
                resourceName = Namespace + "." + defaultSkinID;
            }

            views.Clear();

            // The bitmap view uses the resolved prefix, and its icon is resourceName +
            // ".Cyborg_V1_Keyboard.ico". A null result is skipped, so the returned collection may
            // hold zero, one or two views.
            IProfileView view = ViewHelpers.GetInitializedView(
                "BmpView.dll",
                resourceName,
                null,
                resourceName 
                + "."
                + Namespace
                + ".ico");
            if (view != null)
            {
                view.BackColor = Color.Black;
                views.Add(view);
            }

            // The grid view is created without any skin resources.
            view = ViewHelpers.GetInitializedView(
                "GridPlusView.dll", 
                null, 
                null, 
                null);

            if (view != null)
            {
                views.Add(view);
            }

            return readonlyViews;
        }
        public override string GetName(string skinID)
        {
            string name = String.Empty;

            // Any other value, including null or empty, gives the V.5 name.
            switch (skinID)
		    {
                case "a3acac5d-573c-412e-b7fe-42b1ee5437c2" :
                    name = "Cyborg V.1 Keyboard";
                    break;
                default: 
                    name = "Cyborg V.5 Keyboard";
                    break;
		    }
            return name;
        }

        public override Bitmap GetImage1(string skinID)
        {

            // The base image is kept when no embedded PNG stream is found.
            Bitmap image = base.GetImage1(skinID);
            string resourceNamespace = Namespace + "." + defaultSkinID;
            Stream imageStream;
            switch (skinID)
            {
                case "a3acac5d-573c-412e-b7fe-42b1ee5437c2" :
                    // Only the V.1 ID reads its PNG from its own prefix; all other IDs read the
                    // V.5 PNG under the default prefix.
                    resourceNamespace = Namespace + "._" + skinID.Replace('-', '_');
                    imageStream = GeneralHelpers.OpenAssemblyStream(resourceNamespace + ".cyb_v1Keyboard.png", Assembly.GetExecutingAssembly());
                    break;
                default:
                    imageStream = GeneralHelpers.OpenAssemblyStream(resourceNamespace + ".cyb_v5Keyboard.png", Assembly.GetExecutingAssembly());
                    break;
            }
            if (imageStream != null)
            {
                image = new Bitmap(imageStream);
            }
            return image;
        }

		public override Bitmap GetImage2 (string skinID)
		{
            // Both image slots show the same picture.
            return GetImage1(skinID);
		}
    }

}
