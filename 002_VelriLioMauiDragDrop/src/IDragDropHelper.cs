/*
 * Contract for recognising file drags and asynchronously collecting dropped paths given allowed
 * extensions.
 */
namespace VelriLio.Maui.DragDrop;

public interface IDragDropHelper
{
    bool IsFileDrag(DragEventArgs e);
    Task<IReadOnlyList<string>> GetDroppedPathsAsync(DropEventArgs e, IReadOnlySet<string> allowedExtensions);
}
