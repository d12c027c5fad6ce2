/*
 * A log entry with a short text and optional longer details.
 */
namespace Seldania
{
	public class JsonLog
	{
		public string Text { get; set; }
		public string Details { get; set; }
	}
}
