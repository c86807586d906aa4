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
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ButtonToolbarItem));

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ButtonToolbarItem));

    public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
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

    public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
    public double ItemSpacing { get; set; }
    public ToolbarOverflowMode OverflowMode { get; set; }
}

public class LabelToolbarItemView : ContentView
{
    public static readonly BindableProperty DisplayOptionsProperty =
        BindableProperty.Create(nameof(DisplayOptions), typeof(ToolbarItemDisplayOptions), typeof(LabelToolbarItemView), ToolbarItemDisplayOptions.TextAndImage);

    public static readonly BindableProperty TextColorProperty =
        BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(LabelToolbarItemView));

    public ToolbarItemDisplayOptions DisplayOptions { get => (ToolbarItemDisplayOptions)GetValue(DisplayOptionsProperty); set => SetValue(DisplayOptionsProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
}

public class ButtonToolbarItemView : LabelToolbarItemView { }

public class DropDownButtonToolbarItemView : ButtonToolbarItemView { }

public class GroupToolbarItemView : ContentView
{
    public static readonly BindableProperty ItemSpacingProperty =
        BindableProperty.Create(nameof(ItemSpacing), typeof(double), typeof(GroupToolbarItemView), 0d);

    public double ItemSpacing { get => (double)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
}
