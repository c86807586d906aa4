/*
 * Resource dictionary whose entries come from its paired XAML markup, loaded at construction.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using NorleRia.Converters;
using NorleRia.Helpers;

namespace NorleRia.Views;

public partial class DashboardResources : ResourceDictionary
{
    public DashboardResources()
    {
        // Fills this dictionary with the resources declared in the markup.
        InitializeComponent();
    }
}
