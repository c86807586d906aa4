/*
 * Builds shared thumb, track, label and tooltip parts, then three keyed slider styles that are
 * also applied implicitly.
 */
namespace Telerik.Theming.Telerik.Styles;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using global::Telerik.Maui.Controls;
using global::Telerik.Maui.Controls.RangeSlider;

/// <summary>
/// Telerik-themed styles for Sliders.
/// </summary>
public partial class Sliders : ResourceDictionary
{
    /// <summary>
    /// The circular style inherits RadSliderStyle and replaces only the tracks and the thumb.
    /// </summary>
    private void InitializeComponent()
    {
        var sliderThumbControlTemplate = new ControlTemplate();
        sliderThumbControlTemplate.LoadTemplate = new gp
        {
            root = this,
            parentValues = new object[] { sliderThumbControlTemplate, this }
        }.LoadDataTemplate;
        Add("SliderThumbControlTemplate", sliderThumbControlTemplate);

        var sliderThumbStyle = new Style(typeof(SliderThumb));
        sliderThumbStyle.Setters.Add(new Setter { Property = SliderThumb.ControlTemplateProperty, Value = sliderThumbControlTemplate });
        sliderThumbStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundProperty, Value = Brush.Transparent });
        sliderThumbStyle.Setters.Add(new Setter { Property = SliderThumb.StrokeThicknessProperty, Value = 0d });
        sliderThumbStyle.Setters.Add(new Setter { Property = VisualElement.ShadowProperty, Value = null });
        Add("SliderThumbStyle", sliderThumbStyle);

        var sliderTooltipContentTemplate = new DataTemplate();
        sliderTooltipContentTemplate.LoadTemplate = new gq
        {
            root = this,
            parentValues = new object[] { sliderTooltipContentTemplate, this }
        }.LoadDataTemplate;
        Add("SliderTooltipContentTemplate", sliderTooltipContentTemplate);

        var sliderTooltipControlTemplate = new ControlTemplate();
        sliderTooltipControlTemplate.LoadTemplate = new gr
        {
            root = this,
            parentValues = new object[] { sliderTooltipControlTemplate, this }
        }.LoadDataTemplate;
        Add("SliderTooltipControlTemplate", sliderTooltipControlTemplate);

        var sliderBackTrackStyle = new Style(typeof(RadBorder));
        sliderBackTrackStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("RadBorderAltColor") });
        var backTrackStates = new VisualStateGroup { Name = "CommonStates" };
        backTrackStates.States.Add(new VisualState { Name = "Normal" });
        backTrackStates.States.Add(new VisualState { Name = "Pressed" });
        var backTrackDisabled = new VisualState { Name = "Disabled" };
        backTrackDisabled.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
        backTrackStates.States.Add(backTrackDisabled);
        sliderBackTrackStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = new VisualStateGroupList { backTrackStates } });
        Add("SliderBackTrackStyle", sliderBackTrackStyle);

        var sliderRangeTrackControlTemplate = new ControlTemplate();
        sliderRangeTrackControlTemplate.LoadTemplate = new gs
        {
            root = this,
            parentValues = new object[] { sliderRangeTrackControlTemplate, this }
        }.LoadDataTemplate;
        Add("SliderRangeTrackControlTemplate", sliderRangeTrackControlTemplate);

        var sliderRangeTrackStyle = new Style(typeof(SliderRangeTrack));
        sliderRangeTrackStyle.Setters.Add(new Setter { Property = SliderRangeTrack.ControlTemplateProperty, Value = sliderRangeTrackControlTemplate });
        sliderRangeTrackStyle.Setters.Add(new Setter { Property = SliderRangeTrack.FillProperty, Value = new DynamicResource("RadPrimaryColor") });
        var rangeTrackStates = new VisualStateGroup { Name = "CommonStates" };
        rangeTrackStates.States.Add(new VisualState { Name = "Normal" });
        rangeTrackStates.States.Add(new VisualState { Name = "PointerOver" });
        rangeTrackStates.States.Add(new VisualState { Name = "Pressed" });
        var rangeTrackDisabled = new VisualState { Name = "Disabled" };
        rangeTrackDisabled.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.35 });
        rangeTrackStates.States.Add(rangeTrackDisabled);
        sliderRangeTrackStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = new VisualStateGroupList { rangeTrackStates } });
        Add("SliderRangeTrackStyle", sliderRangeTrackStyle);

        var sliderLabelStyle = new Style(typeof(Label));
        sliderLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
        sliderLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("RadOnAppSurfaceColor") });
        var labelStates = new VisualStateGroup { Name = "CommonStates" };
        var labelNormal = new VisualState { Name = "Normal" };
        labelNormal.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
        labelStates.States.Add(labelNormal);
        var labelDisabled = new VisualState { Name = "Disabled" };
        labelDisabled.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
        labelStates.States.Add(labelDisabled);
        sliderLabelStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = new VisualStateGroupList { labelStates } });
        Add("SliderLabelStyle", sliderLabelStyle);

        var radSliderStyle = new Style(typeof(RadSlider));
        radSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.BackTrackThicknessProperty, Value = 4d });
        radSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.TickThicknessProperty, Value = 1d });
        radSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.TickLengthProperty, Value = 6d });
        radSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.TextColorProperty, Value = new DynamicResource("RadOnAppSurfaceColor") });
        radSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.BackTrackStyleProperty, Value = sliderBackTrackStyle });
        radSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.RangeTrackStyleProperty, Value = sliderRangeTrackStyle });
        radSliderStyle.Setters.Add(new Setter { Property = RadSlider.ThumbFillProperty, Value = new DynamicResource("RadPrimaryColor") });
        radSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.InRangeTickColorProperty, Value = new DynamicResource("RadBorderColor") });
        radSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.OutOfRangeTickColorProperty, Value = new DynamicResource("RadBorderColor") });
        radSliderStyle.Setters.Add(new Setter { Property = RadSlider.ThumbStyleProperty, Value = sliderThumbStyle });
        radSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.LabelStyleProperty, Value = sliderLabelStyle });
        radSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.TooltipContentTemplateProperty, Value = sliderTooltipContentTemplate });
        radSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.TooltipControlTemplateProperty, Value = sliderTooltipControlTemplate });
        Add("RadSliderStyle", radSliderStyle);

        Add(new Style(typeof(RadSlider)) { BasedOn = radSliderStyle });

        var radRangeSliderStyle = new Style(typeof(RadRangeSlider));
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.BackTrackThicknessProperty, Value = 4d });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.TickThicknessProperty, Value = 1d });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.TickLengthProperty, Value = 6d });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.TextColorProperty, Value = new DynamicResource("RadOnAppSurfaceColor") });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.BackTrackStyleProperty, Value = sliderBackTrackStyle });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.RangeTrackStyleProperty, Value = sliderRangeTrackStyle });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadRangeSlider.StartThumbFillProperty, Value = new DynamicResource("RadPrimaryColor") });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadRangeSlider.EndThumbFillProperty, Value = new DynamicResource("RadPrimaryColor") });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.InRangeTickColorProperty, Value = new DynamicResource("RadBorderColor") });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.OutOfRangeTickColorProperty, Value = new DynamicResource("RadBorderColor") });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadRangeSlider.StartThumbStyleProperty, Value = sliderThumbStyle });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadRangeSlider.EndThumbStyleProperty, Value = sliderThumbStyle });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.LabelStyleProperty, Value = sliderLabelStyle });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.TooltipContentTemplateProperty, Value = sliderTooltipContentTemplate });
        radRangeSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.TooltipControlTemplateProperty, Value = sliderTooltipControlTemplate });
        Add("RadRangeSliderStyle", radRangeSliderStyle);

        Add(new Style(typeof(RadRangeSlider)) { BasedOn = radRangeSliderStyle });

        var circularSliderBackTrackStyle = new Style(typeof(Microsoft.Maui.Controls.Shapes.Path));
        circularSliderBackTrackStyle.Setters.Add(new Setter { Property = Shape.StrokeProperty, Value = new DynamicResource("RadCircularSliderBackTrackStroke") });
        var circularBackTrackStates = new VisualStateGroup { Name = "CommonStates" };
        circularBackTrackStates.States.Add(new VisualState { Name = "Normal" });
        circularBackTrackStates.States.Add(new VisualState { Name = "Pressed" });
        var circularBackTrackDisabled = new VisualState { Name = "Disabled" };
        circularBackTrackDisabled.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
        circularBackTrackStates.States.Add(circularBackTrackDisabled);
        circularSliderBackTrackStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = new VisualStateGroupList { circularBackTrackStates } });
        Add("CircularSliderBackTrackStyle", circularSliderBackTrackStyle);

        var circularSliderRangeTrackStyle = new Style(typeof(Microsoft.Maui.Controls.Shapes.Path));
        circularSliderRangeTrackStyle.Setters.Add(new Setter { Property = Shape.StrokeProperty, Value = new DynamicResource("RadPrimaryColor") });
        var circularRangeTrackStates = new VisualStateGroup { Name = "CommonStates" };
        var circularRangeTrackNormal = new VisualState { Name = "Normal" };
        circularRangeTrackNormal.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
        circularRangeTrackStates.States.Add(circularRangeTrackNormal);
        circularRangeTrackStates.States.Add(new VisualState { Name = "Pressed" });
        var circularRangeTrackDisabled = new VisualState { Name = "Disabled" };
        circularRangeTrackDisabled.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.35 });
        circularRangeTrackStates.States.Add(circularRangeTrackDisabled);
        circularSliderRangeTrackStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = new VisualStateGroupList { circularRangeTrackStates } });
        Add("CircularSliderRangeTrackStyle", circularSliderRangeTrackStyle);

        var radCircularSliderStyle = new Style(typeof(RadCircularSlider)) { BasedOn = radSliderStyle };
        radCircularSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.BackTrackStyleProperty, Value = circularSliderBackTrackStyle });
        radCircularSliderStyle.Setters.Add(new Setter { Property = RadSliderBase.RangeTrackStyleProperty, Value = circularSliderRangeTrackStyle });
        radCircularSliderStyle.Setters.Add(new Setter { Property = RadSlider.ThumbStyleProperty, Value = sliderThumbStyle });
        Add("RadCircularSliderStyle", radCircularSliderStyle);

        Add(new Style(typeof(RadCircularSlider)) { BasedOn = radCircularSliderStyle });
    }
}
