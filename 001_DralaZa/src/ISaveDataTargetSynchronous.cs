/// <summary>
/// Blocking destination that writes save bytes or deletes its stored data.
/// </summary>
public interface ISaveDataTargetSynchronous
{
	void save_bytes_blocking(byte[] save_data);
	void delete_target_blocking();
}
