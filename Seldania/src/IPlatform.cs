/// <summary>
/// Platform hooks for the build number, console output and ending the app.
/// </summary>
public interface IPlatform
{
	string GetBuildNumber();
	void WriteConsole(string text);
	void KillApp();
}
