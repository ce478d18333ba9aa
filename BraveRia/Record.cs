using System.Collections.Generic;

namespace BraveRia
{
    /// <summary>
    /// Generic node that keeps its tag and a raw attribute dictionary. Save is always true.
    /// </summary>
    public class Record : Base
    {
        string m_tag;
        Dictionary<string, string> m_attributes = new Dictionary<string, string>();

        public Record(Base parent) : base(parent)
        {
            // I have this constructor because this is potentially the superclass
            // of an XML serializable class.
        }

        // Set the element name inside of the constructor which builds it and get the
        // supplied attributes, which may or may not be null.
        public Record(Base parent, string tag) : this(parent, tag, null) { }
        public Record(Base parent, string tag, Dictionary<string, string> attributes) : base(parent)
        {
            RecordDetails(tag, attributes);
        }
        public Record(ParseParams pp) : this(pp.Parent, pp.Tag, pp.XmlAttributes) { }

        public void RecordDetails(string tag, Dictionary<string, string> attributes)
        {
            m_tag = tag;
            if (attributes != null)
            {
                // The attributes are copied, so later changes to the caller's dictionary are not
                // seen. A null argument keeps the current dictionary.
                m_attributes = new Dictionary<string, string>(attributes);
            }
        }

        // Accessor
        public override string Tag { get { return m_tag; } }

        // Gets and sets the save property.  Record class always saves...
        public override bool Save { get { return true; } set { base.Save = true; } }

        // Read/write the attributes
        public Dictionary<string, string> Attributes { get { return m_attributes; } }

        // Reads and writes from the stream to the Attributes member -
        // as an implementation, of course, this sucks.
        protected override void Persist(IPersistAttributes stream, IMsgSink msgSink)
        {
            // The whole dictionary is read or written as a unit, and defaults are not filtered.
            stream.Persist(this, ref m_attributes);
        }
    }
}
