/*
 * Supplies this device's profile views. It builds an embedded-resource name for the requested skin
 * and falls back to the default skin when that resource is not valid. It then creates a bitmap
 * view and a grid view through ViewHelpers, keeping each one that is not null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Reflection;
using Zalvazo.Interfaces;
using Zalvazo.Views;
namespace P880_P2500_P3000
{
    public class Controller : IProfileDevice
    {
        const string defaultSkinID = "_f84c2a5b_8bd7_417d_851e_6eadf24aeb00";
        const string Namespace = "P880_P2500_P3000";
        #region IProfileDevice Members
        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views()
        {
            // The parameterless overload always uses the default skin ID.
            return Views(defaultSkinID);
        }

        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> listViews = new List<IProfileView>();
            // The wrapper is built around listViews before filling, so views added later still
            // appear in the returned collection.
            ReadOnlyCollection<IProfileView> readOnlyCollection = new ReadOnlyCollection<IProfileView>(listViews);

            string resourceSkinDLL;
            // Null or empty selects the default; otherwise dashes become underscores after a
            // leading underscore, e.g. "ab-cd" gives "P880_P2500_P3000._ab_cd".
            if (skinID == string.Empty || skinID == null)
                resourceSkinDLL = Namespace + "." + defaultSkinID;
            else
                resourceSkinDLL = Namespace + "." + "_" + skinID.Replace('-', '_');

            // check if the resource is for this device
            ViewInterface viewInterface = new ViewInterface(Assembly.GetExecutingAssembly(), resourceSkinDLL);
            if (!viewInterface.IsValidResource)
            {
                resourceSkinDLL = Namespace + "." + defaultSkinID;// invalid use default skin
            }
            
            listViews.Clear();
            /*Create your views and load skin from embedded dll*/
            // First view
            IProfileView firstView = ViewHelpers.GetInitializedView("BmpView.dll", resourceSkinDLL, null, resourceSkinDLL + ".pad.ico");
            // A null view is skipped, so the result may hold zero, one or two views.
            if (firstView != null)
            {
                firstView.BackColor = Color.White;
                listViews.Add(firstView);
            }



            // second view using GridPlusView
            IProfileView secondView = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
            if (secondView != null)
            {
                listViews.Add(secondView);
            }



            return readOnlyCollection;
        }


        #endregion//End IProfileDevice Members
    }
}
