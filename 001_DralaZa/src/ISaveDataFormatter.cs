/// <summary>
/// Converts save data of a reference type to bytes and back.
/// </summary>
public interface ISaveDataFormatter<T>
	where T : class
{
	byte[] format(T data);
	T unformat(byte[] raw_bytes);
}
