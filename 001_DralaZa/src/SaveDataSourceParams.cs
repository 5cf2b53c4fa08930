/// <summary>
/// Container for parameters passed to ISaveDataSource.request_data
/// </summary>
/// <typeparam name="T">Type of data to request, e.g. string or DefaultSaveFile</typeparam>
public sealed class SaveDataSourceParams<T>
	where T : class
{
	/// <summary>
	/// Construct a new SaveDataSourceParams instance.
	/// </summary>
	public SaveDataSourceParams() { }
	
	/// <summary>
	/// Read from or write to the bytes asked for. 
	/// If read from, this indicates what data the save system will format to data of type T.
	/// If written to, this indicates what data the save system has requested.
	/// </summary>
	public byte[] Data { get; set; }
	
	/// <summary>
	/// Formatter with which the save system will create data of type T from the bytes returned, or create bytes from the data returned.
	/// If null, the save system will use the "default" formatter for that type.
	/// </summary>
	public ISaveDataFormatter<T> Formatter { get; set; }
}
