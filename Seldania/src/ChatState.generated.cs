/**********************************************************
 *                        D O N ' T  E D I T              *
 * ------------------------------------------------------ *
 * This file was generated automatically from the JSON    *
 * config by the AutoGenerateSchemas project.             *
 **********************************************************/

namespace Seldania
{
/// <summary>
/// Fixed int values from 0 to 6. Two members cover photo problems, MissingPhoto and
/// NotApprovedPhoto, and Chat sits at 4 between them and ExpiredApp.
/// </summary>
public enum ChatState : int
{
	Off = 0,
	Wait = 1,
	MissingPhoto = 2,
	NotApprovedPhoto = 3,
	Chat = 4,
	ExpiredApp = 5,
	Disableduser = 6
}
}
