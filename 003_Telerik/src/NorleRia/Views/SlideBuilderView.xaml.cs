using Microsoft.Extensions.DependencyInjection;

namespace NorleRia.Views;

/// <summary>
/// Layout for the slide builder. Every choice lives on
/// ViewModels.SlideBuilderViewModel; this view only sizes its content and
/// works out how many column choices fit on a row.
/// </summary>
public partial class SlideBuilderView : ContentView
{
    /// <summary>
    /// Container chrome the measured width still includes, so a width-rule
    /// guess lands on the viewport edge instead of past it.
    /// </summary>
    private const double ScrollBarAllowance = 24;

    /// <summary>
    /// Column-name chip width the width rules assume.
    /// </summary>
    private const double ColumnChoiceWidth = 210;

    public SlideBuilderView()
    {
        InitializeComponent();
        Loaded += OnViewLoaded;
        BindingContextChanged += OnBindingContextChanged;
    }

    /// <summary>
    /// When the view is not already bound to a slide builder model, adopt the
    /// registered one, so the view binds the real builder wherever it appears.
    /// </summary>
    private void OnViewLoaded(object? sender, EventArgs e)
    {
        // An existing slide builder binding is kept and never replaced.
        if (BindingContext is ViewModels.SlideBuilderViewModel)
            return;

        // With no handler or no registration, the binding context stays as it was.
        var model = Handler?.MauiContext?.Services?
            .GetService<ViewModels.SlideBuilderViewModel>();
        if (model is not null)
            BindingContext = model;

        // Re-run the sizing pass now that the right context is in place.
        OnBuilderScrollSizeChanged(null, EventArgs.Empty);
    }

    /// <summary>
    /// Fits the content to the scroll host's width and hands the number of
    /// column choices that fit per row to the model.
    /// </summary>
    private void OnBuilderScrollSizeChanged(object? sender, EventArgs e)
    {
        var available = BuilderScroll.Width - ScrollBarAllowance;

        // The half-unit tolerance skips reassigning a near-equal width, which would otherwise
        // trigger another layout pass for no visible change.
        if (available > 0 && Math.Abs(BuilderContent.WidthRequest - available) > 0.5)
            BuilderContent.WidthRequest = available;

        // Before layout the width is not yet positive, so nothing is sent to the model until a
        // real width arrives.
        if (available <= 0)
            return;

        // Worked example: a 1000-wide scroll host gives 976 available, (976 - 32) * 2 / 3 = 629.3,
        // / 210 = 2.99, and the int cast truncates that to 2 per row.
        if (BindingContext is ViewModels.SlideBuilderViewModel model)
            model.SetColumnsPerRow(
                (int)((available - 16 - 16)
                    * 2 / 3
                    / ColumnChoiceWidth));
    }
}
