/*
 * Builds the mouse's profile views. A skin ID is mapped to an embedded resource name in this
 * assembly, and the default skin is used when the ID is empty or names no valid resource. A bitmap
 * view is then loaded from that resource, followed by a grid view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Reflection;
using Zalvazo.Interfaces;
using Zalvazo.Views;

namespace OfficeLaserMouse_M100V
{
    #region Controller
    /// <summary>
    /// The profile device views for the mouse.
    /// </summary>

    public class Controller : IProfileDevice
    {
        #region Declares

        /// <summary>
        /// The Default Skin ID.
        /// </summary>

        const string defaultSkinID = "_7030f477_b915_4466_952d_a0b209e413ee";

        /// <summary>
        /// The resource namespace.
        /// </summary>

        const string Namespace = "OfficeLaserMouse_M100V";

        #endregion

        #region Views

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            // Delegates with the default ID, which is already in resource-name form.
            return Views(defaultSkinID);
        }

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {

            List<IProfileView> views = new List<IProfileView>();
            // The read-only wrapper is made before filling, so views added later still show
            // through it.
            ReadOnlyCollection<IProfileView> readOnlyViews = new ReadOnlyCollection<IProfileView>(views);

            string viewResource;
            if (skinID == string.Empty || skinID == null)
            {
                viewResource = Namespace + "." + defaultSkinID;
            }
            else
            {
                // For example, skin ID "a-b" becomes "OfficeLaserMouse_M100V._a_b".
                viewResource = Namespace + "._" + skinID.Replace('-', '_');
            }

            ViewInterface viewInterface = new ViewInterface(Assembly.GetExecutingAssembly(), viewResource);
            // A skin ID naming no embedded resource falls back to the default.
            if (!viewInterface.IsValidResource)
            {
                viewResource = Namespace + "." + defaultSkinID;
            }

            views.Clear();

            IProfileView profileView = ViewHelpers.GetInitializedView("BmpView.dll", viewResource, null, viewResource + ".mouse.ico");
            if (profileView != null)
            {
                profileView.BackColor = Color.Black;
                views.Add(profileView);
            }

            // Loaders returning null are skipped, so the result holds zero to two views.
            profileView = ViewHelpers.GetInitializedView("GridPlusView.dll",null,null,null);
            if (profileView != null)
            {
                views.Add(profileView);
            }

            return readOnlyViews;
        }
        #endregion

    }
    #endregion
}
