/*
 * Declares a partial MAUI resource dictionary that nests a private, sealed LoadData class with a
 * parameterless, empty constructor.
 */
using Microsoft.Maui.Controls;// Found in: TelerikTheming/Styles/Platform/ComboBox.xaml
namespace Telerik.Theming.Platform.Styles;

public partial class ComboBox : ResourceDictionary
{
    private sealed partial class LoadData
    {
        public LoadData()
        {
        }
    }
}
