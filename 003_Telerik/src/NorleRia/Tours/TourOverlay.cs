using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using VelriLio.Maui.DataGridKit.Controls;
using VelriLio.Tours;
using Telerik.Maui.Controls;
using NorleRia.DataStores;
using Shapes = Microsoft.Maui.Controls.Shapes;

namespace NorleRia.Tours;

/// <summary>
/// Draws the walkthrough surface over the shell: a dimmed backdrop, a
/// spotlight around the control a step is talking about, a popover card with
/// the controls to move around with, and the walkthrough launcher.
/// </summary>
public sealed class TourOverlay : Grid
{
    /// <summary>
    /// Placement math uses this width, so the card's WidthRequest is set to the same value.
    /// </summary>
    const double PopoverWidth = 400;
    const double Pad = 6;
    const double Gap = 14;
    const double Edge = 12;

    readonly TourRunner _runner;
    readonly DataTableCoordinator _data;

    readonly Grid _layer;
    readonly GraphicsView _dim;
    readonly DimDrawable _drawable = new();
    readonly Border _popover;
    readonly Label _count = Small(), _title = new(), _text = new();
    readonly ProgressBar _progress;
    readonly RadButton _pause, _back, _next, _nextTour, _finish;

    readonly Border _restoring;
    readonly DialogOverlay _launcher;
    readonly Label _launcherNote = new();
    readonly VerticalStackLayout _launcherList = new() { Spacing = 6 };
    List<TourDefinition> _launcherTours = new();
    string _category = AllCategories;
    readonly Entry _search;
    readonly FlexLayout _chips;
    const string AllCategories = "All";

    IDispatcherTimer _timer;
    string _scrolledFor;
    /// <summary>
    /// -1 means no countdown is showing, so any DwellKey differs from it.
    /// </summary>
    int _dwellKeyShown = -1;
    /// <summary>
    /// Stays at 2 until the list reports its first width.
    /// </summary>
    int _cardColumns = 2;

    const double CardWidth = 300;

    public TourOverlay(TourRunner runner, DataTableCoordinator data)
    {
        _runner = runner;
        _data = data;

        // The overlay itself takes no input; its children still do.
        InputTransparent = true;
        // Keeps the popover, the launcher and their buttons clickable while the overlay itself
        // lets input through.
        CascadeInputTransparent = false;

        _dim = new GraphicsView { Drawable = _drawable, InputTransparent = true };

        _layer = new Grid { IsVisible = false, BackgroundColor = Colors.Transparent };
        // So a tap that lands on any part of the layer does not fall through
        // to the screen behind it.
        _layer.GestureRecognizers.Add(new TapGestureRecognizer());
        _layer.Children.Add(_dim);

        _title.FontSize = 16;
        _title.FontAttributes = FontAttributes.Bold;
        _title.LineBreakMode = LineBreakMode.WordWrap;
        _title.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        _text.FontSize = 14;
        _text.LineBreakMode = LineBreakMode.WordWrap;
        _text.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");

        _progress = new ProgressBar { HeightRequest = 3, Progress = 1, IsVisible = false };
        _progress.SetDynamicResource(ProgressBar.ProgressColorProperty, "RadPrimaryColor");

        var exit = PlainButton("✕", "Exit the walkthrough");
        exit.Clicked += async (_, _) => await _runner.StopAsync();

        _pause = PlainButton("Pause", "Pause or resume Watch mode");
        _pause.Clicked += (_, _) => _runner.TogglePause();
        _back = PlainButton("Back", "The previous step");
        _back.Clicked += async (_, _) => await _runner.BackAsync();
        _next = PrimaryButton("Next");
        _next.Clicked += async (_, _) => await _runner.NextAsync();
        _nextTour = PlainButton("Next walkthrough", "Continue with the next walkthrough on the same sample");
        _nextTour.Clicked += async (_, _) => await _runner.StartNextTourAsync();
        _finish = PrimaryButton("Finish");
        _finish.Clicked += async (_, _) => await _runner.StopAsync();

        var header = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
        header.Add(_count, 0, 0);
        header.Add(exit, 1, 0);

        var buttons = new HorizontalStackLayout { Spacing = 8, HorizontalOptions = LayoutOptions.End };
        buttons.Children.Add(_pause);
        buttons.Children.Add(_back);
        buttons.Children.Add(_nextTour);
        buttons.Children.Add(_next);
        buttons.Children.Add(_finish);

        var body = new VerticalStackLayout { Spacing = 8 };
        body.Children.Add(header);
        body.Children.Add(_title);
        body.Children.Add(_text);
        body.Children.Add(_progress);
        body.Children.Add(buttons);

        _popover = Card(body);
        _popover.WidthRequest = PopoverWidth;
        _popover.HorizontalOptions = LayoutOptions.Start;
        _popover.VerticalOptions = LayoutOptions.Start;
        // So a tap on the card never falls through to the screen behind it.
        _popover.GestureRecognizers.Add(new TapGestureRecognizer());
        _layer.Children.Add(_popover);

        // Shown while the scans the user had loaded are put back.
        var restoringLabel = new Label { Text = "Ending the walkthrough and putting your scans back...", FontSize = 14, VerticalOptions = LayoutOptions.Center };
        restoringLabel.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        var spinner = new ActivityIndicator { IsRunning = true, WidthRequest = 24, HeightRequest = 24 };
        spinner.SetDynamicResource(ActivityIndicator.ColorProperty, "RadPrimaryColor");
        var restoringStack = new HorizontalStackLayout { Spacing = Edge };
        restoringStack.Children.Add(spinner);
        restoringStack.Children.Add(restoringLabel);
        _restoring = Card(restoringStack);
        _restoring.HorizontalOptions = LayoutOptions.Center;
        _restoring.VerticalOptions = LayoutOptions.Center;
        _restoring.IsVisible = false;
        _layer.Children.Add(_restoring);

        Children.Add(_layer);

        _launcherNote.FontSize = 13;
        _launcherNote.LineBreakMode = LineBreakMode.WordWrap;
        _launcherNote.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");

        _search = new Entry
        {
            Placeholder = "Search walkthroughs",
            ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
            MaximumWidthRequest = 360,
            HorizontalOptions = LayoutOptions.Start
        };
        SemanticProperties.SetDescription(_search, "Search walkthroughs by title, summary or category");
        _search.TextChanged += (_, _) => RenderLauncher();

        _chips = new FlexLayout { Wrap = FlexWrap.Wrap, Direction = FlexDirection.Row, AlignItems = FlexAlignItems.Start, HorizontalOptions = LayoutOptions.Fill };

        var launcherHeader = new VerticalStackLayout { Spacing = 10 };
        launcherHeader.Children.Add(_launcherNote);
        launcherHeader.Children.Add(_search);
        launcherHeader.Children.Add(_chips);

        var launcherBody = new Grid { RowSpacing = 8 };
        launcherBody.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        launcherBody.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        launcherBody.Add(launcherHeader, 0, 0);
        var launcherScroll = new ScrollView { Content = _launcherList };
        // The cards re-flow whenever the list's width changes.
        launcherScroll.SizeChanged += OnLauncherListSizeChanged;
        launcherBody.Add(launcherScroll, 0, 1);

        _launcher = new DialogOverlay
        {
            Title = "Walkthroughs",
            SizeKey = "NESSviewer.Tours.Launcher.v2",
            DefaultWidth = 860,
            DefaultHeight = 640,
            MinDialogWidth = 420,
            MinDialogHeight = 320,
            CloseCommand = new Command(() => _runner.LauncherOpen = false),
            DialogContent = launcherBody
        };
        Children.Add(_launcher);

        // Render touches views, so it is posted to the main thread whichever thread raises
        // Changed.
        _runner.Changed += () => MainThread.BeginInvokeOnMainThread(Render);
        Render();
    }

    void Render()
    {
        // The launcher is built only when it goes from closed to open. Render runs on every runner
        // Changed, so rebuilding it each time would clear the search text and the chosen category
        // while the dialog is in use.
        if (_launcher.IsOpen != _runner.LauncherOpen)
        {
            if (_runner.LauncherOpen) BuildLauncher();
            _launcher.IsOpen = _runner.LauncherOpen;
        }

        var tour = _runner.Active;
        var step = _runner.Step;
        var active = tour is not null && step is not null;

        // During a restore the layer stays up with only the restoring card, so the screen behind
        // cannot be used until the scans are back.
        _layer.IsVisible = active || _runner.Restoring;
        _popover.IsVisible = active;
        // The restoring card and the popover are never shown together, because an active step
        // wins.
        _restoring.IsVisible = _runner.Restoring && !active;
        if (!active)
        {
            StopTimer();
            _progress.CancelAnimations();
            _progress.IsVisible = false;
            _drawable.Cut = null;
            _dim.Invalidate();
            return;
        }

        // StepIndex is zero-based; the card shows it counted from 1.
        _count.Text = $"{tour!.Title} · {_runner.StepIndex + 1} of {tour.Steps.Count}";
        _title.Text = step!.Title;
        _text.Text = step.Text;

        var last = _runner.IsLastStep;
        _pause.IsVisible = _runner.AutoPlay && !last;
        _pause.Text = _runner.Paused ? "Play" : "Pause";
        _pause.IsEnabled = !_runner.Busy;
        _back.IsVisible = _runner.StepIndex > 0 && !last;
        _back.IsEnabled = !_runner.Busy;
        _next.IsVisible = !last;
        _next.IsEnabled = !_runner.Busy;
        // While the runner is busy, the Next button shows progress instead of the step's label.
        _next.Text = _runner.Busy ? "Working..." : step.ActionLabel ?? "Next";
        _nextTour.IsVisible = last && _runner.NextTour is not null;
        _finish.IsVisible = last;

        RenderCountdown(last);
        StartTimer();
        Layout();
    }

    /// Runs the countdown bar for the current step's dwell in Watch mode.
    void RenderCountdown(bool last)
    {
        // Clearing the shown key means the next playing Render restarts the bar from full. This
        // happens after a resume, after Busy ends, or when leaving the last step.
        if (!_runner.AutoPlay || _runner.Paused || _runner.Busy || last)
        {
            _progress.CancelAnimations();
            _progress.IsVisible = false;
            _dwellKeyShown = -1;
            return;
        }

        // Render runs on every runner Changed, and a tour announces plenty of
        // those that leave the step where it is. Restarting the countdown for
        // one of them would pin it visibly; only a step change should do it.
        if (_dwellKeyShown == _runner.DwellKey) return;
        _dwellKeyShown = _runner.DwellKey;

        _progress.CancelAnimations();
        _progress.IsVisible = true;
        _progress.Progress = 1;
        // DwellMs is cast to uint, so a zero or negative value would wrap to a huge duration.
        // Max(1, …) keeps the animation at 1 ms or more.
        _progress.ProgressTo(0, (uint)Math.Max(1, _runner.DwellMs), Easing.Linear);
    }

    void StartTimer()
    {
        // Only one timer runs at a time. Render calls this on every change, and StopTimer is what
        // allows a new one.
        if (_timer is not null) return;
        _timer = Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(120);
        // Laid out again on every tick, so the spotlight follows a target
        // that moves or turns up late.
        _timer.Tick += (_, _) => Layout();
        _timer.Start();
    }

    void StopTimer()
    {
        _timer?.Stop();
        _timer = null;
        _scrolledFor = null;
    }

    /// Spotlights what the step names and puts the popover beside it, or in the
    /// middle of the screen when nothing is found to spotlight.
    void Layout()
    {
        var step = _runner.Step;
        // Width and Height are not positive until the overlay has been laid out, and nothing can
        // be placed before then.
        if (step is null || Width <= 0 || Height <= 0) return;

        // Looked up on every pass rather than once per step, so targets that
        // appear later are still found.
        var found = step.Spotlight.Count > 0
            ? TourTarget.FindAll(step.Spotlight)
            : [];
        // Spotlight elements take priority. The step's Targets are consulted only once the runner
        // reports TargetFound.
        var target = found.Count > 0
            ? found[0]
            : _runner.TargetFound ? TourTarget.Find(step.Targets) : null;

        var key = $"{_runner.Active?.Id}|{_runner.StepIndex}";
        // Scrolls only once per tour and step. Layout runs on every 120 ms tick, so without the
        // key check the scroller would be pulled back to the target after every user scroll.
        // StopTimer clears the key, so restarting the same step scrolls again.
        if (target is not null && _scrolledFor != key)
        {
            _scrolledFor = key;
            ScrollIntoView(target);
        }

        var popoverWidth = PopoverWidth;
        // The card has no measured height before its first layout, so 220 stands in until it does.
        var popoverHeight = _popover.Height > 0 ? _popover.Height : 220;

        var highlight = found.Count > 0
            ? UnionOf(found)
            : target is null ? (Rect?)null : BoundsOf(target);

        double x, y;
        // Read as "(not { Width: > 0 }) or { Height: <= 0 }", because `not` binds tighter than
        // `or`. A null highlight, a zero width or a zero height all clear the spotlight and centre
        // the card.
        if (highlight is not { Width: > 0 } or { Height: <= 0 })
        {
            _drawable.Cut = null;
            x = (Width - popoverWidth) / 2;
            y = (Height - popoverHeight) / 2;
        }
        else
        {
            // The hole is grown by Pad on every side. A highlight at (50, 60) sized 100×40 gives a
            // cut of (44, 54) sized 112×52.
            _drawable.Cut = new RectF(
                (float)(highlight.Value.X - Pad), (float)(highlight.Value.Y - Pad),
                (float)(highlight.Value.Width + Pad * 2), (float)(highlight.Value.Height + Pad * 2));

            var h = highlight.Value;
            // A side fits only if the card, plus the Gap from the highlight, ends before the Edge
            // margin. With Height 800, a card 220 high and a highlight ending at 500, the bottom
            // needs 500 + 14 + 220 = 734 < 788, so it fits.
            var fits = new Dictionary<string, bool>
            {
                ["bottom"] = h.Bottom + Gap + popoverHeight < Height - Edge,
                ["top"] = h.Top - Gap - popoverHeight > Edge,
                ["right"] = h.Right + Gap + popoverWidth < Width - Edge,
                ["left"] = h.Left - Gap - popoverWidth > Edge
            };

            var placement = (step.Placement ?? "bottom").ToLowerInvariant();
            // A placement that is not one of the four sides fails TryGetValue and is replaced like
            // one with no room. The fallback order is bottom, top, right, left. "inside" is
            // reached only when no side fits, and it parks the card 24 in from the bottom-right
            // corner.
            if (!fits.TryGetValue(placement, out var space) || !space)
                placement = new[] { "bottom", "top", "right", "left" }
                    .FirstOrDefault(k => fits[k]) ?? "inside";

            (x, y) = placement switch
            {
                "bottom" => (h.Left + h.Width / 2 - popoverWidth / 2, h.Bottom + Gap),
                "top" => (h.Left + h.Width / 2 - popoverWidth / 2, h.Top - Gap - popoverHeight),
                "right" => (h.Right + Gap, h.Top + h.Height / 2 - popoverHeight / 2),
                "left" => (h.Left - Gap - popoverWidth, h.Top + h.Height / 2 - popoverHeight / 2),
                _ => (Width - popoverWidth - 24, Height - popoverHeight - 24)
            };
        }

        // Clamps the card inside the overlay with Edge to spare. With Width 1000, x ranges over
        // 12..588. When the overlay is narrower than the card plus both edges, Min goes below Edge
        // and Max pins the card at 12, so it overflows on the right.
        x = Math.Max(Edge, Math.Min(x, Width - popoverWidth - Edge));
        y = Math.Max(Edge, Math.Min(y, Height - popoverHeight - Edge));
        var margin = new Thickness(x, y, 0, 0);
        // Runs on every tick, so the margin is assigned only when the position actually moved.
        if (_popover.Margin != margin)
            _popover.Margin = margin;

        _drawable.Ring = VelriLio.Maui.EmassKit.Services.EmassKitTheme.Get("RadPrimaryColor", Colors.DodgerBlue);
        _dim.Invalidate();
    }

    Rect? UnionOf(List<VisualElement> elements)
    {
        Rect? union = null;
        foreach (var element in elements)
        {
            var bounds = BoundsOf(element);
            if (bounds is not { Width: > 0, Height: > 0 }) continue;
            union = union is null ? bounds.Value : union.Value.Union(bounds.Value);
        }
        return union;
    }

    /// Where the element sits relative to the overlay. Measured through the
    /// native control where there is one, which takes every scrolled
    /// ancestor into account at once.
    Rect? BoundsOf(VisualElement target)
    {
#if WINDOWS
        try
        {
            // On WinUI the native transform gives the position relative to the overlay's own
            // native view. It throws when the two are not in one visual tree, and that case falls
            // to the catch.
            if (target.Handler?.PlatformView is Microsoft.UI.Xaml.FrameworkElement native
                && Handler?.PlatformView is Microsoft.UI.Xaml.UIElement root)
            {
                var point = native.TransformToVisual(root)
                    .TransformPoint(new Windows.Foundation.Point(0, 0));
                return new Rect(point.X, point.Y, native.ActualWidth, native.ActualHeight);
            }
        }
        catch
        {
            // Not attached, or not on this platform: fall back to the walk below.
        }
#endif

        // Subtracting the overlay's own absolute point turns two root-relative points into one
        // overlay-relative position. This only holds when both share the same outermost ancestor.
        var rootPoint = AbsoluteOf(target);
        var overlayPoint = AbsoluteOf(this);
        return new Rect(
            rootPoint.X - overlayPoint.X, rootPoint.Y - overlayPoint.Y,
            target.Width, target.Height);
    }

    /// The position of an element from the top left of its outermost visual
    /// ancestor, allowing for translations and scrolled parents.
    static Microsoft.Maui.Graphics.Point AbsoluteOf(VisualElement element)
    {
        double x = 0, y = 0;
        Element current = element;
        while (current is VisualElement view)
        {
            x += view.X + view.TranslationX;
            y += view.Y + view.TranslationY;

            // A ScrollView's content moves by its scroll offset, so the offset is taken off for
            // each scrolled parent on the way up.
            if (view.Parent is ScrollView scroll)
            {
                x -= scroll.ScrollX;
                y -= scroll.ScrollY;
            }

            current = view.Parent;
        }
        return new Microsoft.Maui.Graphics.Point(x, y);
    }

    /// Scrolls the nearest ScrollView above the target so the target is in
    /// view. A target with no scroller above it needs no move.
    static void ScrollIntoView(VisualElement target)
    {
        Element current = target.Parent;
        while (current is not null)
        {
            if (current is ScrollView scroll)
            {
                // Not awaited and not animated, so the target is already in place when the next
                // tick measures it.
                _ = scroll.ScrollToAsync(target, ScrollToPosition.Center, animated: false);
                return;
            }

            current = current.Parent;
        }
    }

    void BuildLauncher()
    {
        // Counts the user's own scans, leaving out the sample.
        var real = _data.Nessus._dtFilesNessus.Rows
            .Cast<System.Data.DataRow>()
            .Where(r => r.RowState != System.Data.DataRowState.Deleted
                && r.RowState != System.Data.DataRowState.Detached)
            .Count(r => !NessviewerTourHost.IsSandboxPath(r["Filename/Path"]?.ToString()));

        // Worked wording: 1 scan reads "Your 1 loaded scan is", 3 read "Your 3 loaded scans are".
        _launcherNote.Text = real == 0
            ? "Each walkthrough runs on a small sample scan that comes with NESSviewer, and the sample is removed when it ends."
            : $"Each walkthrough runs on a small sample scan that comes with NESSviewer. Your {real} loaded scan{(real == 1 ? " is" : "s are")} set aside while it runs, and loaded again when it ends.";

        _launcherTours = _runner.Tours.ToList();
        _category = AllCategories;
        _search.Text = string.Empty;
        BuildChips();
        RenderLauncher();
    }

    /// A chip for "All" and one for each category any walkthrough is filed
    /// under.
    void BuildChips()
    {
        _chips.Children.Clear();
        var categories = new List<string> { AllCategories };
        categories.AddRange(TourCatalog.CategoriesOf(_launcherTours));

        foreach (var name in categories)
        {
            // Counted without regard to case, the same way RenderLauncher filters, so each chip's
            // number matches what it shows.
            var count = name == AllCategories
                ? _launcherTours.Count
                : _launcherTours.Count(t => string.Equals(t.Category, name, StringComparison.OrdinalIgnoreCase));

            var label = new Label
            {
                Text = $"{name} ({count})",
                FontSize = 13,
                FontAttributes = FontAttributes.Bold
            };
            var chip = new Border
            {
                Padding = new Thickness(12, 5),
                StrokeThickness = 1,
                StrokeShape = new Shapes.RoundRectangle { CornerRadius = 13 },
                Content = label,
                ClassId = name
            };
            SemanticProperties.SetDescription(chip, "Show " + name + " walkthroughs");
            var tap = new TapGestureRecognizer();
            tap.Tapped += (_, _) =>
            {
                _category = name;
                StyleChips();
                RenderLauncher();
            };
            chip.GestureRecognizers.Add(tap);
            // FlexLayout has no spacing of its own, so the wrapper's right and bottom padding
            // spaces the chips.
            _chips.Children.Add(new ContentView { Padding = new Thickness(0, 0, 6, 6), Content = chip });
        }

        StyleChips();
    }

    /// Recolours the chips for the selected category.
    void StyleChips()
    {
        foreach (var wrap in _chips.Children.OfType<ContentView>())
        {
            if (wrap.Content is not Border chip) continue;
            // ClassId carries the category name, so selection is found by comparing it with
            // _category.
            bool selected = string.Equals(chip.ClassId, _category, StringComparison.OrdinalIgnoreCase);
            chip.SetDynamicResource(VisualElement.BackgroundColorProperty,
                selected ? "RadPrimaryColor" : "RadSurfaceColor");
            chip.SetDynamicResource(Border.StrokeProperty, "RadBorderBrush");
            if (chip.Content is Label label)
                label.SetDynamicResource(Label.TextColorProperty,
                    selected ? "RadOnPrimaryColor" : "RadOnSurfaceColor");
        }
    }

    /// Rebuilds the card list for the current category and search, keeping
    /// a heading in front of each category that has a walkthrough to show.
    void RenderLauncher()
    {
        _launcherList.Children.Clear();

        var search = _search.Text?.Trim();
        var visible = _launcherTours
            .Where(t => _category == AllCategories || string.Equals(t.Category, _category, StringComparison.OrdinalIgnoreCase))
            .Where(t => TourCatalog.Matches(t, search))
            .ToList();

        // An empty catalog and a filter that leaves nothing get different messages. When the
        // filter empties the list, no heading follows.
        if (_launcherTours.Count == 0)
            _launcherList.Children.Add(Message("No walkthroughs are available."));
        else if (visible.Count == 0)
            _launcherList.Children.Add(Message($"No walkthroughs match \"{search}\"."));

        // Groups keep the order in which each category first appears. Each heading uses the first
        // tour's spelling of the category, matched without regard to case.
        foreach (var group in visible.GroupBy(t => t.Category, StringComparer.OrdinalIgnoreCase))
        {
            var heading = new Label
            {
                Text = group.Key,
                FontSize = 15,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(2, _launcherList.Children.Count == 0 ? 2 : 10, 0, 4)
            };
            heading.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
            SemanticProperties.SetHeadingLevel(heading, SemanticHeadingLevel.Level2);
            _launcherList.Children.Add(heading);

            var tours = group.ToList();
            var grid = new Grid { ColumnSpacing = 10, RowSpacing = 10, Margin = new Thickness(0, 0, 10, 0) };
            for (int c = 0; c < _cardColumns; c++) grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            // Row count is the ceiling of tours / columns: 5 tours in 2 columns need 3 rows.
            for (int r = 0; r < (tours.Count + _cardColumns - 1) / _cardColumns; r++) grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            for (int i = 0; i < tours.Count; i++)
                grid.Add(TourCard(tours[i]), i % _cardColumns, i / _cardColumns);
            _launcherList.Children.Add(grid);
        }
    }

    /// As many card columns as fit the list's width, at least one. Recomputed
    /// from the list's own width rather than asked for up front, because the
    /// dialog's size is only settled once it has been laid out.
    void OnLauncherListSizeChanged(object sender, EventArgs e)
    {
        if (sender is not VisualElement list || list.Width <= 0) return;
        // Columns that fit: n cards need n·300 + (n−1)·10 ≤ width, which gives n ≤ (width + 10) /
        // 310. A list 630 wide gives 640 / 310 = 2.06, so 2 columns. A list narrower than one card
        // still gets 1 column.
        var columns = Math.Max(1, (int)((list.Width + 10) / (CardWidth + 10)));
        if (columns == _cardColumns) return;
        _cardColumns = columns;
        RenderLauncher();
    }

    View TourCard(TourDefinition tour)
    {
        var title = new Label { Text = tour.Title, FontSize = 15, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.WordWrap };
        title.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");

        var summary = new Label { Text = tour.Summary, FontSize = 13, LineBreakMode = LineBreakMode.WordWrap };
        summary.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");

        var steps = new Label { Text = $"{tour.Steps.Count} steps", FontSize = 12, FontAttributes = FontAttributes.Italic };
        steps.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");

        var id = tour.Id;
        var guided = PlainButton("Step through", "Move through it at your own pace with Next");
        guided.Clicked += async (_, _) => await _runner.StartAsync(id, autoPlay: false);
        var watch = PrimaryButton("Watch");
        ToolTipProperties.SetText(watch, "Plays by itself; pause any time");
        watch.Clicked += async (_, _) => await _runner.StartAsync(id, autoPlay: true);

        // The buttons sit in the last row, below a Star row, so they stay at
        // the foot of the card.
        var content = new Grid { RowSpacing = 4 };
        content.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        content.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        content.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        content.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        content.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        content.Add(title, 0, 0);
        content.Add(summary, 0, 1);
        content.Add(steps, 0, 2);
        var buttons = new HorizontalStackLayout { Spacing = 8, Margin = new Thickness(0, 8, 0, 0) };
        buttons.Children.Add(guided);
        buttons.Children.Add(watch);
        content.Add(buttons, 0, 4);

        var card = new Border { Padding = Edge, StrokeThickness = 1 };
        card.StrokeShape = new Shapes.RoundRectangle { CornerRadius = 8 };
        card.VerticalOptions = LayoutOptions.Fill;
        card.Content = content;
        card.SetDynamicResource(VisualElement.BackgroundColorProperty, "RadSurfaceColor");
        card.SetDynamicResource(Border.StrokeProperty, "RadBorderBrush");
        return card;
    }

    static Label Message(string text)
    {
        var label = new Label { Text = text, FontSize = 13, LineBreakMode = LineBreakMode.WordWrap };
        label.Margin = new Thickness(2, 4);
        label.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        return label;
    }

    static Border Card(View content)
    {
        var border = new Border { Padding = 16, StrokeThickness = 1 };
        border.StrokeShape = new Shapes.RoundRectangle { CornerRadius = 12 };
        border.Shadow = new Shadow { Brush = Brush.Black, Opacity = 0.25f, Radius = 16, Offset = new Point(0, 4) };
        border.Content = content;
        border.SetDynamicResource(VisualElement.BackgroundColorProperty, "RadSurfaceColor");
        border.SetDynamicResource(Border.StrokeProperty, "RadBorderBrush");
        return border;
    }

    static Label Small()
    {
        var label = new Label
        {
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        label.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        return label;
    }

    static RadButton PrimaryButton(string text)
    {
        var button = new RadButton { Text = text, Padding = new Thickness(14, 6) };
        button.SetDynamicResource(VisualElement.BackgroundColorProperty, "RadPrimaryColor");
        button.SetDynamicResource(Button.TextColorProperty, "RadOnPrimaryColor");
        return button;
    }

    static RadButton PlainButton(string text, string tip)
    {
        var button = new RadButton { Text = text, Padding = new Thickness(12, 6) };
        ToolTipProperties.SetText(button, tip);
        return button;
    }

    /// The half-transparent sheet, with a hole cut around the spotlight, and a
    /// ring drawn round the hole so the control being talked about is legible.
    sealed class DimDrawable : IDrawable
    {
        public RectF? Cut { get; set; }
        public Color Ring { get; set; } = Colors.DodgerBlue;

        public void Draw(ICanvas canvas, RectF dirty)
        {
            var path = new PathF();
            path.AppendRectangle(dirty);
            if (Cut is { } hole)
                path.AppendRoundedRectangle(hole, 8);

            canvas.FillColor = Color.FromRgba(0, 0, 0, 0.55);
            canvas.FillPath(path, WindingMode.EvenOdd); // even-odd rule: the hole stays clear

            if (Cut is { } ring)
            {
                canvas.StrokeColor = Ring;
                canvas.StrokeSize = 2;
                canvas.DrawRoundedRectangle(ring, 8);
            }
        }
    }
}
