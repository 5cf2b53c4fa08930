/// <summary>
/// Lazily created single instance of a plain class; instantiate() creates it ahead of first use.
/// </summary>
public class Singleton<T> where T : class, new()
{
	private static T s_instance = null;

	public static T Instance
	{
		get
		{
			instantiate();
			return s_instance;
		}
	}

	public static void instantiate()
	{
		if (s_instance == null)
		{
			s_instance = new T();
		}
	}
}
