/*
 * What an opened push notification asks the app to do: the action and the id it is about (a chat
 * id for OpenChat).
 */
namespace Seldania
{
	public class PushActionRequest
	{
		public PushActionRequest(PushAction action, object id)
		{
			Action = action;
			Id = id;
		}

		public PushAction Action { get; private set; }

		public object Id { get; private set; }
	}
}
