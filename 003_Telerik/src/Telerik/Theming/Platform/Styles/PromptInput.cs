/*
 * A resource dictionary whose compiled XAML styles load on top of a caller-supplied dictionary
 * that it merges in first.
 */
namespace Telerik.Theming.Platform.Styles
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class PromptInput : global::Microsoft.Maui.Controls.ResourceDictionary
    {
        public PromptInput(global::Microsoft.Maui.Controls.ResourceDictionary entry)
        {
            // Merged before InitializeComponent so this dictionary's XAML can resolve resources
            // from entry while loading.
            MergedDictionaries.Add(entry);

            InitializeComponent();
        }
    }
}
