namespace NorleRia.Tours;

using System.Linq;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using NorleRia.Converters;
using NorleRia.DataStores;
using VelriLio.Maui.DataGridKit.Controls;
using VelriLio.Tours;
using Telerik.Maui.Controls;

/// <summary>One walkthrough on screen: a dimming layer with a cut-out around the step's targets, and a card that carries the step's idea.</summary>
public sealed class TourOverlay : Grid
{
    private readonly TourRunner _runner;
    private readonly DataTableCoordinator _data;

    private readonly Grid _layer;
    private readonly GraphicsView _dim;
    private readonly DimDrawable _drawable = new DimDrawable();
    private readonly Border _popover;
    private readonly Label _count = Small();
    private readonly Label _title;
    private readonly Label _text;
    private readonly ProgressBar _progress;
    private readonly Telerik.Maui.Controls.RadButton _pause;
    private readonly Telerik.Maui.Controls.RadButton _back;
    private readonly Telerik.Maui.Controls.RadButton _next;
    private readonly Telerik.Maui.Controls.RadButton _nextTour;
    private readonly Telerik.Maui.Controls.RadButton _finish;
    private readonly Border _restoring;
    private readonly DialogOverlay _launcher;
    private readonly Label _launcherNote;
    private readonly VerticalStackLayout _launcherList = new VerticalStackLayout { Spacing = 10 };

    private IDispatcherTimer? _timer;
    private string? _scrolledFor;
    private int _dwellKeyShown = -1;

    // The popover is a fixed width - a card whose width follows its text is a card that jumps at every step - and it sits next to the thing it talks about rather than on top of it.
    private const double PopoverWidth = 400;
    private const double Pad = 6;
    private const double Gap = 14;
    private const double Edge = 12;

    /// <remarks>The data comes in so the overlay can tell how many scans the person has loaded, and that count decides what the launcher tells them about their scans.</remarks>
    public TourOverlay(TourRunner runner, DataTableCoordinator data)
    {
        _runner = runner;
        _data = data;

        // The walkthrough is made to be used while it runs: the person clicks the thing the card names, so the overlay itself lets the click reach the app while its own children still answer taps
        InputTransparent = true;
        CascadeInputTransparent = false;

        _dim = new GraphicsView { Drawable = _drawable, InputTransparent = true };

        // The layer is an overlay, not a page, and it has to sit BENEATH this Grid's own arranged children - the launcher is one, and a launcher has to take the whole screen above what it covers, not share a grid cell with whatever it was listed in
        _layer = new Grid { IsVisible = false, BackgroundColor = Colors.Transparent };
        _layer.GestureRecognizers.Add(new TapGestureRecognizer());                                                  // the overlay is not clickable; a stray tap must not reach the app underneath
        _layer.Children.Add(_dim);

        _title = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.WordWrap };
        _title.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        _text = new Label { FontSize = 14, LineBreakMode = LineBreakMode.WordWrap };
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

        var head = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } },
        };
        head.Add(_count, 0, 0);
        head.Add(exit, 1, 0);

        var actions = new HorizontalStackLayout { Spacing = 8, HorizontalOptions = LayoutOptions.End };
        actions.Children.Add(_pause);
        actions.Children.Add(_back);
        actions.Children.Add(_nextTour);
        actions.Children.Add(_next);
        actions.Children.Add(_finish);

        _popover = Card(new VerticalStackLayout { Spacing = 8, Children = { head, _title, _text, _progress, actions } });
        _popover.WidthRequest = PopoverWidth;
        _popover.HorizontalOptions = LayoutOptions.Start;
        _popover.VerticalOptions = LayoutOptions.Start;
        // An empty tap recognizer makes the card take taps itself, so a click on its padding does
        // not fall through to the app beneath it.
        _popover.GestureRecognizers.Add(new TapGestureRecognizer());
        _layer.Children.Add(_popover);

        var restoringText = new Label { Text = "Ending the walkthrough and putting your scans back...", FontSize = 14, VerticalOptions = LayoutOptions.Center };
        restoringText.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        var spinner = new ActivityIndicator { IsRunning = true, WidthRequest = 24, HeightRequest = 24 };
        spinner.SetDynamicResource(ActivityIndicator.ColorProperty, "RadPrimaryColor");

        _restoring = Card(new HorizontalStackLayout
        {
            Spacing = Edge,
            Children = { spinner, restoringText },
        });
        _restoring.HorizontalOptions = LayoutOptions.Center;
        _restoring.VerticalOptions = LayoutOptions.Center;
        _restoring.IsVisible = false;
        _layer.Children.Add(_restoring);

        Children.Add(_layer);

        // This Grid is already an overlay over the page, so a dialog laid inside it stacks above the spotlight and its dim, which keeps the launcher's Cancel button clickable instead of landing on the dark sheet
        _launcherNote = new Label { FontSize = 13, LineBreakMode = LineBreakMode.WordWrap };
        _launcherNote.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");

        _launcher = new DialogOverlay
        {
            Title = "Walkthroughs",
            SizeKey = "NESSviewer.Tours.Launcher",
            DefaultWidth = 560,
            DefaultHeight = 520,
            MinDialogWidth = 420,
            MinDialogHeight = 300,
            CloseCommand = new Microsoft.Maui.Controls.Command(() => _runner.LauncherOpen = false),
            DialogContent = new ScrollView { Content = new VerticalStackLayout { Spacing = Gap, Children = { _launcherNote, _launcherList } } },
        };
        Children.Add(_launcher);

        // Changed can be raised off the UI thread, so Render is marshalled to the main thread
        // before it touches any view.
        _runner.Changed += () => MainThread.BeginInvokeOnMainThread(Render);
        Render();
    }

    private void Render()
    {
        // The launcher is rebuilt only when it goes from closed to open. The count of loaded scans
        // and the list of tours are read at that moment, and Render calls while it stays open
        // leave them as they are.
        if (_launcher.IsOpen != _runner.LauncherOpen)
        {
            if (_runner.LauncherOpen)
            {
                BuildLauncher();
            }
            _launcher.IsOpen = _runner.LauncherOpen;
        }

        var tour = _runner.Active;
        var step = _runner.Step;
        var running = tour != null && step != null;

        _layer.IsVisible = running || _runner.Restoring;
        _popover.IsVisible = running;
        // The restoring card shows only between tours, once the run has ended but the scans are
        // still being put back, so it never overlaps the step card.
        _restoring.IsVisible = _runner.Restoring && !running;

        if (running)
        {
            _count.Text = $"{tour.Title} · {_runner.StepIndex + 1} of {tour.Steps.Count}";
            _title.Text = step.Title;
            _text.Text = step.Text;

            var last = _runner.IsLastStep;
            var watching = _runner.AutoPlay;

            // A button the person cannot use is not drawn at all. Disabled buttons do not explain themselves: the person cannot tell a broken overlay from one that is waiting for them, and a walkthrough is exactly where that guess happens.
            _pause.IsVisible = watching && !last;
            _pause.Text = _runner.Paused ? "Play" : "Pause";
            _pause.IsEnabled = !_runner.Busy;

            // Back is hidden on the first step and on the last one, where Finish and Next
            // walkthrough take its place.
            _back.IsVisible = _runner.StepIndex > 0 && !last;
            _back.IsEnabled = !_runner.Busy;

            // While a watched step is opening the thing it points at, the button says so instead of sitting enabled and erring. On its last step there is nothing to step into, which is what Finish is for, so the button is not drawn at all.
            _next.IsVisible = !last;
            _next.IsEnabled = !_runner.Busy;
            _next.Text = _runner.Busy ? "Working..." : step.ActionLabel ?? "Next";
            // Next walkthrough is offered only on the last step, and only when the runner has
            // another tour to follow.
            _nextTour.IsVisible = last && _runner.NextTour != null;
            _finish.IsVisible = last;

            RenderCountdown(last);
            StartTimer();
            Layout();
        }
        else
        {
            // When nothing is running, the cut is removed and the dim redrawn, so no ring is left
            // behind while the layer shows the restoring card.
            StopTimer();
            _progress.CancelAnimations();
            _progress.IsVisible = false;
            _drawable.Cut = null;
            _dim.Invalidate();
        }
    }

    /// <summary>A countdown bar runs the dwell. It shows only while the card will move on by itself, disappears when the person is in charge, and starts over when the card does.</summary>
    private void RenderCountdown(bool last)
    {
        // Clear on every render that is NOT sitting on a card - a tour that ends moves the runner onto its restore, and the bar must not stay where it was
        if (!(_runner.AutoPlay && !_runner.Paused && !_runner.Busy && !last))
        {
            _progress.CancelAnimations();
            _progress.IsVisible = false;
            _dwellKeyShown = -1;

            return;
        }

        // The bar keys on the card, not on the render: a scan that opens in the middle of a dwell re-renders the overlay, and restarting then would make the card linger a second past its time
        if (_dwellKeyShown == _runner.DwellKey)
        {
            return;
        }

        _dwellKeyShown = _runner.DwellKey;
        _progress.CancelAnimations();
        _progress.IsVisible = true;
        _progress.Progress = 1;
        // The bar's run is at least 1 ms, so a zero or negative DwellMs still runs and empties the
        // bar instead of handing ProgressTo a zero length.
        _progress.ProgressTo(0, (uint)Math.Max(1, _runner.DwellMs), Easing.Linear);
    }

    private void StartTimer()
    {
        // One timer per run. Render calls StartTimer on every change while running, and without
        // this guard each call would add another ticking timer.
        if (_timer != null)
        {
            return;
        }

        // The target is found by walking the tree, so repositioning has to be polled rather than follow one event
        _timer = Dispatcher.CreateTimer();
        _timer.Interval = TimeSpan.FromMilliseconds(120);
        _timer.Tick += (_, _) => Layout();
        _timer.Start();
    }

    private void StopTimer()
    {
        _timer?.Stop();
        _timer = null;
        // Clearing _scrolledFor lets a restarted walkthrough scroll to its first target again,
        // even if it lands on the same tour and step.
        _scrolledFor = null;
    }

    /// <summary>Places the popover beside the target and cuts the dim layer around every spotlighted element.</summary>
    private void Layout()
    {
        var step = _runner.Step;
        // Layout runs from the timer as well as from Render, so it can run before the overlay has
        // a size or after the step has ended. With no step or no size it does nothing.
        if (step == null || Width <= 0 || Height <= 0)
        {
            return;
        }

        // Every SpotlightName, not just the first: the card says what will happen, so each control it names is cut out of the dim, and the cut is the union of them
        var spotlights = step.Spotlight.Count > 0 ? TourTarget.FindAll(step.Spotlight) : [];
        // A step with no Spotlight names points at its Targets, but only once the runner reports
        // TargetFound. Before that the card sits centred with no cut, rather than jumping to a
        // half-found element.
        var found = spotlights.Count > 0 ? spotlights[0] : _runner.TargetFound ? TourTarget.Find(step.Targets) : null;

        // Scrolling happens once per tour and step. The timer calls Layout every 120 ms, and
        // scrolling on each tick would pin the ScrollView against the person's own scrolling.
        var key = $"{_runner.Active?.Id}|{_runner.StepIndex}";
        if (found != null && _scrolledFor != key)
        {
            _scrolledFor = key;
            ScrollIntoView(found);
        }

        var popoverWidth = PopoverWidth;
        // Before the card's first measure its Height is 0, so 220 stands in to keep the fit tests
        // and the centring working on the first tick.
        var popoverHeight = _popover.Height > 0 ? _popover.Height : 220;

        var rect = (spotlights.Count > 0 ? UnionOf(spotlights) : found != null ? BoundsOf(found) : null) ?? default;

        double x, y;
        // An empty or zero-sized target, such as one that has not been measured yet, removes the
        // cut and centres the card so the step text still shows.
        if (rect.Width <= 0 || rect.Height <= 0)
        {
            _drawable.Cut = null;

            x = (Width - popoverWidth) / 2;
            y = (Height - popoverHeight) / 2;
        }
        else
        {
            // A padded cut so the target is not ringed flush against its edge
            _drawable.Cut = new RectF((float)(rect.X - Pad), (float)(rect.Y - Pad), (float)(rect.Width + Edge), (float)(rect.Height + Edge));

            // A placement that does not fit on screen falls back to the first side that does, then to a corner: a popover pushed off the edge, or one sitting across the thing it is describing, says nothing
            var placement = (step.Placement ?? "bottom").ToLowerInvariant();
            var fits = new Dictionary<string, bool>
            {
                ["bottom"] = rect.Bottom + Gap + popoverHeight < Height - Edge,
                ["top"] = rect.Top - Gap - popoverHeight > Edge,
                ["right"] = rect.Right + Gap + popoverWidth < Width - Edge,
                ["left"] = rect.Left - Gap - popoverWidth > Edge,
            };
            if (!fits.TryGetValue(placement, out var doesFit) || !doesFit)
            {
                // Falls back in a fixed order: bottom, then top, right, left; when none fits,
                // "inside" pins the card near the bottom-right corner over the target. An unknown
                // Placement string is treated the same as one that does not fit.
                placement = new[] { "bottom", "top", "right", "left" }.FirstOrDefault(k => fits[k]) ?? "inside";
            }

            (x, y) = placement switch
            {
                "bottom" => (rect.Left + rect.Width / 2 - popoverWidth / 2, rect.Bottom + Gap),
                "top" => (rect.Left + rect.Width / 2 - popoverWidth / 2, rect.Top - Gap - popoverHeight),
                "right" => (rect.Right + Gap, rect.Top + rect.Height / 2 - popoverHeight / 2),
                "left" => (rect.Left - Gap - popoverWidth, rect.Top + rect.Height / 2 - popoverHeight / 2),
                _ => (Width - popoverWidth - Edge * 2, Height - popoverHeight - Edge * 2),
            };
        }

        // Clamping always follows placement, so even a side that fit is kept Edge away from the
        // window. With a window 1000 wide, an x of 700 becomes 1000 - 400 - 12 = 588.
        x = Math.Max(Edge, Math.Min(x, Width - popoverWidth - Edge));
        y = Math.Max(Edge, Math.Min(y, Height - popoverHeight - Edge));

        var margin = new Thickness(x, y, 0, 0);
        // The margin is only set when it changes, because assigning it on every 120 ms tick would
        // ask for a new layout pass each time.
        if (_popover.Margin != margin)
        {
            _popover.Margin = margin;
        }

        _drawable.Ring = ThemeColor.Get("RadPrimaryColor", Colors.DodgerBlue);
        _dim.Invalidate();
    }

    /// <summary>The bounds of several elements in this overlay's own coordinates, as one rectangle - the union of the cut-outs.</summary>
    private Rect? UnionOf(List<VisualElement> elements)
    {
        Rect? union = null;

        foreach (var element in elements)
        {
            var bounds = BoundsOf(element);
            if (bounds != null && bounds.Value.Width > 0 && bounds.Value.Height > 0)
            {
                union = union == null ? bounds.Value : union.Value.Union(bounds.Value);
            }
        }

        return union;
    }

    /// <summary>The target's bounds in this overlay's own coordinates - which is where the dim rectangle is drawn.</summary>
    /// <remarks>An element's X and Y are relative to its own parent, and the overlay's Grid parent starts at (0,0), so the chain includes it; inside a ScrollView the content is translated up by the scroll offset.</remarks>
    private Rect? BoundsOf(VisualElement target)
    {
        // First the platform's answer. Walking X/Y up the parent chain cannot see anything the layout is doing after the fact, and a control that sizes itself - which AutoSizeMode does, to the width of the header it is in - has no XAML width at all, so the walk reports the proposed size and points the cut-out at the wrong place.
        try
        {
            // Both views must be WinUI elements; on any other platform, or before handlers are
            // attached, this part is skipped.
            if (target.Handler?.PlatformView is Microsoft.UI.Xaml.FrameworkElement element && Handler?.PlatformView is Microsoft.UI.Xaml.UIElement root)
            {
                var at = element.TransformToVisual(root).TransformPoint(new Windows.Foundation.Point(0, 0));
                return new Rect(at.X, at.Y, element.ActualWidth, element.ActualHeight);
            }
        }
        // The chain below is the floor: a handler can be absent precisely while the step is starting, and a wrong cut-out is better than no walkthrough.
        catch
        {
        }

        var position = AbsoluteOf(target);
        var origin = AbsoluteOf(this);

        // The walk gives page coordinates, so the overlay's own origin is subtracted to bring the
        // result into the space where the dim is drawn.
        return new Rect(position.X - origin.X, position.Y - origin.Y, target.Width, target.Height);
    }

    /// <summary>An element's origin in the root page's coordinate space.</summary>
    private static Point AbsoluteOf(VisualElement element)
    {
        var x = 0d;
        var y = 0d;

        Element? cursor = element;
        while (cursor is VisualElement visual)
        {
            x += visual.X + visual.TranslationX;
            y += visual.Y + visual.TranslationY;

            // Content inside a ScrollView is shifted by the scroll offset, so the offset is taken
            // off to match what is on screen.
            if (visual.Parent is ScrollView scroll)
            {
                x -= scroll.ScrollX;
                y -= scroll.ScrollY;
            }

            cursor = visual.Parent;
        }

        return new Point(x, y);
    }

    /// <summary>Moves the enclosing ScrollView so the target is onscreen before its cut-out is computed.</summary>
    private static void ScrollIntoView(VisualElement target)
    {
        Element? cursor = target.Parent;
        while (cursor != null)
        {
            if (cursor is ScrollView scroll)
            {
                // The scroll is not awaited and is not animated. The next timer tick recomputes
                // the bounds after the view has moved, so Layout has no need to wait for it.
                scroll.ScrollToAsync(target, ScrollToPosition.Center, animated: false);
                return;
            }
            cursor = cursor.Parent;
        }
    }

    private void BuildLauncher()
    {
        // Detached and deleted rows are left out, and so are sandbox paths, so the walkthrough's
        // own sample is never counted as one of the person's scans. The count chooses both the
        // wording and the plural: "1 loaded scan is" against "3 loaded scans are".
        var loaded = _data.Nessus._dtFilesNessus.Rows.Cast<System.Data.DataRow>().Count(r => r.RowState != System.Data.DataRowState.Detached && r.RowState != System.Data.DataRowState.Deleted && !NessviewerTourHost.IsSandboxPath(r["Filename/Path"]?.ToString()));

        _launcherNote.Text = loaded == 0
            ? "Each walkthrough runs on a small sample scan that comes with NESSviewer, and the sample is removed when it ends."
            : $"Each walkthrough runs on a small sample scan that comes with NESSviewer. Your {loaded} loaded scan{(loaded == 1 ? " is" : "s are")} set aside while it runs, and loaded again when it ends.";

        _launcherList.Children.Clear();

        foreach (var tour in _runner.Tours)
        {
            var title = new Label { Text = tour.Title, FontSize = 15, FontAttributes = FontAttributes.Bold };
            title.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
            var summary = new Label { Text = tour.Summary, FontSize = 13, LineBreakMode = LineBreakMode.WordWrap };
            summary.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");

            // The id is copied into a local so each button's handler captures the id of its own
            // tour.
            var id = tour.Id;

            var watch = PrimaryButton("Watch");
            ToolTipProperties.SetText(watch, "Plays by itself; pause any time");
            watch.Clicked += async (_, _) => await _runner.StartAsync(id, watch: true);

            var step = PlainButton("Step through", "Move through it at your own pace with Next");
            step.Clicked += async (_, _) => await _runner.StartAsync(id, watch: false);

            var card = new Border
            {
                Padding = Edge,
                StrokeThickness = 1,
                Content = new VerticalStackLayout { Spacing = 4, Children = { title, summary, new HorizontalStackLayout { Spacing = 8, Margin = new Thickness(0, 6, 0, 0), Children = { watch, step } } } },
            };
            card.StrokeShape = new RoundRectangle { CornerRadius = 8 };
            card.SetDynamicResource(Border.StrokeProperty, "RadBorderBrush");

            _launcherList.Children.Add(card);
        }
    }

    private static Border Card(View content)
    {
        var card = new Border { Padding = 16, StrokeThickness = 1, Content = content };
        card.StrokeShape = new RoundRectangle { CornerRadius = Edge };
        card.Shadow = new Shadow { Brush = Brush.Black, Opacity = 0.25f, Radius = 16, Offset = new Point(0, 4) };
        card.SetDynamicResource(VisualElement.BackgroundColorProperty, "RadSurfaceColor");
        card.SetDynamicResource(Border.StrokeProperty, "RadBorderBrush");

        return card;
    }

    private static Label Small()
    {
        var label = new Label { FontSize = Edge, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation };
        label.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");

        return label;
    }

    private static Telerik.Maui.Controls.RadButton PrimaryButton(string text)
    {
        var button = new Telerik.Maui.Controls.RadButton { Text = text, Padding = new Thickness(Gap, 6) };
        button.SetDynamicResource(VisualElement.BackgroundColorProperty, "RadPrimaryColor");
        button.SetDynamicResource(Button.TextColorProperty, "RadOnPrimaryColor");

        return button;
    }

    private static Telerik.Maui.Controls.RadButton PlainButton(string text, string tip)
    {
        var button = new Telerik.Maui.Controls.RadButton { Text = text, Padding = new Thickness(Edge, 6) };
        ToolTipProperties.SetText(button, tip);

        return button;
    }

    /// <summary>The dimming layer: dark everywhere except a rounded cut-out around the target.</summary>
    private sealed class DimDrawable : IDrawable
    {
        public RectF? Cut { get; set; }

        public Color Ring { get; set; } = Colors.DodgerBlue;

        public void Draw(ICanvas canvas, RectF dirty)
        {
            var path = new PathF();
            path.AppendRectangle(dirty);
            if (Cut is { } cut)
            {
                // The corner radius of 8 here matches the ring drawn below, so the outline sits
                // exactly on the edge of the hole.
                path.AppendRoundedRectangle(cut, 8);
            }

            canvas.FillColor = Color.FromRgba(0d, 0d, 0d, 0.55);
            // Even-odd filling makes the inner rounded rectangle a hole in the full-screen fill,
            // which leaves the target undimmed.
            canvas.FillPath(path, WindingMode.EvenOdd);

            if (Cut is { } ringed)
            {
                canvas.StrokeColor = Ring;
                canvas.StrokeSize = 2;
                canvas.DrawRoundedRectangle(ringed, 8);
            }
        }
    }
}
