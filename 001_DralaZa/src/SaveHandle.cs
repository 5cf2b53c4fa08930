/// <summary>
/// File/bytes-independent object which is held to indicate the origin of a given save operation.
/// </summary>
public sealed class SaveHandle
{
	/// <summary>
	/// Construct a new SaveHandle instance.
	/// </summary>
	public SaveHandle() { }
}
