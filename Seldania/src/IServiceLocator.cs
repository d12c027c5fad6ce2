/*
 * Single access point for the app's services, whose own Init receives the IHttp instance. Most of
 * the returned services are IInitializable and take this locator in their Init.
 */
namespace Seldania
{
	public interface IServiceLocator
	{
		void Init(IHttp http);

		IConfiguration Configuration { get; }
		ILocalize Localize { get; }
		IHttp Http { get; }
		ISecureStore SecureStore { get; }
		IState State { get; }
		IApi Api { get; }
		IAdInterstitial AdInterstitial { get; }
		IImageProcessor ImageProcessor { get; }
		ISound Sound { get; }
		IStorage Storage { get; }
		ILogger Logger { get; }
		IOneSignal OneSignal { get; }
		IPlatform Platform { get; }
	}
}
