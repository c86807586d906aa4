/*
 * Builds, in code, a resource dictionary of input-control styles: a base InputView style bound to
 * the templated parent, clear-button and validation-error image and label styles, one CommonStates
 * group per platform, and a RadInputView style that references them. Helper methods wrap setters,
 * dynamic resources, templated-parent bindings and state lists, while ForPlatform picks each
 * platform value once, from DeviceInfo.Platform, when InitializeComponent runs. Each converter,
 * image source and state list is created before the style that uses it.
 */
using System.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using DictionaryConverter = Telerik.Maui.Controls.DictionaryConverter;
using DictionaryConverterItem = Telerik.Maui.Controls.DictionaryConverterItem;
using DynamicResource = Microsoft.Maui.Controls.Internals.DynamicResource;
using FontImageSourceUtils = Telerik.Maui.Controls.FontImageSourceUtils;
using RadButtonBase = Telerik.Maui.Controls.RadButtonBase;
using RadInputView = Telerik.Maui.Controls.RadInputView;
using RadTemplatedButton = Telerik.Maui.Controls.RadTemplatedButton;
using TelerikFont = Telerik.Maui.TelerikFont;

namespace Telerik.Theming.Platform.Styles {
    public partial class InputView : ResourceDictionary {

        /// <summary>
        /// The opacity converter maps IsValueValid true to 0 and false to 1, so the error image and
        /// label are hidden while the value is valid.
        /// </summary>
        private void InitializeComponent() {
            var defaultInputViewStyle = new Style(typeof(Microsoft.Maui.Controls.InputView)) { ApplyToDerivedTypes = true };
            AddSetters(defaultInputViewStyle,
                Set(Microsoft.Maui.Controls.InputView.KeyboardProperty, FromTemplate("Keyboard")),
                Set(Microsoft.Maui.Controls.InputView.IsSpellCheckEnabledProperty, FromTemplate("IsSpellCheckEnabled")),
                Set(Microsoft.Maui.Controls.InputView.IsTextPredictionEnabledProperty, FromTemplate("IsTextPredictionEnabled")),
                Set(Microsoft.Maui.Controls.InputView.IsReadOnlyProperty, FromTemplate("IsReadOnly")),
                Set(Microsoft.Maui.Controls.InputView.CharacterSpacingProperty, FromTemplate("CharacterSpacing")),
                Set(Microsoft.Maui.Controls.InputView.TextTransformProperty, FromTemplate("TextTransform")),
                Set(Microsoft.Maui.Controls.InputView.FontAttributesProperty, FromTemplate("FontAttributes")),
                Set(Microsoft.Maui.Controls.InputView.FontFamilyProperty, FromTemplate("FontFamily")),
                Set(Microsoft.Maui.Controls.InputView.FontSizeProperty, FromTemplate("FontSize")),
                Set(Microsoft.Maui.Controls.InputView.FontAutoScalingEnabledProperty, FromTemplate("FontAutoScalingEnabled")),
                Set(Microsoft.Maui.Controls.InputView.MaxLengthProperty, FromTemplate("MaxLength")),
                Set(Microsoft.Maui.Controls.InputView.PlaceholderProperty, FromTemplate("Placeholder")));
            Add("DefaultInputViewStyle", defaultInputViewStyle);

            var errorImageOpacityConverter = new DictionaryConverter();
            errorImageOpacityConverter.Dictionary.Add(new DictionaryConverterItem { Key = true, Value = 0d });
            errorImageOpacityConverter.Dictionary.Add(new DictionaryConverterItem { Key = false, Value = 1d });
            Add("ErrorImageOpacityConverter", errorImageOpacityConverter);

            var errorImageSource = new FontImageSource();
            errorImageSource.SetValue(FontImageSource.FontFamilyProperty, TelerikFont.Name);
            errorImageSource.SetValue(FontImageSource.GlyphProperty, TelerikFont.IconError);
            Add("ErrorImageSource", errorImageSource);

            var closeButtonVisualStates = CommonStates(
                State("Normal",
                    Set(RadTemplatedButton.TextColorProperty, Dynamic("RadSubtleColor"))),
                State("Focused"),
                State("MouseOver",
                    Set(RadTemplatedButton.TextColorProperty, Dynamic("RadSubtleColor"))),
                State("FocusedMouseOver"),
                State("Pressed",
                    Set(RadTemplatedButton.TextColorProperty, Dynamic("RadInputViewActionButtonPressedTextColor"))),
                State("FocusedPressed"),
                State("Disabled",
                    Set(RadTemplatedButton.TextColorProperty, Dynamic("RadInputViewDisabledTextColor"))));
            Add("CloseButton_VisualStates", closeButtonVisualStates);

            var closeButtonVisualStatesWinUI = CommonStates(
                State("Normal",
                    Set(RadTemplatedButton.TextColorProperty, Dynamic("RadSubtleColor"))),
                State("Focused"),
                State("MouseOver",
                    Set(RadTemplatedButton.TextColorProperty, Dynamic("RadSubtleColor")),
                    Set(RadButtonBase.BackgroundProperty, Dynamic("ClearButtonPointerOverBackground"))),
                State("FocusedMouseOver"),
                State("Pressed",
                    Set(RadTemplatedButton.TextColorProperty, Dynamic("RadOnAppSurfaceColorAlpha45")),
                    Set(RadButtonBase.BackgroundProperty, Dynamic("ClearButtonPressedBackground"))),
                State("FocusedPressed"),
                State("Disabled",
                    Set(RadTemplatedButton.TextColorProperty, Dynamic("RadOnAppSurfaceColorAlpha36"))));
            Add("CloseButton_VisualStates_WinUI", closeButtonVisualStatesWinUI);

            var defaultClearButtonStyle = new Style(typeof(RadTemplatedButton));
            AddSetters(defaultClearButtonStyle,
                Set(Grid.ColumnProperty, 1),
                Set(VisualElement.MinimumWidthRequestProperty,
                    ForPlatform(VisualElement.MinimumWidthRequestProperty, @default: 22d, android: 20d, iOS: 24d)),
                Set(VisualElement.MinimumHeightRequestProperty,
                    ForPlatform(VisualElement.MinimumHeightRequestProperty, @default: 22d, android: 20d, iOS: 24d)),
                Set(View.VerticalOptionsProperty, LayoutOptions.Center),
                Set(RadTemplatedButton.FontFamilyProperty, TelerikFont.Name),
                Set(RadTemplatedButton.FontSizeProperty,
                    ForPlatform(RadTemplatedButton.FontSizeProperty, @default: 19d, android: 20d, macCatalyst: 18d, winUI: 10d)),
                Set(RadTemplatedButton.TextColorProperty, Dynamic("RadSubtleColor")),
                Set(RadButtonBase.BackgroundProperty, Brush.Transparent),
                Set(RadButtonBase.BorderThicknessProperty, new Thickness(0)),
                Set(RadTemplatedButton.ContentProperty,
                    ForPlatform(RadTemplatedButton.ContentProperty, @default: TelerikFont.IconCancel2, winUI: TelerikFont.IconCancel)),
                Set(RadButtonBase.CommandProperty, FromTemplate("ActualClearButtonCommand")),
                Set(VisualElement.IsVisibleProperty, FromTemplate("ActualIsClearButtonVisible")),
                Set(RadButtonBase.PaddingProperty,
                    ForPlatform(RadButtonBase.PaddingProperty, @default: new Thickness(0), iOS: new Thickness(0, 0, 10, 0), macCatalyst: new Thickness(0, 0, 10, 0))),
                Set(View.MarginProperty,
                    ForPlatform(View.MarginProperty, @default: new Thickness(0), android: new Thickness(0, 0, 8, 0), winUI: new Thickness(4, 0, 5, 0))),
                Set(VisualStateManager.VisualStateGroupsProperty,
                    ForPlatform(VisualStateManager.VisualStateGroupsProperty, @default: closeButtonVisualStates, winUI: closeButtonVisualStatesWinUI)));
            Add("DefaultClearButtonStyle", defaultClearButtonStyle);

            var defaultValidationErrorImageStyle = new Style(typeof(Image));
            AddSetters(defaultValidationErrorImageStyle,
                Set(VisualElement.WidthRequestProperty,
                    ForPlatform(VisualElement.WidthRequestProperty, @default: 16d, android: 18d, iOS: 20d)),
                Set(VisualElement.HeightRequestProperty,
                    ForPlatform(VisualElement.HeightRequestProperty, @default: 16d, android: 18d, iOS: 20d)),
                Set(Image.SourceProperty, errorImageSource),
                Set(FontImageSourceUtils.FallbackColorProperty, Dynamic("RadErrorColor")),
                Set(ToolTipProperties.TextProperty, FromTemplate("ActualValidationErrorMessage")),
                Set(VisualElement.IsVisibleProperty, FromTemplate("ActualIsValidationErrorImageVisible")),
                Set(VisualElement.OpacityProperty, FromTemplate("IsValueValid", errorImageOpacityConverter)),
                Set(View.VerticalOptionsProperty, LayoutOptions.Center),
                Set(View.MarginProperty,
                    ForPlatform(View.MarginProperty,
                        android: new Thickness(4.5, 0, 0, 0.5),
                        iOS: new Thickness(8, 0, 0, 0),
                        macCatalyst: new Thickness(6, 0, 0, 0),
                        winUI: new Thickness(8, 1, 0, 0))),
                Set(VisualStateManager.VisualStateGroupsProperty, CommonStates(
                    State("Normal"),
                    State("Focused"),
                    State("Disabled",
                        Set(FontImageSourceUtils.FallbackColorProperty, Dynamic("RadInputViewDisabledTextColor"))))));
            Add("DefaultValidationErrorImageStyle", defaultValidationErrorImageStyle);

            var defaultValidationErrorLabelStyle = new Style(typeof(Label));
            AddSetters(defaultValidationErrorLabelStyle,
                Set(Label.TextProperty, FromTemplate("ValidationErrorMessage")),
                Set(Label.TextColorProperty, Dynamic("RadErrorColor")),
                Set(VisualElement.IsVisibleProperty, FromTemplate("ActualIsValidationErrorLabelVisible")),
                Set(VisualElement.OpacityProperty, FromTemplate("IsValueValid", errorImageOpacityConverter)),
                Set(View.MarginProperty,
                    ForPlatform(View.MarginProperty,
                        android: new Thickness(8.5, 4, 0, 0),
                        iOS: new Thickness(8, 4, 0, 0),
                        macCatalyst: new Thickness(6, 4, 0, 0),
                        winUI: new Thickness(10, 4, 0, 0))),
                Set(VisualStateManager.VisualStateGroupsProperty, CommonStates(
                    State("Normal"),
                    State("Focused"),
                    State("Disabled",
                        Set(Label.TextColorProperty, Dynamic("RadInputViewDisabledTextColor"))))));
            Add("DefaultValidationErrorLabelStyle", defaultValidationErrorLabelStyle);

            var androidVisualStates = CommonStates(
                State("Normal"),
                State("Focused",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewFocusedBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewFocusedBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(0, 0, 0, 2))),
                State("Invalid",
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidBorderBrush"))),
                State("InvalidFocused",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewFocusedBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidFocusedBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(0, 0, 0, 2))),
                State("ReadOnly"),
                State("ReadOnlyFocused",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewFocusedBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewReadOnlyFocusedBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(0, 0, 0, 2))),
                State("ReadOnlyInvalid",
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidBorderBrush"))),
                State("ReadOnlyInvalidFocused",
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidFocusedReadOnlyBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(0, 0, 0, 2))),
                State("Disabled",
                    Set(RadInputView.PlaceholderColorProperty, Dynamic("RadInputViewDisabledTextColor")),
                    Set(RadInputView.TextColorProperty, Dynamic("RadInputViewDisabledTextColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewDisabledBorderBrush"))));
            Add("RadInputView_VisualStates_Android", androidVisualStates);

            var iOSVisualStates = CommonStates(
                State("Normal"),
                State("Focused",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewFocusedBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewFocusedBorderBrush"))),
                State("Invalid",
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidBorderBrush"))),
                State("InvalidFocused",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewFocusedBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidFocusedBorderBrush"))),
                State("ReadOnly"),
                State("ReadOnlyFocused",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewFocusedBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewReadOnlyFocusedBorderBrush"))),
                State("ReadOnlyInvalid",
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidBorderBrush"))),
                State("ReadOnlyInvalidFocused",
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidFocusedReadOnlyBorderBrush"))),
                State("Disabled",
                    Set(RadInputView.PlaceholderColorProperty, Dynamic("RadInputViewDisabledTextColor")),
                    Set(RadInputView.TextColorProperty, Dynamic("RadInputViewDisabledTextColor")),
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewDisabledBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewDisabledBorderBrush"))));
            Add("RadInputView_VisualStates_iOS", iOSVisualStates);

            var macCatalystVisualStates = CommonStates(
                State("Normal"),
                State("MouseOver",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(1))),
                State("Focused",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewFocusedBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewFocusedBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(3))),
                State("Invalid",
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidBorderBrush"))),
                State("InvalidMouseOver"),
                State("InvalidFocused",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewFocusedBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidFocusedBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(3))),
                State("ReadOnly"),
                State("ReadOnlyMouseOver"),
                State("ReadOnlyFocused",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewFocusedBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewReadOnlyFocusedBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(3))),
                State("ReadOnlyInvalid",
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidBorderBrush"))),
                State("ReadOnlyInvalidMouseOver",
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidBorderBrush"))),
                State("ReadOnlyInvalidFocused",
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidFocusedReadOnlyBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(3))),
                State("Disabled",
                    Set(RadInputView.PlaceholderColorProperty, Dynamic("RadInputViewDisabledTextColor")),
                    Set(RadInputView.TextColorProperty, Dynamic("RadInputViewDisabledTextColor")),
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewDisabledBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewDisabledBorderBrush"))));
            Add("RadInputView_VisualStates_MacCatalyst", macCatalystVisualStates);

            var winUIVisualStates = CommonStates(
                State("Normal"),
                State("MouseOver",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadBaseHoverColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(1))),
                State("Focused",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewFocusedBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewFocusedBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(1, 1, 1, 2))),
                State("Invalid",
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidBorderBrush"))),
                State("InvalidMouseOver",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadBaseHoverColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidBorderBrush"))),
                State("InvalidFocused",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewFocusedBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidFocusedBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(1, 1, 1, 2))),
                State("ReadOnly",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewReadOnlyBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("ReadOnlyBorderBrush"))),
                State("ReadOnlyMouseOver",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadBaseHoverColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("ReadOnlyBorderBrush"))),
                State("ReadOnlyFocused",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewFocusedBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewReadOnlyFocusedBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(1, 1, 1, 2))),
                State("ReadOnlyInvalid",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewReadOnlyBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidBorderBrush"))),
                State("ReadOnlyInvalidMouseOver",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadBaseHoverColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidBorderBrush"))),
                State("ReadOnlyInvalidFocused",
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewReadOnlyBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewInvalidFocusedReadOnlyBorderBrush")),
                    Set(RadInputView.BorderThicknessProperty, new Thickness(1, 1, 1, 2))),
                State("Disabled",
                    Set(RadInputView.PlaceholderColorProperty, Dynamic("RadInputViewDisabledTextColor")),
                    Set(RadInputView.TextColorProperty, Dynamic("RadInputViewDisabledTextColor")),
                    Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewDisabledBackgroundColor")),
                    Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewDisabledBorderBrush"))));
            Add("RadInputView_VisualStates_WinUI", winUIVisualStates);

            var radInputViewStyle = new Style(typeof(RadInputView)) { ApplyToDerivedTypes = true };
            AddSetters(radInputViewStyle,
                Set(RadInputView.ClearButtonStyleProperty, defaultClearButtonStyle),
                Set(RadInputView.ValidationErrorImageStyleProperty, defaultValidationErrorImageStyle),
                Set(RadInputView.ValidationErrorLabelStyleProperty, defaultValidationErrorLabelStyle),
                Set(VisualElement.MinimumHeightRequestProperty,
                    ForPlatform(VisualElement.MinimumHeightRequestProperty, @default: 32d, android: 44d, iOS: 36d)),
                Set(RadInputView.PlaceholderColorProperty, Dynamic("RadSubtleColor")),
                Set(RadInputView.TextColorProperty, Dynamic("RadInputViewTextColor")),
                Set(RadInputView.BackgroundColorProperty, Dynamic("RadInputViewBackgroundColor")),
                Set(RadInputView.BorderBrushProperty, Dynamic("RadInputViewBorderBrush")),
                Set(RadInputView.BorderThicknessProperty,
                    ForPlatform(RadInputView.BorderThicknessProperty, @default: new Thickness(1), android: new Thickness(0, 0, 0, 1))),
                Set(RadInputView.CornerRadiusProperty,
                    ForPlatform(RadInputView.CornerRadiusProperty, android: "4, 4, 0, 0", iOS: "10", macCatalyst: "6", winUI: "4")),
                Set(RadInputView.ValidationErrorColorProperty, Dynamic("RadErrorColor")),
                Set(VisualStateManager.VisualStateGroupsProperty,
                    ForPlatform(VisualStateManager.VisualStateGroupsProperty,
                        android: androidVisualStates,
                        iOS: iOSVisualStates,
                        macCatalyst: macCatalystVisualStates,
                        winUI: winUIVisualStates)));
            Add("RadInputViewStyle", radInputViewStyle);
        }

        private static Setter Set(BindableProperty property, object value) {
            return new Setter { Property = property, Value = value };
        }

        private static void AddSetters(Style style, params Setter[] setters) {
            foreach (var setter in setters)
                style.Setters.Add(setter);
        }

        private static DynamicResource Dynamic(string key) {
            return new DynamicResource(key);
        }

        /// <summary>
        /// The binding resolves only on an element inside a control template, since its source is
        /// the templated parent.
        /// </summary>
        private static Binding FromTemplate(string path, IValueConverter converter = null) {
            return new Binding(path, converter: converter, source: RelativeBindingSource.TemplatedParent);
        }

        private static VisualState State(string name, params Setter[] setters) {
            var state = new VisualState { Name = name };
            foreach (var setter in setters)
                state.Setters.Add(setter);
            return state;
        }

        /// <summary>
        /// Each call wraps the states in one group named CommonStates and returns a new list.
        /// </summary>
        private static VisualStateGroupList CommonStates(params VisualState[] states) {
            var group = new VisualStateGroup { Name = "CommonStates" };
            foreach (var state in states)
                group.States.Add(state);
            var groups = new VisualStateGroupList();
            groups.Add(group);
            return groups;
        }

        private static object ForPlatform(BindableProperty property, object @default = null, object android = null, object iOS = null, object macCatalyst = null, object winUI = null) {
            object value = null;
            var platform = DeviceInfo.Platform;
            if (platform == DevicePlatform.Android)
                value = android;
            else if (platform == DevicePlatform.iOS)
                value = iOS;
            else if (platform == DevicePlatform.MacCatalyst)
                value = macCatalyst;
            else if (platform == DevicePlatform.WinUI)
                value = winUI;

            // On a platform not listed here, such as Tizen, the @default value is used, and
            // CornerRadius, which has no @default, falls back to the property default.
            value ??= @default;
            if (value == null)
                return property.DefaultValue;

            // Strings are parsed with the type converter for the property's return type, so
            // Android's "4, 4, 0, 0" is converted before it is set on CornerRadiusProperty.
            if (value is string text && property.ReturnType != typeof(string) && property.ReturnType != typeof(object))
                return TypeDescriptor.GetConverter(property.ReturnType).ConvertFromInvariantString(text);

            return value;
        }
    }
}
