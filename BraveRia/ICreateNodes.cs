namespace BraveRia
{
    // Creates nodes by tag
    public interface ICreateNodes
    {
        /// <summary>
        /// Tells whether Create can build a node for this tag.
        /// </summary>
        bool IsKnown(string tag);
        Base Create(string tag, Base parent);
    }
}
