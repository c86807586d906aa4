using System;
using System.Collections.Generic;

namespace VelriLio.Maui.DragDrop
{
    /// <summary>
    /// Event arguments that carry the list of file paths dropped onto a drop container.
    /// </summary>
    public sealed class FilesDroppedEventArgs : EventArgs
    {
        /// <summary>
        /// The paths of the files dropped onto the container.
        /// </summary>
        public IReadOnlyList<string> FilePaths { get; }

        /// <summary>Initializes a new instance of the <see cref="FilesDroppedEventArgs"/> class.</summary>
        /// <param name="filePaths">The paths of the dropped files. May be empty but not null.</param>
        public FilesDroppedEventArgs(IReadOnlyList<string> filePaths)
        {
            // A null list throws here, so handlers can read FilePaths without a null check; an
            // empty list is accepted and simply means no paths. The list is stored as given, not
            // copied.
            FilePaths = filePaths ?? throw new ArgumentNullException(nameof(filePaths));
        }
    }
}
