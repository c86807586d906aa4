// Stand-in for CommunityToolkit.Maui: while a pointer presses the view, the view shows at
// PressedOpacity; on release (or exit) its own opacity comes back.
namespace CommunityToolkit.Maui.Behaviors;

/// <summary>
/// The toolkit's TouchBehavior also handles scale, hover states, commands and long press; this stub
/// changes only the opacity on press.
/// </summary>
public sealed class TouchBehavior : Behavior<View>
{
    public static readonly BindableProperty PressedOpacityProperty =
        BindableProperty.Create(nameof(PressedOpacity), typeof(double), typeof(TouchBehavior), 1.0);

    public static readonly BindableProperty DefaultAnimationDurationProperty =
        BindableProperty.Create(nameof(DefaultAnimationDuration), typeof(int), typeof(TouchBehavior), 0);

    readonly PointerGestureRecognizer _pointer = new();
    View? _view;
    double? _restingOpacity;

    public TouchBehavior()
    {
        _pointer.PointerPressed += (_, _) => Press();
        _pointer.PointerReleased += (_, _) => Release();
        _pointer.PointerExited += (_, _) => Release();
    }

    public double PressedOpacity
    {
        get => (double)GetValue(PressedOpacityProperty);
        set => SetValue(PressedOpacityProperty, value);
    }

    /// <summary>Milliseconds of the opacity change; with no screen the change is immediate.</summary>
    public int DefaultAnimationDuration
    {
        get => (int)GetValue(DefaultAnimationDurationProperty);
        set => SetValue(DefaultAnimationDurationProperty, value);
    }

    protected override void OnAttachedTo(View bindable)
    {
        base.OnAttachedTo(bindable);
        _view = bindable;
        bindable.GestureRecognizers.Add(_pointer);
    }

    protected override void OnDetachingFrom(View bindable)
    {
        Release();
        bindable.GestureRecognizers.Remove(_pointer);
        _view = null;
        base.OnDetachingFrom(bindable);
    }

    void Press()
    {
        if (_view is null || _restingOpacity is not null)
            return;
        _restingOpacity = _view.Opacity;
        // Set at once whatever DefaultAnimationDuration holds, where the toolkit animates the
        // change over that duration.
        _view.Opacity = PressedOpacity;
    }

    void Release()
    {
        if (_view is null || _restingOpacity is not { } opacity)
            return;
        _view.Opacity = opacity;
        _restingOpacity = null;
    }
}
