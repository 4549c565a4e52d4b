/*
 * Hosts a WebView `wv` inside a pull-to-refresh view `rfv` in `myGrid`, with back and forward
 * labels `Lbb` and `Lbf` and a circle control that shows or hides the Shell nav bar and those
 * labels. When the page appears, the Android window is marked secure and set to resize for the
 * soft keyboard. After every navigation, the page shows inline error HTML on a timeout or failure.
 * It then syncs the labels with the WebView history and `barsVisible`, stops the refresh spinner,
 * and injects a script that adds a fullscreen toggle button inside the `scorm_object` iframe.
 * `barsVisible` is the state shared by the navigation handler and the circle tap.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using static System.Net.Mime.MediaTypeNames;
using static System.Runtime.InteropServices.JavaScript.JSType;
using Android.Views;
using Window = Microsoft.Maui.Controls.Window;
using Microsoft.Maui.ApplicationModel;

namespace fendaNix;

public partial class MainPage : ContentPage
{
    /// <summary>
    /// Starts false, so the nav bar and arrow labels stay hidden until the first circle tap; a
    /// label is shown only when this is true and its direction is enabled.
    /// </summary>
    bool barsVisible = false;
    /// <summary>
    /// The returned string is an interpolated verbatim string, so every literal JavaScript brace is
    /// doubled; a single brace would be read as a C# interpolation hole. The script runs only if an
    /// element with id `scorm_object` exists and its document's readyState is 'complete'. Reading
    /// that frame document works only when the frame is same-origin. The script then puts a button
    /// at the frame's bottom-right corner, 20px from each edge. Each click switches the iframe
    /// between its saved inline styles and fixed 100% size at zIndex 9998. On resize while
    /// expanded, the iframe is set to the outer window's pixel size, so a 412x915 window gives
    /// '412px' and '915px'.
    /// </summary>
    string GetToggleScript()
    {
        return $@"// انتظر حتى يتم تحميل DOM
        console.log('JS ENTERED');
        //window.addEventListener('load ', function () {{
        //window.onload= function () {{
        console.log('DOM loaded');
        var iframe = document.getElementById('scorm_object');
        /* var meta = document.createElement('meta');
        meta.name = 'viewport';
        meta.content = 'width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no';
        document.head.appendChild(meta); */
        // تأكد من وجود الـ iframe
        if (iframe) {{
            console.log('iframe founded');
            //console.log(' iframe state : ', iframe.readyState  );
            // أضف حدث تحميل للـ iframe
            
                var iframeDoc = iframe.contentDocument || iframe.contentWindow.document;
                console.log('iframe loaded');
                if(iframeDoc.readyState == 'complete')  {{
                // أنشئ عنصر التبديل
                var toggleButton = iframeDoc.createElement('div');
                toggleButton.innerHTML = '⤢';
                // خصائص التنسيق
                toggleButton.style.position = 'fixed';
                toggleButton.style.right = '20px';
                toggleButton.style.bottom = '20px';
                toggleButton.style.width = '40px';
                toggleButton.style.height = '40px';
                toggleButton.style.borderRadius = '3px'; // شكل دائري
                toggleButton.style.backgroundColor = 'rgba(255, 255, 255, 0.0)';
                toggleButton.style.cursor = 'pointer';
                toggleButton.style.zIndex = '9999';
                toggleButton.title = 'Toggle Fullscreen';
                var expanImg = document.createElement('img');
                expanImg.src = 'data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAACgAAAAoCAYAAACM/rhtAAAACXBIWXMAAA7DAAAOwwHHb6hkAAAAbklEQVR42u2YywoAIAjA/P+ftntEBGIs2s5Bo/KRESISOYGUQgjmAUip64JZ4G+5qqRvryJp9D51vZ5eZ31F5r7dWmxngpZrEUDLrTbFFn1UN2zCtROxj/shOJ758KC/jAbHqSBy2oSc0TmxlIsMYZGGwPQBuh8AAAAASUVORK5CYII=';
                toggleButton.appendChild(expanImg);

                // حالة التوسيع
                var isExpanded = false;
                var originalStyles = {{
                    position: iframe.style.position,
                    top: iframe.style.top,
                    left: iframe.style.left,
                    width: iframe.style.width,
                    height: iframe.style.height,
                    zIndex: iframe.style.zIndex

                }};
                if (/Android|webOS|iPhone|iPad|iPod|BlackBerry|IEMobile|Opera Mini/i.test(navigator.userAgent)) {{
                    toggleButton.style.position = 'absolute';
                }}
                // أضف حدث النقر
                toggleButton.addEventListener('click', function (e) {{
                    e.preventDefault(); // منع السلوك الافتراضي
                    if (!isExpanded) {{
                        // وضع ملء الشاشة
                        iframe.style.position = 'fixed';
                        iframe.style.top = '0';
                        iframe.style.left = '0';
                        iframe.style.width = '100%';
                        iframe.style.height = '100%';
                        iframe.style.zIndex = '9998';
                        expanImg.src = 'data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAACcAAAAnCAYAAACMo1E1AAAACXBIWXMAAA7DAAAOwwHHb6hkAAAB70lEQVR42s3YMURHURTH8ScSiZY0JVpaEs0tkUhEWiKRprREIi0RLYmWNLW0pCVaWiLRFpGWlkgkWiLRkojX90eP6+++/ucN77z3mfIX7+e+c8899yVJTQz8SepmGF/4wRJqE6wf70gDW6g8WBcekUaMo/QAesgFhhD+3o4bxIIdwmV19CA98AOj0G8tOEMs2B3a4BLuFdmDvzGLfcSCvaEXLsEGkRppp7rUWWYd1nAbcN2NV7AEU/2pDt2CdUI11iyYWon+13XVpmFZNYVTI3YNdwBrvWlHN/bBUj0jLeATI3CZMNKC1EqO0IpSw63CGkqH/jbcmu8lmoW6xyJ0xrrVWgfyWohenXraGCoZgyYRK/Y9uLeMRuGh/oQVuDfZPNdQzU3B9UiK1ZdCqOG+QMEqXZk+LOMcupSEtTUP1zBqippgd/GAvNagQdFlgu3GAk6g8drSTBW+1FBqirp0qB8VPXpKbxOaDNSTip6L2p0uNabubRkSQ5rd3DbBHKyvVrOYaz/TDtXBbAm3CbdgWoVjWDdCD9yCZTd0i1NUcmhbuF2Cd1AkmG5NLhtBt+3/Xp0+Vd0i/H0NpQdTQef1Nb3mbHV0pGXf0nTgK7DLK51B2Nf0d2xldETpgNctyXX60MQafqaq3YfjCbjevJv4BWzaVwzepmlcAAAAAElFTkSuQmCC';
                    }} else {{
                        // العودة للوضع الأصلي
                        iframe.style.position = originalStyles.position || '';
                        iframe.style.top = originalStyles.top || '';
                        iframe.style.left = originalStyles.left || '';
                        iframe.style.width = originalStyles.width || '';
                        iframe.style.height = originalStyles.height || '';
                        iframe.style.zIndex = originalStyles.zIndex || '';
                        expanImg.src = 'data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAACgAAAAoCAYAAACM/rhtAAAACXBIWXMAAA7DAAAOwwHHb6hkAAAAbklEQVR42u2YywoAIAjA/P+ftntEBGIs2s5Bo/KRESISOYGUQgjmAUip64JZ4G+5qqRvryJp9D51vZ5eZ31F5r7dWmxngpZrEUDLrTbFFn1UN2zCtROxj/shOJ758KC/jAbHqSBy2oSc0TmxlIsMYZGGwPQBuh8AAAAASUVORK5CYII=';
                
                    }}
                    isExpanded = !isExpanded;
                }});
                window.addEventListener('resize', function () {{
                    if (isExpanded) {{
                        iframe.style.width = window.innerWidth + 'px';
                        iframe.style.height = window.innerHeight + 'px';
                    }}
                }});

                // أضف الزر إلى body الـ iframe
                iframeDoc.body.appendChild(toggleButton);
                console.log('button added');
            }};
        }}
        console.log('document loaded');
        //}};";
    }

    public MainPage()
    {
        InitializeComponent();
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // `CurrentActivity` can be null, for example before an activity is attached, so the flag
        // is set only when one exists.
        var activity = Platform.CurrentActivity;
        if (activity != null)
        {
            // FLAG_SECURE keeps the window content out of screenshots and off non-secure displays.
            activity.Window?.SetFlags(Android.Views.WindowManagerFlags.Secure, Android.Views.WindowManagerFlags.Secure);
        }
        // Resize mode shrinks the window when the keyboard opens instead of letting the keyboard
        // cover fields in the page.
        Microsoft.Maui.Controls.Application.Current.On<Microsoft.Maui.Controls.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);
    }
    private void TapGestureRecognizer_f_Tapped(object sender, TappedEventArgs e)
    {
        // The label states are refreshed by WebView_Navigated once this navigation completes.
        wv.GoForward();
    }
    private void TapGestureRecognizer_b_Tapped(object sender, TappedEventArgs e)
    {
        wv.GoBack();
    }

    /// <summary>
    /// Runs after each navigation, including the ones started by Reload, GoBack, GoForward and the
    /// error pages set below.
    /// </summary>
    private async void WebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        Console.WriteLine("navigated " + e.Result);
        // Only Timeout and Failure replace the content; setting `Source` starts a new navigation,
        // so this handler runs again for the error page itself.
        switch (e.Result)
        {
            case WebNavigationResult.Timeout:
                ShowTimeOut();
                break;
            case WebNavigationResult.Failure:
                ShowFailure();
                break;
        }
        // The enabled state always follows the history, but visibility also needs `barsVisible`.
        // With CanGoBack true and `barsVisible` false, the label is enabled but hidden. The
        // non-short-circuit `&` on two bools gives the same result as `&&`.
        Lbb.IsEnabled = wv.CanGoBack;
        if (Lbb.IsEnabled & barsVisible)
        {
            Lbb.IsVisible = true;
        }
        else
        {
            Lbb.IsVisible = false;
        }
        Lbf.IsEnabled = wv.CanGoForward;
        if (Lbf.IsEnabled & barsVisible)
        {
            Lbf.IsVisible = true;
        }
        else
        {
            Lbf.IsVisible = false;
        }
        // Ends the spinner that a pull-to-refresh started; setting false when no refresh is
        // running has no visible effect.
        rfv.IsRefreshing= false;
        try
        {
           // Any exception from evaluating the script is caught and dropped, so it cannot escape
           // this async void handler.
           await wv.EvaluateJavaScriptAsync(GetToggleScript());
        }
        catch (Exception)
        {
        }
    }
    private void ShowFailure()
    {
        var html = @"<html><body><h2 style='color:red;'>❌ HTTP Error: Failure</h2></body></html>";
        // Verbatim inline HTML is loaded directly, so the message shows without any network
        // request.
        wv.Source = new HtmlWebViewSource { Html = html };
    }
    private void ShowTimeOut()
    {
        var html = @"<html><body><h2 style='color:red;'>❌ Error: Time Out </h2></body></html>";
        wv.Source = new HtmlWebViewSource { Html = html };
    }

    /// <summary>
    /// The spinner is cleared in WebView_Navigated when the reload finishes.
    /// </summary>
    private void RefreshView_Refreshing(object sender, EventArgs e)
    {
        wv.Reload();
    }

    private void TapGestureRecognizer_circle_Tapped(object sender, TappedEventArgs e)
    {
        // Flips the state that WebView_Navigated also reads, so later navigations respect the
        // current choice.
        barsVisible = !barsVisible;
        Console.WriteLine(barsVisible);
        Shell.SetNavBarIsVisible(this, barsVisible);
        if (barsVisible)
        {
            // With the bars shown, `rfv` spans one row of `myGrid` instead of two.
            myGrid.SetRowSpan(rfv, 1);
            // Visibility comes from the enabled state set by the last navigation, so a direction
            // with no history stays hidden.
            Lbb.IsVisible = Lbb.IsEnabled;
            Lbf.IsVisible = Lbf.IsEnabled;
        }
        else
        {
            // With the bars hidden, `rfv` spans two rows and both labels are hidden whatever their
            // enabled state.
            myGrid.SetRowSpan(rfv, 2);
            Lbb.IsVisible =Lbf.IsVisible= false;
        }
    }
}
