/*
 * Loads save data through a coroutine that the caller iterates.
 */
using System.Collections;

public interface ISaveDataSource<T>
	where T : class
{
	IEnumerator request_data(SaveDataSourceParams<T> source_params);
}
