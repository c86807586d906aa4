/*
 * The options page takes its view model and services through the constructor and binds to the view
 * model. Each time it appears, it reloads the view model, clears four datagrid flags, seeds
 * comment definitions, fills gaps in the edit order and then populates the repository grid.
 * Handlers copy a picked eMASS entry to the clipboard, add an eMASS tag, and scroll the sections
 * list to a requested target. A screen refresh or a change to the search text refreshes the
 * synthetic rows.
 */
namespace NorleRia.Views;

using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Graphics;
using VelriLio.Maui.Baseline;
using VelriLio.Maui.EmassKit;
using NESSviewer;
using NESSviewer.Services;
using Telerik.Maui.Controls.DataGrid;
using NorleRia.Code.Messages;
using NorleRia.Models;
using NorleRia.ViewModels;
using static NorleRia.ViewModels.OptionsViewModel;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class OptionsPage : ContentPage, INavigationSectionTarget, IRefreshOnShow
{
    private readonly IFilePicker _filePicker;
    private readonly OptionsViewModel _viewModel;
    private readonly SettingsService _settingsService;
    private readonly IWindowService _windowService;

    public OptionsPage(OptionsViewModel viewModel, SettingsService settingsService, IFilePicker filePicker, IWindowService windowService)
    {
        _filePicker = filePicker;
        // The binding context is set before InitializeComponent, so bindings created by the XAML
        // already see the view model.
        BindingContext = _viewModel = viewModel;
        _settingsService = settingsService;
        _windowService = windowService;

        InitializeComponent();
    }

    /// <summary>
    /// Because this is async void, exceptions thrown after the first await are not observed by the
    /// caller.
    /// </summary>
    protected async override void OnAppearing()
    {
        if (BindingContext is OptionsViewModel viewModel)
        {
            viewModel.Reload();
        }
        
        _twoWayPortsDatagrid = false;
        _oneWayPortsDatagrid = false;
        _ccinameDatagrid = false;
        _eMASSstigsDatagrid = false;

        // From this delay on, the rest of the method runs after OnAppearing has already returned
        // to its caller, including the call to base.OnAppearing.
        await Task.Delay(100);

        // Definitions are built only when none exist, and the first one is selected only when
        // nothing is selected yet; an empty list leaves the selection null.
        if (_viewModel.StigCommentDefinitions == null)
            _viewModel.StigCommentDefinitions = CommentBuilderViewModel.BuildDefinitions();
        if (_viewModel.StigCommentDefinitions.Count > 0 && _viewModel.SelectedStigCommentDefinition == null)
            _viewModel.SelectedStigCommentDefinition = _viewModel.StigCommentDefinitions[0];

       // label for version number
        versionNumer.Text = $"Version {AppInfo.Current.VersionString}"; 

        // The count is read once, so items added inside the loop don't extend it. For example,
        // with indices 1, 3 and 4 (count 3), the loop checks 1 to 3 and adds only a visible
        // Severity item at index 2.
        int itemCount = _viewModel.EditOrder.Item_Order.Count;
        
        // ItemIndex starts from 1
        for (int i = 0; i < itemCount; i++)
        {
            if (_viewModel.EditOrder.Item_Order.FirstOrDefault(i1 => i1.ItemIndex == i + 1) == null)
            {
                _viewModel.EditOrder.Item_Order.Add(new EditOrderItem()
                {
                    ItemIndex = i + 1,
                    ItemName = EditOrderItem.TextEnum.Severity,
                    IsVisible = true
                });
            }
        }

        base.OnAppearing();

        PopulateRepositoryGrid();
    }

    /*  
     * eMASS ccis to controls work area start
     * */

    void OnPickerSelectedIndexChanged(object sender, EventArgs e)
    {
        eMASScontrolsCCI_Picker_IndexChanged();
    }

    private async void eMASScontrolsCCI_Picker_IndexChanged()
    {
        // Only an EmassEntry selection is copied, as its ToString text, and a toast confirms the
        // copy.
        if (UpdateCcisComboBox.SelectedItem != null && UpdateCcisComboBox.SelectedItem is EmassEntry source)
        {
            await Clipboard.Default.SetTextAsync(source.ToString());
            await Toast.Make("Entry copied to clipboard").Show();
        }
    }

    private async void OnAddCciControlButtonClick(object sender, EventArgs e)
    {
        // Text containing '@' flashes the button red for 500 ms, restores the Secondary resource
        // color and adds nothing; null text goes on to AddEmassTag.
        if (eMASScontrolsCCI_Tag_Button.Text?.Contains("@") == true)
        {
            eMASScontrolsCCI_Tag_Button.BackgroundColor = Colors.Red;
            await Task.Delay(500);
            eMASScontrolsCCI_Tag_Button.BackgroundColor = (Color)Application.Current.Resources["Secondary"];
            return;
        }

        _viewModel.AddEmassTag(eMASScontrolsCCI_Tag_Button.Text);
    }
    /*
     * end controls
     */

    public void NavigateToSection(OptionsNavigationTarget target)
    {
        // Returns quietly if the collection view or its item source is not ready, or if no section
        // matches the target.
        if (SectionsCollectionView == null || SectionsCollectionView.ItemsSource == null) return;
        object match = null;
        // The first section whose Target equals the request is scrolled to the start with
        // animation.
        foreach (var item in SectionsCollectionView.ItemsSource)
        {
            if (item is OptionsSectionItem sec && sec.Target == target)
            {
                match = item;
                break;
            }
        }
        if (match == null) return;
        SectionsCollectionView.ScrollTo(match, null, ScrollToPosition.Start, animate: true);
    }

    public async Task OnScreenRefreshed()
    {
        await RefreshSyntheticTlRowsAsync();
    }

    public void ClearSearchFocus()
    {
        // Any failure while unfocusing is swallowed.
        try { SearchEntry?.Unfocus(); }
        catch { }
    }

    private void OnSearchEntryChanged(object sender, TextChangedEventArgs e)
    {
        // The refresh task is discarded, so this handler does not wait for it to finish.
        _ = RefreshSyntheticTlRowsAsync();
    }

    // row layout for a POAM field rule: required flag, name and optional hint
    private static DataTemplate CreatePoamFieldRuleTemplate()
    {
        return new DataTemplate(() =>
        {
            var requiredCheckBox = new CheckBox();
            // The two-way binding writes toggles of the checkbox back to IsRequired.
            requiredCheckBox.SetBinding(CheckBox.IsCheckedProperty, static (PoamFieldRuleOption option) => option.IsRequired, BindingMode.TwoWay);

            var nameLabel = new Label();
            nameLabel.SetBinding(Label.TextProperty, static (PoamFieldRuleOption option) => option.DisplayName);

            var hintLabel = new Label();
            hintLabel.SetBinding(Label.TextProperty, static (PoamFieldRuleOption option) => option.Hint);
            // The hint label is shown only when HasHint is true.
            hintLabel.SetBinding(VisualElement.IsVisibleProperty, static (PoamFieldRuleOption option) => option.HasHint);

            var textStack = new VerticalStackLayout();
            textStack.Children.Add(nameLabel);
            textStack.Children.Add(hintLabel);

            var row = new HorizontalStackLayout();
            row.Children.Add(requiredCheckBox);
            row.Children.Add(textStack);
            return row;
        });
    }
}
