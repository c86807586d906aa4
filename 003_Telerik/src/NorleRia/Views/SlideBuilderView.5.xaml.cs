/*
 * Sets up the view and ties both search boxes to their filters, so typing in or clearing either
 * box re-runs its own filter method.
 */
using System.Runtime.CompilerServices;
using Telerik.Maui.Controls.Compatibility;
using Microsoft.Maui.Graphics;
using NorleRia.ViewModels;
using NorleRia.ViewModels.WizardSlides;
using VelriLio.Maui.Baseline.Models;
using VelriLio.Maui.RemediationPlan.Models;
using Telerik.Windows.Documents.Flow.Model.Editing;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace NorleRia.Views;

public partial class SlideBuilderView : ContentView {
    public SlideBuilderView() {
        // This must run first, because it creates ContentSearch and TableSearch, which the
        // handlers below subscribe to.
        InitializeComponent();
        // Both TextChanged and TextCleared are handled, and each lambda ignores its sender and
        // arguments.
        ContentSearch.TextChanged += (_, _) => ApplyContentSearchFilter();
        ContentSearch.TextCleared += (_, _) => ApplyContentSearchFilter();
        TableSearch.TextChanged += (_, _) => ApplyTableSearchFilter();
        TableSearch.TextCleared += (_, _) => ApplyTableSearchFilter();
    }
}
