using Microsoft.Extensions.DependencyInjection;

namespace VelriLio.Maui.DragDrop.Controls;

/// <summary>
/// A layer over a drop area: it shows a "Drop files here" band while files are dragged over the
/// area, and raises <see cref="FilesDropped"/> with the dropped paths. The page forwards the drop
/// gesture's events to it.
/// </summary>
public class DragDropOverlay : ContentView
{
    public DragDropOverlay()
    {
        // Never in the way of the controls below it.
        InputTransparent = true;
        IsVisible = false;
        Content = new Border
        {
            Opacity = 0.85,
            Content = new Label { Text = "Drop files here", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center },
        };
    }

    /// <summary>Raised with the paths of the files dropped on the area.</summary>
    public event EventHandler<FilesDroppedEventArgs>? FilesDropped;

    /// <summary>The platform's helper when the app registers one, else the one that reads the drag's text.</summary>
    private IDragDropHelper Helper =>
        Handler?.MauiContext?.Services.GetService<IDragDropHelper>() ?? new DataPackageFileHelper();

    public void HandleDragOver(DragEventArgs e)
    {
        bool isFileDrag = Helper.IsFileDrag(e);
        e.AcceptedOperation = isFileDrag ? DataPackageOperation.Copy : DataPackageOperation.None;
        IsVisible = isFileDrag;
    }

    public void HandleDragLeave(DragEventArgs e) => IsVisible = false;

    public async Task HandleDropAsync(DropEventArgs e)
    {
        IsVisible = false;
        e.Handled = true;
        var paths = await Helper.GetDroppedPathsAsync(e, new HashSet<string>());
        if (paths.Count > 0)
            FilesDropped?.Invoke(this, new FilesDroppedEventArgs(paths));
    }
}
