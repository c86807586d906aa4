/*
 * Adds to the partial DataGrid resource dictionary a nested private sealed partial class ep with a
 * parameterless constructor.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Media;
using Telerik.Maui;
using Telerik.Maui.Controls;
namespace Telerik.Theming.Telerik.Styles {
    public partial class DataGrid : ResourceDictionary {
        private sealed partial class ep {
            /// <summary>
            /// Takes no arguments and runs no statements of its own.
            /// </summary>
            public ep() {
            }
        }
    }
}
