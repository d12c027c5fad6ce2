/*
 * Plays a named sound file through the platform, returning a Task.
 */
using System.Threading.Tasks;

namespace Seldania
{
	public interface ISoundProvider
	{
		Task PlaySoundAsync(string filename);
	}
}
