using System;

namespace BraveRia.Schema.SD
{
    /// <summary>
    /// Root of a profile: its command list and the controllers it programs.
    /// </summary>
    public sealed class Profile : Base
    {
        private const string s_tag = "profile";
        private string m_name;
        private int m_version;

        public Profile(Base parent) : base(parent) { }

        public static Profile CreateNode(Base parent) { return new Profile(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }

        public string Name { get { return m_name; } set { m_name = value; } }
        public int Version { get { return m_version; } set { m_version = value; } }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            stream.Persist(this, "name", ref m_name, null);
            stream.Persist(this, "version", ref m_version, 0);
        }
    }

    /// <summary>
    /// Container of the profile's controllers.
    /// </summary>
    public sealed class Controllers : Base
    {
        private const string s_tag = "controllers";

        public Controllers(Base parent) : base(parent) { }

        public static Controllers CreateNode(Base parent) { return new Controllers(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }

        /// <summary>
        /// The controller of the device type with this Guid, or null.
        /// </summary>
        public Controller FindController(Guid guid)
        {
            return FindChild(delegate (Base b) { Controller c = b as Controller; return c != null && c.Guid == guid; }) as Controller;
        }
    }

    /// <summary>
    /// One device type: its control templates (ControlList) and its shifts (ShiftList).
    /// </summary>
    public sealed class Controller : Base
    {
        private const string s_tag = "controller";
        private Guid m_guid;
        private string m_name;

        public Controller(Base parent) : base(parent) { }

        public static Controller CreateNode(Base parent) { return new Controller(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }

        public Guid Guid { get { return m_guid; } }

        public override string ToString() { return m_name; }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            stream.Persist(this, "guid", ref m_guid, Guid.Empty);
            stream.Persist(this, "name", ref m_name, null);
        }
    }

    /// <summary>
    /// Root of a device seed file: the device type's built-in commands (a CommandList) and its
    /// controller template (a Controller). Plugin is the file name of the plug-in DLL.
    /// </summary>
    public sealed class DeviceSeed : Base
    {
        private const string s_tag = "seed";
        private Guid m_guid;
        private string m_name;
        private string m_plugin;

        public DeviceSeed(Base parent) : base(parent) { }

        public static DeviceSeed CreateNode(Base parent) { return new DeviceSeed(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }

        public Guid Guid { get { return m_guid; } }
        public string Name { get { return m_name; } }
        public string Plugin { get { return m_plugin; } }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            stream.Persist(this, "guid", ref m_guid, Guid.Empty);
            stream.Persist(this, "name", ref m_name, null);
            stream.Persist(this, "plugin", ref m_plugin, null);
        }
    }
}
