namespace BraveRia.Schema.VD
{
    /// <summary>
    /// Reads validation definitions: any tag is accepted and becomes a ValidNodeRecord, so the
    /// definition is simply the tree of allowed tags.
    /// </summary>
    public sealed class Schema : ISchema, ICreateNodes
    {
        private static readonly Schema s = new Schema();

        private Schema() { }

        public static ISchema Instance { get { return s; } }

        public IValidateNodes Validator { get { return null; } }
        public ICreateNodes Creator { get { return this; } }

        public bool IsKnown(string tag) { return true; }

        public Base Create(string tag, Base parent) { return new ValidNodeRecord(parent, tag); }
    }

    /// <summary>
    /// One allowed element of a validation definition; its children are the elements allowed
    /// inside it. Visits counts how often a document entered it since the last Reset.
    /// </summary>
    public class ValidNodeRecord : Record
    {
        private int m_visits;

        public ValidNodeRecord(Base parent, string tag) : base(parent, tag) { }

        public int Visits { get { return m_visits; } }

        public void Reset() { m_visits = 0; }

        public void MovedTo() { ++m_visits; }
    }
}
