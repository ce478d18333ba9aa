using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zalvazo.Exceptions;
using Zalvazo.Interfaces;
using System.IO;

namespace Zalvazo.Views
{
    public static class ViewHelpers
    {
        /// <summary>
        /// Returns null if the file is missing, no concrete class implements IDeviceView, the
        /// instance does not cast, or a type-load or view failure is caught.
        /// </summary>
        [CLSCompliant(false)]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IProfileView GetInitializedView(string dllName, string resources, string newName, string newIcon)
        {
            return GetInitializedView(Assembly.GetCallingAssembly(), dllName, resources, newName, newIcon);
        }

        /// <summary>
        /// caller is the plug-in whose skin and icon the view gets.
        /// </summary>
        internal static IProfileView GetInitializedView(Assembly caller, string dllName, string resources, string newName, string newIcon)
        {
            try
            {
                // Plain concatenation, so Views must end with a separator and dllName must be a
                // bare file name.
                string viewPath = ProfileDirectory.Directory.Views + dllName;
                if (!File.Exists(viewPath))
                {
                    return null;
                }
                
                Assembly asm = Assembly.LoadFile(viewPath);
                Type vType = GetViewClass(asm);

                if (vType != null)
                {
                    // Resources and the icon come from the calling plug-in.
                    ViewInterface vi = new ViewInterface(caller, resources);
                    
                    IDeviceView customView = Activator.CreateInstance(vType) as IDeviceView;

                    if (customView != null)
                    {
                        customView.Initialize(vi);
                        
                        // A null or empty name keeps the view's own name; an empty icon string
                        // still goes on to the lookup.
                        if (string.IsNullOrEmpty(newName) == false)
                        {
                            customView.ViewName = newName;
                        }

                        if (newIcon != null)
                        {
                            Stream icoStream = caller.GetManifestResourceStream(newIcon);
                            if (icoStream != null)
                            {
                                customView.ViewIcon = new System.Drawing.Icon(icoStream);
                                icoStream.Dispose();
                            }
                        }

                        return customView;
                    }
                }
            }
            catch (ReflectionTypeLoadException e)
            {
                PR(e.Message);
            }
            catch (ViewFailedException e)
            {
                PR(e.Message);
            }

            return null;
        }

        private static Type GetViewClass(Assembly asm)
        {
            Type vType = null;
            foreach (Type t in asm.GetTypes())
            {
                if (t.IsClass == true && t.IsAbstract == false)
                {
                    // Matches by simple name, so any interface named IDeviceView in any namespace
                    // qualifies; the first concrete class found in GetTypes order is used.
                    Type intf = t.GetInterface("IDeviceView");

                    if (intf != null)
                    {
                        vType = t;
                        break;
                    }
                }
            }
            return vType;
        }

        private static void PR(string msg)
        {
        }
    }
}
