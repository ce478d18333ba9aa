/*
 * Walks a Base tree by calling visitor delegates instead of building a list, either over a whole
 * subtree or only along a '/'-separated tag path. Each public Enum sets the shared fields m_path
 * and m_pathIndex, then hands off to a private recursive walker. Every visitor result is stored in
 * m_state, which the walkers test to skip or stop and which Enum returns. Because this state lives
 * on the instance, a visitor that starts another Enum on the same instance overwrites the outer
 * walk's path and state.
 */
namespace BraveRia
{
    public class EnumNodes
    {
        /// <summary>
        /// Result of the most recent visitor call. Enum returns whatever is left here, so a
        /// finished walk can report SkipNode or Continue as well as QuitEarly.
        /// </summary>
        private EnumNodesState m_state;

        // Cache for the path when doing a path Enum()
        private string[] m_path;

        // Current index of m_path array
        private int m_pathIndex;

        public bool QuitEarly { get { return m_state == EnumNodesState.QuitEarly; } }

        // These Enums are wierd because they don't really build up the list of nodes visited but rather
        // makes callbacks to the passed EnumNodesProc delegate/routine -> the idea is to avoid having to
        // build the list and decouple from node semantics, such as toplevel vs. child, etc...
        // Returning QuitEarly from the visitor method terminates the enumeration at that point,
        // returning SkipNode skips the children of the visited node.
        //
        // Publically visible Enum methods, wants to see a root node and a function to visit the
        // start of each node.  One version can specify an end nodes visitor, too.
        public EnumNodesState Enum(Base root, EnumNodesProc startNode)
        {
            if (root == null) throw new System.ArgumentNullException("root");
            if (startNode == null) throw new System.ArgumentNullException("startNode");
            m_path = null;
            InternalEnum(root, startNode);
            return m_state;
        }

        // Path version
        public EnumNodesState Enum(Base root, EnumNodesProc startNode, string path)
        {
            if (root == null) throw new System.ArgumentNullException("root");
            if (startNode == null) throw new System.ArgumentNullException("startNode");
            if (path == null) throw new System.ArgumentNullException("path");

            m_path = path.Split('/');
            m_pathIndex = 0;
            // Root is compared to the first element by plain tag equality, so a leading "*"
            // matches root only if its Tag is literally "*". Otherwise the first element is
            // matched against root's children: path "a/b" on a root tagged "x" visits its children
            // tagged "a" and their children tagged "b", but not root itself.
            if (root.Tag == m_path[0])
            {
                InternalEnumPath(root, startNode);
            }
            else
            {
                // Reset so that a root with no matching children returns Continue rather than a
                // value left over from an earlier walk.
                m_state = EnumNodesState.Continue;
                foreach (Base n in root)
                {
                    if (OnPath(n))
                    {
                        InternalEnumPath(n, startNode);
                        if (QuitEarly) { break; }
                    }
                }
            }
            return m_state;
        }

        // Two-ended version
        public EnumNodesState Enum(Base root, EnumNodesProc startNode, EnumNodesProc endNode)
        {
            if (root == null) throw new System.ArgumentNullException("root");
            if (endNode == null) throw new System.ArgumentNullException("endNode");
            m_path = null;
            // Only endNode is required; a null startNode selects the post-order walk that calls
            // endNode alone.
            if (startNode == null)
            {
                InternalEnumEnds(root, endNode);
            }
            else
            {
                InternalEnum(root, startNode, endNode);
            }
            return m_state;
        }

        // Two-ended path version
        public EnumNodesState Enum(Base root, EnumNodesProc startNode, EnumNodesProc endNode, string path)
        {
            if (root == null) throw new System.ArgumentNullException("root");
            if (endNode == null) throw new System.ArgumentNullException("endNode");
            if (path == null) throw new System.ArgumentNullException("path");

            m_path = path.Split('/');
            m_pathIndex = 0;
            if (root.Tag == m_path[0])
            {
                if (startNode == null)
                {
                    InternalEnumEndsPath(root, endNode);
                }
                else
                {
                    InternalEnumPath(root, startNode, endNode);
                }
            }
            else
            {
                if (startNode == null)
                {
                    m_state = EnumNodesState.Continue;
                    foreach (Base n in root)
                    {
                        if (OnPath(n))
                        {
                            InternalEnumEndsPath(n, endNode);
                            if (QuitEarly) { break; }
                        }
                    }
                }
                else
                {
                    m_state = EnumNodesState.Continue;
                    foreach (Base n in root)
                    {
                        if (OnPath(n))
                        {
                            InternalEnumPath(n, startNode, endNode);
                            if (QuitEarly) { break; }
                        }
                    }
                }
            }
            return m_state;
        }

        private bool SkipNode { get { return m_state == EnumNodesState.SkipNode; } }

        // Non-path versions of Enum
        private void InternalEnum(Base root, EnumNodesProc startNode)
        {
            // Pre-order. SkipNode leaves this node's children unvisited, but the walk goes on with
            // its siblings; QuitEarly also unwinds every enclosing loop through the checks that
            // follow each child.
            m_state = startNode(root);
            if (QuitEarly || SkipNode)
            {
                return;
            }
            foreach (Base n in root)
            {
                InternalEnum(n, startNode);
                if (QuitEarly)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Post-order: children first, then endNode(root). Since the children are already done,
        /// SkipNode from endNode changes nothing; only QuitEarly stops the walk, and then no
        /// ancestor's endNode is called.
        /// </summary>
        private void InternalEnumEnds(Base root, EnumNodesProc endNode)
        {
            foreach (Base n in root)
            {
                InternalEnumEnds(n, endNode);
                if (QuitEarly)
                {
                    return;
                }
            }
            m_state = endNode(root);

        }

        /// <summary>
        /// SkipNode from startNode skips both the children and endNode of that node; QuitEarly
        /// skips every remaining endNode call, including those of ancestors.
        /// </summary>
        private void InternalEnum(Base root, EnumNodesProc startNode, EnumNodesProc endNode)
        {
            m_state = startNode(root);
            if (QuitEarly || SkipNode)
            {
                return;
            }
            foreach (Base n in root)
            {
                InternalEnum(n, startNode, endNode);
                if (QuitEarly)
                {
                    return;
                }
            }
            m_state = endNode(root);
        }


        // Path stuff
        // Check if node is on our path (m_path[m_pathIndex] == n.Tag)
        private bool OnPath(Base root) { return m_pathIndex < m_path.Length && (m_path[m_pathIndex] == "*" || (root.Tag == m_path[m_pathIndex])); }

        // Private path versions of Enum
        private void InternalEnumPath(Base root, EnumNodesProc startNode)
        {
            m_state = startNode(root);
            if (QuitEarly || SkipNode)
            {
                return;
            }
            // Root has already matched m_path[m_pathIndex], so its children are tested against the
            // next element. For "a/b" from a root tagged "a", children tagged "b" are visited at
            // index 1, and their children are tested at index 2, which is past the end, so the
            // walk goes no deeper than the path.
            ++m_pathIndex;
            foreach (Base n in root)
            {
                if (OnPath(n))
                {
                    InternalEnumPath(n, startNode);
                    if (QuitEarly)
                    {
                        return;
                    }
                }
            }
            // Puts the index back so that root's siblings are matched at root's own level. A
            // QuitEarly return skips this step, but every path Enum resets the index to 0 before
            // it walks.
            --m_pathIndex;
        }

        private void InternalEnumEndsPath(Base root, EnumNodesProc endNode)
        {
            // The index is advanced before any visit because endNode for root runs only after its
            // children; it is decremented again before that call.
            ++m_pathIndex;
            foreach (Base n in root)
            {
                if (OnPath(n))
                {
                    InternalEnumEndsPath(n, endNode);
                    if (QuitEarly)
                    {
                        return;
                    }
                }
            }
            --m_pathIndex;
            m_state = endNode(root);
        }

        private void InternalEnumPath(Base root, EnumNodesProc startNode, EnumNodesProc endNode)
        {
            m_state = startNode(root);
            if (QuitEarly || SkipNode)
            {
                return;
            }
            ++m_pathIndex;
            foreach (Base n in root)
            {
                if (OnPath(n))
                {
                    InternalEnumPath(n, startNode, endNode);
                    if (QuitEarly)
                    {
                        return;
                    }
                }
            }
            --m_pathIndex;
            m_state = endNode(root);
        }
    }
}
