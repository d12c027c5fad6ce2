/*
 * {local:Translate Key} in XAML: the AppResources string of that key in the current culture.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Seldania
{
	[ContentProperty("Text")]
	public class TranslateExtension : IMarkupExtension
	{
		public string Text { get; set; }

		public object ProvideValue(IServiceProvider serviceProvider)
		{
			if (Text == null)
				return null;
			return AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
		}
	}
}
