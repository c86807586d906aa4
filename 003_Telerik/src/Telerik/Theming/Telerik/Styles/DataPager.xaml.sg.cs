/*
 * Builds the DataPager theme dictionary in code, choosing templates and paddings by platform, and
 * registers keyed button, label and combo box styles that the RadDataPager style pulls in through
 * dynamic resources.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using TelerikControls = Telerik.Maui.Controls;
using DataPagerViews = Telerik.Maui.Controls.DataPager;

namespace Telerik.Theming.Telerik.Styles {
    public partial class DataPager : ResourceDictionary {
        /// <summary>
        /// Dynamic keys are looked up when used, so only the direct variable uses, such as the
        /// BasedOn links, need their styles built earlier.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        private void InitializeComponent() {
            var platform = DeviceInfo.Platform;
            bool isWinUI = platform == DevicePlatform.WinUI;

            Setter Set(BindableProperty property, object value) => new Setter { Property = property, Value = value };

            DynamicResource Dynamic(string key) => new DynamicResource(key);

            VisualState State(string name, params Setter[] setters) {
                var state = new VisualState { Name = name };
                foreach (var setter in setters)
                    state.Setters.Add(setter);
                return state;
            }

            Setter CommonStates(params VisualState[] states) {
                var group = new VisualStateGroup { Name = "CommonStates" };
                foreach (var state in states)
                    group.States.Add(state);
                var groups = new VisualStateGroupList();
                groups.Add(group);
                return Set(VisualStateManager.VisualStateGroupsProperty, groups);
            }

            Style CreateStyle(global::System.Type targetType, params Setter[] setters) {
                var style = new Style(targetType);
                foreach (var setter in setters)
                    style.Setters.Add(setter);
                return style;
            }

            var buttonControlTemplate = new ControlTemplate();
            buttonControlTemplate.LoadTemplate = new ev { parentValues = new object[] { buttonControlTemplate, this }, root = this }.LoadDataTemplate;
            Add("DataPagerButtonControlTemplate", buttonControlTemplate);

            var winUIButtonControlTemplate = new ControlTemplate();
            winUIButtonControlTemplate.LoadTemplate = new ew { parentValues = new object[] { winUIButtonControlTemplate, this }, root = this }.LoadDataTemplate;
            Add("DataPagerButtonControlTemplate_WinUI", winUIButtonControlTemplate);

            var pageNumberToolTip = new Binding("CommandParameter", converter: TelerikControls.ArithmeticConverter.Plus1Converter, source: RelativeBindingSource.Self);

            var buttonStyle = CreateStyle(typeof(DataPagerViews.DataPagerButton),
                Set(TelerikControls.RadButtonBase.ControlTemplateProperty, isWinUI ? (object)Dynamic("DataPagerButtonControlTemplate_WinUI") : buttonControlTemplate),
                Set(TelerikControls.FocusBorderUtils.HasFocusBorderProperty, true),
                Set(TelerikControls.FocusBorderUtils.BorderBrushProperty, isWinUI ? (object)Dynamic("RadOnAppSurfaceColor") : null),
                Set(TelerikControls.FocusBorderUtils.BorderThicknessProperty, isWinUI ? (object)new Thickness(2d) : null),
                Set(TelerikControls.FocusBorderUtils.MarginProperty, isWinUI ? (object)new Thickness(0d) : null),
                Set(TelerikControls.RadTemplatedButton.TextColorProperty, Dynamic("RadOnAppSurfaceColor")),
                Set(TelerikControls.RadButtonBase.BackgroundProperty, Brush.Transparent),
                Set(TelerikControls.RadButtonBase.BorderBrushProperty, Brush.Transparent),
                Set(TelerikControls.RadButtonBase.BorderThicknessProperty, new Thickness(0d)),
                Set(TelerikControls.RadButtonBase.PaddingProperty, new Thickness(5d, 0d)),
                Set(VisualElement.MinimumWidthRequestProperty, 30d),
                Set(VisualElement.MinimumHeightRequestProperty, 30d),
                Set(TelerikControls.RadButtonBase.CornerRadiusProperty, new CornerRadius(4d)),
                Set(VisualElement.ShadowProperty, null),
                Set(ToolTipProperties.TextProperty, pageNumberToolTip),
                CommonStates(
                    State("Normal",
                        Set(TelerikControls.RadTemplatedButton.TextColorProperty, Dynamic("RadOnAppSurfaceColor")),
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Brush.Transparent)),
                    State("Focused",
                        Set(TelerikControls.RadTemplatedButton.TextColorProperty, Dynamic("RadOnAppSurfaceColor")),
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Brush.Transparent)),
                    State("MouseOver",
                        Set(TelerikControls.RadTemplatedButton.TextColorProperty, Dynamic("RadOnAppSurfaceColor")),
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Dynamic("RadOnAppSurfaceColorAlpha4"))),
                    State("FocusedMouseOver",
                        Set(TelerikControls.RadTemplatedButton.TextColorProperty, Dynamic("RadOnAppSurfaceColor")),
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Dynamic("RadOnAppSurfaceColorAlpha4"))),
                    State("Pressed",
                        Set(TelerikControls.RadTemplatedButton.TextColorProperty, Dynamic("RadOnAppSurfaceColor")),
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Dynamic("RadOnAppSurfaceColorAlpha16"))),
                    State("FocusedPressed",
                        Set(TelerikControls.RadTemplatedButton.TextColorProperty, Dynamic("RadOnAppSurfaceColor")),
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Dynamic("RadOnAppSurfaceColorAlpha16"))),
                    State("Selected",
                        Set(TelerikControls.RadTemplatedButton.TextColorProperty, Dynamic("RadOnAppSurfaceColor")),
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Brush.Transparent)),
                    State("SelectedDisabled",
                        Set(TelerikControls.RadTemplatedButton.TextColorProperty, Dynamic("RadOnAppSurfaceColor")),
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Brush.Transparent),
                        Set(ToolTipProperties.TextProperty, null)),
                    State("Disabled",
                        Set(TelerikControls.RadTemplatedButton.TextColorProperty, Dynamic("RadOnAppSurfaceColor")),
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Brush.Transparent),
                        Set(VisualElement.OpacityProperty, 0.6),
                        Set(ToolTipProperties.TextProperty, null))));
            Add("DataPagerButtonStyle", buttonStyle);

            var numericButtonStyle = CreateStyle(typeof(DataPagerViews.DataPagerButton),
                Set(TelerikControls.RadTemplatedButton.TextColorProperty, Dynamic("RadPrimaryColor")),
                CommonStates(
                    State("Normal",
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Brush.Transparent)),
                    State("Focused",
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Brush.Transparent)),
                    State("MouseOver",
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Dynamic("RadPrimaryColorAlpha4"))),
                    State("FocusedMouseOver",
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Dynamic("RadPrimaryColorAlpha4"))),
                    State("Pressed",
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Dynamic("RadPrimaryColorAlpha16"))),
                    State("FocusedPressed",
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Dynamic("RadPrimaryColorAlpha16"))),
                    State("Selected",
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Dynamic("RadPrimaryColorAlpha16"))),
                    State("SelectedDisabled",
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Dynamic("RadPrimaryColorAlpha16")),
                        Set(ToolTipProperties.TextProperty, null)),
                    State("Disabled",
                        Set(TelerikControls.RadButtonBase.BackgroundProperty, Brush.Transparent),
                        Set(VisualElement.OpacityProperty, 0.6),
                        Set(ToolTipProperties.TextProperty, null))));
            numericButtonStyle.BasedOn = buttonStyle;
            Add("DataPagerNumericButtonStyle", numericButtonStyle);

            var labelStyle = CreateStyle(typeof(Label),
                Set(Label.TextProperty, ((IMarkupExtension)new TelerikControls.LocalizeExtension { Text = "DataPager_PageSizesView_LabelText" }).ProvideValue(null)),
                Set(Label.TextColorProperty, Dynamic("RadOnAppSurfaceColor")),
                CommonStates(
                    State("Normal"),
                    State("Disabled")));
            Add("DataPagerLabelStyle", labelStyle);

            object textInputPadding = null;
            if (platform == DevicePlatform.Android)
                textInputPadding = new Thickness(9d, 7d);
            else if (platform == DevicePlatform.iOS)
                textInputPadding = new Thickness(9d, 6.5d);
            else if (platform == DevicePlatform.MacCatalyst)
                textInputPadding = new Thickness(9d, 5.75d);
            else if (isWinUI)
                textInputPadding = new Thickness(9d, 4.5d);

            var textInputStyle = CreateStyle(typeof(TelerikControls.RadTextInput),
                Set(TelerikControls.RadTextInput.MinimumHeightRequestProperty, platform == DevicePlatform.iOS ? 19d : 0d),
                Set(TelerikControls.RadTextInput.PaddingProperty, textInputPadding));

            var comboBoxStyle = CreateStyle(typeof(TelerikControls.RadComboBox),
                Set(TelerikControls.RadComboBox.BackgroundColorProperty, Dynamic("RadAppSurfaceColor")),
                Set(TelerikControls.RadComboBox.TextInputStyleProperty, textInputStyle));
            Add("DataPagerComboBoxStyle", comboBoxStyle);

            var pageSizesViewStyle = CreateStyle(typeof(DataPagerViews.DataPagerPageSizesView),
                Set(DataPagerViews.DataPagerPageSizesView.LabelStyleProperty, Dynamic("DataPagerLabelStyle")),
                Set(DataPagerViews.DataPagerPageSizesView.ComboBoxStyleProperty, Dynamic("DataPagerComboBoxStyle")));
            Add("DataPagerPageSizesViewStyle", pageSizesViewStyle);

            var navigationViewStyle = CreateStyle(typeof(DataPagerViews.DataPagerNavigationView),
                Set(DataPagerViews.DataPagerNavigationView.LabelsStyleProperty, Dynamic("DataPagerLabelStyle")),
                Set(DataPagerViews.DataPagerNavigationView.ComboBoxStyleProperty, Dynamic("DataPagerComboBoxStyle")));
            Add("DataPagerNavigationViewStyle", navigationViewStyle);

            var dataPagerStyle = CreateStyle(typeof(TelerikControls.RadDataPager),
                Set(TelerikControls.RadBorderContentView.BackgroundProperty, Dynamic("RadSurfaceColor")),
                Set(TelerikControls.RadBorderContentView.BorderBrushProperty, Dynamic("RadBorderColor")),
                Set(TelerikControls.RadBorderContentView.BorderThicknessProperty, new Thickness(1d)),
                Set(TelerikControls.RadBorderContentView.ContentPaddingProperty, new Thickness(8d)),
                Set(VisualElement.HeightRequestProperty, 48d),
                Set(TelerikControls.RadDataPager.NavigateToFirstPageButtonStyleProperty, Dynamic("DataPagerButtonStyle")),
                Set(TelerikControls.RadDataPager.NavigateToPreviousPageButtonStyleProperty, Dynamic("DataPagerButtonStyle")),
                Set(TelerikControls.RadDataPager.NavigateToNextPageButtonStyleProperty, Dynamic("DataPagerButtonStyle")),
                Set(TelerikControls.RadDataPager.NavigateToLastPageButtonStyleProperty, Dynamic("DataPagerButtonStyle")),
                Set(TelerikControls.RadDataPager.NumericButtonStyleProperty, Dynamic("DataPagerNumericButtonStyle")),
                Set(TelerikControls.RadDataPager.NavigationComboBoxStyleProperty, Dynamic("DataPagerComboBoxStyle")),
                Set(TelerikControls.RadDataPager.PageSizesViewStyleProperty, Dynamic("DataPagerPageSizesViewStyle")),
                Set(TelerikControls.RadDataPager.NavigationViewStyleProperty, Dynamic("DataPagerNavigationViewStyle")),
                CommonStates(
                    State("Normal"),
                    State("Disabled",
                        Set(VisualElement.OpacityProperty, 0.6))));
            Add("RadDataPagerStyle", dataPagerStyle);

            var implicitDataPagerStyle = new Style(typeof(TelerikControls.RadDataPager));
            implicitDataPagerStyle.BasedOn = dataPagerStyle;
            Add(implicitDataPagerStyle);
        }
    }
}
