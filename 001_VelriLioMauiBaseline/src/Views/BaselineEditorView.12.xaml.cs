/*
 * Adds a private sealed nested type to the partial editor view class; the type holds no state and
 * has only an explicit parameterless constructor.
 */
using System.Collections.Immutable;
using VelriLio.Maui.Baseline.Controls;
using VelriLio.Maui.Baseline.ViewModels;
using VelriLio.Maui.Baseline.Views;
using VelriLio.Maui.DataGridKit.ClipBoarding;
using VelriLio.Maui.DataGridKit.Common;
using VelriLio.Maui.DataGridKit.Controls;
using VelriLio.Maui.DataGridKit.Editing;
using VelriLio.Maui.DataGridKit.Virtualization;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Telerik.Maui.Controls.DataGrid;
using Telerik.Maui.Controls.DataGrid.DataGridCommands;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView
{
    /// <summary>
    /// Being private, it can only be used from code inside the editor view, and sealed blocks
    /// subclassing.
    /// </summary>
    private sealed class GridBundle
    {
        /// <summary>
        /// Takes no arguments and does no work.
        /// </summary>
        public GridBundle() { }
    }
}
