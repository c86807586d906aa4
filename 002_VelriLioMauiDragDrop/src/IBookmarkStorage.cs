/*
 * Contract for storing byte-array bookmarks keyed by a path together with a flag marking folder or
 * file.
 */
namespace VelriLio.Maui.DragDrop;

public interface IBookmarkStorage
{
    bool TryGet(bool isFolder, string path, out byte[] bookmark);
    void Set(bool isFolder, string path, byte[] bookmark);
    void Remove(bool isFolder, string path);
    bool Has(bool isFolder, string path);
    bool Move(bool isFolder, string fromPath, string toPath);
}
