/*
 * Holds a view model's bindable state as private fields; the CommunityToolkit.Mvvm source
 * generator turns each into a public property that raises PropertyChanged when its value changes.
 * Fields tagged NotifyPropertyChangedFor also raise change notices for the named dependent
 * properties, so views bound to those values refresh without manual calls.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.DataGridKit.ViewModels;
using VelriLio.Maui.EmassKit.Controls;
using VelriLio.Maui.EmassKit.Diagnostics;
using VelriLio.Maui.EmassKit.Models;
using VelriLio.Maui.EmassKit.Services;

namespace VelriLio.Maui.EmassKit.ViewModels;

public partial class PoamUpdateViewModel : ObservableObject
{
    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    private PoamUpdateDefaults defaults;

    [ObservableProperty]
    private PoamUpdateItem? selectedItem;

    [ObservableProperty]
    private string drawerTitle;

    [ObservableProperty]
    private bool addMilestoneOnUpdate;

    [ObservableProperty]
    private string selectedExportTemplate;

    [ObservableProperty]
    private bool isValuePickerOpen;

    [ObservableProperty]
    private string valuePickerTitle;

    [ObservableProperty]
    private bool isFindingPickerOpen;

    [ObservableProperty]
    private string findingPickerSummary;

    /// <summary>
    /// Each change also notifies FindingPickerHasWarning, so bindings to that flag re-read it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FindingPickerHasWarning))]
    private string findingPickerWarning;

    [ObservableProperty]
    private bool isPoamPickerOpen;

    [ObservableProperty]
    private string poamPickerTitle;

    [ObservableProperty]
    private bool isUpdatePicker;

    [ObservableProperty]
    private bool onlyOngoingPoamItems;

    [ObservableProperty]
    private string poamPickerSummary;

    [ObservableProperty]
    private bool onlyFixedPoamItems;

    [ObservableProperty]
    private bool hasFixedPoamCandidates;

    /// <summary>
    /// Each change also notifies CloseButtonText, so the bound text follows the count.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CloseButtonText))]
    private int closeCandidateCount;

    [ObservableProperty]
    private string projectSummary;

    /// <summary>
    /// Starts at Empty, and each change notifies ProjectIsError and ProjectIsWarning together.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ProjectIsError))]
    [NotifyPropertyChangedFor(nameof(ProjectIsWarning))]
    private ProjectCheckLevel projectLevel = ProjectCheckLevel.Empty;

    [ObservableProperty]
    private bool canLinkProject;

    [ObservableProperty]
    private string valuePickerFilter;

    [ObservableProperty]
    private bool isFillBlanksOpen;

    [ObservableProperty]
    private string fillBlanksSummary;

    /// <summary>
    /// Also notifies IsAiNotFilling, so both states stay in step.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAiNotFilling))]
    private bool isAiFilling;

    [ObservableProperty]
    private string aiProgressText;

    /// <summary>
    /// One count change notifies both HasAddCandidates and AddButtonText.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAddCandidates))]
    [NotifyPropertyChangedFor(nameof(AddButtonText))]
    private int addCandidateCount;

    /// <summary>
    /// Also notifies HasAddCandidates, so it refreshes whether this flag or the count changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAddCandidates))]
    private bool agingRuleApplies;

    [ObservableProperty]
    private bool showOnlyRequiredFindings;

    /// <summary>
    /// Each change also notifies HasFindingPickerDefaultsWarning.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasFindingPickerDefaultsWarning))]
    private string findingPickerDefaultsWarning;
}
