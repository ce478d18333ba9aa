/*
 * Node that is never saved: Save always reads false and ignores sets, and both flag-propagation
 * overrides do nothing. Because Schema is null, Base cloning returns null for it.
 */
namespace BraveRia
{
    // A node that should never save itself
    // Comparable to comment for children
    public class NotSavedNode: Base
    {
        static string s_tag = "Don't save me!!! OOO that was a mistake!!!";

        public NotSavedNode(Base parent) : base(parent)
        {
        }

        public override ISchema Schema { get { return null; } }
        static public string StaticTag { get { return s_tag; } }
        public override string Tag { get { return s_tag; } }

        public override bool Save { get { return false; } set { } }
        public override void DownSaveFlag(bool save) {}
        public override bool UpSaveFlag(bool save) { return false; }
   }
}
