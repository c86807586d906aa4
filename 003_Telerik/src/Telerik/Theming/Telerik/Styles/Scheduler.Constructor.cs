/*
 * A MAUI resource dictionary whose constructor loads its entries from the paired, precompiled
 * XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Telerik.Theming.Telerik.Styles;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class Scheduler: ResourceDictionary {
	public Scheduler() {
		// Without this call, none of the XAML-defined entries are added.
		InitializeComponent();
	}
}
