// Stand-in for the MAUI platform: starts the program with no screen, answers its dialogs from
// standard input (or from queued answers in the tests), gives its elements headless handlers and
// builds its lists' rows and its grids' template cells.
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Telerik.Maui.Controls;
using Telerik.Maui.Data;

namespace MauiHost;

public sealed class HeadlessHost : IPlatformApplication
{
    readonly object _gate = new();
    TaskCompletionSource<string?>? _pending;
    string? _pendingDefault;

    public UiThread Ui { get; } = new();
    public MauiApp App { get; private set; } = null!;
    public IServiceProvider Services => App.Services;
    public IApplication Application { get; private set; } = null!;
    public Window Window { get; private set; } = null!;
    public MauiContext Context { get; private set; } = null!;
    public string DataFolder { get; }
    public TextWriter Out { get; }

    /// <summary>Answers for the next dialogs, in order, before standard input is asked.</summary>
    public Queue<string> Answers { get; } = new();

    /// <summary>Once set, a dialog with no queued answer takes its default.</summary>
    public bool InputEnded { get; set; }

    HeadlessHost(string dataFolder, TextWriter output)
    {
        DataFolder = dataFolder;
        Out = output;
    }

    /// <summary>
    /// Starts the program: dispatcher, Essentials stand-ins, <c>MauiProgram.CreateMauiApp()</c>,
    /// the window, and headless handlers.
    /// </summary>
    public static HeadlessHost Start(string? dataFolder = null, TextWriter? output = null)
    {
        dataFolder ??= Environment.GetEnvironmentVariable("NORLERIA_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorleRia");
        Directory.CreateDirectory(dataFolder);
        var host = new HeadlessHost(dataFolder, output ?? Console.Out);
        DispatcherProvider.SetCurrent(host.Ui);
        Essentials.Install(host);
        host.Ui.Invoke(host.Create).GetAwaiter().GetResult();
        return host;
    }

    void Create()
    {
        App = NorleRia.MauiProgram.CreateMauiApp();
        IPlatformApplication.Current = this;
        Context = new MauiContext(new HostServices(App.Services, AlertSubscription.Create(this)));
        Application = App.Services.GetRequiredService<IApplication>();
        ((Element)Application).Handler = new HeadlessApplicationHandler(this);
        Attach((Element)Application);
        Window = (Window)Application.CreateWindow(new ActivationState(Context));
        Attach(Window);
        // A page or view that joins the window later gets its handler then, as on a platform.
        Window.DescendantAdded += (_, e) => Attach(e.Element);
    }

    /// <summary>Gives the element and everything under it a headless handler.</summary>
    public void Attach(Element element)
    {
        if (element.Handler is null)
        {
            IElementHandler handler = element is IView ? new HeadlessViewHandler() : new HeadlessElementHandler();
            handler.SetMauiContext(Context);
            element.Handler = handler;
            if (element is VisualElement { IsLoaded: true } loaded)
                Reload(loaded);
        }
        if (element is ItemsView { ItemTemplate: not null } list)
            Realize(list, list.ItemsSource?.Cast<object>() ?? [],
                item => [list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate]);
        // A grid's template columns: a cell for each row it shows and each such column, as the grid's child.
        if (element is RadDataGrid grid)
            Realize(grid, grid.GetDataView().Items.Where(item => item is not IDataGroup),
                _ => grid.Columns.Where(c => c.IsVisible && c.CellContentTemplate is not null).Select(c => c.CellContentTemplate!));
        if (element is Window window && window.Page is { } page)
            Attach(page);
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            Attach(child);
        if (element is FlyoutPage flyout)
        {
            Attach(flyout.Flyout);
            Attach(flyout.Detail);
        }
    }

    readonly ConditionalWeakTable<Element, List<Element>> _rows = new();

    /// <summary>
    /// As a platform's list or grid does, builds a row for each item from each of its templates (the list's
    /// item template or the one its selector picks, a grid's template columns), with the item as its binding
    /// context; the rows are built again once the items change.
    /// </summary>
    void Realize(Element list, IEnumerable<object> items, Func<object, IEnumerable<DataTemplate>> templates)
    {
        var cells = items.SelectMany(item => templates(item).Select(template => (item, template))).ToList();
        var rows = _rows.GetOrCreateValue(list);
        if (rows.Select(r => r.BindingContext).SequenceEqual(cells.Select(c => c.item)))
            return;
        foreach (var row in rows)
            list.RemoveLogicalChild(row);
        rows.Clear();
        foreach (var (item, template) in cells)
        {
            var row = (Element)template.CreateContent();
            row.BindingContext = item;
            rows.Add(row);
            list.AddLogicalChild(row);
        }
    }

    static readonly FieldInfo LoadedEvent = typeof(VisualElement).GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Instance)!;
    static readonly FieldInfo UnloadedEvent = typeof(VisualElement).GetField("_unloaded", BindingFlags.NonPublic | BindingFlags.Instance)!;

    /// <summary>
    /// Off a platform, MAUI raises Loaded as soon as an element joins a window, before it has a
    /// handler; a platform raises it once the element is on screen with its handler. So an element
    /// that joined without one is unloaded and loaded again now that it has its handler.
    /// </summary>
    static void Reload(VisualElement element)
    {
        (UnloadedEvent.GetValue(element) as EventHandler)?.Invoke(element, EventArgs.Empty);
        (LoadedEvent.GetValue(element) as EventHandler)?.Invoke(element, EventArgs.Empty);
    }

    /// <summary>The page the root page shows now.</summary>
    public Page? ShownPage => Window.Page is FlyoutPage root ? root.Detail : Window.Page;

    // The async work still running and the overlays and popups open when the last command settled:
    // work that waits on a user there (an overlay left open) is not the next command's.
    int _settledOperations;
    HashSet<Element> _openLayers = [];

    /// <summary>
    /// Waits until the last command has settled: the UI thread has had nothing to do for a short while
    /// and the async work the command started has ended, or waits for an answer: a dialog asks, or an
    /// overlay or popup opened.
    /// </summary>
    public void WaitIdle(int quietMs = 300, int timeoutMs = 60_000)
    {
        var start = Environment.TickCount64;
        var looked = start;
        var asked = false;
        while (Environment.TickCount64 - start < timeoutMs)
        {
            Thread.Sleep(20);
            if (!Ui.IsIdle(quietMs))
                continue;
            if (Ui.Operations <= _settledOperations || (asked = Volatile.Read(ref _pending) is not null))
                break;
            if (Environment.TickCount64 - looked < quietMs)
                continue;
            looked = Environment.TickCount64;
            if (Ui.Invoke(() => Screen.OpenLayers(this)).GetAwaiter().GetResult().Except(_openLayers).Any())
                break;
        }
        // Every window the program opened, as its lists and grids may have changed.
        Ui.Invoke(() => Application.Windows.OfType<Window>().ToList().ForEach(Attach)).GetAwaiter().GetResult();
        // Read on the UI thread, less the async work of this very call.
        var (layers, operations) = Ui.Invoke(() => (Screen.OpenLayers(this), Ui.Operations - 1)).GetAwaiter().GetResult();
        _openLayers = layers;
        // Work that waits for a dialog's answer goes on after it, as the same command's.
        _settledOperations = asked ? Math.Min(_settledOperations, operations) : operations;
    }

    /// <summary>
    /// The start command's run: reads commands from standard input and prints what each does, until
    /// quit, the end of input or the program's own Quit.
    /// </summary>
    public async Task ReadCommandsAsync()
    {
        QuitRequested += () => Environment.Exit(0);
        WaitIdle();
        Console.WriteLine($"NorleRia started. {Screen.Execute(this, "help")}");

        string? line;
        while ((line = Console.ReadLine()) is not null)
        {
            if (TryAnswer(line))
            {
                WaitIdle();
                continue;
            }
            if (line.Trim() is "quit" or "exit")
                break;
            if (line.Trim().Length == 0)
                continue;
            try
            {
                Console.WriteLine(await Ui.Invoke(() => Screen.Execute(this, line)));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[error] {ex.GetBaseException().Message}");
            }
            WaitIdle();
        }

        // Questions still waiting take their defaults.
        InputEnded = true;
        TryAnswer(null);
        WaitIdle();
    }

    /// <summary>Prints a question and gets its answer: queued, typed, or the default.</summary>
    public Task<string?> AskAsync(string question, string? fallback)
    {
        Out.WriteLine(question);
        lock (_gate)
        {
            if (Answers.TryDequeue(out var answer))
                return Task.FromResult(answer.Length == 0 ? fallback : answer);
            if (InputEnded)
                return Task.FromResult(fallback);
            _pending = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pendingDefault = fallback;
            return _pending.Task;
        }
    }

    /// <summary>Answers the waiting question with <paramref name="line"/>; false when none waits.</summary>
    public bool TryAnswer(string? line)
    {
        lock (_gate)
        {
            if (_pending is not { } pending)
                return false;
            _pending = null;
            pending.SetResult(string.IsNullOrEmpty(line) ? _pendingDefault : line);
            return true;
        }
    }

    /// <summary>The application's handler: a window it opens is created and given handlers; one it closes is torn down.</summary>
    sealed class HeadlessApplicationHandler : ElementHandler<IApplication, object>
    {
        static readonly CommandMapper<IApplication, HeadlessApplicationHandler> Commands = new()
        {
            [nameof(IApplication.OpenWindow)] = (h, app, arg) =>
            {
                var window = (Window)app.CreateWindow(new ActivationState(h._host.Context, (arg as OpenWindowRequest)?.State));
                h._host.Attach(window);
                h._host.Out.WriteLine($"[window] opened {window.Title}");
            },
            [nameof(IApplication.CloseWindow)] = (h, app, arg) => (arg as IWindow)?.Destroying(),
            ["Terminate"] = (h, _, _) => h._host.QuitRequested?.Invoke(),
        };

        readonly HeadlessHost _host;

        public HeadlessApplicationHandler(HeadlessHost host) : base(new PropertyMapper<IApplication, HeadlessApplicationHandler>(), Commands)
        {
            _host = host;
            SetMauiContext(host.Context);
        }

        protected override object CreatePlatformElement() => new();
    }

    sealed class HeadlessViewHandler() : ViewHandler<IView, object>(new PropertyMapper<IView, HeadlessViewHandler>())
    {
        protected override object CreatePlatformView() => new();
    }

    /// <summary>Raised when the program asks to end (Application.Quit); the start command then ends.</summary>
    public event Action? QuitRequested;

    sealed class HeadlessElementHandler() : ElementHandler<IElement, object>(new PropertyMapper<IElement, HeadlessElementHandler>())
    {
        protected override object CreatePlatformElement() => new();
    }

    /// <summary>The program's services, plus the alert subscription MAUI looks up for a window.</summary>
    sealed class HostServices(IServiceProvider inner, object alerts) : IServiceProvider, IKeyedServiceProvider
    {
        public object? GetService(Type serviceType) =>
            serviceType.IsInstanceOfType(alerts) && serviceType.IsInterface ? alerts : inner.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} for key {serviceKey}.");
    }

    /// <summary>
    /// MAUI's alert subscription interface is internal, so a DispatchProxy serves it: each
    /// alert, action sheet and prompt is printed and answered through <see cref="AskAsync"/>.
    /// </summary>
    public class AlertSubscription : DispatchProxy
    {
        HeadlessHost _host = null!;

        internal static object Create(HeadlessHost host)
        {
            var type = typeof(Window).Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManagerSubscription", true)!;
            var proxy = (AlertSubscription)DispatchProxy.Create(type, typeof(AlertSubscription));
            proxy._host = host;
            return proxy;
        }

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            switch (args?[1])
            {
                case AlertArguments a:
                    _ = Answer(a.Result, $"[alert] {a.Title}: {a.Message} [{string.Join("/", new[] { a.Accept, a.Cancel }.Where(b => b is not null))}]",
                        a.Cancel ?? a.Accept, answer => a.Accept is not null && string.Equals(answer, a.Accept, StringComparison.OrdinalIgnoreCase));
                    break;
                case ActionSheetArguments s:
                    var buttons = s.Buttons.Where(b => b is not null).Append(s.Destruction).Append(s.Cancel).Where(b => b is not null);
                    _ = Answer(s.Result, $"[choose] {s.Title} [{string.Join("/", buttons)}]", s.Cancel, answer => answer);
                    break;
                case PromptArguments p:
                    _ = Answer(p.Result, $"[prompt] {p.Title}: {p.Message} (default: {p.InitialValue})", p.InitialValue, answer => answer);
                    break;
            }
            return null;
        }

        async Task Answer<T>(TaskCompletionSource<T> result, string question, string? fallback, Func<string?, T> read) =>
            result.TrySetResult(read(await _host.AskAsync(question, fallback)));
    }
}
