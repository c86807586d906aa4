/*
 * Builds the AI prompt theme dictionary from supplied editor and button dictionaries plus its
 * compiled XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Telerik.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AIPrompt : ResourceDictionary
{
    public AIPrompt(ResourceDictionary buttons, ResourceDictionary editor)
    {
        MergedDictionaries.Add(editor);
        MergedDictionaries.Add(buttons);
        // Loads the XAML only after both dictionaries are merged, so their entries already exist.
        InitializeComponent();
    }
}
