/*
 * Carries the parse context given to a node's StartElement and EndElement: parent, tag, XML
 * attributes, the node and a message list.
 */
using System.Collections.Generic;

namespace BraveRia
{
    public class ParseParams
    {
        Base m_parent;
        string m_tag;
        Dictionary<string, string> m_attributes;
        Base m_node;
        IMsgList m_msgList;

        public Base Parent { get { return m_parent; } set { m_parent = value; } }
        public string Tag { get { return m_tag; } set { m_tag = value; } }
        public Dictionary<string, string> XmlAttributes { get { return m_attributes; } }
        public Base Node { get { return m_node; } set { m_node = value; } }
        public IMsgList MsgList { get { return m_msgList; } set { m_msgList = value; } }

        public ParseParams(Base parent, string tag, Dictionary<string, string> attributes, IMsgList msgList)
        {
            m_parent = parent;
            m_tag = tag;
            m_attributes = attributes;
            m_msgList = msgList;
        }

        // Constructor that takes the node itself and uses its parent.
        public ParseParams(Base node, string tag, IMsgList msgList) : this((node != null) ? node.Parent : null, tag, null, msgList)
        {
            // Note: the attribute collection is null for this constructor
            m_node = node;
        }
    }
}
