// Stand-in for looking at and touching the screen: prints the element tree and finds, taps and
// sets elements by x:Name, AutomationId or text.
using System.Collections;
using System.Text;
using CommunityToolkit.Mvvm.Messaging;
using NorleRia.Messages;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.DataGrid;

namespace MauiHost;

public static class Screen
{
    /// <summary>Runs one command line; the answer is what the command prints.</summary>
    public static string Execute(HeadlessHost host, string line)
    {
        var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        // A quoted name's #N may follow its closing quote: "NAME"#N is "NAME#N".
        var arg = System.Text.RegularExpressions.Regex.Replace(parts.Length > 1 ? parts[1] : "", "^\"([^\"]*)\"(#\\d+)", "\"$1$2\"");
        switch (parts.FirstOrDefault()?.ToLowerInvariant())
        {
            case "show":
                return Show(host);
            case "go":
                var go = arg.Split(' ', 2);
                WeakReferenceMessenger.Default.Send(new NavigateToPageMessage(go[0], go.Length > 1 ? go[1].Trim('"') : null));
                return $"page: {NorleRia.Views.RootNavPage.ShownPageKey}";
            case "tap":
                return Tap(Beside(Find(host, arg.Trim('"'))));
            case "set":
                var (name, value) = Split(arg);
                return Set(Beside(Find(host, name)), value);
            case "close":
                var window = Windows(host).FirstOrDefault(w => string.Equals(w.Title, arg, StringComparison.OrdinalIgnoreCase))
                    ?? throw new ArgumentException($"no window '{arg}'");
                Application.Current!.CloseWindow(window);
                return $"closed window {window.Title}";
            case "select":
                var (list, indexes) = Split(arg);
                return Select(Beside(Find(host, list)), indexes.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray());
            case "drop":
                var (target, paths) = Split(arg);
                return Drop(Find(host, target), paths.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            default:
                return "commands: show | go KEY [SECTION] | tap NAME | set NAME VALUE | select NAME INDEX... | drop NAME PATH... | close WINDOW | quit";
        }
    }

    static (string, string) Split(string arg)
    {
        // The name is the first word, or a quoted run of words; the rest is the value, quoted or not.
        var (name, rest) = arg.StartsWith('"') && arg.IndexOf('"', 1) is > 0 and var end
            ? (arg[1..end], arg[(end + 1)..].Trim())
            : (arg.Split(' ', 2)[0], arg.Contains(' ') ? arg.Split(' ', 2)[1] : "");
        return (name, rest.Length > 1 && rest.StartsWith('"') && rest.EndsWith('"') ? rest[1..^1] : rest);
    }

    /// <summary>The root page's buttons, then the shown page, then the pages of the other windows.</summary>
    static IEnumerable<Element> Roots(HeadlessHost host) =>
        (host.Window.Page is FlyoutPage root ? [root.Flyout, root.Detail] : new Element[] { host.Window.Page! })
            .Concat(Windows(host).Select(w => w.Page).OfType<Element>());

    /// <summary>The windows the program opened besides the main one.</summary>
    static IEnumerable<Window> Windows(HeadlessHost host) => Application.Current?.Windows.Where(w => w != host.Window) ?? [];

    public static IEnumerable<Element> Walk(Element element)
    {
        yield return element;
        var children = ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().ToList();
        if (element is ContentPage { Content: { } content } && !children.Contains(content))
            children.Insert(0, content);
        foreach (var child in children)
            foreach (var e in Walk(child))
                yield return e;
    }

    public static string? Text(Element e) => e switch
    {
        Button b => b.Text,
        Label l => l.Text ?? string.Concat(l.FormattedText?.Spans.Select(s => s.Text) ?? []),
        Entry en => en.Text,
        Editor ed => ed.Text,
        SearchBar s => s.Text,
        Switch s => s.IsToggled.ToString(),
        CheckBox c => c.IsChecked.ToString(),
        RadioButton r => r.IsChecked.ToString(),
        Picker p => p.Items.ElementAtOrDefault(p.SelectedIndex),
        Page p => p.Title,
        TabViewItem t => t.HeaderText,
        RadTabView t => string.Join(" | ", t.Items.Select(i => i.IsSelected ? $"[{i.HeaderText}]" : i.HeaderText)),
        RadComboBox c => c.IsEditable ? c.Text : c.SelectedItem?.ToString() ?? c.Text,
        _ => e.GetType().GetProperty("Text")?.GetValue(e) as string,
    };

    static string? Name(Element e) => string.IsNullOrEmpty(e.StyleId) ? null : e.StyleId;

    public static Element Find(HeadlessHost host, string name)
    {
        // What an open overlay, popup or drawer shows comes first, then the rest that is shown, as a user can
        // only touch that; hidden elements stay reachable by name, except in the root page's own pane, which
        // gives only what it shows (its closed walkthrough layers are hidden).
        var all = Roots(host).SelectMany(r => r.Parent is FlyoutPage root && root.Flyout == r ? Walk(r).Where(Shown) : Walk(r))
            .OrderBy(e => !Shown(e) ? 2 : InLayer(e) ? 0 : 1).ToList();
        // NAME#N is the N-th match.
        var (key, n) = name.LastIndexOf('#') is > 0 and var hash && int.TryParse(name[(hash + 1)..], out var nth) ? (name[..hash], nth) : (name, 1);
        return Find(all, key).ElementAtOrDefault(n - 1) ?? throw new ArgumentException($"nothing named '{name}' on the screen");
    }

    static IEnumerable<Element> Find(List<Element> all, string name) =>
        new Func<Element, bool>[]
        {
            e => Name(e) == name,
            e => e.AutomationId == name,
            e => string.Equals(Text(e), name, StringComparison.OrdinalIgnoreCase) && e is not Page,
            e => string.Equals(e.GetType().GetProperty("Placeholder")?.GetValue(e) as string, name, StringComparison.OrdinalIgnoreCase),
            e => ValueProperties.Any(p => BoundPath(e, p) == name),
            e => e.GetType().Name == name,
        }.Select(match => all.Where(match).ToList()).FirstOrDefault(matches => matches.Count > 0) ?? [];

    static IEnumerable<Element> Ancestors(Element e)
    {
        for (Element? x = e; x is not null; x = x.Parent)
            yield return x;
    }

    /// <summary>The overlays, popups and drawers open and shown now.</summary>
    public static HashSet<Element> OpenLayers(HeadlessHost host) =>
        Roots(host).SelectMany(Walk).Where(e => e.GetType().GetProperty("IsOpen")?.GetValue(e) is true && Shown(e)).ToHashSet();

    /// <summary>True inside an open overlay, popup or drawer: an element open by IsOpen, or one named or typed as such.</summary>
    static bool InLayer(Element e) => Ancestors(e).Any(x => x.GetType().GetProperty("IsOpen")?.GetValue(x) is true
        || new[] { x.GetType().Name, Name(x) ?? "" }.Any(n => n.Contains("Overlay") || n.Contains("Popup") || n.Contains("Drawer")));

    /// <summary>A Label with no gesture of its own stands for the control beside it in its layout: the one after it, else the one before it.</summary>
    static Element Beside(Element e)
    {
        if (e is not Label { GestureRecognizers.Count: 0 } || e.Parent is not Layout layout)
            return e;
        var i = layout.IndexOf((IView)e);
        var beside = new[] { i + 1, i - 1 }.Where(j => j >= 0 && j < layout.Count).Select(j => (Element)layout[j])
            .FirstOrDefault(x => x is not Label && Shown(x));
        return beside is Layout inner ? Walk(inner).FirstOrDefault(x => x is not Layout and not Label) ?? e : beside ?? e;
    }

    // The properties that hold an element's value, for finding it by the path that value is bound to.
    static readonly string[] ValueProperties = ["Text", "IsToggled", "IsChecked", "SelectedItem", "SelectedIndex", "Value", "ItemsSource"];

    static readonly System.Reflection.MethodInfo GetContext =
        typeof(BindableObject).GetMethod("GetContext", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!;

    /// <summary>The path bound to the element's property, from a Binding or a compiled binding.</summary>
    static string? BoundPath(Element e, string property)
    {
        if (e.GetType().GetField(property + "Property", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static
                | System.Reflection.BindingFlags.FlattenHierarchy)?.GetValue(null) is not BindableProperty bp
            || GetContext.Invoke(e, [bp]) is not { } context
            || context.GetType().GetField("Bindings")?.GetValue(context) is not { } bindings)
            return null;
        return bindings.GetType().GetMethod("GetValue", Type.EmptyTypes)?.Invoke(bindings, null) switch
        {
            Binding b => b.Path,
            BindingBase typed when typed.GetType().GetField("_handlers", System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic)?.GetValue(typed) is Array parts =>
                string.Join(".", parts.Cast<object>().Select(p => p.GetType().GetProperty("PropertyName")?.GetValue(p))),
            _ => null,
        };
    }

    // A context menu shows only once it is opened.
    static bool Shown(Element e) => !Ancestors(e).Any(x => x is VisualElement { IsVisible: false } or FlyoutBase);

    public static string Show(HeadlessHost host)
    {
        var text = new StringBuilder();
        text.AppendLine($"page: {NorleRia.Views.RootNavPage.ShownPageKey}");
        foreach (var root in Roots(host))
            Print(root, 0, text);
        return text.ToString().TrimEnd();
    }

    static void Print(Element e, int depth, StringBuilder text)
    {
        if (e is VisualElement { IsVisible: false })
            return;
        var line = new StringBuilder(new string(' ', depth * 2));
        if (e.Parent is ItemsView list && Items(list)?.IndexOf(e.BindingContext) is >= 0 and var at) line.Append($"[{at}] ");
        line.Append(e.GetType().Name);
        if (Name(e) is { } name) line.Append(" #").Append(name);
        if (!string.IsNullOrEmpty(e.AutomationId) && e.AutomationId != Name(e)) line.Append(" @").Append(e.AutomationId);
        if (Text(e) is { Length: > 0 } value) line.Append(" \"").Append(value.ReplaceLineEndings(" ")).Append('"');
        if (e is VisualElement { IsEnabled: false }) line.Append(" (disabled)");
        text.AppendLine(line.ToString());
        if (e is RadDataGrid grid)
        {
            var columns = grid.Columns.Where(c => c.IsVisible).ToList();
            text.Append(' ', depth * 2 + 2).AppendLine(string.Join(" | ", columns));
            var row = 0;
            foreach (var item in grid.GetDataView().Items)
                text.Append(' ', depth * 2 + 2).AppendLine($"[{row++}] " + (columns.Count == 0 || item is Telerik.Maui.Data.IDataGroup
                    ? item is System.Data.DataRowView r ? string.Join(" | ", r.Row.ItemArray) : item.ToString()
                    : string.Join(" | ", columns.Select(c => c is DataGridTemplateColumn ? CellText(c, item) : RadDataGrid.ValueOf(item, (c as DataGridTypedColumn)?.PropertyName)))));
            return;
        }
        if (e is ItemsView { ItemTemplate: null } or ListView or Picker or RadComboBox && Items(e) is { } items)
        {
            var i = 0;
            foreach (var item in items)
                text.Append(' ', depth * 2 + 2).AppendLine($"[{i++}] {item}");
            return;
        }
        var children = ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().ToList();
        if (e is ContentPage { Content: { } content } && !children.Contains(content))
            children.Insert(0, content);
        foreach (var child in children)
            Print(child, depth + 1, text);
    }

    /// <summary>A template column's cell: the texts of its template, built for the row.</summary>
    static string? CellText(DataGridColumn column, object item)
    {
        if (column.CellContentTemplate?.CreateContent() is not Element cell)
            return null;
        cell.BindingContext = item;
        return string.Join(" ", Walk(cell).Select(Text).Where(t => !string.IsNullOrEmpty(t)));
    }

    static IList? Items(Element e) => e switch
    {
        ItemsView v => v.ItemsSource?.Cast<object>().ToList(),
        ListView l => l.ItemsSource?.Cast<object>().ToList(),
        Picker p => p.Items.ToList(),
        RadComboBox c => c.ItemsSource?.Cast<object>().ToList(),
        RadDataGrid g => g.GetDataView().Items.ToList(),
        RadTabView t => t.Items,
        _ => null,
    };

    static string Tap(Element e)
    {
        switch (e)
        {
            case Button b:
                ((IButtonController)b).SendClicked();
                break;
            case TabViewItem t:
                Ancestors(t).OfType<RadTabView>().First().SelectedItem = t;
                break;
            case MenuItem m:
                ((IMenuItemController)m).Activate();
                break;
            case View v when TapArea(v) is { } area:
                // MAUI raises Tapped (and runs the command) from its platform code only.
                var tap = area.GestureRecognizers.OfType<TapGestureRecognizer>().First();
                typeof(TapGestureRecognizer).GetMethod("SendTapped", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
                    .Invoke(tap, [area, null]);
                break;
            case CheckBox c:
                c.IsChecked = !c.IsChecked;
                break;
            case RadioButton r:
                r.IsChecked = true;
                break;
            default:
                var command = e.GetType().GetProperty("Command")?.GetValue(e) as System.Windows.Input.ICommand;
                if (command is null)
                    return $"cannot tap {e.GetType().Name}";
                command.Execute(e.GetType().GetProperty("CommandParameter")?.GetValue(e));
                break;
        }
        return $"tapped {e.GetType().Name}";
    }

    /// <summary>The view's own tap gesture's view, or for a Label the nearest one above it.</summary>
    static View? TapArea(View v) =>
        (v is Label ? Ancestors(v) : [v]).OfType<View>().FirstOrDefault(x => x.GestureRecognizers.OfType<TapGestureRecognizer>().Any());

    static string Set(Element e, string value)
    {
        switch (e)
        {
            case InputView input: input.Text = value; break;
            case Switch s: s.IsToggled = bool.Parse(value); break;
            case CheckBox c: c.IsChecked = bool.Parse(value); break;
            case RadioButton r: r.IsChecked = bool.Parse(value); break;
            case Label or Button: return $"cannot set {e.GetType().Name}";
            case Picker p:
                // The item shown with that text, else the item at that index.
                var index = p.Items.ToList().FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
                if (index < 0 && !(int.TryParse(value, out index) && index >= 0 && index < p.Items.Count))
                    return $"{p.GetType().Name} has no item {value}";
                p.SelectedIndex = index;
                break;
            default:
                var property = e.GetType().GetProperty("Text") ?? e.GetType().GetProperty("Value");
                if (property is null)
                    return $"cannot set {e.GetType().Name}";
                property.SetValue(e, Convert.ChangeType(value, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
                break;
        }
        return $"set {e.GetType().Name} to {value}";
    }

    /// <summary>
    /// Drops files on the element's drop area (its own drop gesture or the nearest one above it),
    /// the way the OS hands them over: the drag's text, one file URI a line.
    /// </summary>
    static string Drop(Element e, string[] paths)
    {
        var area = e;
        while (area is not null && (area as View)?.GestureRecognizers.OfType<DropGestureRecognizer>().Any() != true)
            area = area.Parent;
        var gesture = (area as View)?.GestureRecognizers.OfType<DropGestureRecognizer>().First()
            ?? throw new ArgumentException($"{e.GetType().Name} is in no drop area");
        var package = new DataPackage { Text = string.Join("\n", paths.Select(p => new Uri(Path.GetFullPath(p)).AbsoluteUri)) };
        gesture.SendDragOver(new DragEventArgs(package));
        // MAUI raises Drop from its platform code only.
        typeof(DropGestureRecognizer).GetMethod("SendDrop", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(gesture, [new DropEventArgs(package.View)]);
        return $"dropped {paths.Length} file(s) on {area!.GetType().Name}";
    }

    static string Select(Element e, int[] indexes)
    {
        var items = indexes.Select(index => Items(e) is { } all && index < all.Count ? all[index]! : throw new ArgumentException($"{e.GetType().Name} has no row {index}")).ToList();
        var item = items[0];
        switch (e)
        {
            case SelectableItemsView { SelectionMode: SelectionMode.Multiple } v:
                v.SelectedItems.Clear();
                items.ForEach(v.SelectedItems.Add);
                break;
            case SelectableItemsView v: v.SelectedItem = item; break;
            case ListView l: l.SelectedItem = item; break;
            case Picker p: p.SelectedIndex = indexes[0]; break;
            case RadComboBox c: c.SelectedItem = item; break;
            case RadDataGrid { SelectionMode: DataGridSelectionMode.Multiple } g:
                g.SelectedItems.Clear();
                items.ForEach(g.SelectedItems.Add);
                break;
            case RadDataGrid g: g.SelectedItem = item; break;
            case RadTabView t: t.SelectedItem = (TabViewItem)item; break;
        }
        return $"selected {string.Join(", ", items)}";
    }
}
