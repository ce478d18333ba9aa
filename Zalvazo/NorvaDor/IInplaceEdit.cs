/*
 * Contract each in-place editor control implements for the shared manager.
 */
namespace NorvaDor
{
    public interface IInplaceEdit
    {
        void SaveInplaceEdits();
        void CloseInplaceEditor(bool cancelled);
        void SetManager(InplaceEditManager manager);
    }
}
