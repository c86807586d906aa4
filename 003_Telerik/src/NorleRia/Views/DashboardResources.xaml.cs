/*
 * Code-behind that builds a resource dictionary declared in XAML.
 */
using Microsoft.Maui.Controls;
namespace NorleRia.Views;

public partial class DashboardResources : ResourceDictionary
{
    public DashboardResources()
    {
        // Fills the dictionary from its paired XAML markup.
        InitializeComponent();
    }
}
