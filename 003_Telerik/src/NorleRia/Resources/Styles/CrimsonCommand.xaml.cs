using Microsoft.Maui.Controls;

namespace NorleRia.Resources.Styles;

/// <summary>CrimsonCommand theme — crimson accent over blue-slate base.</summary>
public partial class CrimsonCommand : ResourceDictionary
{
    /// <summary>
    /// InitializeComponent loads the colour keys declared in the paired XAML file.
    /// </summary>
    public CrimsonCommand() => InitializeComponent();
}
