using System;

namespace BraveRia
{
    /// <summary>
    /// Node used as a container that has no tag of its own. Tag is null, which matches no path element.
    /// </summary>
    public class InvisibleParent : Base
    {
        public InvisibleParent(Base parent)
            : base(parent)
        {
        }

        public override string Tag
        {
            get { return null; }
        }
    }
}
