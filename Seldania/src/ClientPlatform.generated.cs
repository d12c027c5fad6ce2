/**********************************************************
 *                        D O N ' T  E D I T              *
 * ------------------------------------------------------ *
 * This file was generated automatically from the JSON    *
 * config by the AutoGenerateSchemas project.             *
 **********************************************************/

namespace Seldania
{
/// <summary>
/// Int-backed: iOS is 0 and Android is 1, and Other, with value 2, covers every platform that is
/// neither of those.
/// </summary>
public enum ClientPlatform : int
{
	iOS = 0,
	Android = 1,
	Other = 2
}
}
