using CommunityToolkit.Mvvm.ComponentModel;

namespace NorleRia.ViewModels;

/// <summary>Base view model carrying the MVVM Toolkit observable support.</summary>
public abstract partial class BaseViewModel : ObservableObject
{
    [ObservableProperty] private string _title = string.Empty;
    [ObservableProperty] private bool _isBusy;
}
