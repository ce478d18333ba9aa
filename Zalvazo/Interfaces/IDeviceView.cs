using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;

namespace Zalvazo.Interfaces
{
    /// <summary>
    /// Gives a view the named resources of its skin; null when there is no such resource.
    /// </summary>
    public interface IGetStreamData
    {
        Stream OpenStream(string name);
    }

    /// <summary>
    /// A view that a device plug-in loads from a view DLL and hands its skin.
    /// </summary>
    [CLSCompliant(false)]
    public interface IDeviceView : IProfileView
    {
        void Initialize(IGetStreamData resources);
        void SetId(string id);
    }

    /// <summary>
    /// A device plug-in: the views that edit its profiles, in the skin given by skinID.
    /// </summary>
    [CLSCompliant(false)]
    public interface IProfileDevice
    {
        ReadOnlyCollection<IProfileView> Views();
        ReadOnlyCollection<IProfileView> Views(string skinID);
    }

    /// <summary>
    /// A skin inside a plug-in's assembly: the resources named prefix + "." + name. Names are
    /// matched ordinally and case-sensitively.
    /// </summary>
    public class ViewInterface : IGetStreamData
    {
        private readonly Assembly m_assembly;
        private readonly string m_prefix;

        public ViewInterface(Assembly assembly, string resourcePrefix)
        {
            m_assembly = assembly;
            m_prefix = resourcePrefix;
        }

        /// <summary>
        /// True when the assembly holds at least one resource of this skin.
        /// </summary>
        public bool IsValidResource
        {
            get
            {
                if (m_assembly == null || m_prefix == null) return false;
                foreach (string name in m_assembly.GetManifestResourceNames())
                {
                    if (name.StartsWith(m_prefix + ".", StringComparison.Ordinal)) return true;
                }
                return false;
            }
        }

        public Stream OpenStream(string name)
        {
            if (m_assembly == null || name == null) return null;
            string full = m_prefix + "." + name;
            // GetManifestResourceStream may ignore case on some runtimes, so the name is checked
            // first.
            foreach (string resource in m_assembly.GetManifestResourceNames())
            {
                if (string.Equals(resource, full, StringComparison.Ordinal))
                    return m_assembly.GetManifestResourceStream(resource);
            }
            return null;
        }
    }
}
