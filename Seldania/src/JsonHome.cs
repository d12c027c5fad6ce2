/*
 * Home screen payload, holding one quote and one article, either possibly null.
 */
namespace Seldania
{
	public class JsonHome
	{
		public JsonDailyQuote Quote { get; set; }
		public JsonArticle Article { get; set; }
	}
}
