// Stand-in for CommunityToolkit.Maui: flags an entry's text as valid when it is a number with no
// more decimal places than allowed.
using System.Globalization;

namespace CommunityToolkit.Maui.Behaviors;

/// <summary>
/// Unlike the toolkit's behavior, which also checks MinimumValue, MaximumValue and
/// MinimumDecimalPlaces and can apply valid and invalid styles, this stub checks only that the text
/// parses as a number and how many decimal places it has.
/// </summary>
public sealed class NumericValidationBehavior : Behavior<InputView>
{
    public static readonly BindableProperty MaximumDecimalPlacesProperty =
        BindableProperty.Create(nameof(MaximumDecimalPlaces), typeof(int), typeof(NumericValidationBehavior), int.MaxValue,
            propertyChanged: (b, _, _) => ((NumericValidationBehavior)b).Validate());

    public static readonly BindableProperty IsValidProperty =
        BindableProperty.Create(nameof(IsValid), typeof(bool), typeof(NumericValidationBehavior), false, BindingMode.OneWayToSource);

    InputView? _view;

    public int MaximumDecimalPlaces
    {
        get => (int)GetValue(MaximumDecimalPlacesProperty);
        set => SetValue(MaximumDecimalPlacesProperty, value);
    }

    /// <summary>Whether the text is a number within <see cref="MaximumDecimalPlaces"/>.</summary>
    public bool IsValid
    {
        get => (bool)GetValue(IsValidProperty);
        set => SetValue(IsValidProperty, value);
    }

    protected override void OnAttachedTo(InputView bindable)
    {
        base.OnAttachedTo(bindable);
        _view = bindable;
        bindable.TextChanged += OnTextChanged;
        Validate();
    }

    protected override void OnDetachingFrom(InputView bindable)
    {
        bindable.TextChanged -= OnTextChanged;
        _view = null;
        base.OnDetachingFrom(bindable);
    }

    void OnTextChanged(object? sender, TextChangedEventArgs e) => Validate();

    void Validate()
    {
        if (_view is not null)
            IsValid = IsNumber(_view.Text, MaximumDecimalPlaces);
    }

    static bool IsNumber(string? text, int maximumDecimalPlaces)
    {
        text = text?.Trim();
        if (string.IsNullOrEmpty(text)
            || !double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out _))
            return false;
        var separator = text.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, StringComparison.Ordinal);
        var decimals = separator < 0 ? 0 : text.Length - separator - CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator.Length;
        return decimals <= maximumDecimalPlaces;
    }
}
