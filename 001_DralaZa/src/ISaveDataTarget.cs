/*
 * Coroutine-based destination that writes save bytes or deletes its stored data.
 */
using System.Collections;

public interface ISaveDataTarget
{
	IEnumerator save_bytes(byte[] save_data);
	IEnumerator delete_target();
}
