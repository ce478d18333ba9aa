using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace BraveRia
{
    #region Delegates

    /// <summary>
    /// Factory signature that builds a node under the supplied parent.
    /// </summary>
    public delegate Base CreateHandler(Base parent);

    /// <summary>
    /// Visitor called once per node by EnumNodes; the returned state steers the walk.
    /// </summary>
    public delegate EnumNodesState EnumNodesProc(Base node);
    #endregion

    /// <summary>
    /// Continue visits the children, SkipNode skips them but goes on with siblings, and QuitEarly
    /// stops the whole walk.
    /// </summary>
    public enum EnumNodesState { Continue, SkipNode, QuitEarly }

    /// <summary>
    /// Abstract tree node. Each node owns an ordered child list, and Parent keeps that list
    /// consistent on both ends.
    /// </summary>
    public abstract class Base
    {
        #region EnumChildSelectorResults and ChildSelector

        // Options for the object that is selecting a child
        // Default is to not select the child and continue processing the rest of the children
        // Select the child
        // Bail out after selecting the child and all the child's children
        // Bail out without selecting the child or any previously selected objects.
        [Flags]
        public enum EnumChildSelectorResults { None = 0x0, Select = 0x1, QuitEarly = 0x2, BailOut = 0x04 };

        // Supplied delegate advises the object being processed whether to continue and/or select the child.
        public delegate EnumChildSelectorResults ChildSelector(Base child);

        // Supplied delegate performs an action on a node.
        public delegate void ProcessChild(Base child);

        #endregion

        private List<Base> _children = new List<Base>();
        private Base _parent;
        private bool m_save;

        public abstract string Tag { get; }

        public Base Clone(Base parent) { return CloneImp(parent, true, false); }
        public Base CloneNoSave(Base parent) { return CloneImp(parent, false, false); }
        public Base CloneEnsureSave(Base parent) { return CloneImp(parent, false, true); }
        /// <summary>
        /// A fresh node is made through the schema's creator, children are cloned recursively under
        /// it, and attributes are copied by writing this node into a stream and then reading that
        /// stream into the copy. Returns null when there is no schema or the creator returns null.
        /// </summary>
        private Base CloneImp(Base parent, bool fromOriginal, bool save)
        {
            Base n = null;
            ISchema s = Schema;
            if (s != null)
            {
                n = s.Creator.Create(Tag, parent);
                if (n != null)
                {
                    // Clone keeps each node's own Save flag. The other two variants force every
                    // copied node to the supplied value.
                    n.Save = fromOriginal ? Save : save;
                    // Children are cloned before the attributes are copied, so a Persist override
                    // on the new node already sees its cloned children.
                    foreach (Base b in this) { b.CloneImp(n, fromOriginal, save); }
                    // WriteDefaults writes every attribute, even those equal to their default, so
                    // the copy does not fall back to its own initial field values.
                    PersistAttributes stream = new PersistAttributes
                        (
                        PersistAttributes.Flag.WriteDefaults,
                        false
                        );
                    Persist(stream, null);
                    // The same dictionary is reused, switched from writing to reading.
                    stream.Reading = true;
                    n.Persist(stream, null);
                }
            }
            return n;
        }

        /// <summary>
        /// The default is no schema, which makes cloning return null. Subclasses that can be cloned
        /// override this.
        /// </summary>
        public virtual ISchema Schema { get { return null; } }

        /// <summary>
        /// An out-of-range index returns null instead of throwing.
        /// </summary>
        public Base GetChild(int Index) { return (Index >= 0 && Index < NChildren) ? _children[Index] : null; }

        // Constructor
        protected Base(Base parent)
        {
            // Attachment goes through the Parent setter, so the new node is appended to the
            // parent's child list.
            if (parent != null) Parent = parent;
        }

        // Return list enumerator for iterating from the outside
        public IEnumerator GetEnumerator() { return _children.GetEnumerator(); }

        // Perform supplied action on all children
        public void ForEach(Action<Base> action) { _children.ForEach(action); }

        // Gets and sets the parent node
        public Base Parent
        {
            get { return _parent; }
            set
            {
                // A node cannot be its own parent. Deeper cycles are not checked.
                if (this == value) return;  // invalid assignment, do nothing
                // Reassigning the same parent is a no-op, so the child is never added twice.
                if (_parent != value)
                {
                    // if we already have a parent
                    if (_parent != null)
                        // remove from previous parent's collection
                        _parent._children.Remove(this);
                    // The node is removed from the old list before it is appended to the new one,
                    // so it lives in exactly one list. A node that is moved lands at the end of
                    // its new parent's children.
                    _parent = value;
                    // ... and add to new parent's collection (if new parent isn't null)
                    if (_parent != null)
                        _parent._children.Add(this);
                }
            }
        }

        // Returns true if this node has any children
        public bool HasChildren { get { return _children.Count > 0; } }

        // Returns the number of child nodes
        public int NChildren { get { return _children.Count; } }

        // With supplied comparison function, sorts the children of this node
        public void SortChildren(Comparison<Base> sorter)
        {
            // A null comparison leaves the order unchanged. List.Sort is not stable, so equal
            // children may swap places.
            if (sorter != null)
            {
                this._children.Sort(sorter);
            }
        }

        // Supply a predicate expressing whatever you are looking for,
        // FindChild will look at all the nodes in the current node's list of children..
        public Base FindChild(Predicate<Base> searcher)
        {
            // Returns the first match in child order, or null for a null predicate or when nothing
            // matches.
            return (searcher != null) ? _children.Find(searcher) : null;
        }

        // Find a child by tag.
        // Returns null if path can't be resolved.
        public Base FindChild(string path)
        {
            Base n = null;
            if (path != null)
            {
                // A backslash path is resolved element by element. Note that this uses a
                // backslash, while SelectChildren and EnumNodes use '/'.
                if (path.Contains("\\"))
                {
                    // Recursion is inevitable
                    n = FindChild(path.Split('\\'));
                }
                else
                {
                    foreach (Base b in _children)
                    {
                        // Only direct children are checked, and the first tag match wins.
                        if (b.Tag == path) { n = b; break; }
                    }
                }
            }
            return n;
        }

        // Find child by recursively walking path element-by-element
        // returns null if path can't be resolved
        public Base FindChild(string[] elements)
        {
            Base n = null;
            if (elements == null) throw new ArgumentNullException("elements");
            if (elements.Length > 0)
            {
                // Each element resolves against the previous result. For example, "a\b" finds
                // child a, then a's child b. The walk stops at the first miss and returns null.
                n = this;
                // Starting at this node, walk the path
                foreach (string s in elements)
                {
                    n = n.FindChild(s);
                    if (n == null) break;
                }
            }
            return n;
        }

        // Recursively do a depth-first search for a node matching the supplied tag.
        public Base FindChildRecursive(string tag)
        {
            // All direct children are checked before any recursion, so a shallower match under an
            // earlier child wins over a deeper one.
            Base n = null;
            if (tag != null)
            {
                foreach (Base b in _children)
                {
                    if (b.Tag == tag) return b;
                }
                foreach (Base b in _children)
                {
                    n = b.FindChildRecursive(tag);
                    if (n != null) break;
                }
            }
            return n;
        }

        // Finds a node of the matching tag in the set consisting of the current node and all of its
        // ancestors.  Searches up the tree starting with the current node - you will get back the first
        // node whose tag matches.  Returns null if the tag is not found.
        public Base FindAncestor(string tag)
        {
            // The search starts with this node itself, so a matching tag on this node returns this
            // node.
            for (Base b = this; b != null; b = b.Parent)
            {
                if (b.Tag == tag) return b;
            }
            return null;
        }

        // Select zero or more children of the current node via passed selector predicate.
        // Appends results to passed collection.
        public void SelectChildren(ChildSelector selectChild, Collection<Base> collection)
        {
            // Select the child
            EnumChildSelectorResults bits = EnumChildSelectorResults.Select;
            // Stop processing the remaining children
            EnumChildSelectorResults bailOut = EnumChildSelectorResults.BailOut | EnumChildSelectorResults.QuitEarly;
            // bail out without selecting the child or any previously selected objects.
            EnumChildSelectorResults allDone = EnumChildSelectorResults.BailOut;
            // An empty child list leaves r as None, so selecting from a node with no children adds
            // nothing and clears nothing.
            EnumChildSelectorResults r = EnumChildSelectorResults.None;
            foreach (Base b in this._children)
            {
                // A null selector selects every child.
                r = (selectChild == null) ? EnumChildSelectorResults.Select : selectChild(b);
                if ((bits & r) != 0)
                {
                    collection.Add(b);
                }
                // Both QuitEarly and BailOut stop the loop. A child that returns Select together
                // with a stop flag is added before the loop stops.
                if ((bailOut & r) != 0)
                {
                    break;
                }
            }
            // BailOut on the last evaluated result empties the whole collection, dropping earlier
            // selections and any items that were already in it.
            if ((allDone & r) != 0)
            {
                collection.Clear();
            }
        }

        // Select a path from the current node - root is the current node and the path is specified
        // relative to that node
        public void SelectChildren(string path, ChildSelector selectChild, Collection<Base> collection)
        {
            if (path != null)
            {
                // The path is consumed one '/' element at a time. A leading '/' (index 0) selects
                // nothing.
                int index = path.IndexOf('/');
                if (-1 == index)
                {
                    // One path element left, wildchar ("*") or not...
                    if ("*" == path)
                    {
                        // Select all elements from the current node down
                        this.SelectChildren(selectChild, collection);
                    }
                    else
                    {
                        // Each child with a matching tag has its own children run through the
                        // selector, so "a" yields the children of every child tagged "a", not the
                        // "a" nodes themselves.
                        foreach (Base b in this._children)
                        {
                            if ("*" == path || b.Tag == path)
                            {
                                b.SelectChildren(selectChild, collection);
                            }
                        }
                    }
                }
                else if (index > 0)
                {
                    string subPath = path.Substring(0, index);
                    // Removes the consumed element and its slash. For example, "a/b/c" becomes
                    // subPath "a" and path "b/c".
                    path = path.Remove(0, index + 1);
                    foreach (Base n in this._children)
                    {
                        if (n.Tag == subPath)
                        {
                            n.SelectChildren(path, selectChild, collection);
                        }
                    }
                }
            }
        }

        // Same as other SelectChildren algorithm, but splits the path up front and
        // walks the elements from the current node.
        public void SelectChildren2(string path, ChildSelector selectChild, Collection<Base> collection)
        {
            if (path != null)
            {
                // The great divider
                Collection<string> elements = Split(path);
                // The split collection is taken apart and put back while matching; it is built
                // fresh for each call.
                SelectChildren(elements, this, selectChild, collection);
            }
        }

        // Select a series of nodes specified by tags in the elements collection
        public void SelectChildren(Collection<string> elements, Base root, ChildSelector selectChild, Collection<Base> collection)
        {
            // Once all elements are consumed, the selector runs on root's children.
            if (elements.Count == 0)
            {
                // tail case, add to collection and return.
                root.SelectChildren(selectChild, collection);
                return;
            }
            // Remove deletes the first equal string, which is index 0 here. The same collection is
            // shared by every branch; each level puts its tag back when done, so every matching
            // sibling sees the same remaining path.
            string tag = elements[0];
            // pop off the tag we're about to process
            elements.Remove(tag);
            foreach (Base n in root)
            {
                if ("*" == tag || n.Tag == tag)
                {
                    SelectChildren(elements, n, selectChild, collection);
                }
            }
            elements.Insert(0, tag);
        }

        // Process root and all of its descendants, depth first
        public void ProcessChildren(Base root, ProcessChild processChild)
        {
            if (root == null) throw new ArgumentNullException("root");
            if (processChild == null) throw new ArgumentNullException("processChild");
            // Pre-order: root is processed before its descendants.
            processChild(root);
            foreach (Base n in root)
            {
                ProcessChildren(n, processChild);
            }
        }

        // For those lazy people who don't want to supply a root node
        public void ProcessChildren(ChildSelector selectChild, ProcessChild processChild)
        {
            // Only direct children that pass the selector are processed. The collection is built
            // first, so processChild may change the tree without breaking the walk over the
            // selected children.
            Collection<Base> collection = new Collection<Base>(new List<Base>());
            SelectChildren(selectChild, collection);
            if (collection != null)
            {
                foreach (Base b in collection)
                {
                    processChild(b);
                }
            }
        }

        // Process child processChild on all nodes selected by supplied selector starting with
        // current node (iterative)
        public void ProcessChildren(string path, ChildSelector selectChild, ProcessChild processChild)
        {
            Collection<Base> collection = new Collection<Base>(new List<Base>());
            // The selection is gathered before any processing. processChild is not checked for
            // null here.
            SelectChildren(path, selectChild, collection);
            if (collection != null)
            {
                foreach (Base b in collection)
                {
                    processChild(b);
                }
            }
        }

        /// <summary>
        /// Calls processor on each node that matches the path, with '*' matching any tag. The path
        /// collection is consumed in place and each element is put back once its level is done, so
        /// sibling branches see the same remaining path. An empty path processes root itself.
        /// </summary>
        public static void ProcessPathImmediate(Collection<string> path, Base root, ProcessChild processor)
        {
            if (path.Count == 0)
            {
                processor(root);
                return;
            }
            string s = path[0];
            path.Remove(s);
            foreach (Base n in root)
            {
                if ("*" == s || n.Tag == s)
                {
                    ProcessPathImmediate(path, n, processor);
                }
            }
            path.Insert(0, s);
        }

        public void ProcessPathImmediate(Collection<string> path, ProcessChild processor)
        {
            ProcessPathImmediate(path, this, processor);
        }

        public void ProcessPathImmediate(string path, ProcessChild processor)
        {
            if (path != null)
            {
                // Split always yields at least one element. An empty path therefore becomes a
                // single empty tag and matches only children whose tag is "".
                Collection<string> elements = Split(path);
                ProcessPathImmediate(elements, this, processor);
            }
        }

        // Split path into a collection of string
        static private Collection<string> Split(string path)
        {
            // Empty segments are kept. For example, "a//b" splits into "a", "", "b".
            List<string> list = new List<string>();
            foreach (string ss in path.Split('/'))
            {
                list.Add(ss);
            }
            return new Collection<string>(list);
        }

        // Inserts the current node into the tree just prior to the supplied node.
        public void InsertBefore(Base other)
        {
            if (other != null && other.Parent != null)
            {
                List<Base> siblings = other.Parent._children;
                // Does nothing when other has no parent. The node first leaves its old parent's
                // list, then takes other's parent.
                Parent = null;
                siblings.Insert(siblings.IndexOf(other), this);
                _parent = other.Parent;
            }
        }

        // Persist operations
        // Save properties

        // The Save flag marks a node for serialization.  DownSaveFlag sets it on a node and
        // all of its descendants, UpSaveFlag sets it on a node and all of its ancestors.
        // Both stop when they meet a NotSavedNode.

        // Gets and sets the save property
        public virtual bool Save { get { return DontSaveIfNoChildrenMarkedAsSave ? m_save && AnyChildrenMarkedAsSave : m_save; } set { m_save = value; } }

        protected virtual bool DontSaveIfNoChildrenMarkedAsSave { get { return false; } }

        public bool AnyChildrenMarkedAsSave
        {
            // Each child's Save getter is used, so this can recurse through descendants that use
            // the same rule.
            get {foreach (Base n in this) { if (n.Save) return true; } return false; }
        }

        public virtual void DownSaveFlag(bool save)
        {
            // Don't propagate down tree if we meet a NotSavedNode.
            if (!(this is NotSavedNode))
            {
                Save = save;
                foreach (Base child in this)
                {
                    child.DownSaveFlag(save);
                }
            }
        }

        public virtual bool UpSaveFlag(bool save)
        {
            bool result = true;

            // The result is false if a NotSavedNode is met. Ancestors already below it have been
            // changed by then.
            for (Base node = this; node != null; node = node.Parent)
            {
                if (node is NotSavedNode) { result = false; break; }
                node.Save = save;
            }
            return result;
        }

        // Operations

        // Returns hints as to whether ALL element attributes have been respected as
        // XML is disected.
        public virtual bool StartElement(ParseParams pp) { return true; }

        // Returns hints as to whether ALL element attributes have been respected as
        // XML is disected.  EndElement or ValidateNode can handle any necessary cleanup actions.
        // Basically there should be no difference between these two metods
        // except that they are called at the beginning and the end of element parsing.
        public virtual bool EndElement(ParseParams pp) { return true; }

        public virtual bool ValidateAttributes(Dictionary<string, string> attributes) { return true; }

        public virtual bool ValidateNode() { return true; }

        // Persists the node through the supplied stream.  Returns false if the node reports
        // invalid attributes by throwing InvalidNodeException.
        public bool PersistNode(IPersistAttributes stream, IMsgSink msgSink)
        {
            bool result = true;
            // Only InvalidNodeException becomes false. Any other exception from Persist propagates
            // to the caller.
            if (stream == null) throw new ArgumentNullException("stream");
            try
            {
                Persist(stream, msgSink);
            }
            catch (InvalidNodeException)
            {
                result = false;
            }

            return result;
        }

        // Overridden by nodes to read or write their attributes.  An override may throw
        // InvalidNodeException if any of the attributes are invalid.
        protected virtual void Persist(IPersistAttributes stream, IMsgSink msgSink) { }

        // Returns the attributes of this node as written with the supplied flag.
        public Dictionary<string, string> GetAttributes
           (
            PersistAttributes.Flag flag,
            bool throwExceptions
           )
        {
            // Works on a fresh dictionary and no message sink. With Reading as the flag, this just
            // returns an empty dictionary.
            PersistAttributes stream = new PersistAttributes(flag, throwExceptions);
            Persist(stream, null);
            return stream.Attributes;
        }
    }

}
