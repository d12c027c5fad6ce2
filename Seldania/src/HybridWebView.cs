/*
 * A web view of a page address whose scripts can call back into the app: the renderer hands each
 * invokeCSharpAction(data) call to InvokeAction, which runs the registered action, and reports the
 * loading of Source through Navigated.
 */
using System;
using Xamarin.Forms;

namespace Seldania
{
    public class HybridWebView : View
    {
        Action<string> _action;

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(HybridWebView), null);

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public event EventHandler<WebNavigatedEventArgs> Navigated;

        public void RegisterAction(Action<string> callback)
        {
            _action = callback;
        }

        public void Cleanup()
        {
            _action = null;
        }

        public void InvokeAction(string data)
        {
            _action?.Invoke(data);
        }

        /// <summary>
        /// Raised on the main thread, whichever thread the web view reports from.
        /// </summary>
        public void NotifyNavigated(WebNavigationEvent navigationEvent, string url, WebNavigationResult result)
        {
            Device.BeginInvokeOnMainThread(() =>
                Navigated?.Invoke(this, new WebNavigatedEventArgs(navigationEvent, new UrlWebViewSource { Url = url }, url, result)));
        }
    }
}
