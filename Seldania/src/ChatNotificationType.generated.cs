/**********************************************************
 *                        D O N ' T  E D I T              *
 * ------------------------------------------------------ *
 * This file was generated automatically from the JSON    *
 * config by the AutoGenerateSchemas project.             *
 **********************************************************/

namespace Seldania
{
/// <summary>
/// Fixed int values from 0 to 5. Reveal comes in three variants (Reveal, RevealMe and RevealUser),
/// alongside Open, Close and Create.
/// </summary>
public enum ChatNotificationType : int
{
	Open = 0,
	Close = 1,
	Reveal = 2,
	RevealMe = 3,
	RevealUser = 4,
	Create = 5
}
}
