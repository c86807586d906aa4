// BaselineSystemInfoTab.xaml.cs — code-behind for the BaselineSystemInfoTab partial class

using VelriLio.Maui.Baseline.ViewModels;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineSystemInfoTab : ContentView
{
    /// <summary>
    /// View holds no logic; BindingContext comes from the parent, which the XAML bindings depend
    /// on.
    /// </summary>
    public BaselineSystemInfoTab()
    {
        InitializeComponent();
    }
}
