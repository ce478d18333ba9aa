using System;

namespace BraveRia
{
    /// <summary>
    /// Comment node with free text. Its Save is always true.
    /// </summary>
    public class Comment: Base
    {
        private string m_txt;
        
        public Comment(Base parent) : base(parent)
        {
        }

        public Comment(Base parent, string txt) : base(parent)
        {
            m_txt = txt;
        }

        // HACK: Override whatever the base class had set because comments must be saved.
        public override bool Save
        {
            get { return true; }
            // Any assignment stores true, so the flag cannot be cleared.
            set { base.Save = true; }
        }
        public string Text { get { return m_txt; } set { m_txt = value; } }

        public override string Tag
        {
            // A comment has no tag. Null matches no path element, so search and path code pass
            // over a Comment.
            get { return null; }
        }
   }
}
