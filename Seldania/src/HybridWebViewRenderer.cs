/*
 * Hosts a HybridWebView in a native Android WebView. It enables JavaScript and DOM storage, blocks
 * the long-press menu, exposes a jsBridge object whose invokeAction calls reach the element's
 * InvokeAction, and loads the element's Source. The nested web client watches page loads and
 * errors, and loads no other page than Source. When the URL involved equals Source, it reports
 * success, failure or timeout through NotifyNavigated. Favicon requests get an empty image
 * response. The bridge holds the renderer only weakly, so the Java-side object does not keep the
 * renderer alive.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Seldania.HybridWebView), typeof(Seldania.HybridWebViewRenderer))]
namespace Seldania
{
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, Android.Webkit.WebView>
    {
        const string JavaScriptFunction = "function invokeCSharpAction(data){jsBridge.invokeAction(data);}";

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);


            // The native view is built once; later element swaps only rebind the bridge and load
            // the new Source.
            if (Control == null)
            {
                Android.Webkit.WebView webView = new Android.Webkit.WebView(Forms.Context);
                webView.Settings.JavaScriptEnabled = true;
                // Clearing the cache, including disk files, means content cached by an earlier
                // session is not reused.
                webView.ClearCache(true);

                webView.Settings.DomStorageEnabled = true;

                webView.LongClick += (object sender, Android.Views.View.LongClickEventArgs args) =>
                {
                    // Disable Context Menu for WebView
                    args.Handled = true;
                };

                // The handled LongClick event and the disabled long-clickability act together, so
                // a long press never starts selection or a menu.
                webView.LongClickable = false;

                webView.SetWebViewClient(new MyWebClient(this));

                SetNativeControl(webView);
            }

            // The old element's bridge is removed before the new one is added under the same name,
            // so scripts never reach an element that has been replaced.
            if (e.OldElement != null)
            {
                Control.RemoveJavascriptInterface("jsBridge");

                e.OldElement.Cleanup();
            }

            if (e.NewElement != null)
            {
                // The interface is registered before LoadUrl because a WebView exposes added
                // interfaces only to pages loaded afterwards.
                Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");
                Control.LoadUrl(Element.Source);
            }
        }

        private void InjectJS(string script)
        {
            if (Control != null)
            {
                // Loading a javascript: URL runs the script inside the page that is already
                // loaded.
                Control.LoadUrl(string.Format("javascript: {0}", script));
            }
        }

        class MyWebClient : Android.Webkit.WebViewClient
        {
            HybridWebViewRenderer _renderer;

            public MyWebClient(HybridWebViewRenderer renderer)
            {
                _renderer = renderer;
            }

            public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
            {
                // Cancel makes the WebView refuse the page with the failing certificate instead of
                // going on with it.
                handler.Cancel();
                Helper.TRACE("OnReceivedSslError", error.Url);

                // Only errors for the exact Source URL are reported; subresources and pages
                // reached later are ignored.
                if (IsSourceUrl(error.Url))
                    _renderer.Element.NotifyNavigated(WebNavigationEvent.NewPage, error.Url, WebNavigationResult.Failure);
            }

            /// <summary>
            /// Compares by exact ordinal string equality, so a trailing slash or a change in case
            /// makes a URL count as foreign. Returns false once the renderer or its element is
            /// gone.
            /// </summary>
            private Boolean IsSourceUrl(string url)
            {
                if (url == null)
                    return false;

                if (_renderer == null || _renderer.Element == null)
                    return false;

                return Object.Equals(url, _renderer.Element.Source);
            }
            public override WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, IWebResourceRequest request)
            {
                // Only subframe requests are checked here. A favicon path gets an empty PNG
                // response, so the WebView never fetches it from the network.
                if (!request.IsForMainFrame)
                {
                    if (request.Url.Path.Equals("/favicon.ico", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            return new WebResourceResponse("image/png", null, null);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }

                    }
                }


                return null;
            }
            public override WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, string url)
            {
                // This older string overload matches "/favicon.ico" anywhere in the lowercased
                // URL, main-frame loads included.
                if (url != null && url.ToLower().Contains("/favicon.ico"))
                {
                    try
                    {
                        return new WebResourceResponse("image/png", null, null);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }

                return null;
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                Helper.TRACE("OnPageFinished", url);


                // Success is reported only for Source; links to other pages are not loaded.
                if (IsSourceUrl(url))
                    _renderer.Element.NotifyNavigated(WebNavigationEvent.NewPage, url, WebNavigationResult.Success);

                base.OnPageFinished(view, url);
            }
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
            {
                var url = request.Url.ToString();

                // A foreign page is not loaded here, so it never reaches the jsBridge.
                return !IsSourceUrl(url) || base.ShouldOverrideUrlLoading(view, request);
            }

            [Obsolete]
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
            {
                return !IsSourceUrl(url) || base.ShouldOverrideUrlLoading(view, url);
            }

            public override void OnLoadResource(Android.Webkit.WebView view, string url)
            {
                base.OnLoadResource(view, url);
            }

            public override void OnReceivedHttpError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
            {
                var url = request.Url.ToString();
                // An HTTP error status on Source counts as a failed navigation.
                Helper.TRACE("OnReceivedHttpError", url);

                if (IsSourceUrl(url))
                    _renderer.Element.NotifyNavigated(WebNavigationEvent.NewPage, url, WebNavigationResult.Failure);

                base.OnReceivedHttpError(view, request, errorResponse);
            }

            [Obsolete("This method was deprecated in API level 23.")]
            public override void OnReceivedError(Android.Webkit.WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
            {
                Helper.TRACE("OnReceivedHttpError", failingUrl);

                if (IsSourceUrl(failingUrl))
                {
                    // A timeout is reported as Timeout; every other client error on Source is
                    // reported as Failure.
                    var webNavigationResult = WebNavigationResult.Failure;

                    if (errorCode == ClientError.Timeout)
                        webNavigationResult = WebNavigationResult.Timeout;

                    _renderer.Element.NotifyNavigated(WebNavigationEvent.NewPage, failingUrl, webNavigationResult);
                }

                base.OnReceivedError(view, errorCode, description, failingUrl);
            }

            public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
            {
                var url = request.Url.ToString();
                Helper.TRACE("OnReceivedHttpError", url);

                if (IsSourceUrl(url))
                {
                    var webNavigationResult = WebNavigationResult.Failure;

                    // This uses the same Timeout-or-Failure mapping as the deprecated overload
                    // above.
                    if (error.ErrorCode == ClientError.Timeout)
                        webNavigationResult = WebNavigationResult.Timeout;

                    _renderer.Element.NotifyNavigated(WebNavigationEvent.NewPage, url, webNavigationResult);
                }
                base.OnReceivedError(view, request, error);
            }
        }

        class MyWebChromeClient : WebChromeClient
        {
            public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
            {
                return base.OnConsoleMessage(consoleMessage);
            }

            public override bool OnJsAlert(Android.Webkit.WebView view, string url, string message, JsResult result)
            {
                return base.OnJsAlert(view, url, message, result);
            }
        }
    }

    /// <summary>
    /// A Java-visible object registered as jsBridge; page scripts call jsBridge.invokeAction(data),
    /// as the JavaScriptFunction text shows.
    /// </summary>
    class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// The weak reference lets the renderer be collected even while the WebView still holds
        /// this bridge.
        /// </summary>
        readonly WeakReference<HybridWebViewRenderer> _hybridWebViewRenderer;

        public JSBridge(HybridWebViewRenderer hybridRenderer)
        {
            _hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridRenderer);
        }

        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {

            HybridWebViewRenderer hybridRenderer;
            // If the renderer has already been collected, the call is dropped without notice.
            if (_hybridWebViewRenderer != null && _hybridWebViewRenderer.TryGetTarget(out hybridRenderer))
            {
                // Android delivers JavascriptInterface calls on a WebView background thread, so
                // InvokeAction runs off the UI thread.
                hybridRenderer.Element.InvokeAction(data);

            }
        }
    }

}
