/*
 * Sent with ReaderInfoEditEvent: AddNew comes with a null reader, Edit with the selected one.
 */
namespace DorsaLor.IVControl
{
    public enum ReaderAction
    {
        AddNew,
        Edit
    }
}
