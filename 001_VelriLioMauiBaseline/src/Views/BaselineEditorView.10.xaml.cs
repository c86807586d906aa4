using Microsoft.Extensions.DependencyInjection;
using VelriLio.Maui.Baseline.ViewModels;

namespace VelriLio.Maui.Baseline.Views;

public partial class BaselineEditorView : ContentView
{
    public BaselineEditorView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the XAML is loaded before the view model is
    /// bound.
    /// </summary>
    public BaselineEditorView(BaselineEditorViewModel vm) : this()
    {
        BindingContext = vm;
    }
}
