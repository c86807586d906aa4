using Microsoft.Maui.Controls;
using NorleRia.ViewModels;

namespace NorleRia.Views;

/// <summary>
/// Host for the &quot;Analyze and Mitigate&quot; and
/// &quot;Coverage and CCIs&quot; tabs. Swaps in the right per-VM
/// pane (<see cref="CoveragePane"/> for Coverage and CCIs,
/// <see cref="AnalyzePane"/> for Analyze and Mitigate)
/// whenever the host's <c>BindingContext</c> becomes either of those VMs,
/// and clears the content for any other binding context.
/// </summary>
public sealed class AnalyzeTabHost : ContentView
{
    protected override void OnBindingContextChanged()
    {
        // The base call runs first so the base class's own binding-context handling is done before
        // the content is swapped.
        base.OnBindingContextChanged();

        // Arm order matters: the first two arms build a new pane only when the current one is the
        // wrong type, and the third keeps an existing matching pane instead of rebuilding it.
        Content = BindingContext switch
        {
            CoveragePaneViewModel when Content is not CoveragePane => new CoveragePane(),
            AnalyzePaneViewModel when Content is not AnalyzePane   => new AnalyzePane(),
            CoveragePaneViewModel or AnalyzePaneViewModel           => Content,
            _                                                       => null
        };
    }
}
