using System;
using System.Collections.Generic;
using System.Reflection;
using Zalvazo.Interfaces;
using System.Collections.ObjectModel;
using Zalvazo.Views;

namespace CyborgPad
{
    public class Controller : IProfileDevice
    {
        private const string defaultSkinID = "_14f77a73_1e44_4cd4_86f3_4aabd1db018a";
        private const string Namespace = "CyborgPad";

        [System.CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            return Views(defaultSkinID);
        }

        [System.CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> views = new List<IProfileView>();
            // The wrapper is a live view of the list, so views added below still appear in the
            // returned collection.
            ReadOnlyCollection<IProfileView> readOnlyViews = new ReadOnlyCollection<IProfileView>(views);

            // Setup the namespace to look for controller images in

            string strNamespace;
            if (String.IsNullOrEmpty(skinID))
            {
                strNamespace = Namespace + ".";
                strNamespace += defaultSkinID;
            }
            else
            {
                // Skin IDs arrive as hyphenated GUID strings, so they become namespace
                // identifiers: "7faf063c-ab2d-..." maps to "CyborgPad._7faf063c_ab2d_...", which
                // matches the form of defaultSkinID.
                strNamespace = Namespace + "._";
                strNamespace += skinID.Replace('-', '_');
            }

            // See if this stuff exists

            ViewInterface vi = new ViewInterface(Assembly.GetExecutingAssembly(), strNamespace);

            if (!vi.IsValidResource)
            {

                // Fall back to the original skin if they are trying
                // to use a 3rd party one that isn't available

                strNamespace = Namespace + "." ;
                strNamespace += defaultSkinID;
            }

            // Get the 1st default view

            views.Clear();
            // The icon resource name is built from the resolved namespace, so it follows the
            // fallback skin too.
            IProfileView bitmapView = ViewHelpers.GetInitializedView("BmpView.dll", strNamespace, null, strNamespace + ".cypad.ico");
            if (bitmapView != null)
            {
                // Set the background color to the proper skin color

                switch (skinID)
                {
                    case "7faf063c-ab2d-445c-90dd-e9a1588ace7f":
                        bitmapView.BackColor = System.Drawing.Color.White;
                        break;
                    default:
                        bitmapView.BackColor = System.Drawing.Color.Black;
                        break;
                }

                views.Add(bitmapView);
            }

            // Get the 2nd default view

            IProfileView gridView = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
            // A view that fails to load is skipped, so the result may hold one view or none.
            if (gridView != null)
            {
                views.Add(gridView);
            }

            // Return the view(s) for display

            return readOnlyViews;
        }
    }
}
