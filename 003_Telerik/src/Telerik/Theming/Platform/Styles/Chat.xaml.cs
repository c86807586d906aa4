using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Platform.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Chat : Microsoft.Maui.Controls.ResourceDictionary
{
    /// <summary>
    /// Creates a new instance of the Chat class.
    /// </summary>
    public Chat(ResourceDictionary collectionView, ResourceDictionary promptInput) 
    {
        // The shared list and input dictionaries are merged before InitializeComponent, so this
        // file's own chat styles can reference their resources.
        MergedDictionaries.Add(collectionView);
        MergedDictionaries.Add(promptInput);
        InitializeComponent();
    }
}
