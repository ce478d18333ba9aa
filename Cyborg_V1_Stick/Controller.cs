/*
 * Builds the profile views for this device: a bitmap view skinned from an embedded resource picked
 * by skin ID, then a grid view. The resource name comes from the ID and falls back to the default
 * skin when the ID is empty, null or names no valid resource.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Reflection;
using System.Resources;
using Zalvazo.Interfaces;
using Zalvazo.Views;

namespace Cyborg_V1_Stick
{
    public class Controller : IProfileDevice
    {
        private const string defaultSkinID = "_f6295dbe_a666_49ed_ba2c_123bbe7ee467";
        private const string Namespace = "Cyborg_V1_Stick";

        [System.CLSCompliantAttribute(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            // Uses the built-in default skin.
            return Views(Controller.defaultSkinID);
        }

        [System.CLSCompliantAttribute(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> views = new List<IProfileView>();
            // The read-only wrapper is made before filling because it wraps the list, so views
            // added below still appear in it.
            ReadOnlyCollection<IProfileView> viewCollection = new ReadOnlyCollection<IProfileView>(views);

            string skinResource;
            if (skinID == string.Empty || skinID == null)
            {
                skinResource = Namespace + "." + Controller.defaultSkinID;
            }
            else
            {
                // Example: an ID of "a-b" gives "Cyborg_V1_Stick._a_b".
                skinResource = Namespace + "._" + skinID.Replace('-', '_');
            }

            ViewInterface vi = new ViewInterface(Assembly.GetExecutingAssembly(), skinResource);
            if (!vi.IsValidResource)
            {
                skinResource = Namespace + "." + Controller.defaultSkinID;
            }

            views.Clear();

            {        
                // The icon resource name is the skin resource name with ".Cyborg_V1_Stick.ico"
                // appended.
                IProfileView view = ViewHelpers.GetInitializedView("BmpView.dll", skinResource, null, skinResource + "."+Namespace+".ico");
                // Views that fail to load are skipped, so the result can hold zero, one or two
                // views.
                if (view != null)
                {
                    view.BackColor = Color.Black;
                    views.Add(view);
                }
            }

            {
                IProfileView view = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
                if (view != null)
                {
                    views.Add(view);
                }
            }

            return viewCollection;
        }
    }
}
