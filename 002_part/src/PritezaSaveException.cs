/*
 * Exception types for save errors, with a subtype marking that no readable save data was found.
 */
using System;
[Serializable]
public class PritezaSaveException : Exception
{
	public PritezaSaveException(String message, Exception inner)
		: base(message, inner)
	{ }
}

[Serializable]
public class PritezaSaveException_NoSaveData : PritezaSaveException
{
	public PritezaSaveException_NoSaveData(String message, Exception inner)
		: base(message, inner)
	{
	}
}
