/*
 * Pairs a node with an optional message sink; the one-argument constructor leaves the sink null.
 */
namespace BraveRia
{
    public class ValidatingPersistParams
    {
        Base m_node;
        IMsgSink m_msgSink;
        public Base Node { get { return m_node; } set { m_node = value; } }
        public IMsgSink MsgSink { get { return m_msgSink; } set { m_msgSink = value; } }

        public ValidatingPersistParams(Base node, IMsgSink msgSink) { m_node = node; m_msgSink = msgSink; }
        public ValidatingPersistParams(Base node) : this(node, null) { }
    }
}
