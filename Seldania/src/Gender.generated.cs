/**********************************************************
 *                        D O N ' T  E D I T              *
 * ------------------------------------------------------ *
 * This file was generated automatically from the JSON    *
 * config by the AutoGenerateSchemas project.             *
 **********************************************************/

namespace Seldania
{
/// <summary>
/// Byte-backed with only two values, 0 and 1, matching the first two members of FilterGender in
/// both number and name.
/// </summary>
public enum Gender : byte
{
	Male = 0,
	Female = 1
}
}
