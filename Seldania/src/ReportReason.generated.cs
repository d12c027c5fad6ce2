/**********************************************************
 *                        D O N ' T  E D I T              *
 * ------------------------------------------------------ *
 * This file was generated automatically from the JSON    *
 * config by the AutoGenerateSchemas project.             *
 **********************************************************/

namespace Seldania
{
/// <summary>
/// Int-backed reasons numbered 0 to 2. This is the value IApi.ReportUser takes alongside the user
/// id.
/// </summary>
public enum ReportReason : int
{
	OffensiveLanguage = 0,
	Spammer = 1,
	BadPhoto = 2
}
}
