using System;
using System.Collections.ObjectModel;
using System.Reflection;
using Zalvazo;
using Zalvazo.Interfaces;
using System.Collections.Generic;
using System.Drawing;
using Zalvazo.Views;


// The name of this namespace is what you will need to use in your SkinMap.  

//e.g. GM3200           

namespace GM3200
{
    /// <summary>
    /// This is the primary skin definition.  
    /// This is where to register all your views and skin parts.
    /// </summary>
    public class Controller : IProfileDevice
    {

        const string defaultSkinID = "_e5893414_1fdc_4fa3_bbbd_2c81ca30253d";
        const string Namespace = "GM3200";
       
       [CLSCompliant(false)]
          public ReadOnlyCollection<IProfileView> Views()
        {
              return Views(defaultSkinID);
        }
        [CLSCompliant(false)]
        public ReadOnlyCollection<IProfileView> Views(string skinID)
        {
            List<IProfileView> lviews = new List<IProfileView>();
            // The read-only wrapper is a live view over lviews, so views added below still appear
            // in the returned collection.
            ReadOnlyCollection<IProfileView> roViews = new ReadOnlyCollection<IProfileView>(lviews);
            // The namespace is redefined using the skin which implies 
           // the skin id's are unique  
            
            
            string fNamespace;
            // Both null and empty skin IDs select the default skin namespace.
            if (skinID == string.Empty || skinID == null)
            {
                fNamespace =  Namespace + "." + defaultSkinID;
                
            }
            else
            {
                // A skin ID such as "a-b" becomes "GM3200._a_b", matching the underscore-prefixed
                // form of defaultSkinID.
                fNamespace = Namespace  + "._"  +
               skinID.Replace('-', '_');
               
            }
            
            // This is built only to test whether resources exist under fNamespace; it is not added
            // as a view.
            ViewInterface viewInterface = new ViewInterface(Assembly.GetExecutingAssembly(), fNamespace);

            //if this skin isn't found then load the default skin
            if (!viewInterface.IsValidResource)
            {
                // The fallback replaces an unknown skin with the default one rather than returning
                // no views.
                fNamespace = Namespace + "." + defaultSkinID;
            }

           

            lviews.Clear();
            
            //add a logical view
            IProfileView view;
            //if the view returned is null then it is not valid         
            view = ViewHelpers.GetInitializedView("BmpView.dll", fNamespace, null, fNamespace + ".mouse.ico");
            
            if (view != null)
            {
                view.BackColor = Color.Black;
                lviews.Add(view);
            }
           
            // Order matters: the picture view is always added before the grid view.
            view = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);

            if (view != null)
            {
                lviews.Add(view);
            }         
            
            //return a collection of the views we are supporting.
            return roViews;
        }
      
    }
}
