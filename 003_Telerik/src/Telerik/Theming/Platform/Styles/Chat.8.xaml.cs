/*
 * A compiled XAML resource dictionary whose styles come from its paired markup.
 */
using Telerik.Maui.Controls.Compatibility;
using Telerik.Themes.Preset.Controls;

namespace Telerik.Theming.Platform.Styles
{
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Xaml;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Chat : ResourceDictionary
    {

        public Chat()
        {
            // Loads the markup's resources into this dictionary; without this call it stays empty.
            InitializeComponent();
        }
    }

}
