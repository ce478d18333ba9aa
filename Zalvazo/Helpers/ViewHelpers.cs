using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zalvazo.Interfaces;

namespace Zalvazo.Helpers
{
    /// <summary>
    /// The view loader under the name some plug-ins call; skins and icons come from the plug-in
    /// that calls it.
    /// </summary>
    public static class ViewHelpers
    {
        [CLSCompliant(false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IProfileView GetInitializedView(string dllName, string resources, string newName, string newIcon)
        {
            return Zalvazo.Views.ViewHelpers.GetInitializedView(Assembly.GetCallingAssembly(), dllName, resources, newName, newIcon);
        }
    }
}
