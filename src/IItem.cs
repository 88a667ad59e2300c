/*
 * Contract for covariant items that clone themselves and carry an undo-stack id.
 */
namespace CommonResource
{
    public interface IItem<out T>
    {
        T Clone();
        string UndoStackId { get; set; }
        string GetUndoStackId();
    }
}
