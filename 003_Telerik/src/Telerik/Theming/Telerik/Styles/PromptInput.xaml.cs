/*
 * Builds a compiled resource dictionary layered over two caller-supplied dictionaries.
 */
using Microsoft.Maui.Controls;
using M = Microsoft.Maui.Controls;

namespace Telerik.Theming.Telerik.Styles
{
    [M.Xaml.XamlCompilationAttribute(M.Xaml.XamlCompilationOptions.Compile)]
    public partial class PromptInput : ResourceDictionary
    {
        public PromptInput(ResourceDictionary buttons, ResourceDictionary entry)
        {
            // Both are merged before InitializeComponent so that resources loaded from the XAML
            // can resolve keys from them.
            MergedDictionaries.Add(buttons);
            MergedDictionaries.Add(entry);
            InitializeComponent();
        }
    }
}
