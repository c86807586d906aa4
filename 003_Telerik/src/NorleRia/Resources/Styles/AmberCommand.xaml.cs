/*
 * Backs a MAUI resource dictionary whose entries come from its XAML markup.
 */
using Microsoft.Maui.Graphics;

namespace NorleRia.Resources.Styles;

public partial class AmberCommand : ResourceDictionary
{
    public AmberCommand()
    {
        // Without this call, the dictionary holds none of its XAML resources.
        InitializeComponent();
    }
}
