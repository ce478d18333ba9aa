/*
 * Builds this device's list of profile views from resources embedded in the executing assembly. A
 * caller-supplied skin ID is mapped to a resource name, which falls back to the default skin when
 * it is empty or not a valid resource. The list gets a bitmap view for that skin and then a grid
 * view, each added only if the helper returns one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using Zalvazo.Interfaces;
using Zalvazo.Views;
using System.Reflection;

namespace GM2400
{
    public class Controller : IProfileDevice
    {
        private const string defaultSkinID = "_34584b18_f56a_479c_bd9a_32fb25e84db3";
        const string Namespace = "GM2400";

        /// <summary>
        /// Returns the IProfileViews supported by this device, using the default skin.
        /// </summary>
        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            return Views(defaultSkinID);
        }
        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> views = new List<IProfileView>();

            // The wrapper is made before filling, so items added to the list later still show
            // through it.
            ReadOnlyCollection<IProfileView> readOnly = new ReadOnlyCollection<IProfileView>(views);

            string fullResource;

            if (skinID == string.Empty || skinID == null)
            {
                fullResource = Namespace + ".";
                fullResource += defaultSkinID;
            }
            else
            {
                // Dashes become underscores and a leading underscore is added, so "a-b" gives
                // "GM2400._a_b", the same shape as the default name.
                fullResource = Namespace + "._";
                fullResource += skinID.Replace('-', '_');
            }

            // Check to see if this resource exists.  If not, fall back to the default skin.
            ViewInterface vi = new ViewInterface(Assembly.GetExecutingAssembly(), fullResource);
            if (!vi.IsValidResource)
            {
                fullResource = Namespace + ".";
                fullResource += defaultSkinID;
            }

            views.Clear();
            // The cursor icon is looked up under the skin resource name plus ".mouse.ico".
            IProfileView preView = ViewHelpers.GetInitializedView("BmpView.dll", fullResource, null, fullResource + ".mouse.ico");
            if (preView != null)
            {
                preView.BackColor = Color.Black;
                views.Add(preView);
            }

            // This grid view will handle all the actions.
            preView = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
            if (preView != null)
            {
                views.Add(preView);
            }

            return readOnly;
        }
    }
}
