/*
 * Backs a MAUI resource dictionary whose entries are declared in XAML.
 */
using Microsoft.Maui.Controls;

namespace NorleRia.Resources.Styles;

public partial class Umbra : ResourceDictionary
{
    public Umbra()
    {
        // Loads the XAML-declared resources into this dictionary.
        InitializeComponent();
    }
}
