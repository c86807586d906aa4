/*
 * Reads files dragged in from the Windows shell, using the platform drag arguments beneath a MAUI
 * drag event, and turns a drop into a flat list of file paths. The public methods wrap private
 * cores in catch-all handlers, so any failure becomes false or an empty list rather than an
 * exception. Dropped files are filtered by extension directly, while dropped folders are searched
 * through all their subfolders with the same filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Search;

namespace VelriLio.Maui.DragDrop;

public sealed class DragDropFileHelper : IDragDropHelper
{
    public bool IsFileDrag(DragEventArgs e)
    {
        try { return IsFileDragCore(e); }
        catch { return false; }
    }

    public async Task<IReadOnlyList<string>> GetDroppedPathsAsync(DropEventArgs e, IReadOnlySet<string> allowedExtensions)
    {
        try { return await GetDroppedPathsCoreAsync(e, allowedExtensions).ConfigureAwait(false); }
        catch { return Array.Empty<string>(); }
    }

    /// <summary>
    /// A drag counts as a file drag only when the native data view offers storage items; a missing
    /// native argument or view gives false through the null checks.
    /// </summary>
    private static bool IsFileDragCore(DragEventArgs e) =>
        GetNativeDragArgs(e)?.DataView?.Contains(StandardDataFormats.StorageItems) == true;

    private static async Task<IReadOnlyList<string>> GetDroppedPathsCoreAsync(DropEventArgs e, IReadOnlySet<string> allowedExtensions)
    {
        Windows.ApplicationModel.DataTransfer.DataPackageView? view = GetNativeDropArgs(e)?.DataView;
        if (view is null || !view.Contains(StandardDataFormats.StorageItems))
            return Array.Empty<string>();

        IReadOnlyList<IStorageItem> items = await view.GetStorageItemsAsync();
        var paths = new List<string>(items.Count);
        foreach (IStorageItem item in items)
        {
            if (item is StorageFile file)
            {
                string ext = Path.GetExtension(file.Name);
                // Path.GetExtension keeps the leading dot, so the set must hold entries like
                // ".txt", matched with the set's own comparer; an empty set lets every file
                // through.
                if (allowedExtensions.Count == 0 || allowedExtensions.Contains(ext))
                    paths.Add(file.Path);
            }
            else if (item is StorageFolder folder)
            {
                // Folder contents are appended to the same list, so each folder's files appear at
                // that folder's place in the drop order.
                await CollectFilesFromFolderAsync(folder, allowedExtensions, paths).ConfigureAwait(false);
            }
        }
        return paths;
    }

    private static async Task CollectFilesFromFolderAsync(
        StorageFolder folder,
        IReadOnlySet<string> allowedExtensions,
        List<string> paths)
    {
        // A null file-type filter applies no filtering; Deep makes the query return files from all
        // nested subfolders, ordered by name.
        var queryOptions = new QueryOptions(CommonFileQuery.OrderByName, allowedExtensions.Count > 0 ? allowedExtensions.ToArray() : null)
        {
            FolderDepth = FolderDepth.Deep
        };

        IReadOnlyList<StorageFile> files = await folder.CreateFileQueryWithOptions(queryOptions).GetFilesAsync();
        foreach (StorageFile file in files)
            paths.Add(file.Path);
    }

#pragma warning disable CA1422
    /// <summary>
    /// Both return null when PlatformArgs is absent, which the callers treat as a drag or drop with
    /// no file data.
    /// </summary>
    private static Microsoft.UI.Xaml.DragEventArgs? GetNativeDragArgs(DragEventArgs e) => e.PlatformArgs?.DragEventArgs;
    private static Microsoft.UI.Xaml.DragEventArgs? GetNativeDropArgs(DropEventArgs e) => e.PlatformArgs?.DragEventArgs;
#pragma warning restore CA1422
}
