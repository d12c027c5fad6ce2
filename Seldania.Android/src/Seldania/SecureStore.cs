/*
 * Keeps the access token in the app's settings, so it outlives a restart, and hashes with SHA-256.
 */
using System.Security.Cryptography;
using System.Text;
using Plugin.Settings;

[assembly: Xamarin.Forms.Dependency(typeof(Seldania.SecureStore))]
namespace Seldania
{
	public class SecureStore : ISecureStore
	{
		const string TokenKey = "SecureStore.Token";

		public string GetToken()
		{
			return CrossSettings.Current.GetValueOrDefault<string>(TokenKey, null);
		}

		public void SaveToken(string token)
		{
			CrossSettings.Current.AddOrUpdateValue(TokenKey, token);
		}

		public void DeleteToken()
		{
			CrossSettings.Current.Remove(TokenKey);
		}

		/// <summary>
		/// Lower-case hex of the SHA-256 of the UTF-8 bytes of input.
		/// </summary>
		public string GetHash(string input)
		{
			var hash = SHA256.HashData(Encoding.UTF8.GetBytes(input));
			var hex = new StringBuilder(hash.Length * 2);
			foreach (var b in hash)
			{
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}
	}
}
