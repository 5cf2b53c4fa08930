/*
 * A save step that is started once, then polled for completion and any exception.
 */
using System;

public interface IAsyncSaveOperation
{
	void start_operation();
	bool RequestComplete { get; }
	Exception RequestException { get; }
}
