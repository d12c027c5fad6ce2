/**********************************************************
 *                        D O N ' T  E D I T              *
 * ------------------------------------------------------ *
 * This file was generated automatically from the JSON    *
 * config by the AutoGenerateSchemas project.             *
 **********************************************************/

namespace Seldania
{
/// <summary>
/// Int-backed, with Idle at 0 and therefore the default. MatchRequested and Matching follow at 1
/// and 2, and Disabled and Deleted close the range.
/// </summary>
public enum UserStatus : int
{
	Idle = 0,
	MatchRequested = 1,
	Matching = 2,
	Disabled = 3,
	Deleted = 4
}
}
