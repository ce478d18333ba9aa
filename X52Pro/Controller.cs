/*
 * Builds the list of profile views for this device from resources embedded in the running
 * assembly. A skin ID picks the resource root, and the default root is used when the ID is empty
 * or null or its root is not a valid resource. The bitmap view comes first, then the grid view,
 * and each is added only when it loads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zalvazo.Interfaces;
using Zalvazo.Views;

namespace X52Pro
{
    public class Controller : IProfileDevice
    {
        private const string defaultSkinID = "_75bb6cc8_fb40_4be1_bf2b_4b10397a98a8";
        private const string Namespace = "X52Pro";

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            return this.Views(defaultSkinID);
        }

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> views = new List<IProfileView>();
            // ReadOnlyCollection wraps the list instead of copying it, so views added below still
            // show through returnValue.
            ReadOnlyCollection<IProfileView> returnValue = new ReadOnlyCollection<IProfileView>(views);
            string resourceRootToLoad = Namespace + "." + defaultSkinID;
            if (skinID != string.Empty && skinID != null)
            {
                // For example, skin ID "a-b" becomes root "X52Pro._a_b".
                resourceRootToLoad = Namespace + "._" + skinID.Replace('-', '_');
            }
            ViewInterface viewInterface = new ViewInterface(Assembly.GetExecutingAssembly(), resourceRootToLoad);
            if (!viewInterface.IsValidResource)
            {
                resourceRootToLoad = Namespace + "." + defaultSkinID;
            }
            views.Clear();
            IProfileView item = ViewHelpers.GetInitializedView("BmpView.dll", resourceRootToLoad, null, resourceRootToLoad + ".X52Pro.ico");
            if (item != null)
            {
                item.BackColor = Color.FromArgb(2, 4, 27);
                views.Add(item);
            }
            item = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
            if (item != null)
            {
                views.Add(item);
            }
            return returnValue;
        }
    }
}
