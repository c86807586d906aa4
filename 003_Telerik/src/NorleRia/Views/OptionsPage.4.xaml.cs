/*
 * Builds the options page by loading its XAML controls and binding them to a new
 * OptionsPageViewModel.
 */
using Microsoft.Maui.Controls;
using NorleRia.ViewModels;
using NorleRia.Services;
using NorleRia.Services.PortConfig;
using OptionsSession = NorleRia.Services.OptionsSession;

namespace NorleRia.Views;

public partial class OptionsPage : ContentPage, INavigationSectionTarget, IRefreshOnShow
{
    public OptionsPage()
    {
        InitializeComponent();
        // Each page instance gets its own view model, set once its XAML controls exist.
        BindingContext = new OptionsPageViewModel();
    }
}
