/**********************************************************
 *                        D O N ' T  E D I T              *
 * ------------------------------------------------------ *
 * This file was generated automatically from the JSON    *
 * config by the AutoGenerateSchemas project.             *
 **********************************************************/

namespace Seldania
{
/// <summary>
/// Each member has a fixed int value from 0 to 7. Outcoming and Incoming are the two message
/// directions, followed by Start and the three like kinds; End (the chat's end, shown and not
/// stored) and Dummy (a message that is never stored) are the client's own.
/// </summary>
public enum ChatMessageType : int
{
	Outcoming = 0,
	Incoming = 1,
	Start = 2,
	Like = 3,
	Liked = 4,
	DoubleLike = 5,
	End = 6,
	Dummy = 7
}
}
