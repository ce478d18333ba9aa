/*
 * Builds the views for this device profile by choosing an embedded skin resource, falling back to
 * the default skin when the requested one is not valid, then adding a device image view and a grid
 * view. Views that come back null are left out.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using Microsoft.Win32.SafeHandles;

using Zalvazo.Interfaces;
using Zalvazo.Views;

namespace P3200
{
    public class Controller : Zalvazo.Interfaces.IProfileDevice
    {
        private const string defaultSkinID = "_3559c312_9eb1_45f6_ba90_c1edede64dfd";
        private const string Namespace = "P3200";

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            return Views(defaultSkinID);
        }

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> viewCollection = new List<IProfileView>();
            // The read-only wrapper is made before any view is added, so it shows whatever the
            // list holds at return.
            ReadOnlyCollection<IProfileView> viewReadOnlyCollection = 
                        new ReadOnlyCollection<IProfileView>(viewCollection);

            string resourceID = Namespace + "." + defaultSkinID;
            if (skinID != string.Empty && skinID != null)
            {
              // For example, a skin ID of "a1-b2" gives "P3200._a1_b2".
              resourceID = Namespace + "._" + skinID.Replace('-', '_');
            }

            // code for building the collection of IProfileViews. 
            ViewInterface viewInterface = new ViewInterface(Assembly.GetExecutingAssembly(), resourceID);
            // An invalid resource falls back to the default skin before any view uses it.
            if (!viewInterface.IsValidResource) resourceID = Namespace + "." + defaultSkinID;

            viewCollection.Clear();

            //Device Image View

            IProfileView view = ViewHelpers.GetInitializedView("BmpView.dll", resourceID, null, resourceID + ".cypad.ico");

            // A null view is skipped, so the result can hold zero, one or two views.
            if (view != null)
            {
                view.BackColor = Color.White;
                viewCollection.Add(view);
            }

            // Editing Views:

            // Here's an example of a simple grid view...
            view = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);

            if (view != null)
            {
                viewCollection.Add(view);
            }

            return viewReadOnlyCollection;
        }
    }
}
