namespace BraveRia
{
    /// <summary>
    /// Told by a lenient tree builder about each problem it meets; QuitOnError says whether the
    /// builder stops at the first one.
    /// </summary>
    public interface IReportErrors
    {
        bool QuitOnError { get; }
        void OnRecord(ParseParams pp);
        void OnUnknownElement(ParseParams pp);
        void OnContextError(ParseParams pp);
        void OnPersistError(ParseParams pp);
        void OnNoCreate(ParseParams pp);
        void OnSchemaInvalidStartElement(ParseParams pp);
        void OnSchemaInvalidEndElement(ParseParams pp);
    }
}
