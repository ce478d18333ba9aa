using Zalvazo.Interfaces;
using Zalvazo.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Drawing;

// This is a Zalvazo Device Profile class.
namespace ThrottleQuadrant
{
    /// <summary>
    /// The main class. Note that you can declare another namespace for your individual DLL as long as this class has the name "Controller".
    ///	If you rename this class, then the dll files that are loaded and bind to this class will not be recognized.
    ///
    /// This class is used to provide the information about the DLL file to SST. It is also used to
    /// provide the UIView Files that are embedded into the DLL file as a resource.
    /// 
    /// To add additional UIViews to this class, add an instance of the IProfileView to the "Views() function".
    /// </summary>
    public class Controller : Zalvazo.Interfaces.IProfileDevice
    {
        private const string defaultSkinID = "_2b9d5817_37df_47e1_a1f9_3186682b4263";
        private const string Namespace = "ThrottleQuadrant";
        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            return Views(defaultSkinID);
        }
        /// <summary>
        /// The function that returns the available views with the associated skin or a default if skinID is null or empty
        /// </summary>
        /// <param name="skinID">If skinID is null or empty a default resource is loaded, otherwise the GUID specified is loaded</param>
        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> views = new List<IProfileView>();
            // The read-only collection wraps the list rather than copying it, so views added below
            // still appear in what is returned.
            ReadOnlyCollection<IProfileView> readOnlyViewList = new ReadOnlyCollection<IProfileView>(views);

            string resourceSkinName;

            if ((skinID == string.Empty) || (skinID == null))
            {
                resourceSkinName = Namespace + "." + defaultSkinID;
            }
            else
            {
                // Hyphens become underscores and an underscore is prefixed, e.g. "2b9d5817-37df-…"
                // gives "ThrottleQuadrant._2b9d5817_37df_…".
                resourceSkinName = Namespace + "._" + skinID.Replace('-', '_');
            }
            ViewInterface skin = new ViewInterface(Assembly.GetExecutingAssembly(), resourceSkinName);

            // A missing skin falls back to the built-in one, which is not checked again.
            if (!skin.IsValidResource)
            {
                resourceSkinName = Namespace + "." + defaultSkinID;
            }


            views.Clear();

            // Create a new bitmap view
            IProfileView bitmapView = ViewHelpers.GetInitializedView("BmpView.dll", resourceSkinName, null,
                                                resourceSkinName + ".tq.ico");

            // A view that fails to load is left out, so the result may hold zero, one or two
            // views.
            if (bitmapView != null)
            {
                bitmapView.BackColor = Color.FromArgb(2, 4, 27);
                views.Add(bitmapView);
            }

            // The grid view takes no skin, so the skin choice never affects it.
            IProfileView gridPlusView = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null,
                                              null);

            if (gridPlusView != null)
            {
                views.Add(gridPlusView);
            }
            return readOnlyViewList;
        }
    }
}
