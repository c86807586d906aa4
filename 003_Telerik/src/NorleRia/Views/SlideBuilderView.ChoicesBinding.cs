using Microsoft. Maui. Controls;
using NorleRia. ViewModels;

namespace NorleRia.Views;

public partial class SlideBuilderView : ContentView
{
    // Typed binding from a slide column row to its list of column choices.
    private static BindingBase CreateColumnChoicesBinding()
    {
        // Static lambda captures no state, so the binding path resolves without reflection at
        // runtime.
        return Binding.Create(static (SlideColumnRow row) => row.Items);
    }
}
