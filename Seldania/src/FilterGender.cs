/*
 * Gender choices for a filter, adding a Both member that Gender lacks.
 */
namespace Seldania
{
	public enum FilterGender
	{
		Male,
		Female,
		Both
	}
}
