/*
 * Work run on a save thread; completion and any exception are reported through settable
 * properties.
 */
using System;

public interface ISaveThreadRequest
{
	void save_thread_func();
	Exception RequestException { get; set; }
	bool RequestComplete { get; set; }
}
