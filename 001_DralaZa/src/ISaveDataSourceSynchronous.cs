/// <summary>
/// Blocking load: gives raw bytes and may replace the caller's formatter by reference.
/// </summary>
public interface ISaveDataSourceSynchronous<T>
	where T : class
{
	void request_data_blocking(out byte[] data, ref ISaveDataFormatter<T> formatter);
}
