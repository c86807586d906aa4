/*
 * Code-behind for a MAUI content view; its constructor just builds the layout declared in the
 * matching XAML.
 */
using Microsoft.Maui.Controls;
using NorleRia.ViewModels;
using NorleRia.Windows;
using Micro = Microsoft.Maui.Graphics;
using CODST = VelriLio.Core.Data.STIGs;
using CODSTD = VelriLio.Core.Data.STIGs.Data;
using Telerik.Maui.Controls.GridView;
using Telerik.Maui.Controls;
using VelriLio.Core.Utilities;
using VelriLio.Core.Data.Menu;
using WinRT.Interop;
namespace NorleRia.Views;

public partial class SoftwareListView : ContentView
{
    public SoftwareListView()
    {
        // Generated from the XAML, this creates the child elements, so named elements exist only
        // after it runs.
        InitializeComponent();
    }
}
