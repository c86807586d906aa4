/*
 * Builds the report builder screen in code, binding its inputs by property name to the inherited
 * binding context.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using NorleRia.Converters;
using NorleRia.ViewModels;
using Telerik.Maui.Controls;

namespace NorleRia.Views;

public partial class ReportBuilderView : ContentView
{
    private ContentView builderRoot;

    /// <summary>
    /// Tells nullable analysis that builderRoot is set once this method returns.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.MemberNotNull(nameof(builderRoot))]
    private void InitializeComponent()
    {
        this.builderRoot = this;

        var grid1 = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)),
            Padding = new Thickness(12),
            RowSpacing = 10
        };

        // Scope and cover page settings
        var borderPreset = new RadBorder
        {
            Padding = new Thickness(12),
            CornerRadius = new Thickness(6),
            BorderThickness = new Thickness(1)
        };
        Grid.SetRow(borderPreset, 0);
        borderPreset.SetDynamicResource(RadBorder.BorderColorProperty, "RadBaseSubtleColor");
        borderPreset.SetDynamicResource(VisualElement.BackgroundColorProperty, "RadSurfaceLowColor");

        var stackLayout1 = new VerticalStackLayout { Spacing = 8 };

        var label1 = new Label { Text = "Report scope", FontAttributes = FontAttributes.Bold };
        label1.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        stackLayout1.Children.Add(label1);

        var flexLayout1 = new FlexLayout
        {
            Wrap = FlexWrap.Wrap,
            JustifyContent = FlexJustify.End,
            AlignItems = FlexAlignItems.Center
        };

        var stackLayout2 = new VerticalStackLayout { Spacing = 2, Margin = new Thickness(0, 0, 16, 8) };
        var label2 = new Label { Text = "Start from", FontSize = 11 };
        label2.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        stackLayout2.Children.Add(label2);
        var pickerPreset = new Picker();
        pickerPreset.SetBinding(Picker.ItemsSourceProperty, "Presets");
        pickerPreset.ItemDisplayBinding = new Binding("Name");
        pickerPreset.SetBinding(Picker.SelectedItemProperty, "SelectedPreset", BindingMode.TwoWay);
        pickerPreset.WidthRequest = 190;
        pickerPreset.Title = "Preset";
        ToolTipProperties.SetText(pickerPreset, "Sets the sections and their order. You can change anything afterwards.");
        stackLayout2.Children.Add(pickerPreset);
        flexLayout1.Children.Add(stackLayout2);

        var stackLayout3 = new VerticalStackLayout { Spacing = 2, Margin = new Thickness(0, 0, 16, 8) };
        var label3 = new Label { Text = "Saved template", FontSize = 11 };
        label3.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        stackLayout3.Children.Add(label3);
        var horizontalStackLayout1 = new HorizontalStackLayout { Spacing = 4 };
        var pickerTemplate = new Picker();
        pickerTemplate.SetBinding(Picker.ItemsSourceProperty, "Templates");
        pickerTemplate.ItemDisplayBinding = new Binding("Name");
        pickerTemplate.SetBinding(Picker.SelectedItemProperty, "SelectedTemplate", BindingMode.TwoWay);
        pickerTemplate.WidthRequest = 190;
        pickerTemplate.Title = "None";
        ToolTipProperties.SetText(pickerTemplate, "Restores the sections, order, scope, markings and format saved with the template.");
        horizontalStackLayout1.Children.Add(pickerTemplate);
        var buttonDeleteTemplate = new RadButton
        {
            Text = "Delete",
            Padding = new Thickness(10, 2),
            FontSize = 11,
            VerticalOptions = LayoutOptions.Center
        };
        buttonDeleteTemplate.SetBinding(Button.CommandProperty, "DeleteTemplateCommand");
        ToolTipProperties.SetText(buttonDeleteTemplate, "Delete the selected saved template");
        horizontalStackLayout1.Children.Add(buttonDeleteTemplate);
        stackLayout3.Children.Add(horizontalStackLayout1);
        flexLayout1.Children.Add(stackLayout3);

        var stackLayout4 = new VerticalStackLayout { Spacing = 2, Margin = new Thickness(0, 0, 16, 8) };
        var label4 = new Label { Text = "Save current setup as", FontSize = 11 };
        label4.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        stackLayout4.Children.Add(label4);
        var horizontalStackLayout2 = new HorizontalStackLayout { Spacing = 4 };
        var entryTemplateName = new Entry();
        entryTemplateName.SetBinding(Entry.TextProperty, "TemplateName");
        entryTemplateName.WidthRequest = 170;
        entryTemplateName.Placeholder = "template name";
        horizontalStackLayout2.Children.Add(entryTemplateName);
        var buttonSaveTemplate = new RadButton
        {
            Text = "Save",
            Padding = new Thickness(12, 2),
            FontSize = 11,
            VerticalOptions = LayoutOptions.Center
        };
        buttonSaveTemplate.SetBinding(Button.CommandProperty, "SaveTemplateCommand");
        ToolTipProperties.SetText(buttonSaveTemplate, "Save the current sections, order, scope, markings and format");
        horizontalStackLayout2.Children.Add(buttonSaveTemplate);
        stackLayout4.Children.Add(horizontalStackLayout2);
        flexLayout1.Children.Add(stackLayout4);

        var stackLayout5 = new VerticalStackLayout { Spacing = 2, Margin = new Thickness(0, 0, 16, 8), MinimumWidthRequest = 220 };
        var label5 = new Label { Text = "Report title", FontSize = 11 };
        label5.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        stackLayout5.Children.Add(label5);
        var entryTitle = new Entry();
        entryTitle.SetBinding(Entry.TextProperty, "ReportTitle");
        entryTitle.WidthRequest = 240;
        stackLayout5.Children.Add(entryTitle);
        flexLayout1.Children.Add(stackLayout5);

        var stackLayout6 = new VerticalStackLayout { Spacing = 2, Margin = new Thickness(0, 0, 16, 8) };
        var label6 = new Label { Text = "Severity floor", FontSize = 11 };
        label6.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        stackLayout6.Children.Add(label6);
        var pickerFloor = new Picker();
        pickerFloor.SetBinding(Picker.ItemsSourceProperty, "SeverityFloors");
        pickerFloor.SetBinding(Picker.SelectedItemProperty, "SelectedSeverityFloor", BindingMode.TwoWay);
        pickerFloor.WidthRequest = 160;
        stackLayout6.Children.Add(pickerFloor);
        flexLayout1.Children.Add(stackLayout6);

        var stackLayout7 = new VerticalStackLayout { Spacing = 2, Margin = new Thickness(0, 0, 16, 8) };
        var label7 = new Label { Text = "Host filter (name or IP)", FontSize = 11 };
        label7.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        stackLayout7.Children.Add(label7);
        var entryHosts = new Entry();
        entryHosts.SetBinding(Entry.TextProperty, "HostFilter");
        entryHosts.WidthRequest = 200;
        entryHosts.Placeholder = "all hosts";
        stackLayout7.Children.Add(entryHosts);
        flexLayout1.Children.Add(stackLayout7);

        var horizontalStackLayout3 = new HorizontalStackLayout
        {
            Spacing = 6,
            Margin = new Thickness(0, 14, 16, 8),
            VerticalOptions = LayoutOptions.Center
        };
        var checkInclude = new RadCheckBox();
        checkInclude.SetBinding(RadCheckBox.IsCheckedProperty, "IncludeInformational");
        checkInclude.VerticalOptions = LayoutOptions.Center;
        horizontalStackLayout3.Children.Add(checkInclude);
        var labelInclude = new Label
        {
            Text = "Include Informational",
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center
        };
        labelInclude.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        horizontalStackLayout3.Children.Add(labelInclude);
        flexLayout1.Children.Add(horizontalStackLayout3);

        stackLayout1.Children.Add(flexLayout1);

        var label8 = new Label
        {
            Text = "Cover page and markings",
            FontAttributes = FontAttributes.Bold,
            Margin = new Thickness(0, 6, 0, 0)
        };
        label8.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        stackLayout1.Children.Add(label8);

        var flexLayout2 = new FlexLayout
        {
            Wrap = FlexWrap.Wrap,
            JustifyContent = FlexJustify.End,
            AlignItems = FlexAlignItems.Center
        };

        var stackLayout8 = new VerticalStackLayout { Spacing = 2, Margin = new Thickness(0, 0, 16, 8) };
        var label9 = new Label { Text = "Classification banner", FontSize = 11 };
        label9.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        stackLayout8.Children.Add(label9);
        var entryClassification = new Entry();
        entryClassification.SetBinding(Entry.TextProperty, "ClassificationText");
        entryClassification.WidthRequest = 160;
        entryClassification.Placeholder = "none";
        ToolTipProperties.SetText(entryClassification, "Printed on the cover and, in the PDF, in the header and footer of every page. Leave blank for no marking.");
        stackLayout8.Children.Add(entryClassification);
        flexLayout2.Children.Add(stackLayout8);

        var stackLayout9 = new VerticalStackLayout { Spacing = 2, Margin = new Thickness(0, 0, 16, 8) };
        var label10 = new Label { Text = "System", FontSize = 11 };
        label10.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        stackLayout9.Children.Add(label10);
        var entryEngagement = new Entry();
        entryEngagement.SetBinding(Entry.TextProperty, "SystemName");
        entryEngagement.WidthRequest = 200;
        stackLayout9.Children.Add(entryEngagement);
        flexLayout2.Children.Add(stackLayout9);

        var stackLayout10 = new VerticalStackLayout { Spacing = 2, Margin = new Thickness(0, 0, 16, 8) };
        var label11 = new Label { Text = "Organization", FontSize = 11 };
        label11.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        stackLayout10.Children.Add(label11);
        var entryOrg = new Entry();
        entryOrg.SetBinding(Entry.TextProperty, "Organization");
        entryOrg.WidthRequest = 200;
        stackLayout10.Children.Add(entryOrg);
        flexLayout2.Children.Add(stackLayout10);

        var stackLayout11 = new VerticalStackLayout { Spacing = 2, Margin = new Thickness(0, 0, 16, 8) };
        var label12 = new Label { Text = "Prepared by", FontSize = 11 };
        label12.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        stackLayout11.Children.Add(label12);
        var entryPreparedBy = new Entry();
        entryPreparedBy.SetBinding(Entry.TextProperty, "PreparedBy");
        entryPreparedBy.WidthRequest = 180;
        stackLayout11.Children.Add(entryPreparedBy);
        flexLayout2.Children.Add(stackLayout11);

        var stackLayout12 = new VerticalStackLayout { Spacing = 2, Margin = new Thickness(0, 0, 16, 8) };
        var label13 = new Label { Text = "Cover logo", FontSize = 11 };
        label13.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        stackLayout12.Children.Add(label13);
        var horizontalStackLayout4 = new HorizontalStackLayout { Spacing = 4 };
        var buttonPickLogo = new RadButton
        {
            Text = "Choose…",
            Padding = new Thickness(10, 4),
            FontSize = 11,
            VerticalOptions = LayoutOptions.Center
        };
        buttonPickLogo.SetBinding(Button.CommandProperty, "PickLogoCommand");
        ToolTipProperties.SetText(buttonPickLogo, "PNG or JPEG. Saved with the template.");
        horizontalStackLayout4.Children.Add(buttonPickLogo);
        var logoDisplayLabel = new Label();
        logoDisplayLabel.SetBinding(Label.TextProperty, "LogoDisplay");
        logoDisplayLabel.FontSize = 11;
        logoDisplayLabel.VerticalOptions = LayoutOptions.Center;
        logoDisplayLabel.MaximumWidthRequest = 150;
        logoDisplayLabel.LineBreakMode = LineBreakMode.MiddleTruncation;
        logoDisplayLabel.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        horizontalStackLayout4.Children.Add(logoDisplayLabel);
        var buttonClearLogo = new RadButton
        {
            Text = "✕",
            Padding = new Thickness(8, 4),
            FontSize = 11,
            VerticalOptions = LayoutOptions.Center
        };
        buttonClearLogo.SetBinding(Button.CommandProperty, "ClearLogoCommand");
        ToolTipProperties.SetText(buttonClearLogo, "Remove the cover logo");
        horizontalStackLayout4.Children.Add(buttonClearLogo);
        stackLayout12.Children.Add(horizontalStackLayout4);
        flexLayout2.Children.Add(stackLayout12);

        stackLayout1.Children.Add(flexLayout2);
        borderPreset.Content = stackLayout1;
        grid1.Children.Add(borderPreset);

        // Sections and preview
        var grid2 = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(new GridLength(320))),
            ColumnSpacing = 10
        };
        Grid.SetRow(grid2, 1);

        var borderSections = new RadBorder
        {
            Padding = new Thickness(0),
            CornerRadius = new Thickness(6),
            BorderThickness = new Thickness(1)
        };
        Grid.SetColumn(borderSections, 0);
        borderSections.SetDynamicResource(RadBorder.BorderColorProperty, "RadBaseSubtleColor");

        var gridSections = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };

        var horizontalStackLayout5 = new HorizontalStackLayout
        {
            Spacing = 6,
            Padding = new Thickness(12, 10)
        };
        Grid.SetRow(horizontalStackLayout5, 0);
        var label14 = new Label
        {
            Text = "Sections",
            FontAttributes = FontAttributes.Bold,
            VerticalOptions = LayoutOptions.Center
        };
        label14.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        horizontalStackLayout5.Children.Add(label14);
        var label15 = new Label
        {
            Text = "— check what to include; arrows set the order they appear in",
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center,
            Opacity = 0.7
        };
        label15.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        horizontalStackLayout5.Children.Add(label15);
        var buttonSelectAll = new RadButton { Text = "All", Padding = new Thickness(10, 2) };
        buttonSelectAll.SetBinding(Button.CommandProperty, "SelectAllCommand");
        horizontalStackLayout5.Children.Add(buttonSelectAll);
        var buttonSelectNone = new RadButton { Text = "None", Padding = new Thickness(10, 2) };
        buttonSelectNone.SetBinding(Button.CommandProperty, "SelectNoneCommand");
        horizontalStackLayout5.Children.Add(buttonSelectNone);
        gridSections.Children.Add(horizontalStackLayout5);

        var collectionViewSections = new CollectionView();
        Grid.SetRow(collectionViewSections, 1);
        collectionViewSections.SetBinding(ItemsView.ItemsSourceProperty, "Sections");
        collectionViewSections.Margin = new Thickness(8, 0, 8, 8);
        collectionViewSections.ItemTemplate = new DataTemplate(() =>
        {
            var borderRow = new RadBorder
            {
                Padding = new Thickness(12),
                CornerRadius = new Thickness(6),
                BorderThickness = new Thickness(1)
            };
            borderRow.SetDynamicResource(RadBorder.BorderColorProperty, "RadBaseSubtleColor");
            borderRow.SetDynamicResource(VisualElement.BackgroundColorProperty, "RadSurfaceLowColor");

            var grid6 = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto))
            };

            var grid7 = new HorizontalStackLayout { Spacing = 8, VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(grid7, 0);

            var buttonMoveUp = new RadButton
            {
                Text = "▲",
                FontSize = 10,
                CornerRadius = 4,
                Padding = new Thickness(6, 2)
            };
            buttonMoveUp.SetBinding(Button.CommandProperty, new Binding("MoveSectionUpCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ReportBuilderViewModel))));
            buttonMoveUp.SetBinding(Button.CommandParameterProperty, ".");
            ToolTipProperties.SetText(buttonMoveUp, "Move up");

            var buttonMoveDown = new RadButton
            {
                Text = "▼",
                FontSize = 10,
                CornerRadius = 4,
                Padding = new Thickness(6, 2)
            };
            buttonMoveDown.SetBinding(Button.CommandProperty, new Binding("MoveSectionDownCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ReportBuilderViewModel))));
            buttonMoveDown.SetBinding(Button.CommandParameterProperty, ".");
            ToolTipProperties.SetText(buttonMoveDown, "Move down");

            var checkSection = new CheckBox { VerticalOptions = LayoutOptions.Center };
            checkSection.SetBinding(CheckBox.IsCheckedProperty, nameof(ReportSectionItem.IsSelected), BindingMode.TwoWay);

            var label21 = new Label { VerticalOptions = LayoutOptions.Center };
            Grid.SetColumn(label21, 1);
            label21.SetBinding(Label.TextProperty, new Binding("Section", converter: new SectionLabelConverter()));

            var labelCount = new Label
            {
                MaximumWidthRequest = 100,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetColumn(labelCount, 2);
            labelCount.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
            labelCount.SetBinding(Label.TextProperty, nameof(ReportSectionItem.CountText));

            grid7.Children.Add(buttonMoveUp);
            grid7.Children.Add(buttonMoveDown);
            grid7.Children.Add(checkSection);
            grid6.Children.Add(grid7);
            grid6.Children.Add(label21);
            grid6.Children.Add(labelCount);
            borderRow.Content = grid6;
            return borderRow;
        });
        gridSections.Children.Add(collectionViewSections);
        borderSections.Content = gridSections;
        grid2.Children.Add(borderSections);

        var boxView1 = new BoxView { WidthRequest = 1 };
        Grid.SetColumn(boxView1, 1);
        boxView1.SetDynamicResource(BoxView.ColorProperty, "RadBaseSubtleColor");
        grid2.Children.Add(boxView1);

        var borderPreview = new RadBorder
        {
            Padding = new Thickness(12),
            CornerRadius = new Thickness(6),
            BorderThickness = new Thickness(1)
        };
        Grid.SetColumn(borderPreview, 2);
        borderPreview.SetDynamicResource(RadBorder.BorderColorProperty, "RadBaseSubtleColor");
        borderPreview.SetDynamicResource(VisualElement.BackgroundColorProperty, "RadSurfaceLowColor");

        var grid3 = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };

        var label16 = new Label { Text = "Preview", FontAttributes = FontAttributes.Bold };
        Grid.SetRow(label16, 0);
        label16.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        grid3.Children.Add(label16);

        var label17 = new Label();
        Grid.SetRow(label17, 1);
        label17.SetBinding(Label.TextProperty, "PlanSummary");
        label17.FontSize = 12;
        label17.Margin = new Thickness(0, 6);
        label17.LineBreakMode = LineBreakMode.WordWrap;
        label17.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        grid3.Children.Add(label17);

        var borderWarnings = new RadBorder
        {
            Padding = new Thickness(8, 6),
            CornerRadius = new Thickness(4),
            BorderThickness = new Thickness(1),
            Margin = new Thickness(0, 0, 0, 8)
        };
        Grid.SetRow(borderWarnings, 2);
        borderWarnings.SetBinding(VisualElement.IsVisibleProperty, "HasWarnings");
        borderWarnings.SetDynamicResource(RadBorder.BorderColorProperty, "RadWarningColor");
        var label18 = new Label();
        label18.SetBinding(Label.TextProperty, "PlanWarnings");
        label18.FontSize = 11;
        label18.LineBreakMode = LineBreakMode.WordWrap;
        label18.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceColor");
        borderWarnings.Content = label18;
        grid3.Children.Add(borderWarnings);

        var scrollView1 = new ScrollView();
        Grid.SetRow(scrollView1, 3);
        var verticalStackLayout1 = new VerticalStackLayout();
        verticalStackLayout1.SetBinding(BindableLayout.ItemsSourceProperty, "PreviewLines");
        verticalStackLayout1.Spacing = 3;
        BindableLayout.SetItemTemplate(verticalStackLayout1, new DataTemplate(() =>
        {
            var label22 = new Label { VerticalOptions = LayoutOptions.Center };
            label22.SetBinding(Label.TextProperty, ".");
            return label22;
        }));
        scrollView1.Content = verticalStackLayout1;
        grid3.Children.Add(scrollView1);

        borderPreview.Content = grid3;
        grid2.Children.Add(borderPreview);
        grid1.Children.Add(grid2);

        // Status and generation
        var grid4 = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)),
            ColumnSpacing = 10
        };
        Grid.SetRow(grid4, 2);

        var label19 = new Label();
        Grid.SetColumn(label19, 0);
        label19.SetBinding(Label.TextProperty, "Status");
        label19.FontSize = 12;
        label19.VerticalOptions = LayoutOptions.Center;
        label19.LineBreakMode = LineBreakMode.WordWrap;
        label19.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        grid4.Children.Add(label19);

        var horizontalStackLayout6 = new HorizontalStackLayout { Spacing = 8 };
        Grid.SetColumn(horizontalStackLayout6, 1);

        var activityIndicator1 = new ActivityIndicator();
        activityIndicator1.SetBinding(ActivityIndicator.IsRunningProperty, "IsGenerating");
        activityIndicator1.SetBinding(VisualElement.IsVisibleProperty, "IsGenerating");
        activityIndicator1.VerticalOptions = LayoutOptions.Center;
        activityIndicator1.HeightRequest = 20;
        activityIndicator1.WidthRequest = 20;
        horizontalStackLayout6.Children.Add(activityIndicator1);

        var label20 = new Label
        {
            Text = "Format",
            FontSize = 12,
            VerticalOptions = LayoutOptions.Center
        };
        label20.SetDynamicResource(Label.TextColorProperty, "RadOnSurfaceLowColor");
        horizontalStackLayout6.Children.Add(label20);

        var pickerFormat = new Picker();
        pickerFormat.SetBinding(Picker.ItemsSourceProperty, "Formats");
        pickerFormat.SetBinding(Picker.SelectedItemProperty, "SelectedFormat", BindingMode.TwoWay);
        pickerFormat.WidthRequest = 130;
        pickerFormat.VerticalOptions = LayoutOptions.Center;
        horizontalStackLayout6.Children.Add(pickerFormat);

        var buttonGenerate = new RadButton
        {
            Text = "Generate",
            Padding = new Thickness(16, 6)
        };
        buttonGenerate.SetBinding(VisualElement.IsEnabledProperty, "IsNotGenerating");
        buttonGenerate.SetBinding(Button.CommandProperty, "GenerateCommand");
        horizontalStackLayout6.Children.Add(buttonGenerate);

        grid4.Children.Add(horizontalStackLayout6);
        grid1.Children.Add(grid4);

        this.Content = grid1;
    }
}
