/*
 * Defines the nodes of a command list: a container, the abstract Command with its Guid and name,
 * three concrete command kinds that differ only in their tag, and the blocks of an action command.
 * Each concrete node exposes a CreateNode factory and a StaticTag, and the SD schema registers the
 * pair so that a reader can build the node from its element name. Attribute values pass through
 * each node's Persist override, with the default given as the last argument. Every node returns
 * the one shared SD schema from its Schema property.
 */
using System;

namespace BraveRia.Schema.SD
{
    /// <summary>
    /// The commands a profile (or a device seed) defines. Assignments refer to them by Guid.
    /// </summary>
    public sealed class CommandList : Base
    {
        private const string s_tag = "commands";

        public CommandList(Base parent) : base(parent) { }

        public static CommandList CreateNode(Base parent) { return new CommandList(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }

        /// <summary>
        /// The first command with this Guid, or null.
        /// </summary>
        public Command GetCommand(Guid guid)
        {
            // Walks only the direct children in order and skips any that are not commands, so when
            // two commands share a Guid the earlier one wins; a command never given a guid keeps
            // Guid.Empty and so matches a search for Guid.Empty.
            foreach (Base b in this)
            {
                Command command = b as Command;
                if (command != null && command.Guid == guid) return command;
            }
            return null;
        }
    }

    /// <summary>
    /// A command of the command list, known to assignments by its Guid.
    /// </summary>
    public abstract class Command : Base
    {
        private Guid m_guid;
        private string m_name;

        protected Command(Base parent) : base(parent) { }

        public override ISchema Schema { get { return SD.Schema.Instance; } }

        public Guid Guid { get { return m_guid; } set { m_guid = value; } }
        public string Name { get { return m_name; } set { m_name = value; } }

        /// <summary>
        /// The three concrete kinds add no attributes of their own, so guid and name are all that
        /// any command carries.
        /// </summary>
        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            stream.Persist(this, "guid", ref m_guid, Guid.Empty);
            stream.Persist(this, "name", ref m_name, null);
        }
    }

    /// <summary>
    /// A command played as a sequence of action blocks.
    /// </summary>
    public sealed class CommandAction : Command
    {
        private const string s_tag = "action";

        public CommandAction(Base parent) : base(parent) { }

        public static CommandAction CreateNode(Base parent) { return new CommandAction(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
    }

    /// <summary>
    /// Identical to CommandAction except for its tag.
    /// </summary>
    public sealed class CommandCycle : Command
    {
        private const string s_tag = "cycle";

        public CommandCycle(Base parent) : base(parent) { }

        public static CommandCycle CreateNode(Base parent) { return new CommandCycle(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
    }

    public sealed class CommandTemporal : Command
    {
        private const string s_tag = "temporal";

        public CommandTemporal(Base parent) : base(parent) { }

        public static CommandTemporal CreateNode(Base parent) { return new CommandTemporal(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
    }

    /// <summary>
    /// One block of an action command. Key is the key a key block sends, by its
    /// System.Windows.Forms.Keys name (for example "A" or "ControlKey").
    /// </summary>
    public sealed class ActionBlock : Base
    {
        public enum EnumBlockType { KeyBlock, DelayBlock }
        public enum EnumPlaybackType { Press, Hold }

        private const string s_tag = "block";
        /// <summary>
        /// These are held as uint because the enum-name Persist overload takes a ref uint; the
        /// read-only properties below cast them back to the enums.
        /// </summary>
        private uint m_blockType = (uint)EnumBlockType.KeyBlock;
        private uint m_playbackType = (uint)EnumPlaybackType.Press;
        private string m_key;

        public ActionBlock(Base parent) : base(parent) { }

        public static ActionBlock CreateNode(Base parent) { return new ActionBlock(parent); }

        public static string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }
        public override ISchema Schema { get { return SD.Schema.Instance; } }

        /// <summary>
        /// There are no setters, so only Persist changes block type and playback type after
        /// construction.
        /// </summary>
        public EnumBlockType BlockType { get { return (EnumBlockType)m_blockType; } }
        public EnumPlaybackType PlaybackType { get { return (EnumPlaybackType)m_playbackType; } }
        public string Key { get { return m_key; } set { m_key = value; } }

        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            // EnumNames maps each enum value to its member name, so the attribute holds text such
            // as KeyBlock or Hold rather than a number.
            stream.Persist(this, "type", EnumNames<EnumBlockType>.Instance, ref m_blockType, (uint)EnumBlockType.KeyBlock);
            stream.Persist(this, "playback", EnumNames<EnumPlaybackType>.Instance, ref m_playbackType, (uint)EnumPlaybackType.Press);
            stream.Persist(this, "key", ref m_key, null);
        }
    }
}
