/*
 * The IHttp of the app: JSON calls to the server with HttpClient and Newtonsoft.Json. The base
 * address is the setting SELDANIA_BASE_URL, else Configuration.BaseUrl. Every call carries the
 * access token; the register and verify calls also carry their signature. A non-success answer
 * becomes an ApiException with its status, and a server that cannot be reached a WebException,
 * which Api takes as offline.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Seldania
{
	public class Http : Initializable, IHttp
	{
		static readonly HttpClient _client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
		static readonly TimeSpan DEFAULT_TIMEOUT = TimeSpan.FromSeconds(100);
		static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings
		{
			NullValueHandling = NullValueHandling.Ignore
		};

		public string AccessToken { get; set; }

		public string BaseUrl
		{
			get { return (Environment.GetEnvironmentVariable("SELDANIA_BASE_URL") ?? _serviceLocator.Configuration.BaseUrl).TrimEnd('/'); }
		}

		public Task<T> GetAsync<T>(string url, TimeSpan? timeout = null, string token = null)
		{
			return SendAsync<T>(HttpMethod.Get, url, null, timeout, token ?? AccessToken, null);
		}

		public Task<T> PutAsync<T>(string url, object input, TimeSpan? timeout = null)
		{
			return SendAsync<T>(HttpMethod.Put, url, input, timeout, AccessToken, null);
		}

		public Task<T> PostAsync<T>(string url, object input, TimeSpan? timeout = null, string signature = null)
		{
			return SendAsync<T>(HttpMethod.Post, url, input, timeout, AccessToken, signature);
		}

		public Task<T> DeleteAsync<T>(string url, TimeSpan? timeout = null)
		{
			return SendAsync<T>(HttpMethod.Delete, url, null, timeout, AccessToken, null);
		}

		async Task<T> SendAsync<T>(HttpMethod method, string url, object input, TimeSpan? timeout, string token, string signature)
		{
			var request = new HttpRequestMessage(method, BaseUrl + url);
			if (token != null)
				request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
			if (signature != null)
				request.Headers.Add("X-Signature", signature);
			if (input != null)
				request.Content = new StringContent(JsonConvert.SerializeObject(input, _jsonSettings), Encoding.UTF8, "application/json");

			HttpResponseMessage response;
			string body;
			using (var cancel = new CancellationTokenSource(timeout ?? DEFAULT_TIMEOUT))
			{
				try
				{
					response = await _client.SendAsync(request, cancel.Token);
					body = await response.Content.ReadAsStringAsync();
				}
				catch (HttpRequestException e)
				{
					throw new WebException(e.Message, e, WebExceptionStatus.ConnectFailure, null);
				}
				catch (OperationCanceledException e)
				{
					throw new WebException(e.Message, e, WebExceptionStatus.Timeout, null);
				}
			}

			if (!response.IsSuccessStatusCode)
			{
				ApiReponseError error = null;
				try
				{
					error = JsonConvert.DeserializeObject<ApiReponseError>(body, _jsonSettings);
				}
				catch (JsonException)
				{
				}
				throw new ApiException(response.StatusCode, error);
			}
			return String.IsNullOrWhiteSpace(body) ? default(T) : JsonConvert.DeserializeObject<T>(body, _jsonSettings);
		}
	}
}
