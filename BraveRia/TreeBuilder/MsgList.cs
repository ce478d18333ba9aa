/*
 * Collects warning and error messages, each tied to a Base node, in two separate lists that
 * callers read through read-only views. ReplaceNode lets a node swapped for another keep its
 * messages by repointing them, and Reset empties both lists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BraveRia.TreeBuilder
{
    class MsgList : IMsgList, IMsgSink
    {
        List<MsgListItem> m_warnings = new List<MsgListItem>();
        List<MsgListItem> m_errors = new List<MsgListItem>();

        // IMsgList interface
        public bool IsEmpty { get { return m_warnings.Count == 0 && 0 == m_errors.Count; } }
        /// <summary>
        /// Each call wraps the live list anew, so the wrapper reflects later additions rather than
        /// a copy.
        /// </summary>
        public ReadOnlyCollection<MsgListItem> Errors { get { return new ReadOnlyCollection<MsgListItem>(m_errors); } }
        public ReadOnlyCollection<MsgListItem> Warnings { get { return new ReadOnlyCollection<MsgListItem>(m_warnings); } }
        public void ReplaceNode(Base current, Base replacement)
        {
            Replace(current, replacement, m_warnings);
            Replace(current, replacement, m_errors);
        }

        // IMsgSink interface
        public void AppendError(Base node, string msg) { m_errors.Add(new MsgListItem(node, msg)); }
        public void AppendWarning(Base node, string msg) { m_warnings.Add(new MsgListItem(node, msg)); }

        public void Reset() { m_errors.Clear(); m_warnings.Clear(); }

        /// <summary>
        /// Gathers the positions first and assigns afterwards; items match by calling Equals on
        /// their Node, and IndexOf returns the first position holding an item equal to mi.
        /// </summary>
        static void Replace(Base current, Base replacement, List<MsgListItem> list)
        {
            // find in any list and replace it
            List<int> indices = new List<int>();
            foreach (MsgListItem mi in list)
                if (mi.Node.Equals(current))
                    indices.Add(list.IndexOf(mi));

            foreach (int index in indices)
                list[index].Node = replacement;
        }
    }
}
