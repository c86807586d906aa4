using VelriLio.Maui.EmassKit.ViewModels;

namespace VelriLio.Maui.EmassKit.Views;

/// <summary>The AI settings: the master switch, the connection, a test prompt and the fields' prompts.</summary>
public partial class AiSettingsView : ContentView
{
    public AiSettingsView()
    {
        InitializeComponent();
        BindingContext = EmassKitServices.GetService<AiSettingsViewModel>();
    }
}
