/*
 * Builds the list of views for a profile device. It turns a skin ID into an embedded resource name
 * and falls back to the default name when that resource is not valid. It then loads a background
 * image view and a grid editor view through ViewHelpers, skipping any that come back null, so the
 * list holds zero, one or two views.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Zalvazo.Interfaces;
using Zalvazo.Views;


namespace P990_P2900
{
  public class Controller : IProfileDevice
  {
    /// <summary>
    /// Serves both as the default skin argument and as the resource name suffix on fallback.
    /// </summary>
    const string defaultSkinID = "_5159d4ce_d926_4a60_8b1a_92ba10e1a045";
    const string Namespace = "P990_P2900";

    [CLSCompliant(false)]
    public System.Collections.ObjectModel.ReadOnlyCollection<IProfileView> Views()
    {
      return this.Views(defaultSkinID);
    }

    [CLSCompliant(false)]
    public System.Collections.ObjectModel.ReadOnlyCollection<IProfileView> Views(string skinID)
    {
      List<IProfileView> theList = new List<IProfileView>();
      // The read-only wrapper is made before any view is added; it wraps theList, so later Adds
      // show through it.
      System.Collections.ObjectModel.ReadOnlyCollection<IProfileView> returnList = new System.Collections.ObjectModel.ReadOnlyCollection<IProfileView>(theList);
      string ResourceID;
      if ((skinID == String.Empty) || (skinID == null))
      {
        ResourceID = Namespace + "." + defaultSkinID;
      }
      else
      {
        // Example: skin ID "ab-cd" becomes "P990_P2900._ab_cd", matching the default ID's leading
        // underscore and underscores in place of hyphens.
        ResourceID = Namespace + "._" + skinID.Replace('-', '_');
      }
      // Check if the specified view actually exists: otherwise fail over to the default
      ViewInterface viewInterface = new ViewInterface(Assembly.GetExecutingAssembly(), ResourceID);
      if (!viewInterface.IsValidResource)
      {
        ResourceID = Namespace + "." + defaultSkinID;
      }
      theList.Clear();

      // Load the background image view, using BmpView.dll
      IProfileView newView = ViewHelpers.GetInitializedView(
        "BmpView.dll",                                        // ViewDLL
        ResourceID,                                            // ViewNamespace
        null,                                                   // ViewClassName
        ResourceID + ".pad.ico");                     // ViewIcon         
      if (newView != null)
      {
        // Only the background view has its back colour set here.
        newView.BackColor = System.Drawing.Color.White;
        theList.Add(newView);
      }

      // Load the grid editor view, using GridPlusView.dll
      newView = ViewHelpers.GetInitializedView(
        "GridPlusView.dll",                                // ViewDLL
        null,                                                       // ViewNamespace
        null,                                                       // ViewClassName
        null);                                                      // ViewIcon
      if (newView != null)
      {
        theList.Add(newView);
      }

      return returnList;
    }
  }
}
