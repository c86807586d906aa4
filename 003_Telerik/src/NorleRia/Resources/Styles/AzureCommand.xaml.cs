using Microsoft.Maui.Controls;
#nullable disable
namespace NorleRia.Resources.Styles;

/// <summary>
/// Theme dictionary for AzureCommand theme.
/// </summary>
public partial class AzureCommand : Microsoft.Maui.Controls.ResourceDictionary
{
    /// <summary>
    /// Initializes a new instance of the AzureCommand class.
    /// </summary>
    public AzureCommand()
    {
        // Loads the XAML color entries; without this call the dictionary stays empty and lookups
        // by key fail.
        InitializeComponent();
    }
}
