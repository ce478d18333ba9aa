/*
 * Builds the read-only list of profile views for this device from a skin resource embedded in this
 * assembly. Views turns a skin ID into a resource name, checks it with ViewInterface and falls
 * back to the default skin if it is invalid. It then loads a bitmap view and a grid view, and adds
 * each one only if it loaded.
 */
using System;
using Zalvazo.Interfaces;
using Zalvazo.Views;
using System.Drawing;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace CyborgMouse
{
    public class Controller : IProfileDevice
    {

        public Controller()
        {
            

        }



        /// <summary>
        /// Already in resource-name form, with a leading underscore and underscores in place of
        /// hyphens.
        /// </summary>
        const string defaultSkinID  = "_2E6CEC68_F3B2_4870_8E35_6AB2D817AF9A";

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            return Views(defaultSkinID);
        }


        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views( string skinId )
        {
            string skinResource;
            
            if( string.IsNullOrEmpty(skinId) )
            {
                skinResource = Namespace + "." + defaultSkinID;
            }
            else
            {
                // For example, the ID "a-b" becomes "CyborgMouse._a_b", the same form as the
                // default.
                skinResource = Namespace + "._" + skinId.Replace('-', '_');
            }

            //Make sure there are no errors in the skin definition;
            ViewInterface skinValidationTest = new ViewInterface(Assembly.GetExecutingAssembly(), skinResource);

            if( !skinValidationTest.IsValidResource )
            {
                //The definition has some errors, so switch to the default skin instead
                skinResource = Namespace + "." + defaultSkinID;

            }

            // Each call fills a list of its own, so collections returned earlier keep their views.
            List<IProfileView> lViews = new List<IProfileView>();

            // The icon's resource name is built from whichever skin resource was chosen.
            IProfileView bmpView = ViewHelpers.GetInitializedView("BmpView.dll", skinResource, null, skinResource + ".cyborg_mouse.ico");

            if (bmpView != null)
            {
                bmpView.BackColor = Color.Black;
                lViews.Add(bmpView);
            }

            IProfileView gridView = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);

            if (gridView != null)
                lViews.Add(gridView);

            // Either view may be missing, so the collection can hold zero, one or two views.
            return new ReadOnlyCollection<IProfileView>(lViews);
        }

        const string Namespace = "CyborgMouse";

    }
}
