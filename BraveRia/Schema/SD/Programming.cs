using System;

namespace BraveRia.Schema.SD
{
    /// <summary>
    /// The bands of a control programmed with the Bands role.
    /// </summary>
    public sealed class Bands : Base
    {
        private const string s_tag = "bands";

        public Bands(Base parent) : base(parent) { }

        public static Bands CreateNode(Base parent) { return new Bands(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }
    }

    /// <summary>
    /// One band and its command. Value is the band's upper bound in percent on an axis, the notch
    /// (0 to 8) on a hat and 1 (pressed) on a button. CommandNode is set at run time only.
    /// </summary>
    public sealed class Band : Base
    {
        private const string s_tag = "band";
        private uint m_value;
        private Guid m_command;
        private Command m_commandNode;

        public Band(Base parent) : base(parent) { }

        public static Band CreateNode(Base parent) { return new Band(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }

        public uint Value { get { return m_value; } set { m_value = value; } }
        public Guid Command { get { return m_command; } set { m_command = value; } }
        public Command CommandNode { get { return m_commandNode; } set { m_commandNode = value; } }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            stream.PersistDecimal(this, "value", ref m_value, 0);
            stream.Persist(this, "command", ref m_command, Guid.Empty);
        }
    }

    /// <summary>
    /// An axis programmed with the Directional role: one command for each direction of travel.
    /// Sensitivity runs from 1 to 60.
    /// </summary>
    public sealed class Directional : Base
    {
        private const string s_tag = "directional";
        private Guid m_up;
        private Guid m_down;
        private uint m_sensitivity;

        public Directional(Base parent) : base(parent) { }

        public static Directional CreateNode(Base parent) { return new Directional(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }

        public Guid Up { get { return m_up; } set { m_up = value; } }
        public Guid Down { get { return m_down; } set { m_down = value; } }
        public uint Sensitivity { get { return m_sensitivity; } set { m_sensitivity = value; } }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            stream.Persist(this, "up", ref m_up, Guid.Empty);
            stream.Persist(this, "down", ref m_down, Guid.Empty);
            stream.PersistDecimal(this, "sensitivity", ref m_sensitivity, 0);
        }
    }

    /// <summary>
    /// The mouse sensitivity of an axis with a mouse role, from Min to Max.
    /// </summary>
    public abstract class SensitivityNode : Base
    {
        private uint m_sensitivity;

        protected SensitivityNode(Base parent) : base(parent) { }

        public override ISchema Schema { get { return SD.Schema.Instance; } }

        public uint Sensitivity { get { return m_sensitivity; } set { m_sensitivity = value; } }
        public uint Min { get { return 1; } }
        public uint Max { get { return 30; } }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            stream.PersistDecimal(this, "sensitivity", ref m_sensitivity, 0);
        }
    }

    public sealed class MouseX : SensitivityNode
    {
        private const string s_tag = "mousex";

        public MouseX(Base parent) : base(parent) { }

        public static MouseX CreateNode(Base parent) { return new MouseX(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
    }

    public sealed class MouseY : SensitivityNode
    {
        private const string s_tag = "mousey";

        public MouseY(Base parent) : base(parent) { }

        public static MouseY CreateNode(Base parent) { return new MouseY(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
    }
}
