/*
 * Resource dictionary that adds a supplied input-view dictionary as merged, then loads its own
 * compiled XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Telerik.Styles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Entry : Microsoft.Maui.Controls.ResourceDictionary
    {
    	public Entry(ResourceDictionary inputView) {
    		// Merging first lets lookups made while the XAML loads find the input view's
    		// resources.
    		MergedDictionaries.Add(inputView);
    		InitializeComponent ();
    	}
    }
}
