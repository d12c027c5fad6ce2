// Stand-in for Mono.Android's Android.Webkit (and the Android.Net and Java.Interop types it uses):
// a WebView that loads an address with an HTTP GET off the main thread and tells its client, on
// the main thread, that the page finished or failed, as a device does. No script runs; a page's
// link that calls invokeCSharpAction(data) can be clicked by its text, which hands data to the
// object added as "jsBridge", as the page's script would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly System.Uri _uri;

		Uri(string uri)
		{
			// System.Uri throws UriFormatException for a relative or malformed string, while
			// Android's Uri.Parse takes any non-null string unchecked.
			_uri = new System.Uri(uri);
		}

		public static Uri Parse(string uri)
		{
			return new Uri(uri);
		}

		public string Path
		{
			get { return _uri.AbsolutePath; }
		}

		public override string ToString()
		{
			return _uri.OriginalString;
		}
	}
}

namespace Android.Net.Http
{
	public class SslError : Java.Lang.Object
	{
		public string Url { get; set; }
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}
}

namespace Android.Webkit
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class JavascriptInterfaceAttribute : Attribute
	{
	}

	public enum ClientError
	{
		Unknown = -1,
		HostLookup = -2,
		Connect = -6,
		Timeout = -8
	}

	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
	}

	public interface IWebResourceRequest
	{
		bool IsForMainFrame { get; }
		Android.Net.Uri Url { get; }
	}

	class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
	{
		public bool IsForMainFrame { get; set; }
		public Android.Net.Uri Url { get; set; }
	}

	public class WebResourceResponse : Java.Lang.Object
	{
		/// <summary>
		/// Encoding and data are dropped here; Android's class keeps both.
		/// </summary>
		public WebResourceResponse(string mimeType, string encoding, Stream data)
		{
			MimeType = mimeType;
		}

		public string MimeType { get; }
		public int StatusCode { get; set; }
	}

	public class WebResourceError : Java.Lang.Object
	{
		public ClientError ErrorCode { get; set; }
		public string Description { get; set; }
	}

	public class SslErrorHandler : Java.Lang.Object
	{
		/// <summary>
		/// Does nothing here; on Android it cancels the load that met the certificate error.
		/// </summary>
		public void Cancel()
		{
		}
	}

	public class ConsoleMessage : Java.Lang.Object
	{
	}

	public class JsResult : Java.Lang.Object
	{
	}

	public class WebChromeClient : Java.Lang.Object
	{
		public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage)
		{
			return false;
		}

		public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result)
		{
			return false;
		}
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual void OnPageFinished(WebView view, string url)
		{
		}

		public virtual void OnLoadResource(WebView view, string url)
		{
		}

		public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
		{
		}

		public virtual void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
		{
		}

		public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
		{
		}

		public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
		{
		}

		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
		{
			return null;
		}

		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url)
		{
			return null;
		}

		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
		{
			return false;
		}

		public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			return false;
		}
	}

	public class WebView : Android.Views.View
	{
		static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		WebViewClient _client = new WebViewClient();
		readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();

		public WebView(Context context)
			: base(context)
		{
		}

		public WebSettings Settings { get; } = new WebSettings();

		// The page last loaded, as the server sent it.
		public string Html { get; private set; }

		/// <summary>
		/// Does nothing here, unlike Android, which clears the cache.
		/// </summary>
		public void ClearCache(bool includeDiskFiles)
		{
		}

		public void SetWebViewClient(WebViewClient client)
		{
			_client = client;
		}

		/// <summary>
		/// ClickLink sees an added or removed interface at once; Android shows the change to script
		/// only after the next page load.
		/// </summary>
		public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
		{
			_interfaces[interfaceName] = obj;
		}

		public void RemoveJavascriptInterface(string interfaceName)
		{
			_interfaces.Remove(interfaceName);
		}

		/// <summary>
		/// Unlike Android, ShouldInterceptRequest is never asked, and a page with an HTTP error
		/// status gets OnReceivedHttpError but no OnPageFinished.
		/// </summary>
		public void LoadUrl(string url)
		{
			var main = new Handler(Looper.MainLooper);
			var request = new WebResourceRequest { IsForMainFrame = true, Url = Android.Net.Uri.Parse(url) };
			Task.Run(async () =>
			{
				try
				{
					using (var response = await _http.GetAsync(url))
					{
						var html = await response.Content.ReadAsStringAsync();
						if (response.IsSuccessStatusCode)
						{
							main.Post(() =>
							{
								Html = html;
								_client.OnPageFinished(this, url);
							});
						}
						else
						{
							var answer = new WebResourceResponse(response.Content.Headers.ContentType?.MediaType, null, null) { StatusCode = (int)response.StatusCode };
							main.Post(() => _client.OnReceivedHttpError(this, request, answer));
						}
					}
				}
				catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
				{
					var error = new WebResourceError { ErrorCode = e is TaskCanceledException ? ClientError.Timeout : ClientError.Connect, Description = e.Message };
					main.Post(() => _client.OnReceivedError(this, request, error));
				}
			});
		}

		// The user clicks the link with that text; a link whose onclick calls
		// invokeCSharpAction('data') hands data to the bridge's exported invokeAction.
		public bool ClickLink(string text)
		{
			var link = Regex.Matches(Html ?? "", "<a[^>]*onclick=\"invokeCSharpAction\\('([^']*)'\\)\"[^>]*>([^<]*)</a>")
				.FirstOrDefault(m => m.Groups[2].Value.Trim() == text);
			Java.Lang.Object bridge;
			if (link == null || !_interfaces.TryGetValue("jsBridge", out bridge))
				return false;
			var method = bridge.GetType().GetMethods().First(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == "invokeAction");
			var data = link.Groups[1].Value;
			Task.Run(() => method.Invoke(bridge, new object[] { data }));
			return true;
		}
	}
}
