// Stand-in for Telerik UI for MAUI's toolbar: items and item views as plain MAUI views; nothing is drawn.
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Telerik.Maui.Controls;

public enum ToolbarItemDisplayOptions { TextAndImage, Text, Image }

public enum ToolbarOverflowMode { None, Scroll, Overflow }

/// <summary>A toolbar item; items that hold others lay them out in a row.</summary>
public class ToolbarItem : ContentView
{
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(ToolbarItem));

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
}

public class ButtonToolbarItem : ToolbarItem
{
    /// <summary>Unless a command is set, pressing the item raises <see cref="Clicked"/>.</summary>
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ButtonToolbarItem),
            defaultValueCreator: b => new Command(() => ((ButtonToolbarItem)b).Clicked?.Invoke(b, EventArgs.Empty)));

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ButtonToolbarItem));

    public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    public event EventHandler? Clicked;
}

public class LabelToolbarItem : ToolbarItem { }

public class DropDownButtonToolbarItem : ButtonToolbarItem
{
    public DataTemplate? DropDownContentTemplate { get; set; }
}

[ContentProperty(nameof(Items))]
public class GroupToolbarItem : ToolbarItem
{
    public GroupToolbarItem()
    {
        var row = new HorizontalStackLayout();
        Content = row;
        Items.CollectionChanged += (_, e) =>
        {
            foreach (View item in e.OldItems ?? Array.Empty<View>()) row.Remove(item);
            foreach (View item in e.NewItems ?? Array.Empty<View>()) row.Add(item);
        };
    }

    public ObservableCollection<ToolbarItem> Items { get; } = new();
}

[ContentProperty(nameof(Items))]
public class RadToolbar : GroupToolbarItem
{
    public static readonly BindableProperty BorderBrushProperty =
        BindableProperty.Create(nameof(BorderBrush), typeof(Brush), typeof(RadToolbar));

    public static readonly BindableProperty BorderColorProperty =
        BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(RadToolbar));

    public static readonly BindableProperty BorderThicknessProperty =
        BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(RadToolbar), default(Thickness));

    public static readonly BindableProperty ContentPaddingProperty =
        BindableProperty.Create(nameof(ContentPadding), typeof(Thickness), typeof(RadToolbar), default(Thickness));

    public static readonly BindableProperty OverflowMenuButtonStyleProperty =
        BindableProperty.Create(nameof(OverflowMenuButtonStyle), typeof(Style), typeof(RadToolbar));

    public static readonly BindableProperty BackNavigationButtonStyleProperty =
        BindableProperty.Create(nameof(BackNavigationButtonStyle), typeof(Style), typeof(RadToolbar));

    public static readonly BindableProperty ScrollForwardButtonStyleProperty =
        BindableProperty.Create(nameof(ScrollForwardButtonStyle), typeof(Style), typeof(RadToolbar));

    public static readonly BindableProperty ScrollBackwardButtonStyleProperty =
        BindableProperty.Create(nameof(ScrollBackwardButtonStyle), typeof(Style), typeof(RadToolbar));

    public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
    public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
    public Thickness ContentPadding { get => (Thickness)GetValue(ContentPaddingProperty); set => SetValue(ContentPaddingProperty, value); }
    public Style OverflowMenuButtonStyle { get => (Style)GetValue(OverflowMenuButtonStyleProperty); set => SetValue(OverflowMenuButtonStyleProperty, value); }
    public Style BackNavigationButtonStyle { get => (Style)GetValue(BackNavigationButtonStyleProperty); set => SetValue(BackNavigationButtonStyleProperty, value); }
    public Style ScrollForwardButtonStyle { get => (Style)GetValue(ScrollForwardButtonStyleProperty); set => SetValue(ScrollForwardButtonStyleProperty, value); }
    public Style ScrollBackwardButtonStyle { get => (Style)GetValue(ScrollBackwardButtonStyleProperty); set => SetValue(ScrollBackwardButtonStyleProperty, value); }
    public double ItemSpacing { get; set; }
    public ToolbarOverflowMode OverflowMode { get; set; }
}

public class LabelToolbarItemView : ContentView
{
    public static readonly BindableProperty DisplayOptionsProperty =
        BindableProperty.Create(nameof(DisplayOptions), typeof(ToolbarItemDisplayOptions), typeof(LabelToolbarItemView), ToolbarItemDisplayOptions.TextAndImage);

    public static readonly BindableProperty TextColorProperty =
        BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(LabelToolbarItemView));

    public static readonly BindableProperty ImageSpacingProperty =
        BindableProperty.Create(nameof(ImageSpacing), typeof(double), typeof(LabelToolbarItemView), 0d);

    public static readonly BindableProperty BorderBrushProperty =
        BindableProperty.Create(nameof(BorderBrush), typeof(Brush), typeof(LabelToolbarItemView));

    public static readonly BindableProperty BorderThicknessProperty =
        BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(LabelToolbarItemView), default(Thickness));

    public static readonly BindableProperty CornerRadiusProperty =
        BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(LabelToolbarItemView), default(Thickness));

    public static readonly BindableProperty ContentPaddingProperty =
        BindableProperty.Create(nameof(ContentPadding), typeof(Thickness), typeof(LabelToolbarItemView), default(Thickness));

    public ToolbarItemDisplayOptions DisplayOptions { get => (ToolbarItemDisplayOptions)GetValue(DisplayOptionsProperty); set => SetValue(DisplayOptionsProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double ImageSpacing { get => (double)GetValue(ImageSpacingProperty); set => SetValue(ImageSpacingProperty, value); }
    public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
    public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
    public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    public Thickness ContentPadding { get => (Thickness)GetValue(ContentPaddingProperty); set => SetValue(ContentPaddingProperty, value); }
}

public class ButtonToolbarItemView : LabelToolbarItemView { }

public class DropDownButtonToolbarItemView : ButtonToolbarItemView
{
    public static readonly BindableProperty DropDownContentStyleProperty =
        BindableProperty.Create(nameof(DropDownContentStyle), typeof(Style), typeof(DropDownButtonToolbarItemView));

    public Style DropDownContentStyle { get => (Style)GetValue(DropDownContentStyleProperty); set => SetValue(DropDownContentStyleProperty, value); }
}

public class NavigationButtonToolbarItemView : ButtonToolbarItemView { }
public class OptionsButtonToolbarItemView : ButtonToolbarItemView { }
public class BackNavigationButtonToolbarItemView : ButtonToolbarItemView { }
public class ScrollForwardButtonToolbarItemView : ButtonToolbarItemView { }
public class ScrollBackwardButtonToolbarItemView : ButtonToolbarItemView { }
public class DropDownButtonToolbarItemViewIndicator : ButtonToolbarItemView { }
public class SplitButtonToolbarItemViewIndicator : ButtonToolbarItemView { }
public class SelectableButtonToolbarItemView : ButtonToolbarItemView { }
public class RadioButtonToolbarItemView : SelectableButtonToolbarItemView { }
public class ToggleButtonToolbarItemView : SelectableButtonToolbarItemView { }
public class SplitButtonToolbarItemView : DropDownButtonToolbarItemView { }
public class OverflowMenuButtonToolbarItemView : DropDownButtonToolbarItemView { }

public class ListPickerButtonToolbarItemView : DropDownButtonToolbarItemView
{
    public static readonly BindableProperty ItemTemplateProperty =
        BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListPickerButtonToolbarItemView));

    public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
}

public class DropDownButtonToolbarItemViewContent : LabelToolbarItemView { }
public class ListPickerButtonToolbarItemViewContent : DropDownButtonToolbarItemViewContent { }
public class DropDownMenuButtonToolbarItemViewContent : DropDownButtonToolbarItemViewContent { }
public class SeparatorToolbarItemView : LabelToolbarItemView { }
public class SliderToolbarItemView : LabelToolbarItemView { }
public class ToolbarListItemView : LabelToolbarItemView { }
public class RadToolbarOptionsPanel : LabelToolbarItemView { }
public class ToolBarOverflowIndicator : ButtonToolbarItemView { }

public class EntryToolbarItemView : LabelToolbarItemView
{
    public static readonly BindableProperty EntryStyleProperty =
        BindableProperty.Create(nameof(EntryStyle), typeof(Style), typeof(EntryToolbarItemView));

    public Style EntryStyle { get => (Style)GetValue(EntryStyleProperty); set => SetValue(EntryStyleProperty, value); }
}

public class GroupToolbarItemView : ContentView
{
    public static readonly BindableProperty ItemSpacingProperty =
        BindableProperty.Create(nameof(ItemSpacing), typeof(double), typeof(GroupToolbarItemView), 0d);

    public static readonly BindableProperty BorderBrushProperty =
        BindableProperty.Create(nameof(BorderBrush), typeof(Brush), typeof(GroupToolbarItemView));

    public double ItemSpacing { get => (double)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
    public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
}
