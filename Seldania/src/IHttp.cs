/*
 * HTTP verbs that each return a result of type T and take an optional timeout. AccessToken is kept
 * on the instance, while GET also accepts a per-call token and POST accepts a signature.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Seldania
{
	public interface IHttp : IInitializable, INotifyPropertyChanged
	{
		string AccessToken { set; get; }
		string BaseUrl { get; }

		Task<T> GetAsync<T>(string url, TimeSpan? timeout = null, string token = null);
		Task<T> PutAsync<T>(string url, object input, TimeSpan? timeout = null);
		Task<T> PostAsync<T>(string url, object input, TimeSpan? timeout = null, string signature = null);
		Task<T> DeleteAsync<T>(string url, TimeSpan? timeout = null);
	}
}
