/*
 * Builds the ST290Pro device's profile views. A skin ID is turned into a resource name in this
 * assembly, and the default skin is used instead when that resource is missing. A BmpView with
 * that skin and a GridPlusView are then loaded by DLL name, and each one that loads is returned in
 * a read-only collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Reflection;
using Zalvazo.Views;
using Zalvazo.Interfaces;

namespace ST290Pro
{
    public class Controller : IProfileDevice
    {
        // Purpose:
        // Allow us to change look by providing an externally dynamic view
        private const string defaultSkinID = "_b822f88b_0cac_40c6_8d2f_4c99a5ea30ca";

        // Purpose:
        // Name of this namespace
        private const string Namespace = "ST290Pro";

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            return Views(defaultSkinID);
        }

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> mViews = new List<IProfileView>();
            // The wrapper shows the list's later contents because it wraps the list rather than
            // copying it.
            ReadOnlyCollection<IProfileView> roViews = new ReadOnlyCollection<IProfileView>(mViews);

            string skin;

            if (skinID == string.Empty || skinID == null)
            {
                skin = Namespace + "." + defaultSkinID;
            }
            else
            {
                // A skin ID such as "ab-cd" becomes "ST290Pro._ab_cd", the same form as
                // defaultSkinID.
                skin = Namespace + "._" + skinID.Replace('-', '_');
            }

            ViewInterface viFinder = new ViewInterface(Assembly.GetExecutingAssembly(), skin);
            // Fall back when this assembly has no resource by that name.
            if (!viFinder.IsValidResource)
            {
                skin = Namespace + "." + defaultSkinID;
            }

            mViews.Clear();

            IProfileView pView;

            // BmpView
            {
                pView = ViewHelpers.GetInitializedView("BmpView.dll", skin, null, skin + @".ST290Pro.ico");
                if (pView != null)
                {
                    // This BmpView will display black when not enabled.
                    pView.BackColor = Color.Black;
                    mViews.Add(pView);
                }
            }

            // GridPlusView
            {
                pView = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
                if (pView != null)
                    mViews.Add(pView);
            }

            return roViews;
        }
    }
}
