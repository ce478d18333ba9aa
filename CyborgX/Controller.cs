/*
 * Builds this device's views by turning a skin ID into an embedded resource name, falling back to
 * the default skin when the ID is empty or its resource isn't valid, then adding a bitmap view and
 * a grid view if each one loads.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Reflection;
using Zalvazo.Interfaces;
using Zalvazo.Views;

namespace CyborgX
{
  public class Controller : IProfileDevice
  {
    [CLSCompliant(false)]
    public ReadOnlyCollection<IProfileView> Views()
    {
      return Views(defaultSkinID);
    }

    [CLSCompliant(false)]
    public ReadOnlyCollection<IProfileView> Views(string skinID)
    {
      List<IProfileView> newList = new List<IProfileView>();
      // The read-only wrapper is made before any views are added, but it wraps newList, so later
      // additions show through it.
      ReadOnlyCollection<IProfileView> readOnlyViews = new ReadOnlyCollection<IProfileView>(newList);
      string skinResourceName;
      if ((skinID == string.Empty) || (skinID == null))
      {
        skinResourceName = Namespace + "." + defaultSkinID;
      }
      else
      {
        // A leading underscore is added and hyphens become underscores, so an ID of "a-b" gives
        // "CyborgX._a_b".
        skinResourceName = Namespace + "._" + skinID.Replace('-', '_');
      }
      ViewInterface viewInterface = new ViewInterface(Assembly.GetExecutingAssembly(), skinResourceName);
      if (!viewInterface.IsValidResource)
      {
        skinResourceName = Namespace + "." + defaultSkinID;
      }

      newList.Clear();

      // The icon name is the skin resource name plus ".CyborgX.ico".
      IProfileView view = ViewHelpers.GetInitializedView("BmpView.dll", skinResourceName, null, skinResourceName + ".CyborgX.ico");

      if (view != null)
      {
        view.BackColor = Color.Black;
        newList.Add(view);
      }

      view = ViewHelpers.GetInitializedView("GridPlusView.dll", null, null, null);

      if (view != null)
      {
        newList.Add(view);
      }

      return readOnlyViews;
    }

    private const string defaultSkinID = "_48fa7494_a60b_4238_b32f_043129ba03c5";
    const string Namespace = "CyborgX";
  }
}
