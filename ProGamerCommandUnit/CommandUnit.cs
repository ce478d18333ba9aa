using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Zalvazo.Interfaces;
using System.Reflection;
using Zalvazo.Views;

namespace ProGamerCommandUnit
{
    public class CommandUnit : IProfileDevice
    {
        /// <summary>
        /// Default skinID if not specified by host software.
        /// Changes to this value must be made at assembly installation time.
        /// Hyphens are replaced by underscores, and "_" is prepended.
        /// </summary>
        private const string defaultSkinID = @"_1f3f8912_adaa_459e_9d68_a7b5292fd109";

        /// <summary>
        /// Namespace that is the root of the resource DLL.
        /// </summary>
        private const string Namespace = @"ProGamerCommandUnit";

        /// <summary>
        /// Enumerates the views implemented.  Some views may specify a DLL View Type.
        /// </summary>
        /// <returns>A a collection of IProfileView obtained from GetInitializedView.</returns>
        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            // Without a host-supplied skin, the built-in default is used.
            return Views(defaultSkinID);
        }

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(String skinId)
        {
            List<IProfileView> profileViews = new List<IProfileView>();
            // The read-only collection wraps profileViews rather than copying it, so views added
            // below still appear in what is returned.
            ReadOnlyCollection<IProfileView> enumeratedViews = new ReadOnlyCollection<IProfileView>(profileViews);
            //  Determine the skin used and the Resource Name to be used in BmpResourceView.
            String resourceBase;
            if (String.IsNullOrEmpty(skinId))
            {
                //  The resource identifier must be of the form "Namespace._skinId".
                //  In this case, because we are missing the context for the resource NAME, we cannot use the 
                //  variant form that allows looking for the resource via CurrentResourceManager.
                resourceBase = Namespace + @"." + defaultSkinID;
            }
            else
            {
                // Hyphens become underscores and "_" is prepended to match the form of
                // defaultSkinID; for example, "ab-cd" gives "ProGamerCommandUnit._ab_cd".
                resourceBase = Namespace + @"._" + skinId.Replace('-', '_');
            }
            //  Test the resource for validity.
            ViewInterface viewInterface = new ViewInterface(Assembly.GetExecutingAssembly(), resourceBase);
            //  If we can't find an directories in the specified skin, default to the built-in.
            if (!viewInterface.IsValidResource)
            {
                // An unusable skin falls back to the built-in default rather than failing.
                resourceBase = Namespace + @"." + defaultSkinID;
            }

            profileViews.Clear();

            //  Create the SDK Bitmap View.  Set Black as the background color.
            IProfileView bmpView = ViewHelpers.GetInitializedView("BmpView.dll", resourceBase, null, resourceBase + @".BmpView.ico");
            // A view that cannot be created is left out, so the result may hold one view or none.
            // When both exist, the bitmap view comes before the grid view.
            if (bmpView != null)
            {
                bmpView.BackColor = System.Drawing.Color.Black;
                profileViews.Add(bmpView);
            }
            //  Create the SDK Grid View.
            IProfileView gridView = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
            if (gridView != null)
            {
                profileViews.Add(gridView);
            }
            //  Return the collection.
            return enumeratedViews;
        }
    }
}
