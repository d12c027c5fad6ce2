/**********************************************************
 *                        D O N ' T  E D I T              *
 * ------------------------------------------------------ *
 * This file was generated automatically from the JSON    *
 * config by the AutoGenerateSchemas project.             *
 **********************************************************/

namespace Seldania
{
/// <summary>
/// Stored in one byte. Male and Female share the values 0 and 1 with Gender, and Both, with value
/// 2, adds a third choice covering either.
/// </summary>
public enum FilterGender : byte
{
	Male = 0,
	Female = 1,
	Both = 2
}
}
