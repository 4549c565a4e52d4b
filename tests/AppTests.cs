using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

// Application.Current and Platform.CurrentActivity are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AppTests
{
    /// <summary>
    /// Each call makes a new Phone and starts the app again, so no test sees taps or loads left
    /// over from another test.
    /// </summary>
    static Phone Started()
    {
        var phone = new Phone();
        phone.Start(fendaNix.MauiProgram.CreateMauiApp);
        return phone;
    }

    [Fact]
    public void StartShowsTheLmsInShellWithSecureWindow()
    {
        var phone = Started();

        var shell = Assert.IsType<fendaNix.AppShell>(Application.Current!.Windows[0].Page);
        Assert.Equal(FlyoutBehavior.Disabled, shell.FlyoutBehavior);
        // Flattens the shell's items, then their sections, into contents, and requires exactly one
        // content, whose route is MainPage.
        Assert.Equal("MainPage", Assert.Single(shell.Items.SelectMany(i => i.Items).SelectMany(s => s.Items)).Route);
        Assert.IsType<fendaNix.MainPage>(phone.Page);
        // The space after the address means the first load's entry must end the address there,
        // rather than merely begin with it.
        Assert.StartsWith("https://lms.example/moodle/ ", phone.Loads[0]);
        var screen = phone.Screen();
        Assert.Contains("web view rows: 0-1\n", screen);
        Assert.Contains("nav bar: hidden\n", screen);
        Assert.Contains("images: circle.png\n", screen);
        Assert.Contains("window flags: Secure\n", screen);
        Assert.EndsWith("soft input: Resize", screen);
    }

    [Fact]
    public void AppearingWithoutActivitySetsNoFlag()
    {
        var phone = Started();
        // Flags 0 under the Secure mask clears only the Secure bit, so a Secure flag seen
        // afterwards could only come from the page appearing again.
        phone.Activity.Window!.SetFlags(0, Android.Views.WindowManagerFlags.Secure);
        Platform.CurrentActivity = null;

        ((IPageController)phone.Page).SendDisappearing();
        ((IPageController)phone.Page).SendAppearing();

        Assert.EndsWith("window flags: 0\nsoft input: Resize", phone.Screen());
    }

    [Fact]
    public void FailedAndTimedOutLoadsShowTheirErrorPages()
    {
        var phone = Started();
        // The silent listener accepts connections but never answers, so its load can end only by
        // the one-second timeout. The closed listener only reserves a port and then releases it,
        // so connecting there is refused.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        closed.Stop();
        phone.Timeout = TimeSpan.FromSeconds(1);

        phone.Open($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/");
        Assert.StartsWith("page: ❌ Error: Time Out (Success)", phone.Screen());
        phone.Open($"http://127.0.0.1:{((IPEndPoint)closed.LocalEndpoint).Port}/");
        Assert.StartsWith("page: ❌ HTTP Error: Failure (Success)", phone.Screen());
        silent.Stop();
    }

    [Fact]
    public void CircleTogglesTheBarAndTheArrowsHistoryAllows()
    {
        var phone = Started();
        Assert.Contains("images: circle.png\n", phone.Screen());

        phone.Tap("circle.png");
        Assert.Contains("web view rows: 0-0\nnav bar: shown\nimages: db.png, circle.png\n", phone.Screen());

        phone.Tap("circle.png");
        Assert.Contains("web view rows: 0-1\nnav bar: hidden\nimages: circle.png\n", phone.Screen());
    }

    [Fact]
    public void ArrowsGoBackAndForward()
    {
        using var server = new Server(path => "<p>lesson</p>");
        var phone = Started();
        phone.Open(server.Url);
        // Shows the bar with the arrows. db.png then steps back to the first load, which shows the
        // HTTP error page, and df.png steps forward to the server page again.
        phone.Tap("circle.png");

        phone.Tap("db.png");
        Assert.StartsWith("page: ❌ HTTP Error: Failure", phone.Screen());
        phone.Tap("df.png");
        Assert.StartsWith($"page: {server.Url} (Success)", phone.Screen());
    }

    [Fact]
    public void PullReloadsThePageAndEndsTheSpinner()
    {
        using var server = new Server(path => "<p>lesson</p>");
        var phone = Started();
        phone.Open(server.Url);

        phone.Pull();

        // One request comes from Open and one from the reload that Pull starts.
        Assert.Equal(2, server.Requests);
        Assert.Contains($"page: {server.Url} (Success)\nweb view rows: 0-1\n", phone.Screen());
    }

    [Fact]
    public void FullscreenScriptTogglesTheScormFrame()
    {
        var script = Started().Script!;
        // The harness runs the script, then looks for a Toggle Fullscreen button inside the
        // scorm_object frame. It clicks the button and logs the frame's styles, fires a resize and
        // checks that the frame matches the window in pixels, then clicks again and logs the
        // styles once more. The outer load event waits for the frame to load, so contentDocument
        // is ready by then.
        var harness = $$"""
            <script>
            function run() {
            {{script}}
            }
            function styles(f) {
                var s = f.style;
                return [s.position, s.top, s.left, s.width, s.height, s.zIndex].join(',');
            }
            window.onload = function () {
                var log = [];
                try {
                    run();
                    var frame = document.getElementById('scorm_object');
                    var button = frame && frame.contentDocument.querySelector('[title="Toggle Fullscreen"]');
                    log.push(button ? 'button' : 'no button');
                    if (button) {
                        button.click();
                        log.push(styles(frame));
                        window.dispatchEvent(new Event('resize'));
                        log.push(frame.style.width == innerWidth + 'px' && frame.style.height == innerHeight + 'px');
                        button.click();
                        log.push(styles(frame));
                    }
                } catch (e) {
                    log.push('error ' + e);
                }
                var out = document.createElement('pre');
                out.id = 'log';
                out.textContent = log.join(' | ');
                document.body.appendChild(out);
            };
            </script>
            """;
        // The lesson page has no button of its own, so a logged 'button' means the script added
        // one to the frame. Every other path has no frame, which gives 'no button'.
        using var server = new Server(path => path switch
        {
            "/lesson" => "<p>lesson</p>",
            "/scorm" => "<iframe id='scorm_object' src='/lesson' style='width: 300px; height: 200px'></iframe>" + harness,
            _ => "<p>no lesson</p>" + harness,
        });

        // The first click pins the frame over the whole window at z-index 9998. The resize makes
        // its size the window's size in pixels. The second click clears position, offsets and
        // z-index and brings back 300px by 200px.
        Assert.Equal("button | fixed,0px,0px,100%,100%,9998 | true | ,,,300px,200px,", Chromium(server.Url + "scorm"));
        Assert.Equal("no button", Chromium(server.Url + "plain"));
    }

    /// <summary>
    /// Loads url in headless Chromium and returns the text of the page's log element. Chromium is
    /// ended once it has printed the page, or after a minute.
    /// </summary>
    static string Chromium(string url)
    {
        // A new empty profile keeps each run free of state left by earlier runs.
        var profile = Directory.CreateTempSubdirectory().FullName;
        var start = new ProcessStartInfo("chromium", ["--headless", "--no-sandbox", "--disable-gpu", "--disable-background-networking", "--disable-component-update", "--disable-sync", "--no-first-run", "--user-data-dir=" + profile, "--dump-dom", url])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var chromium = Process.Start(start)!;
        var dom = new StringBuilder();
        // Output lines arrive on another thread and are joined with no line breaks, so the log
        // still matches below even if it spans several lines.
        chromium.OutputDataReceived += (s, e) => { lock (dom) dom.Append(e.Data); };
        // Stderr is read and discarded only so that its pipe cannot fill up and stall Chromium.
        chromium.ErrorDataReceived += (s, e) => { };
        chromium.BeginOutputReadLine();
        chromium.BeginErrorReadLine();
        var deadline = DateTime.Now.AddMinutes(1);
        var page = "";
        // Checks every 100 ms until the dumped DOM is complete, or gives up at the deadline.
        while (!page.Contains("</html>") && DateTime.Now < deadline)
        {
            Thread.Sleep(100);
            lock (dom)
                page = dom.ToString();
        }
        // Kill(true) also ends Chromium's child processes.
        chromium.Kill(true);
        // If there is no log element, the group value is empty, so an empty string comes back. The
        // log text is entity-encoded in the dumped DOM, so it is decoded here.
        return WebUtility.HtmlDecode(Regex.Match(page, "<pre id=\"log\">(.*?)</pre>").Groups[1].Value);
    }

    /// <summary>
    /// An HTTP server on 127.0.0.1 that answers each path with the page given for it and counts the requests.
    /// </summary>
    sealed class Server : IDisposable
    {
        readonly HttpListener listener = new();
        /// <summary>
        /// This is a field rather than a property, so Interlocked can take it by ref. It is
        /// incremented on a pool thread and read by the test thread.
        /// </summary>
        public int Requests;
        public string Url { get; }

        public Server(Func<string, string> page)
        {
            // Port 0 makes the system choose a free port, which is released again so the
            // HttpListener can bind it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/";
            free.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    // After Dispose closes the listener, this call throws, and the loop ends with
                    // the task.
                    var context = await listener.GetContextAsync();
                    Interlocked.Increment(ref Requests);
                    var body = Encoding.UTF8.GetBytes("<html><body>" + page(context.Request.Url!.AbsolutePath) + "</body></html>");
                    try
                    {
                        context.Response.ContentType = "text/html; charset=utf-8";
                        context.Response.OutputStream.Write(body);
                        // Close sends the response and ends it. A write to a peer that has already
                        // gone away throws, and the catch below absorbs that.
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                        // Chromium may be ended in the middle of a request.
                    }
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
