/*
 * Contract for whatever ends the current in-place edit session.
 */
namespace NorvaDor
{
    public interface ICloseInplaceEdits
    {
        void Close(bool cancelled);
    }
}
