namespace RalroRo
{
    /// <summary>
    /// A document file: New empties it, Open and Save read and write the file at path.
    /// </summary>
    public interface IFile
    {
        bool New();
        bool Open(string path);
        bool Save(string path);
        void Print(System.Windows.Forms.Control control);
        void Close();
    }
}
