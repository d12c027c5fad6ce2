/**********************************************************
 *                        D O N ' T  E D I T              *
 * ------------------------------------------------------ *
 * This file was generated automatically from the JSON    *
 * config by the AutoGenerateSchemas project.             *
 **********************************************************/

namespace Seldania
{
/// <summary>
/// Byte-backed photo status: Missing is 0 and therefore the default, PendingApproval is 1, and the
/// outcomes Approved and NotApproved are 2 and 3.
/// </summary>
public enum UserPhotoStatus : byte
{
	Missing = 0,
	PendingApproval = 1,
	Approved = 2,
	NotApproved = 3
}
}
