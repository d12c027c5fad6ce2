/**********************************************************
 *                        D O N ' T  E D I T              *
 * ------------------------------------------------------ *
 * This file was generated automatically from the JSON    *
 * config by the AutoGenerateSchemas project.             *
 **********************************************************/

namespace Seldania
{
/// <summary>
/// Success is 0, so a default-initialized ErrorCode reads as Success. Codes 1 to 7 name distinct
/// failures, with GenericError at 5.
/// </summary>
public enum ErrorCode : int
{
	Success = 0,
	InvalidEmail = 1,
	InvalidPassword = 2,
	UnverifiedAccount = 3,
	DisabledAccount = 4,
	GenericError = 5,
	SenderIsBlocked = 6,
	UnreadMessageLimitReached = 7
}
}
