// Stand-in for Telerik UI for MAUI: the controls are plain MAUI controls carrying the members the
// project sets; nothing is drawn.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Telerik.Maui.Controls;

public class RadButton : Button
{
    public static readonly BindableProperty BorderThicknessProperty =
        BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(RadButton), default(Thickness));

    public new Thickness BorderThickness
    {
        get => (Thickness)GetValue(BorderThicknessProperty);
        set => SetValue(BorderThicknessProperty, value);
    }
}

/// <summary>The base of the templated buttons: a Button with a border brush and thickness.</summary>
public class RadButtonBase : Button
{
    public static readonly BindableProperty BorderBrushProperty =
        BindableProperty.Create(nameof(BorderBrush), typeof(Brush), typeof(RadButtonBase));

    public static readonly BindableProperty BorderThicknessProperty =
        BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(RadButtonBase), default(Thickness));

    public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
    public new Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
}

/// <summary>A button whose content is any object; a string content is shown as its text.</summary>
public class RadTemplatedButton : RadButtonBase
{
    public static readonly BindableProperty ContentProperty =
        BindableProperty.Create(nameof(Content), typeof(object), typeof(RadTemplatedButton),
            propertyChanged: (b, _, n) => { if (n is string text) ((Button)b).Text = text; });

    public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
}

/// <summary>A content view with a border; the border is only kept, not drawn.</summary>
public class RadBorderContentView : ContentView
{
    public static readonly BindableProperty BorderColorProperty =
        BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(RadBorderContentView));

    public static readonly BindableProperty BorderBrushProperty =
        BindableProperty.Create(nameof(BorderBrush), typeof(Brush), typeof(RadBorderContentView));

    public static readonly BindableProperty BorderThicknessProperty =
        BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(RadBorderContentView), default(Thickness));

    public static readonly BindableProperty CornerRadiusProperty =
        BindableProperty.Create(nameof(CornerRadius), typeof(Thickness), typeof(RadBorderContentView), default(Thickness));

    public static readonly BindableProperty ContentPaddingProperty =
        BindableProperty.Create(nameof(ContentPadding), typeof(Thickness), typeof(RadBorderContentView), default(Thickness));

    public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
    public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
    public Thickness CornerRadius { get => (Thickness)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    public Thickness ContentPadding { get => (Thickness)GetValue(ContentPaddingProperty); set => SetValue(ContentPaddingProperty, value); }
}

public class RadBorder : RadBorderContentView
{
}

/// <summary>The base of the text inputs: an Entry with a border, a clear button style and validation styles.</summary>
public class RadInputView : Entry
{
    public static readonly BindableProperty ClearButtonStyleProperty =
        BindableProperty.Create(nameof(ClearButtonStyle), typeof(Style), typeof(RadInputView));

    public static readonly BindableProperty BorderColorProperty =
        BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(RadInputView));

    public static readonly BindableProperty BorderBrushProperty =
        BindableProperty.Create(nameof(BorderBrush), typeof(Brush), typeof(RadInputView));

    public static readonly BindableProperty BorderThicknessProperty =
        BindableProperty.Create(nameof(BorderThickness), typeof(Thickness), typeof(RadInputView), default(Thickness));

    public static readonly BindableProperty CornerRadiusProperty =
        BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(RadInputView), default(CornerRadius));

    public static readonly BindableProperty ValidationErrorColorProperty =
        BindableProperty.Create(nameof(ValidationErrorColor), typeof(Color), typeof(RadInputView));

    public static readonly BindableProperty ValidationErrorImageStyleProperty =
        BindableProperty.Create(nameof(ValidationErrorImageStyle), typeof(Style), typeof(RadInputView));

    public static readonly BindableProperty ValidationErrorLabelStyleProperty =
        BindableProperty.Create(nameof(ValidationErrorLabelStyle), typeof(Style), typeof(RadInputView));

    public Style ClearButtonStyle { get => (Style)GetValue(ClearButtonStyleProperty); set => SetValue(ClearButtonStyleProperty, value); }
    public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
    public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
    public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
    public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    public Color ValidationErrorColor { get => (Color)GetValue(ValidationErrorColorProperty); set => SetValue(ValidationErrorColorProperty, value); }
    public Style ValidationErrorImageStyle { get => (Style)GetValue(ValidationErrorImageStyleProperty); set => SetValue(ValidationErrorImageStyleProperty, value); }
    public Style ValidationErrorLabelStyle { get => (Style)GetValue(ValidationErrorLabelStyleProperty); set => SetValue(ValidationErrorLabelStyleProperty, value); }
}

public class RadEntry : RadInputView
{
}

public class IsCheckedChangedEventArgs(bool? newValue) : EventArgs
{
    public bool? NewValue { get; } = newValue;
}

public class RadCheckBox : CheckBox
{
    /// <summary>
    /// Because this stub is built on the MAUI CheckBox, NewValue is always true or false. Telerik's
    /// check box can also report null for its indeterminate state.
    /// </summary>
    public RadCheckBox() => CheckedChanged += (_, e) => IsCheckedChanged?.Invoke(this, new IsCheckedChangedEventArgs(e.Value));

    public event EventHandler<IsCheckedChangedEventArgs>? IsCheckedChanged;
}

public class ComboBoxSelectionChangedEventArgs(IList addedItems, IList removedItems) : EventArgs
{
    public IList AddedItems { get; } = addedItems;
    public IList RemovedItems { get; } = removedItems;
}

/// <summary>A drop-down list: the items, the selected one and the typed text.</summary>
public class RadComboBox : View
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadComboBox));

    public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadComboBox), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) =>
            {
                // An editable box shows the picked item's text, as its own text.
                if (b is RadComboBox { IsEditable: true } box && n is not null)
                    box.Text = (box.DisplayMemberPath is { } path ? n.GetType().GetProperty(path)?.GetValue(n) : n)?.ToString() ?? "";
                ((RadComboBox)b).SelectionChanged?.Invoke(b,
                    new ComboBoxSelectionChangedEventArgs(n is null ? Array.Empty<object>() : new[] { n }, o is null ? Array.Empty<object>() : new[] { o }));
            });

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(RadComboBox), null, BindingMode.TwoWay);

    public static readonly BindableProperty PlaceholderProperty =
        BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(RadComboBox));

    public static readonly BindableProperty IsEditableProperty =
        BindableProperty.Create(nameof(IsEditable), typeof(bool), typeof(RadComboBox), false);

    public static readonly BindableProperty DisplayMemberPathProperty =
        BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(RadComboBox));

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public object? SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
    public bool IsEditable { get => (bool)GetValue(IsEditableProperty); set => SetValue(IsEditableProperty, value); }
    public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }

    public event EventHandler<ComboBoxSelectionChangedEventArgs>? SelectionChanged;
}

public class RadDatePicker : View
{
    public static readonly BindableProperty DateProperty =
        BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(RadDatePicker), null, BindingMode.TwoWay);

    public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }
}

/// <summary>Lays out an item template per item of its source, like a bindable stack.</summary>
public class RadItemsControl : StackLayout
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadItemsControl),
            propertyChanged: (b, _, n) => BindableLayout.SetItemsSource(b, (IEnumerable)n));

    public static readonly BindableProperty ItemTemplateProperty =
        BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RadItemsControl),
            propertyChanged: (b, _, n) => BindableLayout.SetItemTemplate(b, (DataTemplate)n));

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
}

/// <summary>A splitter between grid rows or columns; only kept, not dragged.</summary>
public class RadGridSplitter : View
{
}

public class RadBusyIndicator : ContentView
{
    /// <summary>
    /// IsBusy changes nothing in this stub: the content stays visible and no animation plays.
    /// Telerik's busy indicator shows its animation while IsBusy is true.
    /// </summary>
    public static readonly BindableProperty IsBusyProperty =
        BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(RadBusyIndicator), false);

    public static readonly BindableProperty AnimationContentColorProperty =
        BindableProperty.Create(nameof(AnimationContentColor), typeof(Color), typeof(RadBusyIndicator));

    public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
    public Color AnimationContentColor { get => (Color)GetValue(AnimationContentColorProperty); set => SetValue(AnimationContentColorProperty, value); }
}

/// <summary>One tab: a header and its content.</summary>
[ContentProperty(nameof(Content))]
public class TabViewItem : ContentView
{
    public static readonly BindableProperty HeaderTextProperty =
        BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(TabViewItem));

    public static readonly BindableProperty IsSelectedProperty =
        BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabViewItem), false,
            propertyChanged: (b, _, n) => ((TabViewItem)b).IsVisible = (bool)n);

    public TabViewItem() => IsVisible = false;

    public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
    public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
}

/// <summary>The header of a tab, the templated parent of a header template; its binding context is the tab.</summary>
public class TabViewHeaderItem : ContentView
{
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewHeaderItem));

    public TabViewHeaderItem() => SetBinding(TextProperty, new Binding(nameof(TabViewItem.HeaderText)));

    public string? Text => (string?)GetValue(TextProperty);
}

/// <summary>
/// Tabs: the items stack up and only the selected one is visible. Items come from XAML, or are
/// made from <see cref="ItemsSource"/> and <see cref="ItemTemplate"/>. With a
/// <see cref="HeaderItemTemplate"/>, each item gets a header made from it above the items; tapping one selects its item.
/// </summary>
[ContentProperty(nameof(Items))]
public class RadTabView : ContentView
{
    public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(nameof(SelectedItem), typeof(TabViewItem), typeof(RadTabView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((RadTabView)b).OnSelected((TabViewItem?)o, (TabViewItem?)n));

    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadTabView),
            propertyChanged: (b, o, n) => ((RadTabView)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

    public static readonly BindableProperty ItemTemplateProperty =
        BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RadTabView),
            propertyChanged: (b, _, _) => ((RadTabView)b).Generate());

    /// <summary>
    /// This stub makes tab headers only when a header template is set, and with none it shows no
    /// headers. Telerik's tab view shows a header with each item's HeaderText by default.
    /// </summary>
    public static readonly BindableProperty HeaderItemTemplateProperty =
        BindableProperty.Create(nameof(HeaderItemTemplate), typeof(ControlTemplate), typeof(RadTabView),
            propertyChanged: (b, _, _) => ((RadTabView)b).MakeHeaders());

    readonly VerticalStackLayout _stack = new();
    readonly HorizontalStackLayout _headers = new();

    public RadTabView()
    {
        Content = new VerticalStackLayout { _headers, _stack };
        Items.CollectionChanged += (_, e) =>
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _stack.Clear();
                _headers.Clear();
            }
            foreach (TabViewItem item in e.OldItems ?? Array.Empty<TabViewItem>())
            {
                _stack.Remove(item);
                _headers.Remove(_headers.FirstOrDefault(h => ((View)h).BindingContext == item));
            }
            foreach (TabViewItem item in e.NewItems ?? Array.Empty<TabViewItem>())
            {
                _stack.Add(item);
                if (HeaderItemTemplate is not null)
                    _headers.Insert(Math.Min(Items.IndexOf(item), _headers.Count), Header(item));
            }
            if (SelectedItem is null || !Items.Contains(SelectedItem))
                SelectedItem = Items.FirstOrDefault();
        };
    }

    public ObservableCollection<TabViewItem> Items { get; } = new();

    public TabViewItem? SelectedItem { get => (TabViewItem?)GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    public int SelectedIndex { get => SelectedItem is null ? -1 : Items.IndexOf(SelectedItem); set => SelectedItem = value >= 0 && value < Items.Count ? Items[value] : null; }
    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    public ControlTemplate HeaderItemTemplate { get => (ControlTemplate)GetValue(HeaderItemTemplateProperty); set => SetValue(HeaderItemTemplateProperty, value); }

    public event EventHandler? SelectionChanged;

    void OnSelected(TabViewItem? old, TabViewItem? selected)
    {
        if (old is not null) old.IsSelected = false;
        if (selected is not null) selected.IsSelected = true;
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    void MakeHeaders()
    {
        _headers.Clear();
        if (HeaderItemTemplate is not null)
            foreach (var item in Items)
                _headers.Add(Header(item));
    }

    TabViewHeaderItem Header(TabViewItem item)
    {
        var header = new TabViewHeaderItem { BindingContext = item, ControlTemplate = HeaderItemTemplate };
        header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SelectedItem = item) });
        return header;
    }

    void Generate()
    {
        if (ItemsSource is null || ItemTemplate is null)
            return;
        Items.Clear();
        foreach (var source in ItemsSource)
            Items.Add(Make(source));
    }

    TabViewItem Make(object source)
    {
        var made = ItemTemplate.CreateContent();
        var item = made as TabViewItem ?? new TabViewItem { Content = made as View };
        item.BindingContext = source;
        return item;
    }

    // Items added to or removed from the source add or remove their tabs; other changes remake them all.
    void OnItemsSourceChanged(INotifyCollectionChanged? old, INotifyCollectionChanged? source)
    {
        if (old is not null) old.CollectionChanged -= OnSourceCollectionChanged;
        if (source is not null) source.CollectionChanged += OnSourceCollectionChanged;
        Generate();
    }

    void OnSourceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (ItemTemplate is null)
            return;
        if (e.Action is NotifyCollectionChangedAction.Add or NotifyCollectionChangedAction.Remove)
        {
            foreach (var gone in e.OldItems ?? Array.Empty<object>())
                if (Items.FirstOrDefault(i => ReferenceEquals(i.BindingContext, gone)) is { } item)
                    Items.Remove(item);
            foreach (var added in e.NewItems ?? Array.Empty<object>())
                Items.Add(Make(added));
        }
        else
            Generate();
    }
}

public class RadExpander : ContentView
{
    public static readonly BindableProperty HeaderTextProperty =
        BindableProperty.Create(nameof(HeaderText), typeof(string), typeof(RadExpander));

    /// <summary>
    /// IsExpanded changes nothing in this stub: the ContentView keeps showing its content either
    /// way. Telerik's expander shows its content only while it is expanded.
    /// </summary>
    public static readonly BindableProperty IsExpandedProperty =
        BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(RadExpander), false);

    public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
    public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }
}

public enum PlacementMode
{
    Center,
    Top,
    Bottom,
    Left,
    Right,
}

/// <summary>A popup: open while <see cref="IsOpen"/>; its content is what it shows.</summary>
[ContentProperty(nameof(Content))]
public class RadPopup : BindableObject
{
    public static readonly BindableProperty IsOpenProperty =
        BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(RadPopup), false, BindingMode.TwoWay);

    public static readonly BindableProperty ChildInstanceProperty =
        BindableProperty.Create("ChildInstance", typeof(object), typeof(RadPopup));

    public static readonly BindableProperty PopupProperty =
        BindableProperty.CreateAttached("Popup", typeof(RadPopup), typeof(RadPopup), null);

    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
    public View? Content { get; set; }
    public bool IsModal { get; set; }
    public Color? OutsideBackgroundColor { get; set; }
    public PlacementMode Placement { get; set; }
    public VisualElement? PlacementTarget { get; set; }

    public static void SetPopup(BindableObject target, RadPopup popup) => target.SetValue(PopupProperty, popup);

    public static RadPopup? GetPopup(BindableObject target) => (RadPopup?)target.GetValue(PopupProperty);

    public Task ShowAsync()
    {
        IsOpen = true;
        return Task.CompletedTask;
    }

    public Task HideAsync()
    {
        IsOpen = false;
        return Task.CompletedTask;
    }
}
