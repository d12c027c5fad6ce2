/*
 * Two-value gender used on user records, distinct from the filter enum.
 */
namespace Seldania
{
	public enum Gender
	{
		Male,
		Female
	}
}
