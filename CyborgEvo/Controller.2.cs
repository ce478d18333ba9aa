using System.Collections.Generic;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Drawing;
using Zalvazo.Interfaces;
using Zalvazo.Views;
using CLSCompliantAttribute = System.CLSCompliantAttribute;

namespace CyborgEvo 
{
    /// <summary>
    /// Cyborg Evo profile software thunk to SaiProfile.dll.  An instance of this class is created and the IProfileDevice
    /// interface methods are called to create the GUI.
    /// </summary>
    public class Controller : IProfileDevice
    {
        // The namespace is used to build the resource package name of a skin in this assembly;
        // when no matching skin is found, the default skin is used.
        private const string
            Namespace = "CyborgEvo",
            defaultSkinID = "_7c516467_75ae_4d8e_b52f_18db72b8d751";

        #region IProfileDevice Members

        /// <summary>
        /// Returns a List of IProfileView objects for this device.
        /// </summary>
        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            // Without an argument, the default skin is used.
            return Views(defaultSkinID);
        }

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> rlist = new List<IProfileView>();
            // Built as a read-only wrapper over rlist; callers cannot add or remove views, but
            // every later change to rlist is visible in it.
            ReadOnlyCollection<IProfileView> result = new ReadOnlyCollection<IProfileView>(rlist);
            string package;
            
            // Prepares assembly package path names. Values of null or string.Empty cause the guids to be
            // formalized to the package name for the default skin.

            if (skinID == string.Empty || skinID == null)
            {
                package = string.Concat(Namespace, '.', defaultSkinID);
            }
            else
            {
                package = string.Concat(Namespace, '.', '_' + skinID.Replace('-', '_'));
            }

            // Call to check resource in skin .dll is valid. If not fall back to default assembly package.

            ViewInterface resourceInfo = new ViewInterface(Assembly.GetExecutingAssembly(), package);
            // A missing or invalid skin package silently falls back to the default skin rather
            // than failing.
            if (!resourceInfo.IsValidResource)
            {
                package = string.Concat(Namespace, '.', defaultSkinID);
            }

            rlist.Clear();
            
            // Create Bitmap view and icon from skin .dll.
            
            IProfileView view;
            // The icon resource name is derived from the package, so every skin package must embed
            // its own AV8R.ico.
            view = ViewHelpers.GetInitializedView("BmpView.dll", package, null, package + ".AV8R.ico");
            // A view that fails to initialize is skipped, so the result may hold one, two or no
            // views.
            if (view != null)
            {
                view.BackColor = System.Drawing.Color.Black;
                rlist.Add(view);

            }
            
            // Creates a GridView
            
            view = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
            if (view != null) rlist.Add(view);

            // The returned collection wraps rlist, so the views added above show through it even
            // though it was built before any were added.
            return result;
        }

        #endregion
    }
}
