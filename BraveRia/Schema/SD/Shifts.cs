using System;
using System.Collections.Generic;

namespace BraveRia.Schema.SD
{
    /// <summary>
    /// The controller's shifts. Only direct Shift children count; the editor's hidden shift lives
    /// under a NotSavedNode and is not found here.
    /// </summary>
    public sealed class ShiftList : Base
    {
        private const string s_tag = "shifts";

        public ShiftList(Base parent) : base(parent) { }

        public static ShiftList CreateNode(Base parent) { return new ShiftList(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }

        public Shift FindShift(Guid guid)
        {
            foreach (Base b in this)
            {
                Shift shift = b as Shift;
                if (shift != null && shift.Guid == guid) return shift;
            }
            return null;
        }

        /// <summary>
        /// Another shift selected by the same set of buttons as this one (shifts without a
        /// selection set count as selected by no buttons), or null.
        /// </summary>
        public Shift ClashesWithSelectionSet(Shift shift)
        {
            HashSet<uint> buttons = shift.SelectionButtons();
            foreach (Base b in this)
            {
                Shift other = b as Shift;
                if (other != null && other != shift && buttons.SetEquals(other.SelectionButtons())) return other;
            }
            return null;
        }

        /// <summary>
        /// Nothing to refresh: the shift buttons are read straight from the selection sets.
        /// </summary>
        public void UpdateShiftButtonList()
        {
        }
    }

    /// <summary>
    /// One shift state: the buttons that select it (SelectionSet), an optional shift command and
    /// the programming of every control (AssignmentList). Controls that fall back take their
    /// programming from the shift named by Fallback. Controls is the flat, indexed list of the
    /// assignments built by the editor at run time; it is not persisted.
    /// </summary>
    public sealed class Shift : Base
    {
        private const string s_tag = "shift";
        private Guid m_guid;
        private Guid m_fallback;
        private string m_name;
        private readonly List<NodeControl> m_controls = new List<NodeControl>();

        public Shift(Base parent) : base(parent) { }

        public static Shift CreateNode(Base parent) { return new Shift(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }

        public Guid Guid { get { return m_guid; } set { m_guid = value; } }
        public Guid Fallback { get { return m_fallback; } set { m_fallback = value; } }
        public string Name { get { return m_name; } set { m_name = value; } }
        public List<NodeControl> Controls { get { return m_controls; } }

        /// <summary>
        /// A shift falling back to itself has nowhere to fall back to.
        /// </summary>
        public bool GotFallback { get { return m_fallback != Guid.Empty && m_fallback != m_guid; } }

        /// <summary>
        /// The i-th control of the shift's assignment list, or null.
        /// </summary>
        public NodeControl GetChildControl(int i)
        {
            Base assignments = FindChild(AssignmentList.StaticTag);
            return (assignments == null) ? null : assignments.GetChild(i) as NodeControl;
        }

        /// <summary>
        /// The first assigned control with this Hid, children searched depth first; null if none.
        /// </summary>
        public NodeControl FindControl(uint hid)
        {
            Base assignments = FindChild(AssignmentList.StaticTag);
            return (assignments == null) ? null : NodeControl.FindControl(hid, assignments);
        }

        /// <summary>
        /// Makes the command the shift's command, reusing its ShiftCommand node, and marks that
        /// node to be saved.
        /// </summary>
        public void AssignShiftCommand(CommandAction command)
        {
            if (command == null) throw new ArgumentNullException("command");
            ShiftCommand node = FindChild(ShiftCommand.StaticTag) as ShiftCommand;
            if (node == null) node = ShiftCommand.CreateNode(this);
            node.Command = command.Guid;
            node.Save = true;
        }

        internal HashSet<uint> SelectionButtons()
        {
            HashSet<uint> buttons = new HashSet<uint>();
            Base selectionSet = FindChild(SelectionSet.StaticTag);
            if (selectionSet != null)
            {
                foreach (Base combo in selectionSet)
                {
                    foreach (Base b in combo)
                    {
                        ButtonHid hid = b as ButtonHid;
                        if (hid != null) buttons.Add(hid.Value);
                    }
                }
            }
            return buttons;
        }

        public override string ToString() { return m_name; }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            stream.Persist(this, "guid", ref m_guid, Guid.Empty);
            stream.Persist(this, "name", ref m_name, null);
            stream.Persist(this, "fallback", ref m_fallback, Guid.Empty);
        }
    }

    /// <summary>
    /// The command a shift plays when it is selected.
    /// </summary>
    public sealed class ShiftCommand : Base
    {
        private const string s_tag = "shiftcommand";
        private Guid m_command;

        public ShiftCommand(Base parent) : base(parent) { }

        public static ShiftCommand CreateNode(Base parent) { return new ShiftCommand(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }

        public Guid Command { get { return m_command; } internal set { m_command = value; } }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            stream.Persist(this, "command", ref m_command, Guid.Empty);
        }
    }

    /// <summary>
    /// The button combinations that select a shift.
    /// </summary>
    public sealed class SelectionSet : Base
    {
        private const string s_tag = "selectionset";

        public SelectionSet(Base parent) : base(parent) { }

        public static SelectionSet CreateNode(Base parent) { return new SelectionSet(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }
    }

    /// <summary>
    /// Buttons held together; its children are ButtonHid nodes.
    /// </summary>
    public sealed class ButtonCombo : Base
    {
        private const string s_tag = "combo";

        public ButtonCombo(Base parent) : base(parent) { }

        public static ButtonCombo CreateNode(Base parent) { return new ButtonCombo(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }
    }

    public sealed class ButtonHid : Base
    {
        private const string s_tag = "buttonhid";
        private uint m_value;

        public ButtonHid(Base parent) : base(parent) { }

        public static ButtonHid CreateNode(Base parent) { return new ButtonHid(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }

        public uint Value { get { return m_value; } }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            stream.Persist(this, "hid", ref m_value, 0);
        }
    }

    /// <summary>
    /// A shift's programming: one copy of each ControlList template, in template order, matched
    /// by Hid.
    /// </summary>
    public sealed class AssignmentList : Base
    {
        private const string s_tag = "assignments";

        public AssignmentList(Base parent) : base(parent) { }

        public static AssignmentList CreateNode(Base parent) { return new AssignmentList(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }
    }
}
