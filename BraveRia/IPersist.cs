namespace BraveRia
{
  /// <summary>
  /// An interface for reading and writing SAI-5 objects.
  /// </summary>
  public interface IPersist
  {
    /// <summary>
    /// The stream decides whether the node is being read or written.
    /// </summary>
    void Persist( Base node, IPersistAttributes stream, IMsgSink msgSink );
  }
}
