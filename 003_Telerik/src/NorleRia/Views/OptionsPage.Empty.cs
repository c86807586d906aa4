using Microsoft.Maui.Controls;
using NorleRia.Services;

namespace NorleRia.Views;

public partial class OptionsPage : ContentPage, INavigationSectionTarget, IRefreshOnShow
{
}
