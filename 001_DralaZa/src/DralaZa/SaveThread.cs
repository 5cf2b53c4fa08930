using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace DralaZa
{
	/// <summary>
	/// Handles the dedicated file access thread.
	/// </summary>
	internal sealed class SaveThread
	{
		/// <summary>
		/// This is only the initial capacity; the queue grows as needed.
		/// </summary>
		private const int COMMAND_QUEUE_CAPACITY = 10;
		
		/// <summary>
		/// The save thread itself. Statically stored, is kept alive forever (until the process ends).
		/// </summary>
		private static Thread s_save_thread = null;
		
		/// <summary>
		/// The managed thread id of whatever thread called initialize.
		/// </summary>
		private static int s_main_thread_managed_id = -1;
		
		/// <summary>
		/// A queue which stores delegates aka commands which will be performed on the dedicated file access thread.
		/// </summary>
		private static ConcurrentCommandQueue<ISaveThreadRequest> s_command_queue = null;
		
		/// <summary>
		/// Reference-type lock which is used for Monitor.Wait and .Pulse.
		/// </summary>
		private static readonly object s_queue_lock = new object();
	
		/// <summary>
		/// Lock which controls access to the file system as it can only be accessed from one thread at a time.
		/// </summary>
		private static readonly System.Threading.ReaderWriterLockSlim s_rw_lock = new System.Threading.ReaderWriterLockSlim();
		
		/// <summary>
		/// Whether or not the save thread is currently working.
		/// </summary>
		private static bool s_is_working = false;
		
		/// <summary>
		/// Get the re-entrant rwlock.
		/// </summary>
		public static System.Threading.ReaderWriterLockSlim RWLock
		{
			get
			{
				return s_rw_lock;
			}
		}
		
		/// <summary>
		/// Get the managed thread id.
		/// </summary>
		public static int ManagedThreadId
		{
			get
			{
				// Throws if initialize has not run yet.
				return s_save_thread.ManagedThreadId;
			}
		}
		
		/// <summary>
		/// True if the thread is alive, false otherwise.
		/// </summary>
		public static bool IsAlive
		{
			get
			{
				if (s_save_thread == null)
					return false;
					
				return s_save_thread.IsAlive;
			}
		}
		
		/// <summary>
		/// True if the thread is currently in the middle of performing some work, false otherwise.
		/// </summary>
		public static bool IsWorking
		{
			get
			{
				// Reports false once the thread is dead, even if the flag was left set.
				return IsAlive && s_is_working;
			}
			
			private set
			{
				s_is_working = value;
			}
		}
		
		/// <summary>
		/// Create the thread, and initialize the file system operation queue.
		/// </summary>
		/// <param name="main_thread_managed_id">The managed thread id of whatever thread is considered the client of this thread. Used to throw exceptions if the flow is screwed up.</param>
		internal static void initialize(int main_thread_managed_id)
		{
			// Calling initialize again does nothing, and the first main thread id stays in effect.
			if (s_save_thread != null)
			{
				return;
			}
			
			s_main_thread_managed_id = main_thread_managed_id;
			// The thread must be created before the queue, because the queue's owner id comes from
			// ManagedThreadId.
			s_save_thread = new Thread(thread_func);
			s_save_thread.IsBackground = true;
			s_command_queue = new ConcurrentCommandQueue<ISaveThreadRequest>(COMMAND_QUEUE_CAPACITY, ManagedThreadId);
			// The thread starts last, so it never sees a null queue.
			s_save_thread.Start();
		}
		
		/// <summary>
		/// Push a request object, used only for IO with save files, from the main thread to the save thread.
		/// Request object which MUST be set to RequestComplete == true once the request has completed; check for request exceptions accordingly.
		/// Ex: SaveThread.push_command(new MyRequestType());
		/// </summary>
		/// <param name="command">Save File IO request object.</param>
		internal static void push_command(ISaveThreadRequest command)
		{
			if ((s_save_thread == null))
				throw new System.InvalidOperationException("SaveThread.push_command was called when the thread was uninitialized");
			
			// Only the thread that called initialize may push commands.
			if (Thread.CurrentThread.ManagedThreadId != s_main_thread_managed_id)
				throw new System.InvalidOperationException("SaveThread.push_command was called from the wrong thread");
			
			if (command == null)
				throw new System.ArgumentNullException("command");
			
			// The flag is set before the command is queued, so IsWorking is already true while the
			// command waits.
			IsWorking = true;
			
			s_command_queue.enqueue(command);
			
			// The Pulse is done under the lock, which Monitor requires. The flag is set again there,
			// in case the thread cleared it while the command was being queued.
			lock (s_queue_lock)
			{
				IsWorking = true;
				Monitor.Pulse(s_queue_lock);
			}
		}
		
		/// <summary>
		/// Function which is the root of the save thread.
		/// While(true) {}, basically.
		/// </summary>
		private static void thread_func()
		{
			do
			{
				// The while loop checks Count again after each wake, so the thread never dequeues
				// from an empty queue. It checks under the lock, so a Pulse sent just before the
				// wait is not lost.
				lock (s_queue_lock)
				{
					while ((s_command_queue.Count == 0))
					{
						// The flag is cleared only while idle and waiting.
						IsWorking = false;
						Monitor.Wait(s_queue_lock);
					}
				}
				
				ISaveThreadRequest save_request = null;
				
				try
				{	
					save_request = s_command_queue.dequeue();
				}
				catch (Exception e)
				{
					Debug.LogError("SaveThread failed to dequeue a command; this shouldn't be possible and indicates a serious error. Exception: " + e.ToString());
					// A failed dequeue is logged and the loop goes on, so the thread never exits.
					continue;
				}
				
				if (save_request == null)
				{
					Debug.LogError("SaveThread dequeued a null command; this shouldn't be possible and indicates a serious error");
					continue;
				}
				
				// Clears any error from an earlier run, in case a request object is reused.
				save_request.RequestException = null;
				
				try
				{
					save_request.save_thread_func();
				}
				catch (Exception e)
				{
					// Errors are handed back to the requesting side instead of ending the thread.
					save_request.RequestException = e;
				}
				finally
				{
					// Set in finally so pollers always stop waiting, with the error already stored
					// before this flag.
					save_request.RequestComplete = true;
				}
			} while (true);
		}
	}
}
