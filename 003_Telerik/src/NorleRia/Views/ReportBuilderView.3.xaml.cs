/*
 * Connects each named control of the report builder view to a property or command of a
 * ReportBuilderViewModel through typed bindings, so that the view model holds the state and the
 * view only reflects and edits it. Every binding resolves against the control's binding context,
 * and each lambda uses a null-conditional access, so a missing or mismatched context yields null
 * rather than an exception.
 */
using NorleRia.ViewModels;

namespace NorleRia.Views;

public partial class ReportBuilderView : ContentView
{
    public ReportBuilderView()
    {
        // This call creates the named controls from the markup, so it must come before any
        // SetBinding call below, or those fields are still null.
        InitializeComponent();

        // OneTime reads the preset list once, when the binding context is applied, so a later
        // replacement of the Presets collection is not picked up, although changes made inside the
        // same collection still can be.
        PresetPicker.SetBinding(Picker.ItemsSourceProperty,         static (ReportBuilderViewModel? vm) => vm?.Presets,             mode: BindingMode.OneTime);
        // TwoWay lets a pick in the control write the new preset back to the view model and lets
        // the view model change the shown selection.
        PresetPicker.SetBinding(Picker.SelectedItemProperty,        static (ReportBuilderViewModel? vm) => vm?.SelectedPreset,      mode: BindingMode.TwoWay);

        // OneWay, unlike the preset list, follows property-change notifications, so the template
        // list can be replaced after saving or deleting a template.
        TemplatePicker.SetBinding(Picker.ItemsSourceProperty,       static (ReportBuilderViewModel? vm) => vm?.Templates,           mode: BindingMode.OneWay);
        TemplatePicker.SetBinding(Picker.SelectedItemProperty,      static (ReportBuilderViewModel? vm) => vm?.SelectedTemplate,    mode: BindingMode.TwoWay);
        DeleteTemplateBtn.SetBinding(Button.CommandProperty,        static (ReportBuilderViewModel? vm) => vm?.DeleteTemplateCommand);

        TemplateNameEntry.SetBinding(Entry.TextProperty,            static (ReportBuilderViewModel? vm) => vm?.TemplateName,        mode: BindingMode.TwoWay);
        SaveTemplateBtn.SetBinding(Button.CommandProperty,          static (ReportBuilderViewModel? vm) => vm?.SaveTemplateCommand);

        ReportTitleEntry.SetBinding(Entry.TextProperty,             static (ReportBuilderViewModel? vm) => vm?.ReportTitle,         mode: BindingMode.TwoWay);
        // The severity floors are read once like the presets, while the chosen floor below is
        // written back.
        SeverityPicker.SetBinding(Picker.ItemsSourceProperty,       static (ReportBuilderViewModel? vm) => vm?.SeverityFloors,      mode: BindingMode.OneTime);
        SeverityPicker.SetBinding(Picker.SelectedItemProperty,      static (ReportBuilderViewModel? vm) => vm?.SelectedSeverityFloor, mode: BindingMode.TwoWay);
        HostFilterEntry.SetBinding(Entry.TextProperty,              static (ReportBuilderViewModel? vm) => vm?.HostFilter,          mode: BindingMode.TwoWay);
        InformationalCheck.SetBinding(CheckBox.IsCheckedProperty,   static (ReportBuilderViewModel? vm) => vm?.IncludeInformational, mode: BindingMode.TwoWay);
        ClassificationEntry.SetBinding(Entry.TextProperty,          static (ReportBuilderViewModel? vm) => vm?.ClassificationText,  mode: BindingMode.TwoWay);
        SystemNameEntry.SetBinding(Entry.TextProperty,              static (ReportBuilderViewModel? vm) => vm?.SystemName,          mode: BindingMode.TwoWay);
        OrganizationEntry.SetBinding(Entry.TextProperty,            static (ReportBuilderViewModel? vm) => vm?.Organization,        mode: BindingMode.TwoWay);
        PreparedByEntry.SetBinding(Entry.TextProperty,              static (ReportBuilderViewModel? vm) => vm?.PreparedBy,          mode: BindingMode.TwoWay);
        PickLogoBtn.SetBinding(Button.CommandProperty,              static (ReportBuilderViewModel? vm) => vm?.PickLogoCommand);
        LogoPathLabel.SetBinding(Label.TextProperty,                static (ReportBuilderViewModel? vm) => vm?.LogoDisplay);
        ClearLogoBtn.SetBinding(Button.CommandProperty,             static (ReportBuilderViewModel? vm) => vm?.ClearLogoCommand);
        SelectAllBtn.SetBinding(Button.CommandProperty,             static (ReportBuilderViewModel? vm) => vm?.SelectAllCommand);
        SelectNoneBtn.SetBinding(Button.CommandProperty,            static (ReportBuilderViewModel? vm) => vm?.SelectNoneCommand);
        SectionsList.SetBinding(CollectionView.ItemsSourceProperty, static (ReportBuilderViewModel? vm) => vm?.Sections);
        PlanSummaryLabel.SetBinding(Label.TextProperty,             static (ReportBuilderViewModel? vm) => vm?.PlanSummary);
        // The warnings frame is shown only while HasWarnings is true, and the label below fills it
        // with PlanWarnings.
        WarningsFrame.SetBinding(VisualElement.IsVisibleProperty,   static (ReportBuilderViewModel? vm) => vm?.HasWarnings,        mode: BindingMode.OneWay);
        PlanWarningsLabel.SetBinding(Label.TextProperty,            static (ReportBuilderViewModel? vm) => vm?.PlanWarnings);
        PreviewList.SetBinding(CollectionView.ItemsSourceProperty,  static (ReportBuilderViewModel? vm) => vm?.PreviewLines);
        StatusLabel.SetBinding(Label.TextProperty,                  static (ReportBuilderViewModel? vm) => vm?.Status);
        // Both IsRunning and IsVisible follow IsGenerating, so the indicator is hidden rather than
        // merely paused when no generation is running.
        BusyIndicator.SetBinding(ActivityIndicator.IsRunningProperty,      static (ReportBuilderViewModel? vm) => vm?.IsGenerating);
        BusyIndicator.SetBinding(ActivityIndicator.IsVisibleProperty,      static (ReportBuilderViewModel? vm) => vm?.IsGenerating);
        FormatPicker.SetBinding(Picker.ItemsSourceProperty,         static (ReportBuilderViewModel? vm) => vm?.Formats,             mode: BindingMode.OneTime);
        FormatPicker.SetBinding(Picker.SelectedItemProperty,        static (ReportBuilderViewModel? vm) => vm?.SelectedFormat,      mode: BindingMode.TwoWay);
        // The button is enabled only while IsNotGenerating is true, which blocks a second
        // generation from being started while one is already running.
        GenerateButton.SetBinding(Button.IsEnabledProperty,         static (ReportBuilderViewModel? vm) => vm?.IsNotGenerating,     mode: BindingMode.OneWay);
        GenerateButton.SetBinding(Button.CommandProperty,           static (ReportBuilderViewModel? vm) => vm?.GenerateCommand);
    }
}
