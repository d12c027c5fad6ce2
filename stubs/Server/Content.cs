// Stand-in for the app's backend REST server: the daily quotes and the articles, which an
// administrator adds (AddQuote, AddArticle). Each is shown from its day on; the day's one is the
// newest shown, in the asked language when there is one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Seldania.Server
{
	public sealed class QuoteRecord
	{
		public int Id;
		public string Language;
		public string Text;
		public string Author;
		public DateTime Day;
	}

	public sealed class ArticleRecord
	{
		public int Id;
		public string Language;
		public string Title;
		public string Subtitle;
		public string Body;
		public DateTime Day;
	}

	public sealed partial class Store
	{
		readonly List<QuoteRecord> _quotes = new List<QuoteRecord>();
		readonly List<ArticleRecord> _articles = new List<ArticleRecord>();

		public QuoteRecord AddQuote(string language, string text, string author, DateTime day)
		{
			lock (Lock)
			{
				var quote = new QuoteRecord { Id = _quotes.Count + 1, Language = language, Text = text, Author = author, Day = day.Date };
				_quotes.Add(quote);
				return quote;
			}
		}

		public ArticleRecord AddArticle(string language, string title, string subtitle, string body, DateTime day)
		{
			lock (Lock)
			{
				var article = new ArticleRecord { Id = _articles.Count + 1, Language = language, Title = title, Subtitle = subtitle, Body = body, Day = day.Date };
				_articles.Add(article);
				return article;
			}
		}

		/// <summary>
		/// The newest item shown by today, preferring the language of the culture.
		/// </summary>
		T Current<T>(IEnumerable<T> items, Func<T, DateTime> day, Func<T, string> language, string culture)
		{
			var shown = items.Where(x => day(x) <= _now.Date).OrderByDescending(day).ToList();
			return shown.FirstOrDefault(x => culture != null && language(x) != null && culture.StartsWith(language(x), StringComparison.OrdinalIgnoreCase))
				?? shown.FirstOrDefault();
		}

		/// <summary>
		/// The quote with that id, or the day's quote; 404 when there is none.
		/// </summary>
		public JsonDailyQuote GetQuote(int? id, string culture)
		{
			var quote = id == null ? Current(_quotes, x => x.Day, x => x.Language, culture) : _quotes.FirstOrDefault(x => x.Id == id);
			if (quote == null)
			{
				throw new ApiError(404, ErrorCode.GenericError, "Unknown quote");
			}
			return new JsonDailyQuote { Id = quote.Id, Language = quote.Language, Text = quote.Text, Author = quote.Author, ExpiryDate = quote.Day.AddDays(1) };
		}

		/// <summary>
		/// The home screen's day's quote and current article, either of them null when there is
		/// none; both hold until the day ends.
		/// </summary>
		public JsonHome GetHome(string culture)
		{
			var quote = Current(_quotes, x => x.Day, x => x.Language, culture);
			var article = Current(_articles, x => x.Day, x => x.Language, culture);
			var expiry = _now.Date.AddDays(1);
			return new JsonHome
			{
				Quote = quote == null ? null : new JsonDailyQuote { Id = quote.Id, Language = quote.Language, Text = quote.Text, Author = quote.Author, ExpiryDate = expiry },
				Article = article == null ? null : new JsonArticle { Id = article.Id, Title = article.Title, Subtitle = article.Subtitle, ExpiryDate = expiry }
			};
		}

		/// <summary>
		/// The article page that the app's web view shows: the article with that id, or the
		/// current one; 404 when there is none.
		/// </summary>
		public string ArticlePage(int? id, string culture)
		{
			var article = id == null ? Current(_articles, x => x.Day, x => x.Language, culture) : _articles.FirstOrDefault(x => x.Id == id);
			if (article == null)
			{
				throw new ApiError(404, ErrorCode.GenericError, "Unknown article");
			}
			return "<html><head><title>" + WebUtility.HtmlEncode(article.Title) + "</title></head><body><h1>" + WebUtility.HtmlEncode(article.Title)
				+ "</h1><h2>" + WebUtility.HtmlEncode(article.Subtitle) + "</h2><p>" + WebUtility.HtmlEncode(article.Body) + "</p></body></html>";
		}

		/// <summary>
		/// The page that tells the user how the search goes: queued or not, and the filters, with a
		/// link that asks the app for its settings.
		/// </summary>
		public string SearchStatusPage(string userId)
		{
			var user = ById(userId);
			var status = user.Status == UserStatus.MatchRequested ? "Looking for a chat partner" : user.Status == UserStatus.Matching ? "In a chat" : "Not looking for a chat partner";
			var distance = user.FilterDistanceKm > 0 ? " within " + user.FilterDistanceKm + " km" : "";
			return "<html><body><p>" + status + "</p><p>Interested in " + user.FilterGender + ", " + user.FilterAgeMin + " to " + user.FilterAgeMax + distance
				+ "</p><a href=\"#\" onclick=\"invokeCSharpAction('settings')\">Change your search filters</a></body></html>";
		}
	}
}
