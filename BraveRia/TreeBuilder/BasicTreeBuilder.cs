/*
 * Turns a stream of start-element and end-element events into a tree of Base nodes. A pluggable
 * creator makes the nodes, a validator tracks the schema position, and an error reporter decides
 * whether a failure stops the build. Starting must run first to reset the root, flags and
 * validator, each StartElement is then matched by an EndElement, and Finished settles the final
 * root. m_cur tracks the open node and Parent links form the tree. m_state holds bit flags that
 * carry a failed element's handling across its nested events, and m_skipDepth counts how deep
 * inside the skipped subtree the events are.
 */
using System.Collections.Generic;

namespace BraveRia.TreeBuilder
{
    // This class is derived from ElementHandler and here we have additional members that implement
    // knowledge about the Base interface so that we can build the Structure/Tree made of Base objects
    public class BasicTreeBuilder : IElementHandler
    {
        /// <summary>
        /// Bit flags combined with | and tested with &amp; in the helpers below; ok, the zero
        /// value, means no flag is set and the element is built normally.
        /// </summary>
        enum InternalParseStatus
        {
            ok = 0,
            error = 1,
            skip = 2,
            record = 4,
            pushedContext = 8
        }

        bool m_unknownElementsEncountered;
        bool m_errorsEncountered;
        bool m_warningsEncountered;
        /// <summary>
        /// Read by Starting: when set, the build begins with an InvisibleParent as root and current
        /// node, so top-level elements are pushed under it.
        /// </summary>
        bool useInvisibleParent;
        public bool UnknownElementsEncountered { get { return m_unknownElementsEncountered; } }
        public bool ErrorsEncountered { get { return m_errorsEncountered; } }
        public bool WarningsEncountered { set { m_warningsEncountered = value; } get { return m_warningsEncountered; } }
        public bool UseInvisibleParent
        {
            set { useInvisibleParent = value; }
            get { return useInvisibleParent; }
        }

        // a root management for building the tree
        Base m_root;
        public Base Root { get { return m_root; } set { m_root = value; } }
        /// <summary>
        /// The node that receives the next pushed child; it moves down on Push and back up through
        /// Parent on Pop.
        /// </summary>
        Base m_cur;

        /// <summary>
        /// The first node pushed into an empty builder becomes both root and current node; any
        /// later node gets the current node as its Parent and becomes current.
        /// </summary>
        void Push(Base node)
        {
            if (m_root == null)
                m_root = m_cur = node;
            else
            {
                node.Parent = m_cur;
                m_cur = node;
            }
        }

        void Pop() { m_cur = m_cur.Parent; }

        /// <summary>
        /// Number of start events seen inside the element that began skipping, counting that
        /// element itself; SkipChecking stays true until the matching end events bring it back to
        /// zero.
        /// </summary>
        int m_skipDepth;
        bool SkipChecking { get { return m_skipDepth > 0; } }
        void IncSkipDepth() { ++m_skipDepth; }
        void DecSkipDepth() { --m_skipDepth; }

        InternalParseStatus m_state;

        /// <summary>
        /// Resets the root, the current node, the three outcome flags and the parse state, then
        /// lets the validator reset its own position.
        /// </summary>
        public void Starting()
        {
            m_root = useInvisibleParent ? new InvisibleParent(null) : null;
            m_cur = m_root;
            m_unknownElementsEncountered = false;
            m_errorsEncountered = false;
            m_warningsEncountered = false;
            m_state = InternalParseStatus.ok;
            if (m_validator != null)
                m_validator.Starting();
        }

        static bool Error(InternalParseStatus status) { return (status & InternalParseStatus.error) != 0; }
        static bool Skipping(InternalParseStatus status) { return (status & InternalParseStatus.skip) != 0; }
        static bool Recording(InternalParseStatus status) { return (status & InternalParseStatus.record) != 0; }
        static bool PushedContext(InternalParseStatus status) { return (status & InternalParseStatus.pushedContext) != 0; }

        /// <summary>
        /// When not already skipping, runs the unknown-element check, schema move, creation,
        /// attribute persistence and schema validation in that order, stopping at the first
        /// failure. Only full success resets the state to ok; any failure leaves skip set, so the
        /// rest of the element's subtree is skipped.
        /// </summary>
        InternalParseStatus InternalStartElement(InternalParseStatus state, string tag, Dictionary<string, string> attributes)
        {
            ParseParams pp = new ParseParams(m_cur, tag, attributes, new MsgList());
            if (!Skipping(state))
            {
                // Assumes failure up front; each failing branch below keeps this flag and only the
                // final success branch clears it.
                state |= InternalParseStatus.skip;
                if (UnknownElement(tag))
                    OnUnknownElement(pp);
                else
                {
                    // With QuitOnError the error bit makes any failure stop the build; otherwise
                    // pushedContext records that the validator moved into the child, so the
                    // matching end event must move it back.
                    state |= QuitOnError ? InternalParseStatus.error : InternalParseStatus.pushedContext;
                    if (!SchemaMoveToChild(pp))
                    {
                        // The validator did not move, so ReturnToParent must not be called when
                        // this element ends.
                        state &= ~InternalParseStatus.pushedContext;
                        OnContextError(pp);
                    }
                    else if (!Create(pp))
                        OnNoCreate(pp);
                    else if (!NodePersistAttributes(pp))
                    {
                        // The created node failed, so a Record stands in for it; it is still
                        // pushed below, and the record flag makes its descendants be recorded too.
                        ReplaceNodeWithRecord(pp);
                        OnPersistError(pp);
                    }
                    else if (!SchemaValidStartElement(pp))
                    {
                        ReplaceNodeWithRecord(pp);
                        OnSchemaInvalidStartElement(pp);
                    }
                    else
                        state = InternalParseStatus.ok;
                }
            }
            else if (Recording(state))
            {
                // Inside a replaced element every descendant goes to OnRecord, which may supply a
                // node; otherwise a generic Record is built so the subtree is kept rather than
                // dropped.
                OnRecord(pp);
                if (pp.Node == null)
                    pp.Node = new Record(pp);
            }
            // With the error bit set nothing is pushed and the skip depth is left unchanged.
            if (!Error(state))
            {
                if (pp.Node != null)
                {
                    Push(pp.Node);
                    // A failed element that still has a node, such as a Record, sets record so
                    // that its end event pops it and its descendants are recorded.
                    if (Skipping(state))
                        state |= InternalParseStatus.record;
                }
                // Counts this element as one more level inside the skipped subtree: a failed
                // element is depth 1, its child depth 2.
                if (Skipping(state))
                    IncSkipDepth();
            }
            return state;
        }

        /// <summary>
        /// Inside a skipped subtree, unwinds the skip depth and pops only recorded nodes. Once the
        /// depth returns to zero, it undoes the validator move if one was made and clears skip,
        /// record and pushedContext so the next sibling is processed normally. Otherwise it
        /// validates the end of the current node, pops it and moves the validator back.
        /// </summary>
        InternalParseStatus InternalEndElement(InternalParseStatus state)
        {
            if (Skipping(state))
            {
                DecSkipDepth();
                if (Recording(state))
                    Pop();
                // Example: a failed element's start gives depth 1 and its child's start 2; the
                // child's end leaves 1 and keeps the flags, and the element's end reaches 0 and
                // clears them.
                if (!SkipChecking)
                {
                    if (PushedContext(state))
                        SchemaReturnToParent();
                    state &= ~(InternalParseStatus.skip | InternalParseStatus.record | InternalParseStatus.pushedContext);
                }
            }
            else // !Skipping, normal processing
            {
                // The current node's tag names the element being closed; an empty tag is used when
                // no node is open.
                ParseParams pp = new ParseParams(m_cur, m_cur != null ? m_cur.Tag : string.Empty, new MsgList());
                if (!SchemaValidEndElement(pp))
                {
                    // Returns the error state without popping, leaving the tree and the validator
                    // at the failing element.
                    if (QuitOnError)
                        return InternalParseStatus.error;
                    OnSchemaInvalidEndElement(pp);
                }
                Pop();
                SchemaReturnToParent();
            }
            return state;
        }

        /// <summary>
        /// The result is true only when the error bit is set, that is, when a failure occurred
        /// while QuitOnError was true.
        /// </summary>
        public bool StartElement(string tag, Dictionary<string, string> attributes)
        {
            m_state = InternalStartElement(m_state, tag, attributes);
            return Error(m_state);
        }

        public bool EndElement()
        {
            m_state = InternalEndElement(m_state);
            return Error(m_state);
        }

        /// <summary>
        /// Climbs Parent links from the current root to its topmost ancestor and keeps that as
        /// Root, so Root ends as a node without a Parent; an empty build leaves Root null.
        /// </summary>
        public void Finished()
        {
            for (Base n = m_root; n != null; n = n.Parent)
                m_root = n;
            m_cur = null;
        }

        // Schema Management

        ICreateNodes m_creator;
        IValidateNodes m_validator;

        /// <summary>
        /// Takes both the creator and the validator from the schema, or clears both for a null
        /// schema; with no creator every element counts as unknown and is skipped.
        /// </summary>
        public void LoadSchemaProperties(ISchema schema)
        {
            if (schema != null)
            {
                m_creator = schema.Creator;
                m_validator = schema.Validator;
            }
            else
            {
                m_creator = null;
                m_validator = null;
            }
        }

        public ICreateNodes Creator { get { return m_creator; } set { m_creator = value; } }
        public IValidateNodes Validator { get { return m_validator; } set { m_validator = value; } }

        bool UnknownElement(string tag)
        {
            // Set only for an element the creator does not know; it stays set until Starting.
            bool unknown = m_creator == null || !m_creator.IsKnown(tag);
            if (unknown) m_unknownElementsEncountered = true;
            return unknown;
        }

        bool SchemaMoveToChild(ParseParams pp) { return m_validator == null || m_validator.MoveToChild(pp); }
        /// <summary>
        /// Fails when there is no creator or the creator returns null; a created node is marked
        /// Save.
        /// </summary>
        bool Create(ParseParams pp)
        {
            bool ret = false;
            if (m_creator != null)
            {
                pp.Node = m_creator.Create(pp.Tag, pp.Parent);
                if (pp.Node != null)
                {
                    pp.Node.Save = true;
                    ret = true;
                }
            }
            return ret;
        }
        /// <summary>
        /// Returns false only when the node's PersistNode, given the attributes and pp.MsgList,
        /// rejects them.
        /// </summary>
        static bool NodePersistAttributes(ParseParams pp)
        {
            //If pp.XmlAttributes is null - save default attributes
            bool ret = true;
            if (pp.XmlAttributes != null)
            {
                PersistAttributes xmlPersister = new PersistAttributes(pp.XmlAttributes, true);
                if (!pp.Node.PersistNode(xmlPersister, pp.MsgList))
                    ret = false;
            }
            return ret;
        }
        bool SchemaValidStartElement(ParseParams pp) { return m_validator == null || m_validator.StartElement(pp); }
        bool SchemaValidEndElement(ParseParams pp) { return m_validator == null || m_validator.EndElement(pp); }
        void SchemaReturnToParent() { if (m_validator != null) m_validator.ReturnToParent(); }

        /// <summary>
        /// Builds the Record from pp while pp.Node still holds the rejected node, repoints messages
        /// that named the old node to the Record, then clears the old node's Parent link.
        /// </summary>
        static void ReplaceNodeWithRecord(ParseParams pp)
        {
            Base oldNode = pp.Node;
            Base recordReplacement = new Record(pp);
            pp.MsgList.ReplaceNode(oldNode, recordReplacement);
            pp.Node = recordReplacement;
            oldNode.Parent = null;
        }

        // Overriable error event functions.
        IReportErrors m_errorReporter;
        public IReportErrors ErrorReporter { get { return m_errorReporter; } set { m_errorReporter = value; } }
        /// <summary>
        /// Without an error reporter every failure stops the build; with one, the reporter decides.
        /// </summary>
        protected virtual bool QuitOnError
        {
            get { return m_errorReporter == null || m_errorReporter.QuitOnError; }
        }
        /// <summary>
        /// Each hook forwards to the reporter when one is set and does nothing otherwise;
        /// OnContextError is the only one that is not virtual.
        /// </summary>
        protected virtual void OnRecord(ParseParams pp) { if (m_errorReporter != null) m_errorReporter.OnRecord(pp); }
        protected virtual void OnUnknownElement(ParseParams pp) { if (m_errorReporter != null) m_errorReporter.OnUnknownElement(pp); }
        void OnContextError(ParseParams pp) { if (m_errorReporter != null) m_errorReporter.OnContextError(pp); }
        protected virtual void OnPersistError(ParseParams pp) { if (m_errorReporter != null) m_errorReporter.OnPersistError(pp); }
        protected virtual void OnNoCreate(ParseParams pp) { if (m_errorReporter != null) m_errorReporter.OnNoCreate(pp); }
        protected virtual void OnSchemaInvalidStartElement(ParseParams pp) { if (m_errorReporter != null) m_errorReporter.OnSchemaInvalidStartElement(pp); }
        protected virtual void OnSchemaInvalidEndElement(ParseParams pp) { if (m_errorReporter != null) m_errorReporter.OnSchemaInvalidEndElement(pp); }
    }
}
