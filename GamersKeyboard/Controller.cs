using Zalvazo.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Reflection;
using Zalvazo.Views;

namespace GamersKeyboard
{
    public class Controller : IProfileDevice
    {

        private const string defaultSkinID = "_9a81c564_ed3f_41e0_b03e_5af8a9eb1148";
        private const string Namespace = "GamersKeyboard";

        /// <summary>
        /// The Views function creates one or more Views
        /// the number is depending on the device's specifications.
        /// All Views are then added to a List (List&lt;T&gt; tempViews) and packed
        /// in a readonly Collection. This Collection is returned to
        /// the calling application (Profile Editor).
        /// </summary>
        [System.CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            // Passing the default ID gives the same result as passing an empty skin ID.
            return Views(defaultSkinID);
        }


        /// <summary>
        /// The Views function creates one or more Views
        /// the number is depending on the device's specifications.
        /// All Views are then added to a List (List&lt;T&gt; tempViews) and packed
        /// in a readonly Collection. This Collection is returned to
        /// the calling application (Profile Editor).
        /// </summary>
        [System.CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            var tempViews = new List<IProfileView>();

            // The read-only wrapper is created before any view is added, but it reads through to
            // tempViews, so the views added below still appear in the returned collection.
            ReadOnlyCollection<IProfileView> viewCollection = new ReadOnlyCollection<IProfileView>(tempViews);

            string skinName;

            // A null or empty skin ID selects the default skin.
            if ((skinID == string.Empty) || (skinID == null))
            {
                skinName = Namespace + "." + defaultSkinID;
            }
            else
            {
                // Dashes become underscores so the ID matches the resource prefix, e.g. "ab-cd"
                // gives "GamersKeyboard._ab_cd".
                skinName = Namespace + "._" + skinID.Replace('-', '_'); 
            }

            var viewInterface = new ViewInterface(Assembly.GetExecutingAssembly(), skinName);
            // If no resource exists under the chosen skin name, the default skin is used instead,
            // so a missing skin never leaves the picture view without an image.
            if (viewInterface.IsValidResource == false)
            {
                skinName = Namespace + "." + defaultSkinID; // fall to default in case of a false skin
            }

            // Use this to add more than one view
            // remove this, if only using just one View
            tempViews.Clear();

            var BMPview = ViewHelpers.GetInitializedView("BmpView.dll", skinName, null, skinName + ".keyboard.ico");

            // A view that fails to load is skipped, so the returned collection may hold one view
            // or none.
            if (BMPview != null)
            {
                BMPview.BackColor = Color.Black;
                tempViews.Add(BMPview);
            }

            var GridPlusView = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);

            if (GridPlusView != null)
            {
                tempViews.Add(GridPlusView);
            }

            return viewCollection;
        }
    }
}
