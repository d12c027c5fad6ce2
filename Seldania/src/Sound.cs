/*
 * Plays the like, incoming and outgoing message sounds through a platform sound provider, but only
 * while sounds are enabled in the configuration.
 */
namespace Seldania
{
    using System.Threading.Tasks;

    using Xamarin.Forms;

    public class Sound : Initializable, ISound
    {
        ISoundProvider _sound;

        public Sound()
        {
            // The platform provider is resolved once, when the instance is constructed.
            this._sound = DependencyService.Get<ISoundProvider>();
        }

        public Task PlayLikeAsync()
        {
            // EnableSounds is read on each call, so a changed setting applies to the next sound;
            // when disabled, an already completed task is returned and nothing plays.
            return _serviceLocator.Configuration.EnableSounds
                ? this._sound.PlaySoundAsync("like.mp3")
                : Task.FromResult(0);
        }

        public Task PlayMessageIncomingAsync()
        {
            return _serviceLocator.Configuration.EnableSounds
                ? this._sound.PlaySoundAsync("incoming.mp3")
                : Task.FromResult(0);
        }

        public Task PlayMessageOutcomingAsync()
        {
            return _serviceLocator.Configuration.EnableSounds
                ? this._sound.PlaySoundAsync("outcoming.mp3")
                : Task.FromResult(0);
        }
    }
}
