using System;
using System.Collections.Generic;

namespace BraveRia.Schema.SD
{
    /// <summary>
    /// The controller's control templates. Controls is the flat, indexed list of the templates
    /// (children included) that the editor builds at run time; it is not persisted.
    /// </summary>
    public sealed class ControlList : Base
    {
        private const string s_tag = "controls";
        private readonly List<NodeControl> m_controls = new List<NodeControl>();

        public ControlList(Base parent) : base(parent) { }

        public static ControlList CreateNode(Base parent) { return new ControlList(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }

        public List<NodeControl> Controls { get { return m_controls; } }
    }

    /// <summary>
    /// A control of the device, either a template in the ControlList or its assignment in a
    /// shift. Hid is (usage page &lt;&lt; 16) | usage. Template and Index are set at run time.
    /// </summary>
    public abstract class NodeControl : Base
    {
        private uint m_hid;
        private string m_name;
        private NodeControl m_template;
        private int m_index;

        protected NodeControl(Base parent) : base(parent) { }

        public override ISchema Schema { get { return SD.Schema.Instance; } }

        public uint Hid { get { return m_hid; } }

        /// <summary>
        /// Without a name of its own the control shows its template's name.
        /// </summary>
        public string Name
        {
            get { return (m_name == null && m_template != null) ? m_template.Name : m_name; }
            set { m_name = value; }
        }

        public NodeControl Template { get { return m_template; } set { m_template = value; } }
        public int Index { get { return m_index; } set { m_index = value; } }

        /// <summary>
        /// The first control under parent with this Hid, children searched depth first; null if
        /// none.
        /// </summary>
        public static NodeControl FindControl(uint hid, Base parent)
        {
            foreach (Base b in parent)
            {
                NodeControl c = b as NodeControl;
                if (c == null) continue;
                if (c.Hid == hid) return c;
                c = FindControl(hid, c);
                if (c != null) return c;
            }
            return null;
        }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            stream.Persist(this, "hid", ref m_hid, 0);
            stream.Persist(this, "name", ref m_name, null);
        }
    }

    /// <summary>
    /// Names of the roles a programmable control can take, as written in the "role" attribute.
    /// </summary>
    public sealed class PersistRole : ValidUInt32StringPairs
    {
        /// <summary>
        /// NoRole (DEFAULT) means the control takes its role from the shift it falls back to;
        /// Unprogrammed means it does nothing and does not fall back.
        /// </summary>
        public enum EnumRoleType : uint
        {
            Unprogrammed, NoRole, Bands, Directional, Mouse, Mouse2, MOUSE_HAT,
            DEFAULT = NoRole, AXIS_REGULAR = Bands, AXIS_MOUSE_X = Mouse, AXIS_MOUSE_Y = Mouse2,
            MOUSE_X_AXIS = Mouse, MOUSE_Y_AXIS = Mouse2
        }

        internal static readonly PersistRole Instance = new PersistRole();

        private PersistRole()
        {
            Add((uint)EnumRoleType.Unprogrammed, "Unprogrammed");
            Add((uint)EnumRoleType.NoRole, "NoRole");
            Add((uint)EnumRoleType.Bands, "Bands");
            Add((uint)EnumRoleType.Directional, "Directional");
            Add((uint)EnumRoleType.Mouse, "Mouse");
            Add((uint)EnumRoleType.Mouse2, "Mouse2");
            Add((uint)EnumRoleType.MOUSE_HAT, "MouseHat");
        }
    }

    /// <summary>
    /// A control that can be programmed in a shift. Its role, its envelope (the band layout) and
    /// its mapping (the commands) each fall back on their own to the shift's fallback shift; the
    /// editor stores where each chain ends in the *FallbackEndPoint properties (not persisted).
    /// </summary>
    public abstract class ControlProgrammable : NodeControl
    {
        public delegate bool IsFallingBackDelegate(ControlProgrammable c);

        private uint m_role = (uint)PersistRole.EnumRoleType.NoRole;
        private ControlProgrammable m_roleFallbackEndPoint;
        private ControlProgrammable m_envelopeFallbackEndPoint;
        private ControlProgrammable m_mappingFallbackEndPoint;

        protected ControlProgrammable(Base parent) : base(parent) { }

        public PersistRole.EnumRoleType RoleType
        {
            get { return (PersistRole.EnumRoleType)m_role; }
            set { m_role = (uint)value; }
        }

        public ControlProgrammable RoleFallbackEndPoint { get { return m_roleFallbackEndPoint; } set { m_roleFallbackEndPoint = value; } }
        public ControlProgrammable EnvelopeFallbackEndPoint { get { return m_envelopeFallbackEndPoint; } set { m_envelopeFallbackEndPoint = value; } }
        public ControlProgrammable MappingFallbackEndPoint { get { return m_mappingFallbackEndPoint; } set { m_mappingFallbackEndPoint = value; } }

        /// <summary>
        /// The control whose programming is in effect: the role fallback end point while this
        /// control falls back (null if none is known), else this control.
        /// </summary>
        public ControlProgrammable RoleProgramming
        {
            get { return RoleFallback(this) ? m_roleFallbackEndPoint : this; }
        }

        /// <summary>
        /// True when the control holds a role of its own, neither falling back nor unprogrammed.
        /// </summary>
        public bool Programmed
        {
            get { return RoleType != PersistRole.EnumRoleType.NoRole && RoleType != PersistRole.EnumRoleType.Unprogrammed; }
        }

        /// <summary>
        /// The command of the band whose Value is slot (button: 1 = pressed; hat: the notch), or
        /// Guid.Empty when the control is not programmed with bands or has no such band.
        /// </summary>
        public Guid Command(int slot)
        {
            if (RoleType == PersistRole.EnumRoleType.Bands && slot >= 0)
            {
                Band band = FindBand((uint)slot);
                if (band != null) return band.Command;
            }
            return Guid.Empty;
        }

        public static bool RoleFallback(ControlProgrammable c)
        {
            return c.RoleType == PersistRole.EnumRoleType.NoRole;
        }

        /// <summary>
        /// Falls back for its envelope when its role falls back, or when it is banded without any
        /// band of its own.
        /// </summary>
        public static bool EnvelopeFallback(ControlProgrammable c)
        {
            return RoleFallback(c)
                || (c.RoleType == PersistRole.EnumRoleType.Bands && c.FindBand(delegate (Band b) { return true; }) == null);
        }

        /// <summary>
        /// Falls back for its mapping when its role falls back, or when its bands or directions
        /// carry no command.
        /// </summary>
        public static bool MappingFallback(ControlProgrammable c)
        {
            switch (c.RoleType)
            {
                case PersistRole.EnumRoleType.NoRole:
                    return true;
                case PersistRole.EnumRoleType.Bands:
                    return c.FindBand(delegate (Band b) { return b.Command != Guid.Empty; }) == null;
                case PersistRole.EnumRoleType.Directional:
                    Directional d = c.FindChild(Directional.StaticTag) as Directional;
                    return d == null || (d.Up == Guid.Empty && d.Down == Guid.Empty);
                default:
                    return false;
            }
        }

        /// <summary>
        /// The programmable template with this Hid in the list, children searched depth first (a
        /// ministick may share its Hid with its axis); null if none.
        /// </summary>
        public static NodeControl FindProgrammableControl(uint hid, ControlList list)
        {
            return FindProgrammable(hid, list);
        }

        private static ControlProgrammable FindProgrammable(uint hid, Base parent)
        {
            foreach (Base b in parent)
            {
                ControlProgrammable c = b as ControlProgrammable;
                if (c != null && c.Hid == hid) return c;
                c = FindProgrammable(hid, b);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>
        /// The control's own band whose Value is value, or null.
        /// </summary>
        public Band FindBand(uint value)
        {
            return FindBand(delegate (Band b) { return b.Value == value; });
        }

        private Band FindBand(Predicate<Band> match)
        {
            Bands bands = FindChild(Bands.StaticTag) as Bands;
            if (bands != null)
            {
                foreach (Base b in bands)
                {
                    Band band = b as Band;
                    if (band != null && match(band)) return band;
                }
            }
            return null;
        }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            base.Persist(stream, msgSink);
            stream.Persist(this, "role", PersistRole.Instance, ref m_role, (uint)PersistRole.EnumRoleType.NoRole);
        }
    }

    public sealed class ControlButton : ControlProgrammable
    {
        private const string s_tag = "button";
        private bool m_latchable;
        private bool m_latched;

        public ControlButton(Base parent) : base(parent) { }

        public static ControlButton CreateNode(Base parent) { return new ControlButton(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }

        public bool Latchable { get { return m_latchable; } }
        public bool Latched { get { return m_latched; } set { m_latched = value; } }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            base.Persist(stream, msgSink);
            stream.Persist(this, "latchable", ref m_latchable, false);
            stream.Persist(this, "latched", ref m_latched, false);
        }
    }

    public sealed class ControlAxis : ControlProgrammable
    {
        /// <summary>
        /// DividerToRight draws 0 % at the bottom of the band column, DividerToLeft at the top.
        /// </summary>
        public enum EnumAxisOrientation { DividerToLeft, DividerToRight }

        private const string s_tag = "axis";
        private uint m_orientation = (uint)EnumAxisOrientation.DividerToLeft;

        public ControlAxis(Base parent) : base(parent) { }

        public static ControlAxis CreateNode(Base parent) { return new ControlAxis(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }

        public EnumAxisOrientation Orientation { get { return (EnumAxisOrientation)m_orientation; } }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            base.Persist(stream, msgSink);
            stream.Persist(this, "orientation", EnumNames<EnumAxisOrientation>.Instance, ref m_orientation, (uint)EnumAxisOrientation.DividerToLeft);
        }
    }

    /// <summary>
    /// A hat switch; its bands are its notches, Value 0 to 8.
    /// </summary>
    public sealed class ControlHat : ControlProgrammable
    {
        private const string s_tag = "hat";

        public ControlHat(Base parent) : base(parent) { }

        public static ControlHat CreateNode(Base parent) { return new ControlHat(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
    }

    /// <summary>
    /// A slider; its programmable parts are its child buttons.
    /// </summary>
    public sealed class ControlSlider : NodeControl
    {
        private const string s_tag = "slider";

        public ControlSlider(Base parent) : base(parent) { }

        public static ControlSlider CreateNode(Base parent) { return new ControlSlider(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
    }

    /// <summary>
    /// A ministick; its programmable parts are its child axes and buttons.
    /// </summary>
    public sealed class ControlMiniStick : NodeControl
    {
        private const string s_tag = "ministick";

        public ControlMiniStick(Base parent) : base(parent) { }

        public static ControlMiniStick CreateNode(Base parent) { return new ControlMiniStick(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
    }

    public sealed class ControlMousePointer : NodeControl
    {
        private const string s_tag = "mousepointer";

        public ControlMousePointer(Base parent) : base(parent) { }

        public static ControlMousePointer CreateNode(Base parent) { return new ControlMousePointer(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
    }
}
