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



        const string defaultSkinID  = "_2E6CEC68_F3B2_4870_8E35_6AB2D817AF9A";

        /// <summary>
        /// Wraps the shared static list, so it always reflects the latest Views call; callers of
        /// earlier calls see their results replaced.
        /// </summary>
        readonly ReadOnlyCollection<IProfileView> readOnlyViews = new ReadOnlyCollection<IProfileView>(lViews);
       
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
                skinResource = Namespace + "._" + defaultSkinID;
            }
            else
            {
                // Resource names use underscores, so a hyphenated skin GUID is converted, e.g.
                // "2E6C-..." becomes "CyborgMouse._2E6C_...".
                skinResource = Namespace + "._" + skinId.Replace('-', '_');
            }

            //Make sure there are no errors in the skin definition;
            ViewInterface skinValidationTest = new ViewInterface(Assembly.GetExecutingAssembly(), skinResource);

            if( !skinValidationTest.IsValidResource )
            {
                //The definition has some errors, so switch to the default skin instead
                skinResource = Namespace + "._" + defaultSkinID;

            }

            // The list is static and shared by every Controller, so it is emptied before refilling
            // to avoid piling up views across calls.
            lViews.Clear();

            IProfileView head = ViewHelpers.GetInitializedView("BmpView.dll", skinResource, null, skinResource + ".cyborg_mouse.ico");

            // A view that fails to load is left out, so the result may hold zero, one or two
            // views.
            if (head != null)
            {
                head.BackColor = Color.Black;
                lViews.Add(head);
            }

            IProfileView overlay = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);

            if (overlay != null)
                lViews.Add(overlay);

            return readOnlyViews;
        }

        /// <summary>
        /// Declared static so the instance initializer above can reference it.
        /// </summary>
        private static List<IProfileView> lViews = new List<IProfileView>();

        const string Namespace = "CyborgMouse";

    }
}
