/*
 * Bindable view model for one host field's Excel column choice; the selected option text is turned
 * back into a zero-based column by its position in Options.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using VelriLio.Maui.Baseline.Services.Import;

namespace VelriLio.Maui.Baseline.ViewModels;

public sealed partial class ExcelFieldMappingViewModel : ObservableObject
{
    public ExcelFieldMappingViewModel(ExcelHostField field, string label, bool required = false)
    {
        Field = field;
        Label = required ? label + " *" : label;
        Required = required;
    }

    public ExcelHostField Field { get; }
    public string Label { get; }
    public bool Required { get; }

    [ObservableProperty]
    public partial IReadOnlyList<string> Options { get; set; } = new[] { "(not mapped)" };

    [ObservableProperty]
    public partial string SelectedOption { get; set; } = "(not mapped)";

    /// <summary>
    /// Returns 0-based column index, or -1 if not mapped. Option[0] is "(not mapped)"; Option[i] is column i-1.
    /// </summary>
    public int SelectedColumnIndex
    {
        get
        {
            // Starting at 1 skips the unmapped entry; with Options "(not mapped)", "A", "B" and
            // "B" selected, the result is 1.
            for (var i = 1; i < Options.Count; i++)
            {
                // Exact ordinal match, so the first of duplicate names wins.
                if (string.Equals(Options[i], SelectedOption, StringComparison.Ordinal))
                    return i - 1;
            }
            return -1;
        }
    }
}
