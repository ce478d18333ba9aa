/*
 * Builds the profile views for a device. A skin ID is turned into an embedded-resource prefix,
 * which falls back to the default skin when the ID is empty or does not name a valid resource. A
 * bitmap view is then loaded with that prefix and a grid view is loaded after it, and each is
 * added only if it loads.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Collections.Generic;
using Zalvazo.Interfaces;
using Zalvazo.Views;

namespace P2600
{
    public class Controller : IProfileDevice
    {
        private const string defaultSkinID = "_7b27b621_5a6d_4a99_8e59_096fa6439d58";
        private const string Namespace = "P2600";

        [CLSCompliant(false)]
        public System.Collections.ObjectModel.ReadOnlyCollection<IProfileView> Views()
        {
            return Views(defaultSkinID);
        }

        [CLSCompliant(false)]
        public System.Collections.ObjectModel.ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> ViewList = new List<IProfileView>();
            // The read-only wrapper is a view over ViewList, so views added below still show up in
            // the returned collection.
            System.Collections.ObjectModel.ReadOnlyCollection<IProfileView> readOnlyViews = new System.Collections.ObjectModel.ReadOnlyCollection<IProfileView>(ViewList);
            string resourceName;
            if (skinID == string.Empty || skinID == null)
            {
                resourceName = Namespace + "." + defaultSkinID;
            }
            else
            {
                // For example, skin ID "ab-cd" gives "P2600._ab_cd", matching the underscore form
                // of the default ID.
                resourceName = Namespace + "._" + skinID.Replace('-', '_');
            }
            ViewInterface vi = new ViewInterface(Assembly.GetExecutingAssembly(), resourceName);
            if (!vi.IsValidResource)
            {
                resourceName = Namespace + "." + defaultSkinID;
            }
            //  Profile Edit Support
            ViewList.Clear();
            // The icon resource name is built from the resolved prefix.
            IProfileView bmpView = ViewHelpers.GetInitializedView("BmpView.dll", resourceName, null, resourceName + ".pad.ico");

            if (bmpView != null)
            {
                bmpView.BackColor = System.Drawing.Color.White;
                ViewList.Add(bmpView);
            }

            IProfileView gpv;
            // The grid view is loaded without any skin resource.
            gpv = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
            if (gpv != null)
            {
                ViewList.Add(gpv);
            }

            return readOnlyViews;
        }
    }
}
