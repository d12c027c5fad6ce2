/*
 * Keeps one token that can be read, replaced or deleted, and hashes input strings.
 */
namespace Seldania
{
	public interface ISecureStore
	{
		string GetToken();
		void SaveToken(string token);
		void DeleteToken();

		string GetHash(string input);
	}
}
