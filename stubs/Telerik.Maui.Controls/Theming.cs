// Stand-in for Telerik UI for MAUI: the types and members the theme dictionaries set, as plain MAUI views
// and bindable properties; nothing is drawn.
using System.Collections.ObjectModel;
using System.Globalization;

namespace Telerik.Maui.Theming
{
    public enum RippleMode { None, Ripple, Pulse }
}

namespace Telerik.Maui.Controls.Theming
{
    /// <summary>Ripple effect settings attached to a view.</summary>
    public static class RadEffects
    {
        public static readonly BindableProperty RippleModeProperty =
            BindableProperty.CreateAttached("RippleMode", typeof(Telerik.Maui.Theming.RippleMode), typeof(RadEffects), Telerik.Maui.Theming.RippleMode.None);

        public static readonly BindableProperty RippleColorProperty =
            BindableProperty.CreateAttached("RippleColor", typeof(Color), typeof(RadEffects), null);

        public static Telerik.Maui.Theming.RippleMode GetRippleMode(BindableObject view) => (Telerik.Maui.Theming.RippleMode)view.GetValue(RippleModeProperty);
        public static void SetRippleMode(BindableObject view, Telerik.Maui.Theming.RippleMode value) => view.SetValue(RippleModeProperty, value);
        public static Color GetRippleColor(BindableObject view) => (Color)view.GetValue(RippleColorProperty);
        public static void SetRippleColor(BindableObject view, Color value) => view.SetValue(RippleColorProperty, value);
    }

    /// <summary>A colour derived from another: given an opacity (Alpha), or lightened (Lighten &gt; 0) or
    /// darkened (Lighten &lt; 0) by a share of full lightness.</summary>
    public class ColorFilterExtension : IMarkupExtension<Color>
    {
        public Color Color { get; set; } = Colors.Transparent;
        public double Alpha { get; set; } = double.NaN;
        public double Lighten { get; set; }

        public Color ProvideValue(IServiceProvider serviceProvider)
        {
            var color = Lighten == 0 ? Color : Color.AddLuminosity((float)Lighten);
            return double.IsNaN(Alpha) ? color : color.WithAlpha((float)Alpha);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}

namespace Telerik.Maui.Controls
{
    /// <summary>The focus border drawn around a focused control.</summary>
    public static class FocusBorderUtils
    {
        public static readonly BindableProperty HasFocusBorderProperty =
            BindableProperty.CreateAttached("HasFocusBorder", typeof(bool), typeof(FocusBorderUtils), false);

        public static readonly BindableProperty BorderBrushProperty =
            BindableProperty.CreateAttached("BorderBrush", typeof(Brush), typeof(FocusBorderUtils), null);

        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.CreateAttached("BorderThickness", typeof(Thickness), typeof(FocusBorderUtils), default(Thickness));

        public static readonly BindableProperty MarginProperty =
            BindableProperty.CreateAttached("Margin", typeof(Thickness), typeof(FocusBorderUtils), default(Thickness));

        public static bool GetHasFocusBorder(BindableObject view) => (bool)view.GetValue(HasFocusBorderProperty);
        public static void SetHasFocusBorder(BindableObject view, bool value) => view.SetValue(HasFocusBorderProperty, value);
        public static Brush GetBorderBrush(BindableObject view) => (Brush)view.GetValue(BorderBrushProperty);
        public static void SetBorderBrush(BindableObject view, Brush value) => view.SetValue(BorderBrushProperty, value);
        public static Thickness GetBorderThickness(BindableObject view) => (Thickness)view.GetValue(BorderThicknessProperty);
        public static void SetBorderThickness(BindableObject view, Thickness value) => view.SetValue(BorderThicknessProperty, value);
        public static Thickness GetMargin(BindableObject view) => (Thickness)view.GetValue(MarginProperty);
        public static void SetMargin(BindableObject view, Thickness value) => view.SetValue(MarginProperty, value);
    }

    public static class KeyboardHelper
    {
        public static readonly BindableProperty IsTabStopProperty =
            BindableProperty.CreateAttached("IsTabStop", typeof(bool), typeof(KeyboardHelper), true);

        public static bool GetIsTabStop(BindableObject view) => (bool)view.GetValue(IsTabStopProperty);
        public static void SetIsTabStop(BindableObject view, bool value) => view.SetValue(IsTabStopProperty, value);
    }

    public static class ViewUtils
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.CreateAttached("CornerRadius", typeof(CornerRadius), typeof(ViewUtils), default(CornerRadius));

        public static CornerRadius GetCornerRadius(BindableObject view) => (CornerRadius)view.GetValue(CornerRadiusProperty);
        public static void SetCornerRadius(BindableObject view, CornerRadius value) => view.SetValue(CornerRadiusProperty, value);
    }

    public static class FontImageSourceUtils
    {
        public static readonly BindableProperty FallbackColorProperty =
            BindableProperty.CreateAttached("FallbackColor", typeof(Color), typeof(FontImageSourceUtils), null);

        public static Color GetFallbackColor(BindableObject source) => (Color)source.GetValue(FallbackColorProperty);
        public static void SetFallbackColor(BindableObject source, Color value) => source.SetValue(FallbackColorProperty, value);
    }

    public class InvertedBooleanConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is bool b ? !b : value;
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is bool b ? !b : value;
    }

    public class CornerRadiusToThicknessConverter : IValueConverter
    {
        public static CornerRadiusToThicknessConverter Instance { get; } = new();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            value is CornerRadius r ? new Thickness(r.TopLeft, r.TopRight, r.BottomRight, r.BottomLeft) : value;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            value is Thickness t ? new CornerRadius(t.Left, t.Top, t.Bottom, t.Right) : value;
    }

    public class DictionaryConverterItem
    {
        public object? Key { get; set; }
        public object? Value { get; set; }
    }

    /// <summary>Maps a value to the Value of the item whose Key equals it.</summary>
    public class DictionaryConverter : IValueConverter
    {
        public IList<DictionaryConverterItem> Dictionary { get; } = new List<DictionaryConverterItem>();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            Dictionary.FirstOrDefault(i => Equals(i.Key, value))?.Value;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
            Dictionary.FirstOrDefault(i => Equals(i.Value, value))?.Key;
    }

    public class RadEditor : RadInputView
    {
        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(RadEditor), default(Thickness));

        public static readonly BindableProperty ControlTemplateProperty =
            BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(RadEditor));

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }
    }

    /// <summary>The multi-line text box inside the editor.</summary>
    public class RadMultilineTextInput : Editor
    {
        public static readonly BindableProperty MaxLinesProperty =
            BindableProperty.Create(nameof(MaxLines), typeof(int), typeof(RadMultilineTextInput), 0);

        public static readonly BindableProperty PaddingProperty =
            BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(RadMultilineTextInput), default(Thickness));

        public static readonly BindableProperty SelectionOnFocusProperty =
            BindableProperty.Create(nameof(SelectionOnFocus), typeof(object), typeof(RadMultilineTextInput));

        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public object SelectionOnFocus { get => GetValue(SelectionOnFocusProperty); set => SetValue(SelectionOnFocusProperty, value); }
    }

    /// <summary>
    /// Only the type exists here: the button records and recognises no speech and raises no events,
    /// unlike the library's button, which turns spoken input into text.
    /// </summary>
    public class RadSpeechToTextButton : RadTemplatedButton
    {
    }

    public class RadSkeleton : RadBorderContentView
    {
        public static readonly BindableProperty LoadingViewColorProperty =
            BindableProperty.Create(nameof(LoadingViewColor), typeof(Color), typeof(RadSkeleton));

        public Color LoadingViewColor { get => (Color)GetValue(LoadingViewColorProperty); set => SetValue(LoadingViewColorProperty, value); }
    }

    public class RadSegmentedControl : RadBorderContentView
    {
        public static readonly BindableProperty SeparatorStyleProperty =
            BindableProperty.Create(nameof(SeparatorStyle), typeof(Style), typeof(RadSegmentedControl));

        public static readonly BindableProperty SelectionIndicatorStyleProperty =
            BindableProperty.Create(nameof(SelectionIndicatorStyle), typeof(Style), typeof(RadSegmentedControl));

        public Style SeparatorStyle { get => (Style)GetValue(SeparatorStyleProperty); set => SetValue(SeparatorStyleProperty, value); }
        public Style SelectionIndicatorStyle { get => (Style)GetValue(SelectionIndicatorStyleProperty); set => SetValue(SelectionIndicatorStyleProperty, value); }
    }

    public class RadShapeRating : ContentView
    {
        public static readonly BindableProperty ItemStrokeProperty =
            BindableProperty.Create(nameof(ItemStroke), typeof(Color), typeof(RadShapeRating));

        public Color ItemStroke { get => (Color)GetValue(ItemStrokeProperty); set => SetValue(ItemStrokeProperty, value); }
    }

    public class RadTemplatedRating : ContentView
    {
    }
}

namespace Telerik.Maui.Controls.BottomSheet
{
    public class RadBottomSheet : ContentView
    {
        public static readonly BindableProperty BottomSheetContentStyleProperty =
            BindableProperty.Create(nameof(BottomSheetContentStyle), typeof(Style), typeof(RadBottomSheet));

        public Style BottomSheetContentStyle { get => (Style)GetValue(BottomSheetContentStyleProperty); set => SetValue(BottomSheetContentStyleProperty, value); }
    }

    public class BottomSheetHandle : RadBorderContentView
    {
    }

    public class BottomSheetContentView : RadBorderContentView
    {
    }
}

namespace Telerik.Maui.Controls.SegmentedControl
{
    public class RadSegmentedControlItemView : ContentView
    {
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(RadSegmentedControlItemView));

        public static readonly BindableProperty SelectedTextColorProperty =
            BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(RadSegmentedControlItemView));

        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(RadSegmentedControlItemView));

        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(RadSegmentedControlItemView), default(Thickness));

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(RadSegmentedControlItemView), default(Thickness));

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color SelectedTextColor { get => (Color)GetValue(SelectedTextColorProperty); set => SetValue(SelectedTextColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}

namespace Telerik.Maui.Controls.Skeleton
{
    public class SkeletonCustomView : ContentView
    {
        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(SkeletonCustomView));

        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
    }
}
