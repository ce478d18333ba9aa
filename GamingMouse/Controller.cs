/*
 * Builds the read-only list of profile views for a mouse skin. A skin ID is turned into a resource
 * namespace inside this assembly, and the default skin is used when the ID is null, empty or has
 * no valid resources. Bitmap and grid views are loaded by DLL name, and each one that loads is
 * added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using System.Drawing;

using Debug = System.Diagnostics.Debug;

using Zalvazo.Interfaces;
using Zalvazo.Views;

namespace GamingMouse
{
  public class Controller : Zalvazo.Interfaces.IProfileDevice
  {
    private const string defaultSkinID = "_1f80b81e_e7c2_4ea7_8c3b_cd29efbe7dce";
    private const string Namespace = @"GamingMouse";

    // ===============================================================================
    // Methods
    // ===============================================================================
    /// <summary>
    /// Constructs the collection of view objects for the default skin.
    /// </summary>
    [CLSCompliant(false)]
    public ReadOnlyCollection<IProfileView> Views() { return Views(defaultSkinID); }

    [CLSCompliant(false)]
    public ReadOnlyCollection<IProfileView> Views(string skinID)
    {
      List<IProfileView> views = new List<IProfileView>();
      // The wrapper is made over the live list, so views added below still show up in the returned
      // collection.
      ReadOnlyCollection<IProfileView> collection = new ReadOnlyCollection<IProfileView>(views); 
      string skinNamespace; 
      ViewInterface viewInterface;

      // For example, skin ID "ab-cd" becomes namespace "GamingMouse._ab_cd"; the default ID
      // already carries its leading underscore.
      if (skinID == string.Empty || skinID == null)
        skinNamespace = Namespace + "." + defaultSkinID;	// try to load resources for the default skin
      else
        skinNamespace = Namespace + "." + "_" + skinID.Replace('-', '_');

      viewInterface = new ViewInterface(Assembly.GetExecutingAssembly(), skinNamespace);

      // Resources are checked against the executing assembly, so a skin with no embedded resources
      // falls back to the default namespace.
      if (!viewInterface.IsValidResource) 
        skinNamespace = Namespace + "." + defaultSkinID;

      // clear the list of views
	  views.Clear();

      // BmpView example      
      IProfileView bmpView = ViewHelpers.GetInitializedView("BmpView.dll", skinNamespace, null, skinNamespace + ".mouse.ico");
      // A view that fails to load is skipped, so the collection may hold zero, one or two views.
      if (bmpView != null)
      {
	bmpView.BackColor = Color.Black;
        views.Add(bmpView);
      }

      // GridView example
      IProfileView gridView = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);
      if (gridView != null)
      {
        views.Add(gridView);
      }

      return collection;
    }
  }
}
