/// <summary>
/// Hooks a save file receives after loading and around each save.
/// </summary>
public interface ISaveFile
{
	void post_load();
	void pre_save();
	void post_save();
}
