namespace Cyborg_V3_Pad
{
    using Zalvazo.Interfaces;
    using Zalvazo.Views;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Reflection;

    /// <summary>Controller class.</summary>
    /// <seealso cref="Zalvazo.Interfaces.IProfileDevice"/>
    public class Controller : IProfileDevice
    {
        const string defaultSkinID = "_0f98c1cc_9561_4968_96d3_93188ed5a0c9";
        private const string Namespace = @"Cyborg_V3_Pad";

        /// <summary>Returns default set of profile views for the device.</summary>
        /// <returns>The default set of profile views for the device.</returns>
        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            return Views(defaultSkinID);
        }

        /// <summary>Returns set of profile views for the device using the specified skin.</summary>
        /// <param name="skinID">
        /// Any string. Typically this would be the guid of the skin that defines the app's colour scheme.
        /// Specific views may look for a resource in the from of an image with name
        /// Cyborg_V3_Pad._SkinID+".bmp". If such an image exists it will be displayed on the
        /// device's single colour display.
        /// </param>
        /// <returns>The set of profile views for the device.</returns>
        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> views = new List<IProfileView>();
            // The read-only wrapper is created before any view is added; it wraps the same list,
            // so views added below still show through it.
            ReadOnlyCollection<IProfileView> readOnlyViews = new ReadOnlyCollection<IProfileView>(views);
            // if no skin is specified, fill in the default resource string here
            string resourceString;
            // A null or empty skin falls back to the default resource name; the default ID already
            // starts with an underscore, so no "_" is inserted for it.
            if (skinID == String.Empty || skinID == null) resourceString = Namespace + "." + defaultSkinID;
            else resourceString = Namespace + "._" + skinID.Replace('-', '_');
            ViewInterface viewInterface = new ViewInterface(Assembly.GetExecutingAssembly(), resourceString);
            // If no resource matches the requested skin, the default skin image is used instead.
            if (!viewInterface.IsValidResource) resourceString = Namespace + "." + defaultSkinID;
            views.Clear();
            IProfileView v;

            // if the plugin uses the ViewInterface class this code will load the control panel images 
            // from the plugin dll's resources
            v = ViewHelpers.GetInitializedView("BmpView.dll", resourceString, null, resourceString + ".pad.ico");
            // A view that fails to load is left out rather than added as null, so the result may
            // hold fewer than two views.
            if (v != null)
            {
                v.BackColor = Color.Black; // this is fixing the colour of the background

                // otherwise the alpha channel is causing
                // problems
                views.Add(v);
            }

            // Add the Grid Plus View
            v = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
            if (v != null)
            {
                views.Add(v);
            }

            return readOnlyViews;
        }
    }
}
