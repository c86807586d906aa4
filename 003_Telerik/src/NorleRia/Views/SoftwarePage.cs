using NorleRia.ViewModels;

namespace NorleRia.Views;

/// <summary>The root page's Software page: the Software List.</summary>
public sealed class SoftwarePage : ContentPage
{
    public SoftwarePage(SoftwareListViewModel viewModel)
    {
        Title = "Software";
        Content = new SoftwareListView { BindingContext = viewModel };
    }
}
