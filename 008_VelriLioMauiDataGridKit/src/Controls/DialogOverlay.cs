/*
 * Setting IsOpen drives the dialog. OnIsOpenChanged shows the overlay and calls Place, which sizes
 * and centres the box from the stored size or the defaults. On closing, it writes the box's
 * requested size back to Preferences under the SizeKey. The box sits in a full-size Grid over a
 * dim layer and is positioned by its left and top Margin, so SetBox is the single place that
 * writes its position and size. Header and corner pans go through Drag, which works from a
 * snapshot taken when the pan starts, and every host size change runs Place again.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls.Shapes;

namespace VelriLio.Maui.DataGridKit.Controls;

/// <summary>
/// An in-page dialog: a dimmed layer over its host with a titled, closable box holding
/// <see cref="DialogContent"/>. It shows while <see cref="IsOpen"/>. The box opens at the size last
/// used under <see cref="SizeKey"/> (else the default size), kept within the host by
/// <see cref="DialogGeometry"/>; it can be moved by its header, resized by its corner and maximized.
/// </summary>
[ContentProperty(nameof(DialogContent))]
public class DialogOverlay : ContentView
{
    /// <summary>
    /// Every change, including the first set to true, goes through OnIsOpenChanged, which shows or
    /// hides the overlay.
    /// </summary>
    public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(
        nameof(IsOpen), typeof(bool), typeof(DialogOverlay), false, propertyChanged: (b, _, n) => ((DialogOverlay)b).OnIsOpenChanged((bool)n));
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(DialogOverlay));
    public static readonly BindableProperty SizeKeyProperty = BindableProperty.Create(nameof(SizeKey), typeof(string), typeof(DialogOverlay));
    public static readonly BindableProperty DefaultWidthProperty = BindableProperty.Create(nameof(DefaultWidth), typeof(double), typeof(DialogOverlay), 600d);
    public static readonly BindableProperty DefaultHeightProperty = BindableProperty.Create(nameof(DefaultHeight), typeof(double), typeof(DialogOverlay), 480d);
    public static readonly BindableProperty MinDialogWidthProperty = BindableProperty.Create(nameof(MinDialogWidth), typeof(double), typeof(DialogOverlay), 320d);
    public static readonly BindableProperty MinDialogHeightProperty = BindableProperty.Create(nameof(MinDialogHeight), typeof(double), typeof(DialogOverlay), 240d);
    public static readonly BindableProperty ContentPaddingProperty = BindableProperty.Create(nameof(ContentPadding), typeof(Thickness), typeof(DialogOverlay), new Thickness(16));
    public static readonly BindableProperty CloseCommandProperty = BindableProperty.Create(nameof(CloseCommand), typeof(ICommand), typeof(DialogOverlay));
    /// <summary>
    /// The value goes into the body cell below the header; _body comes from its field initializer,
    /// so it exists before any value can be set.
    /// </summary>
    public static readonly BindableProperty DialogContentProperty = BindableProperty.Create(
        nameof(DialogContent), typeof(View), typeof(DialogOverlay), propertyChanged: (b, _, n) => ((DialogOverlay)b)._body.Content = (View?)n);

    private readonly Border _box;
    private readonly ContentView _body = new();
    /// <summary>
    /// Toggled by the maximize button; while set, Place uses the maximized geometry, drags do
    /// nothing and closing does not store the size.
    /// </summary>
    private bool _maximized;
    /// <summary>
    /// The box's left, top, width and height when a pan began; pan totals are offsets from the
    /// gesture's start, so each update adds them to this snapshot rather than to the current box.
    /// </summary>
    private Rect _dragStart;

    public DialogOverlay()
    {
        // Hidden until IsOpen first becomes true; after that OnIsOpenChanged keeps visibility
        // equal to IsOpen.
        IsVisible = false;
        _body.SetBinding(PaddingProperty, new Binding(nameof(ContentPadding), source: this));

        var title = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
        title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
        var maximize = new Button { Text = "□", AutomationId = "DialogMaximize" };
        maximize.Clicked += (_, _) => { _maximized = !_maximized; Place(); };
        var close = new Button { Text = "✕", AutomationId = "DialogClose" };
        close.Clicked += (_, _) => Close();
        var header = new Grid { Padding = new Thickness(16, 8), ColumnDefinitions = { new(GridLength.Star), new(GridLength.Auto), new(GridLength.Auto) } };
        header.Add(title, 0);
        header.Add(maximize, 1);
        header.Add(close, 2);

        // Dragging the header moves the box; dragging the corner grip resizes it.
        var move = new PanGestureRecognizer();
        move.PanUpdated += (_, e) => Drag(e, resize: false);
        header.GestureRecognizers.Add(move);
        // The transparent grip is added after the body in the same cell, so it lies on top in the
        // bottom-right corner and takes the resize pan.
        var grip = new BoxView { WidthRequest = 14, HeightRequest = 14, Color = Colors.Transparent, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End };
        var resize = new PanGestureRecognizer();
        resize.PanUpdated += (_, e) => Drag(e, resize: true);
        grip.GestureRecognizers.Add(resize);

        var layout = new Grid { RowDefinitions = { new(GridLength.Auto), new(GridLength.Star) } };
        layout.Add(header, 0, 0);
        layout.Add(_body, 0, 1);
        layout.Add(grip, 0, 1);
        // Start alignment on both axes makes the left and top Margin written by SetBox act as the
        // box's position within the host.
        _box = new Border { StrokeShape = new RoundRectangle { CornerRadius = 8 }, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Content = layout };
        // Dynamic resources, so the box follows any change to these resource keys.
        _box.SetDynamicResource(Border.BackgroundColorProperty, "RadSurfaceColor");
        _box.SetDynamicResource(Border.StrokeProperty, "RadBorderColor");

        // The dim layer is added first so the box draws above it; it fills the overlay and covers
        // whatever the overlay is laid over.
        var dim = new BoxView { Color = Colors.Black, Opacity = 0.35 };
        Content = new Grid { Children = { dim, _box } };
        // Any host resize runs Place again, which centres the box at its stored or default size,
        // so a box moved or resized since it opened goes back to that size.
        SizeChanged += (_, _) => Place();
    }

    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
    public string? Title { get => (string?)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
    public string? SizeKey { get => (string?)GetValue(SizeKeyProperty); set => SetValue(SizeKeyProperty, value); }
    public double DefaultWidth { get => (double)GetValue(DefaultWidthProperty); set => SetValue(DefaultWidthProperty, value); }
    public double DefaultHeight { get => (double)GetValue(DefaultHeightProperty); set => SetValue(DefaultHeightProperty, value); }
    public double MinDialogWidth { get => (double)GetValue(MinDialogWidthProperty); set => SetValue(MinDialogWidthProperty, value); }
    public double MinDialogHeight { get => (double)GetValue(MinDialogHeightProperty); set => SetValue(MinDialogHeightProperty, value); }
    public Thickness ContentPadding { get => (Thickness)GetValue(ContentPaddingProperty); set => SetValue(ContentPaddingProperty, value); }
    public ICommand? CloseCommand { get => (ICommand?)GetValue(CloseCommandProperty); set => SetValue(CloseCommandProperty, value); }
    public View? DialogContent { get => (View?)GetValue(DialogContentProperty); set => SetValue(DialogContentProperty, value); }

    /// <summary>Runs <see cref="CloseCommand"/> when there is one (its owner then clears IsOpen), else closes.</summary>
    public void Close()
    {
        // When the command cannot execute, nothing happens and the dialog stays open.
        if (CloseCommand is { } command)
        {
            if (command.CanExecute(null))
                command.Execute(null);
        }
        else
        {
            IsOpen = false;
        }
    }

    private void OnIsOpenChanged(bool open)
    {
        // IsVisible follows IsOpen. The size is stored only when a key is set, the box is not
        // maximized and it has been sized at least once (WidthRequest starts at -1), so a
        // maximized or never-placed box leaves the stored size as it was.
        IsVisible = open;
        if (open)
            Place();
        else if (!string.IsNullOrEmpty(SizeKey) && !_maximized && _box.WidthRequest > 0)
        {
            // The size the dialog had is where it opens next time.
            Preferences.Default.Set($"dgk.dialog.{SizeKey}.width", _box.WidthRequest);
            Preferences.Default.Set($"dgk.dialog.{SizeKey}.height", _box.HeightRequest);
        }
    }

    private void Place()
    {
        // Before the overlay is laid out its Width and Height are not positive, so the host is
        // taken to be the default box plus DialogGeometry.Edge on each side; for a 420 default
        // that is 420 + 2 × Edge wide.
        var hostWidth = Width > 0 ? Width : DefaultWidth + DialogGeometry.Edge * 2;
        var hostHeight = Height > 0 ? Height : DefaultHeight + DialogGeometry.Edge * 2;
        if (_maximized)
        {
            var (mx, my, mw, mh) = DialogGeometry.Maximized(hostWidth, hostHeight);
            SetBox(mx, my, mw, mh);
            return;
        }
        // Preferences.Get returns the passed default when nothing is stored, so the default size
        // applies until the first close under this key.
        var width = DefaultWidth;
        var height = DefaultHeight;
        if (!string.IsNullOrEmpty(SizeKey))
        {
            width = Preferences.Default.Get($"dgk.dialog.{SizeKey}.width", width);
            height = Preferences.Default.Get($"dgk.dialog.{SizeKey}.height", height);
        }
        (width, height) = DialogGeometry.ClampSize(width, height, MinDialogWidth, MinDialogHeight, hostWidth, hostHeight);
        // The clamped size is centred in the host.
        var (x, y) = DialogGeometry.Center(width, height, hostWidth, hostHeight);
        SetBox(x, y, width, height);
    }

    private void Drag(PanUpdatedEventArgs e, bool resize)
    {
        // Started only takes the snapshot; Completed and Canceled change nothing, so the box stays
        // where the last Running update put it.
        if (e.StatusType == GestureStatus.Started)
            _dragStart = new Rect(_box.Margin.Left, _box.Margin.Top, _box.WidthRequest, _box.HeightRequest);
        if (e.StatusType != GestureStatus.Running || _maximized)
            return;
        if (resize)
        {
            // Resizing keeps the top-left fixed and grows from the start size: a 420 × 520 start
            // with totals of 30 and -20 asks for 450 × 500 before clamping to the minimums and the
            // host.
            var (w, h) = DialogGeometry.ClampSizeAt(_dragStart.X, _dragStart.Y, _dragStart.Width + e.TotalX, _dragStart.Height + e.TotalY,
                MinDialogWidth, MinDialogHeight, Width, Height);
            SetBox(_dragStart.X, _dragStart.Y, w, h);
        }
        else
        {
            // Moving keeps the start size and passes the proposed top-left to ClampPosition with
            // the overlay's own size.
            var (x, y) = DialogGeometry.ClampPosition(_dragStart.X + e.TotalX, _dragStart.Y + e.TotalY, _dragStart.Width, 40, Width, Height);
            SetBox(x, y, _dragStart.Width, _dragStart.Height);
        }
    }

    /// <summary>
    /// The only place that writes the box's size and position; Place and Drag both go through it.
    /// </summary>
    private void SetBox(double x, double y, double width, double height)
    {
        _box.WidthRequest = width;
        _box.HeightRequest = height;
        _box.Margin = new Thickness(x, y, 0, 0);
    }
}
