/*
 * Builds a compiled XAML resource dictionary that merges a caller-supplied dictionary in before
 * loading its own XAML resources.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace Telerik.Theming.Platform.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Editor : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        public Editor(global::Microsoft.Maui.Controls.ResourceDictionary inputView)
        {
            // Merged before InitializeComponent, so the passed dictionary is already in place when
            // this dictionary's XAML entries load.
            MergedDictionaries.Add(inputView);
            InitializeComponent();
        }
    }
}
