/*
 * Platform values: iOS, Android, and Other for anything else.
 */
namespace Seldania
{
	public enum ClientPlatform
	{
		iOS,
		Android,
		Other
	}
}
