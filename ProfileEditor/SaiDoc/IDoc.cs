namespace SaiDoc
{
	/// <summary>
	/// The file a document was last opened from or saved to, and whether it changed since.
	/// </summary>
	public interface ITitle
	{
		bool IsDirty { get; }

		/// <summary>
		/// False while the document has never been opened or saved (untitled).
		/// </summary>
		bool HasTitle { get; }

		string Path { get; set; }
	}

	/// <summary>
	/// A document: its title and the file that reads and writes it.
	/// </summary>
	public interface IDoc
	{
		ITitle Title { get; }

		RalroRo.IFile File { get; }
	}
}
