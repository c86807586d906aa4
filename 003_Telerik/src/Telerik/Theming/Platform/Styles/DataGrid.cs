/*
 * Builds a XAML-compiled resource dictionary that first merges three caller-supplied dictionaries,
 * in order, then loads its own XAML content.
 */
namespace Telerik.Theming.Platform.Styles
{
    using Microsoft.Maui.Controls.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataGrid : Microsoft.Maui.Controls.ResourceDictionary
    {
        public DataGrid(Microsoft.Maui.Controls.ResourceDictionary buttons, Microsoft.Maui.Controls.ResourceDictionary collectionView, Microsoft.Maui.Controls.ResourceDictionary segmentedControl)
        {
            this.MergedDictionaries.Add(buttons);
            this.MergedDictionaries.Add(collectionView);
            this.MergedDictionaries.Add(segmentedControl);
            // Runs after the merges so the three dictionaries are already present when the XAML
            // content loads.
            this.InitializeComponent();
        }
    }
}
