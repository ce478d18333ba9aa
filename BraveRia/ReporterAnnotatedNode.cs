/*
 * Implements the parser's IReportErrors callbacks so that problems are written to the console and
 * also recorded as Comment nodes placed next to the node they concern. Each callback first makes
 * sure pp.Node exists, then prints its own name and any messages, and for context, persist and
 * schema errors inserts the messages before the affected node. One message becomes one comment by
 * itself, while several are joined into a single comment with one message per line. Unknown
 * elements get a fixed comment only when AnnotateUnknownElements is set, and QuitOnError reports
 * false so errors do not stop the parse.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BraveRia
{
    public class ReporterAnnotatedNode : IReportErrors
    {
        /// <summary>
        /// Defaults to false, so unknown elements are only printed, not annotated, unless a caller
        /// turns this on.
        /// </summary>
        bool m_annotateUnknownElements;
        public bool AnnotateUnknownElements
        {
            get { return m_annotateUnknownElements; }
            set { m_annotateUnknownElements = value; }
        }

        /// <summary>
        /// Every callback runs this first, so the insertions that follow always have a non-null
        /// pp.Node to work with; when the parser supplied none, a Record built from pp is used.
        /// </summary>
        static void EnsureRecordNode(ParseParams pp)
        {
            if (null == pp.Node)
                pp.Node = new Record(pp);
        }

        /// <summary>
        /// Prints the label and a space, then each message on its own line, then a newline; with a
        /// null list only the label and the newline appear.
        /// </summary>
        static void Dump(string who, IMsgList msgList)
        {
            Console.Write(who + " ");

            if (null != msgList)
            {
                foreach (MsgListItem mli in msgList.Errors)
                {
                    Console.WriteLine(mli.Msg);
                }
            }

            Console.Write("\n");
        }
        /// <summary>
        /// Unlike Prepend and PrependPerNode, this passes parent to the Comment constructor instead
        /// of inserting before a node.
        /// </summary>
        static void Annotate(Base parent, IMsgList msgList)
        {
            if (null != msgList)
            {
                int msgCount = msgList.Errors.Count;
                // Zero messages create nothing, one message becomes the comment text as is, and
                // two or more fall through to the joined form.
                if (1 == msgCount)
                {
                    foreach (MsgListItem mli in msgList.Errors)
                    {
                        new Comment(parent, mli.Msg);
                    }
                }
                else if (msgCount > 0)
                {
                    StringBuilder sb = new StringBuilder();

                    // The leading line break puts the first message on its own line; with messages
                    // A and B the text is a line break, then A, then B, each followed by a line
                    // break.
                    sb.AppendLine("");
                    foreach (MsgListItem mli in msgList.Errors)
                    {
                        sb.AppendLine(mli.Msg);
                    }

                    new Comment(parent, sb.ToString());
                }
            }
        }
        // prepend the msglist messages just before node
        static void Prepend(Base node, IMsgList msgList)
        {
            if (null != msgList)
            {
                int msgCount = msgList.Errors.Count;
                if (msgCount > 0)
                {
                    // A parentless node is first attached to a new InvisibleParent, so
                    // InsertBefore is only reached once node has a parent.
                    if (null == node.Parent)
                    {
                        InvisibleParent io = new InvisibleParent(null);
                        node.Parent = io;
                    }

                    if (1 == msgCount)
                    {
                        foreach (MsgListItem mli in msgList.Errors)
                        {
                            Comment cmt = new Comment(null, mli.Msg);
                            cmt.InsertBefore(node);
                        }
                    }
                    else if (msgCount > 0)
                    {
                        StringBuilder sb = new StringBuilder();

                        sb.AppendLine("");
                        foreach (MsgListItem mli in msgList.Errors)
                        {
                            sb.AppendLine(mli.Msg);
                        }

                        Comment cmt = new Comment(null, sb.ToString());
                        cmt.InsertBefore(node);
                    } 
                }
            }
        }
        // insert the msglist messages before other nodes
        static void PrependPerNode(Base node, IMsgList msgList)
        {
            if (null != msgList)
            {
                int msgCount = msgList.Errors.Count;
                if (msgCount > 0)
                {
                    if (null == node.Parent)
                    {
                        InvisibleParent io = new InvisibleParent(null);
                        node.Parent = io;
                    }

                    if (1 == msgCount)
                    {
                        foreach (MsgListItem mli in msgList.Errors)
                        {
                            // A message that names no node of its own falls back to the node
                            // passed in.
                            Base insertBefore = mli.Node;
                            if (null == insertBefore)
                                insertBefore = node;
                            Comment cmt = new Comment(null, mli.Msg);
                            cmt.InsertBefore(insertBefore);
                        }
                    }
                    else if (msgCount > 0)
                    {
                        // bin all the comments by insertBefore
                        Dictionary<Base, List<string>> bins = new Dictionary<Base, List<string>>();

                        // For example, messages A and B naming node X and message C naming no node
                        // give the bins X: [A, B] and node: [C], which become one joined comment
                        // before X and one plain comment before node.
                        foreach (MsgListItem mli in msgList.Errors)
                        {
                            Base insertBefore = mli.Node;
                            if (null == insertBefore)
                                insertBefore = node;

                            if (!bins.ContainsKey(insertBefore))
                                bins.Add(insertBefore, new List<string>());
                            List<string> comments = bins[insertBefore];
                            comments.Add(mli.Msg);
                        }

                        foreach( KeyValuePair<Base, List<string>> kv in bins)
                        {
                            Base insertBefore = kv.Key;

                            List<string> comments = kv.Value;
                            int commentCount = comments.Count;
                            // Each bin follows the same rule as Prepend: one message is used as
                            // is, more are joined behind a leading line break.
                            if (1 == commentCount)
                            {
                                foreach (string msg in comments)
                                {
                                    Comment cmt = new Comment(null, msg);
                                    cmt.InsertBefore(insertBefore);
                                }
                            }
                            else
                            {
                                StringBuilder sb = new StringBuilder();

                                sb.AppendLine("");
                                foreach (string msg in comments)
                                {
                                    sb.AppendLine(msg);
                                }

                                Comment cmt = new Comment(null, sb.ToString());
                                cmt.InsertBefore(insertBefore);
                            }
                        }
                    }
                }
            }
        }

        public void OnUnknownElement(ParseParams pp)
        {
            EnsureRecordNode(pp);

            // The message list is not printed here, because null is passed in its place.
            Dump("OnUnknownElement", null);
            if (m_annotateUnknownElements)
            {
                // This comment is inserted before pp.Node directly, without the InvisibleParent
                // step that Prepend performs.
                Base cmt = new Comment(null, "Unknown element");
                cmt.InsertBefore(pp.Node);
            }

        }
        /// <summary>
        /// OnRecord and OnNoCreate only make sure the node exists and print their name; they add no
        /// comments.
        /// </summary>
        public void OnRecord(ParseParams pp)
        {
            EnsureRecordNode(pp);

            Dump("OnRecord", null);
        }
        public void OnContextError(ParseParams pp)
        {
            EnsureRecordNode(pp);

            // Context and persist errors place all of their messages together before pp.Node, even
            // when a message names a node of its own.
            Dump("OnContextError", pp.MsgList);
            Prepend(pp.Node, pp.MsgList);
        }
        public void OnNoCreate(ParseParams pp)
        {
            EnsureRecordNode(pp);

            Dump("OnNoCreate", null);
        }
        public void OnPersistError(ParseParams pp)
        {
            EnsureRecordNode(pp);

            Dump("OnPersistError", pp.MsgList);
            Prepend(pp.Node, pp.MsgList);
        }
        
        // Schema Validation Methods 

        public void OnSchemaInvalidStartElement(ParseParams pp)
        {
            EnsureRecordNode(pp);

            // The printed label reads OnInvalidStartElement rather than the method's own name,
            // which matters when searching the console output.
            Dump("OnInvalidStartElement", pp.MsgList);
            Prepend(pp.Node, pp.MsgList);
        }
        public void OnSchemaInvalidEndElement(ParseParams pp)
        {
            EnsureRecordNode(pp);

            Dump("OnInvalidEndElement", pp.MsgList);
            // End-element errors may each name their own node, so PrependPerNode places every
            // message beside its own node instead of all before pp.Node.
            PrependPerNode(pp.Node, pp.MsgList);
        }

        /// <summary>
        /// The constant false lets parsing continue after every reported error.
        /// </summary>
        public bool QuitOnError { get { return false; } }
    }
}
