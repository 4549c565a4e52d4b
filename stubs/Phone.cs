// Stand-in for the Android phone and MAUI's Android layer: it starts a MAUI app as the host would,
// runs its web view (HTTP loads and history, no renderer and no JS engine) and delivers taps and pulls.
// It knows no name from the app's files: it finds views by type and images by the file they show.
using System.Reflection;
using Android.App;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using AndroidSpecific = Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;

/// <summary>
/// Runs a MAUI app the way an Android host would, then drives its only WebView. Start sets the
/// current activity, marks the device as Android, builds the app, and shows the first Shell content
/// page. It then routes the WebView's back, forward, reload and Source changes into a history list
/// kept here. Run queues every action and each load it triggers, so a load asked for during another
/// starts only after it ends. Navigate fetches URL pages over HTTP and reports Navigated with
/// updated CanGoBack and CanGoForward.
/// </summary>
public class Phone
{
    record Entry(WebViewSource Source, string Name);

    readonly HttpClient http = new();
    readonly List<Entry> history = new();
    readonly Queue<Action> pending = new();
    int index = -1;
    bool busy;
    WebNavigationResult result;

    public Activity Activity { get; } = new() { Window = new Android.Views.Window() };
    public Page Page { get; private set; } = null!;
    public WebView WebView { get; private set; } = null!;
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Each load as its URL (or "html") and its result.
    /// </summary>
    public List<string> Loads { get; } = new();
    /// <summary>
    /// The last script the page was sent.
    /// </summary>
    public string? Script { get; private set; }

    public void Start(Func<MauiApp> createMauiApp)
    {
        Platform.CurrentActivity = Activity;
        // The device is an Android one, so EvaluateJavaScriptAsync sends scripts as they are.
        typeof(DeviceInfo).GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { new AndroidDevice() });
        var services = createMauiApp().Services;
        var window = services.GetRequiredService<IApplication>().CreateWindow(null);
        IElementHandler handler = new WindowHandler();
        handler.SetMauiContext(new MauiContext(services));
        window.Handler = handler;
        var shell = (Shell)((Window)window).Page!;
        Page = ((IShellContentController)shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();
        ((IPageController)Page).SendAppearing();
        WebView = Descendants<WebView>().Single();
        IWebViewController controller = WebView;
        controller.GoBackRequested += (s, e) => Run(() => Go(-1, WebNavigationEvent.Back));
        controller.GoForwardRequested += (s, e) => Run(() => Go(1, WebNavigationEvent.Forward));
        controller.ReloadRequested += (s, e) => Run(() => Go(0, WebNavigationEvent.Refresh));
        controller.EvaluateJavaScriptRequested += script =>
        {
            Script = script;
            // Scripts are only recorded, never run, so an awaited EvaluateJavaScriptAsync always
            // gives null, whereas a device's web view runs the script and returns its value.
            return Task.FromResult<string>(null!);
        };
        WebView.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(WebView.Source))
                Run(() => Load(WebView.Source));
        };
        Run(() => Load(WebView.Source));
    }

    /// <summary>
    /// Taps the visible image that shows imageFile.
    /// </summary>
    public void Tap(string imageFile)
    {
        var image = Descendants<Image>().FirstOrDefault(i => i.Source is FileImageSource source && source.File == imageFile && Visible(i))
            ?? throw new InvalidOperationException(imageFile + " is not on screen");
        var sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!;
        foreach (var tap in image.GestureRecognizers.OfType<TapGestureRecognizer>())
            Run(() => sendTapped.Invoke(tap, new object?[] { image, null }));
    }

    public void Pull()
    {
        Run(() => Descendants<RefreshView>().Single().IsRefreshing = true);
    }

    /// <summary>
    /// Follows a link in the web view: url loads as a new page, and the WebView's Source stays.
    /// </summary>
    public void Open(string url)
    {
        Run(() => Load(new UrlWebViewSource { Url = url }));
    }

    public string Screen()
    {
        var entry = history[index];
        var text = entry.Source is HtmlWebViewSource html
            ? System.Text.RegularExpressions.Regex.Replace(html.Html, "<[^>]*>", "").Trim()
            : entry.Name;
        Element container = WebView;
        while (container.Parent is not Grid)
            container = container.Parent;
        int row = Grid.GetRow(container), last = row + Grid.GetRowSpan(container) - 1;
        var refresh = Descendants<RefreshView>().Single();
        var images = Descendants<Image>().Where(Visible).Select(i => ((FileImageSource)i.Source).File);
        var softInput = AndroidSpecific.Application.GetWindowSoftInputModeAdjust(Application.Current!);
        return $"""
            page: {text} ({result})
            web view rows: {row}-{last}{(refresh.IsRefreshing ? ", refreshing" : "")}
            nav bar: {(Shell.GetNavBarIsVisible(Page) ? "shown" : "hidden")}
            images: {string.Join(", ", images)}
            window flags: {Activity.Window!.Flags}
            soft input: {softInput}
            """;
    }

    /// <summary>
    /// Runs an action and every load it causes, one after another: a load asked for while another
    /// runs starts after it, as on a device.
    /// </summary>
    void Run(Action action)
    {
        pending.Enqueue(action);
        if (busy)
            return;
        busy = true;
        try
        {
            while (pending.TryDequeue(out var next))
                next();
        }
        finally
        {
            busy = false;
        }
    }

    void Load(WebViewSource source)
    {
        history.RemoveRange(index + 1, history.Count - index - 1);
        history.Add(new Entry(source, source is UrlWebViewSource url ? url.Url : "html"));
        index = history.Count - 1;
        Navigate(WebNavigationEvent.NewPage);
    }

    void Go(int step, WebNavigationEvent navigationEvent)
    {
        if (index + step >= 0 && index + step < history.Count)
        {
            index += step;
            Navigate(navigationEvent);
        }
    }

    void Navigate(WebNavigationEvent navigationEvent)
    {
        var entry = history[index];
        result = entry.Source is UrlWebViewSource url ? Fetch(url.Url) : WebNavigationResult.Success;
        Loads.Add($"{entry.Name} {result}");
        IWebViewController controller = WebView;
        controller.CanGoBack = index > 0;
        controller.CanGoForward = index < history.Count - 1;
        controller.SendNavigated(new WebNavigatedEventArgs(navigationEvent, entry.Source, entry.Name, result));
    }

    WebNavigationResult Fetch(string url)
    {
        using var timeout = new CancellationTokenSource(Timeout);
        try
        {
            http.GetAsync(url, timeout.Token).GetAwaiter().GetResult().Dispose();
            return WebNavigationResult.Success;
        }
        catch (HttpRequestException)
        {
            return WebNavigationResult.Failure;
        }
        catch (OperationCanceledException)
        {
            return WebNavigationResult.Timeout;
        }
    }

    IEnumerable<T> Descendants<T>()
    {
        return ((IVisualTreeElement)Page).GetVisualTreeDescendants().OfType<T>();
    }

    static bool Visible(VisualElement element)
    {
        for (Element? e = element; e != null; e = e.Parent)
            if (e is VisualElement v && !v.IsVisible)
                return false;
        return true;
    }

    class WindowHandler : ElementHandler<IWindow, object>
    {
        public WindowHandler() : base(ElementMapper)
        {
        }

        protected override object CreatePlatformElement()
        {
            // The window's platform view is a bare object, unlike MAUI on Android, where it is the
            // app's Activity.
            return new object();
        }
    }

    class AndroidDevice : IDeviceInfo
    {
        public string Model => "phone stand-in";
        public string Manufacturer => "";
        public string Name => "";
        public string VersionString => "";
        public Version Version => new();
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }
}
