/*
 * Pairs a node with a message; Node can be reassigned later, Msg cannot.
 */
namespace BraveRia
{
    public class MsgListItem
    {
        Base m_node;
        string m_msg;
        public Base Node { get { return m_node; } set { m_node = value; } }
        public string Msg { get { return m_msg; } }
        public MsgListItem(Base node, string msg) { m_node = node; m_msg = msg; }
    }
}
