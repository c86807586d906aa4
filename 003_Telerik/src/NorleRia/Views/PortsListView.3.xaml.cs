/*
 * Declares a private, sealed, partial LocalState class nested inside the PortsListView content
 * view, giving it only an empty public constructor.
 */
using Microsoft.Maui.Graphics;
using NESSviewer.Core;
using NESSviewer.Core.Models;
using NESSviewer.Core.Services;
using NorleRia.Controls;
using Microsoft.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;
using VelriLio.Maui.EmassKit.Uia;
using VelriLio.Maui.EmassKit.UI.Extensions;
using VelriLio.Maui.EmassKit.UI.Recording;
using Microsoft.Maui.Controls.Xaml;

namespace NorleRia.Views;

public partial class PortsListView : ContentView
{
    #region Nested type: LocalState

    private sealed partial class LocalState
    {
        /// <summary>
        /// The constructor takes no arguments and runs no code of its own, so PortsListView can
        /// create a LocalState with a plain new call.
        /// </summary>
        public LocalState()
        {
        }
    }

    #endregion
}
