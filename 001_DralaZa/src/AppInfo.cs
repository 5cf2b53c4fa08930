/// <summary>
/// Version and revision of this build.
/// </summary>
public class AppInfo
{
	public static AppInfo Instance { get; private set; } = new AppInfo();

	public float Version { get; private set; } = 1.0f;
	public int Revision { get; private set; } = 0;
}
