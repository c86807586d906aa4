/*
 * Builds reports from a registry of sections made from the report catalog over the data
 * coordinator and the history store. Each section is wrapped in an item whose check and position
 * drive the report. Changes to checks, order or scope call RefreshPlan, which builds the preflight
 * plan only while the builder is visible. Presets and saved templates set the fields and the
 * section order, and templates are kept as a JSON list in app data. GenerateAsync renders the
 * checked sections in on-screen order into memory on a background thread, saves the result with
 * FileSaver, and records a history entry only when the save succeeds.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.DataStores;
using NorleRia.Messages;
using NorleRia.Reporting;
using Telerik.Documents.Flow.FormatProviders.Pdf;
using Telerik.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Documents.Spreadsheet.Model;
using VelriLio.ReportKit.Model;
using VelriLio.ReportKit.Sections;
using VelriLio.ReportKit.Writers;

namespace NorleRia.ViewModels;

/// <summary>A saved builder setup: the sections in order, the scope, the markings and the format.</summary>
public sealed record ReportTemplate(
    string Name,
    IReadOnlyList<string> SectionKeys,
    string? ReportTitle,
    string? SeverityFloor,
    string? HostFilter,
    bool IncludeInformational,
    string? ClassificationText,
    string? SystemName,
    string? Organization,
    string? PreparedBy,
    string? LogoPath,
    string? Format);

/// <summary>
/// The Report Builder: picks sections from the report catalog, cuts them to a scope, shows the
/// preflight plan and writes the report as a workbook or a PDF.
/// </summary>
public sealed partial class ReportBuilderViewModel : ObservableObject
{
    private readonly DataTableCoordinator _data;
    private readonly ReportSectionRegistry _registry;
    /// <summary>
    /// The history store is handed to the catalog when the registry is built, and GenerateAsync
    /// appends to it.
    /// </summary>
    private readonly ReportHistoryStore _history = new(Path.Combine(FileSystem.AppDataDirectory, "report-history.json"));
    private readonly string _templatesPath = Path.Combine(FileSystem.AppDataDirectory, "report-templates.json");
    /// <summary>
    /// Gates RefreshPlan so no plan is built while the builder is off screen.
    /// </summary>
    private bool _previewVisible;
    /// <summary>
    /// True during a bulk Select, so item check changes don't each rebuild the plan.
    /// </summary>
    private bool _selecting;

    public ReportBuilderViewModel(DataTableCoordinator data)
    {
        _data = data;
        _registry = ReportSectionCatalog.Build(data, _history);
        // The sections start in registry order; moves, presets and templates reorder this
        // collection in place.
        Sections = new(_registry.All.Select(s => new ReportSectionItem(s)));
        // A change to anything except IsSelected, such as CountText written by RefreshPlan, is
        // ignored here, so planning does not re-enter itself.
        foreach (var item in Sections)
            item.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(ReportSectionItem.IsSelected) && !_selecting) RefreshPlan(); };
        Templates = new(ReadTemplates());
        // Runs the preset handler at once, which needs Sections already built; with all presets
        // holding keys, the first preset decides the initial checks and order.
        SelectedPreset = Presets[0];
        // The vulnerabilities table can change the row counts, so the plan is rebuilt on the main
        // thread, where the bound collections are updated.
        WeakReferenceMessenger.Default.Register<TableUpdatedMessage>(this, (_, m) =>
        {
            if (m.TableName == "_dtVulns")
                MainThread.BeginInvokeOnMainThread(RefreshPlan);
        });
    }

    public IReadOnlyList<ReportPreset> Presets => ReportPresets.All;

    public ObservableCollection<ReportTemplate> Templates { get; }

    public IReadOnlyList<string> SeverityFloors => ReportSectionCatalog.SeverityFloors;

    /// <summary>
    /// GenerateAsync matches these by string: "PDF" gives a PDF, and any other value gives a
    /// workbook.
    /// </summary>
    public IReadOnlyList<string> Formats { get; } = ["Excel", "PDF"];

    public ObservableCollection<ReportSectionItem> Sections { get; }

    public ObservableCollection<string> PreviewLines { get; } = [];

    [ObservableProperty] private ReportPreset? _selectedPreset;
    [ObservableProperty] private ReportTemplate? _selectedTemplate;
    [ObservableProperty] private string _templateName = "";
    [ObservableProperty] private string _reportTitle = "Vulnerability Assessment Report";
    [ObservableProperty] private string _selectedSeverityFloor = "All";
    [ObservableProperty] private string _hostFilter = "";
    [ObservableProperty] private bool _includeInformational;
    [ObservableProperty] private string _classificationText = "";
    [ObservableProperty] private string _systemName = "";
    [ObservableProperty] private string _organization = "";
    [ObservableProperty] private string _preparedBy = "";
    /// <summary>
    /// Changing the logo also notifies LogoDisplay, which shows only the file name.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(LogoDisplay))] private string? _logoPath;
    [ObservableProperty] private string _selectedFormat = "Excel";
    [ObservableProperty] private string _planSummary = "";
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasWarnings))] private string _planWarnings = "";
    [ObservableProperty] private string _status = "";
    /// <summary>
    /// Also notifies IsNotGenerating, so controls bound to it turn off during a run.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsNotGenerating))] private bool _isGenerating;

    public string LogoDisplay => string.IsNullOrEmpty(LogoPath) ? "No logo" : Path.GetFileName(LogoPath);

    public bool HasWarnings => PlanWarnings.Length > 0;

    public bool IsNotGenerating => !IsGenerating;

    /// <summary>The preflight runs only while the builder is on screen.</summary>
    public void SetPreviewVisible(bool visible)
    {
        // Showing the builder refreshes the plan at once, picking up changes made while it was
        // hidden; hiding it makes RefreshPlan return early.
        _previewVisible = visible;
        RefreshPlan();
    }

    partial void OnSelectedPresetChanged(ReportPreset? value)
    {
        // Clearing the preset leaves the current setup as it is.
        if (value is null) return;
        IncludeInformational = value.IncludeInformational;
        // A preset with no keys selects every section in registry order.
        ApplySections(value.SectionKeys.Count == 0 ? _registry.All.Select(s => s.Key).ToList() : value.SectionKeys);
    }

    partial void OnSelectedTemplateChanged(ReportTemplate? value)
    {
        // Clearing the selected template keeps the fields as they are.
        if (value is null) return;
        TemplateName = value.Name;
        // Null template fields fall back to the same defaults the fields start with. Setting the
        // floor, host filter and informational switch each triggers RefreshPlan, and ApplySections
        // then refreshes once more.
        ReportTitle = value.ReportTitle ?? "";
        SelectedSeverityFloor = value.SeverityFloor ?? "All";
        HostFilter = value.HostFilter ?? "";
        IncludeInformational = value.IncludeInformational;
        ClassificationText = value.ClassificationText ?? "";
        SystemName = value.SystemName ?? "";
        Organization = value.Organization ?? "";
        PreparedBy = value.PreparedBy ?? "";
        LogoPath = value.LogoPath;
        SelectedFormat = value.Format ?? "Excel";
        ApplySections(value.SectionKeys);
    }

    partial void OnSelectedSeverityFloorChanged(string value) => RefreshPlan();

    partial void OnHostFilterChanged(string value) => RefreshPlan();

    partial void OnIncludeInformationalChanged(bool value) => RefreshPlan();

    /// <summary>Selects the sections <paramref name="keys"/> names and puts them first, in that order.</summary>
    private void ApplySections(IReadOnlyList<string> keys)
    {
        // Named sections sort by their index in keys, and every other section sorts as keys.Count,
        // after them; OrderBy is stable, so unnamed sections keep their current order. With
        // A,B,C,D and keys C,A, the sort values are A=1, B=2, C=0, D=2, giving C,A,B,D.
        var ordered = Sections.OrderBy(s => keys.Contains(s.Key) ? keys.ToList().IndexOf(s.Key) : keys.Count).ToList();
        // Once positions before i hold ordered[0..i-1], the next item is found at i or later and
        // moved up to i.
        for (var i = 0; i < ordered.Count; i++)
            Sections.Move(Sections.IndexOf(ordered[i]), i);
        Select(item => keys.Contains(item.Key));
    }

    [RelayCommand]
    private void SelectAll()
    {
        Select(_ => true);
    }

    [RelayCommand]
    private void SelectNone()
    {
        Select(_ => false);
    }

    /// <summary>Sets every section's check at once, then plans once rather than per section.</summary>
    private void Select(Func<ReportSectionItem, bool> selected)
    {
        // The finally block clears the flag even if a handler throws, so later single check
        // changes still refresh the plan.
        _selecting = true;
        try
        {
            foreach (var item in Sections)
                item.IsSelected = selected(item);
        }
        finally
        {
            _selecting = false;
        }
        RefreshPlan();
    }

    [RelayCommand]
    private void MoveSectionUp(ReportSectionItem? item) => Move(item, -1);

    [RelayCommand]
    private void MoveSectionDown(ReportSectionItem? item) => Move(item, 1);

    private void Move(ReportSectionItem? item, int by)
    {
        // A null item or one not in the list gives -1. A move past either end, such as the top
        // section moving up (0 - 1 < 0), is ignored.
        var index = item is null ? -1 : Sections.IndexOf(item);
        if (index < 0 || index + by < 0 || index + by >= Sections.Count) return;
        Sections.Move(index, index + by);
        RefreshPlan();
    }

    [RelayCommand]
    private async Task PickLogoAsync()
    {
        string[] images = [".png", ".jpg", ".jpeg"];
        // The same image types are offered on WinUI and on an unknown platform. A cancelled pick
        // returns null and keeps the current logo.
        var picked = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = "Cover logo",
            FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>> { [DevicePlatform.WinUI] = images, [DevicePlatform.Unknown] = images }) });
        if (picked is not null) LogoPath = picked.FullPath;
    }

    [RelayCommand]
    private void ClearLogo() => LogoPath = null;

    [RelayCommand]
    private void SaveTemplate()
    {
        // The name is trimmed, so a name of only spaces is refused.
        var name = TemplateName.Trim();
        if (name.Length == 0)
        {
            Status = "Give the template a name first.";
            return;
        }
        var template = new ReportTemplate(name, SelectedSections().Select(s => s.Key).ToList(), ReportTitle, SelectedSeverityFloor,
            HostFilter, IncludeInformational, ClassificationText, SystemName, Organization, PreparedBy, LogoPath, SelectedFormat);
        // Names compare without regard to case, so saving "Monthly" replaces "monthly"; the new
        // template always goes to the end of the list.
        if (Templates.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) is { } old)
            Templates.Remove(old);
        Templates.Add(template);
        WriteTemplates();
        // Selecting the saved template runs OnSelectedTemplateChanged, which applies the values
        // just saved.
        SelectedTemplate = template;
        Status = $"Saved template \"{name}\".";
    }

    [RelayCommand]
    private void DeleteTemplate()
    {
        // With no template selected, there is nothing to delete.
        if (SelectedTemplate is not { } template) return;
        Templates.Remove(template);
        // Clearing the selection keeps the fields, because the template handler returns on null.
        SelectedTemplate = null;
        WriteTemplates();
        Status = $"Deleted template \"{template.Name}\".";
    }

    private List<ReportTemplate> ReadTemplates()
    {
        try
        {
            // A missing file, or a file holding JSON null, gives an empty list. Only malformed
            // JSON is caught; any other read failure propagates.
            return File.Exists(_templatesPath)
                ? JsonSerializer.Deserialize<List<ReportTemplate>>(File.ReadAllText(_templatesPath)) ?? []
                : [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// Rewrites the whole list on every save or delete.
    /// </summary>
    private void WriteTemplates() => File.WriteAllText(_templatesPath, JsonSerializer.Serialize(Templates.ToList()));

    /// <summary>
    /// The on-screen order of checked sections is the order the report writes them in.
    /// </summary>
    private IReadOnlyList<IReportSection> SelectedSections() => Sections.Where(s => s.IsSelected).Select(s => s.Section).ToList();

    /// <summary>
    /// Built fresh for each plan and each run. A blank host filter becomes null, meaning all hosts;
    /// otherwise it is trimmed.
    /// </summary>
    private ReportContext NewContext() => new(
        new ReportScope
        {
            SeverityFloor = SelectedSeverityFloor,
            IncludeInformational = IncludeInformational,
            HostFilter = string.IsNullOrWhiteSpace(HostFilter) ? null : HostFilter.Trim(),
        },
        new ReportBranding
        {
            // A blank title leaves the writers' own default title.
            Title = string.IsNullOrWhiteSpace(ReportTitle) ? null : ReportTitle.Trim(),
            ClassificationText = ClassificationText,
            SystemName = SystemName,
            Organization = Organization,
            PreparedBy = PreparedBy,
            LogoPath = LogoPath,
        });

    private void RefreshPlan()
    {
        if (!_previewVisible) return;
        var plan = ReportPlanBuilder.Build(SelectedSections(), NewContext());
        foreach (var item in Sections)
        {
            // The plan covers only checked sections, so unchecked ones show a blank count and
            // note.
            var summary = plan.Sections.FirstOrDefault(s => s.Key == item.Key);
            item.CountText = summary is null ? "" : $"{summary.RowCount} rows";
            item.Note = summary?.Note ?? "";
        }
        // For example, 3 checked sections where 2 have rows, 140 rows in all, would read "2 of 3
        // sections with data, 140 rows: 2 sheets, about 9 PDF pages."
        PlanSummary = $"{plan.NonEmpty.Count()} of {plan.Sections.Count} sections with data, {plan.TotalRows} rows: "
            + $"{plan.SheetCount} sheets, about {plan.EstimatedPdfPages} PDF pages.";
        // One warning per line; no warnings leaves this empty, and HasWarnings becomes false.
        PlanWarnings = string.Join(Environment.NewLine, plan.Warnings);
        PreviewLines.Clear();
        foreach (var summary in plan.Sections)
            PreviewLines.Add($"{summary.Title}: {summary.RowCount} rows");
    }

    [RelayCommand]
    private async Task GenerateAsync()
    {
        // The section list is taken before the background work, so edits during generation don't
        // change this run.
        var sections = SelectedSections();
        if (sections.Count == 0)
        {
            Status = "No sections selected.";
            return;
        }
        // The finally block resets this flag on every path: a refused save, an exception or
        // success.
        IsGenerating = true;
        try
        {
            var ctx = NewContext();
            var pdf = SelectedFormat == "PDF";
            using var output = new MemoryStream();
            // Rendering runs off the UI thread. A PDF gets a cover page and a contents list of
            // section titles before the sections; a workbook gets only the sections.
            await Task.Run(() =>
            {
                if (pdf)
                {
                    var writer = new PdfReportWriter(ctx.Branding);
                    writer.AddCoverPage(ctx);
                    writer.AddContents(sections.Select(s => s.Title).ToList());
                    foreach (var section in sections)
                        section.WritePdf(writer, ctx);
                    new PdfFormatProvider().Export(writer.Document, output);
                }
                else
                {
                    var writer = new ExcelReportWriter(new Workbook());
                    foreach (var section in sections)
                        section.WriteExcel(writer, ctx);
                    new XlsxFormatProvider().Export(writer.Workbook, output);
                }
            });
            // The stream is rewound after writing so the saver reads the report from its start.
            output.Position = 0;
            // The file is named after the trimmed title, or "Report" when the title is blank.
            var name = (ctx.Branding.Title ?? "Report") + (pdf ? ".pdf" : ".xlsx");
            var saved = await FileSaver.Default.SaveAsync(name, output, CancellationToken.None);
            // A cancelled or failed save records no history.
            if (!saved.IsSuccessful)
            {
                Status = "Report not saved.";
                return;
            }
            // The entry takes the template name, then the preset name, then an empty string. Its
            // Findings count is computed again from the Nessus data under the same scope the
            // report used.
            _history.Append(new ReportHistoryEntry
            {
                GeneratedUtc = ctx.GeneratedUtc,
                ScopeFingerprint = ctx.Scope.Fingerprint(),
                TemplateName = SelectedTemplate?.Name ?? SelectedPreset?.Name ?? "",
                Metrics = new Dictionary<string, string>
                {
                    ["Findings"] = ReportSectionCatalog.Findings(_data.Nessus, ctx.Scope).Count().ToString(),
                },
            });
            Status = $"Saved {saved.FilePath}";
        }
        catch (Exception ex)
        {
            // An exception from rendering or saving shows its message here instead of ending the
            // command.
            Status = "Report failed: " + ex.Message;
        }
        finally
        {
            IsGenerating = false;
        }
    }
}
