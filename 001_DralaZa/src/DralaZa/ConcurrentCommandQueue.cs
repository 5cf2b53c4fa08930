using System;
using System.Collections;
using System.Threading;

namespace DralaZa
{
	/// <summary>
	/// Wrapper around a thread-safe wrapper of a non-thread-safe collection 
	/// with modifications stored until a specific thread synchronizes them, 
	/// which is typically a dedicated thread for file system operations.
	/// </summary>
	/// <typeparam name="T">The type of item that should be enqueued and dequeued, e.g. DelegatePair</typeparam>
	internal sealed class ConcurrentCommandQueue<T>
		where T : class
	{
		/// <summary>
		/// Construct a new ConcurrentCommandQueue with the specified capacity and owner managed thread id; owner should be the IO access thread.
		/// </summary>
		/// <param name="capacity">Initial capacity of internal collection</param>
		/// <param name="owner_managed_thread_id">Thread id which should be considered the synchronization point (i.e. currentThread == owner)</param>
		public ConcurrentCommandQueue(int capacity, int owner_managed_thread_id)
		{
			// Queue.Synchronized makes each single call thread-safe, but a Count check followed by
			// Dequeue is not one atomic step.
			m_command_queue = Queue.Synchronized(new Queue(capacity));
			// Only this thread may dequeue, while any thread may enqueue.
			m_owner_managed_thread_id = owner_managed_thread_id;
		}
		
		/// <summary>
		/// Internal synchronized collection that stores commands.
		/// </summary>
		private Queue m_command_queue;
		
		/// <summary>
		/// Thread id which was passed into the constructor.
		/// </summary>
		private int m_owner_managed_thread_id = -1;
		
		/// <summary>
		/// Current number of items inside this queue.
		/// </summary>
		public int Count
		{
			get
			{
				return m_command_queue.Count;
			}
		}
		
		/// <summary>
		/// Enqueue a new item to the command queue.
		/// </summary>
		/// <param name="item">Item to enqueue.  Can be any time, but at the time of this writing only DelegatePair is ever enqueued.</param>
		/// <exception cref="ArgumentNullException">Thrown when item is null.</exception>
		public void enqueue(T item)
		{
			// Null is refused because dequeue uses null to mean the queue is empty.
			if (item == null)
			{
				throw new System.ArgumentNullException("item");
			}
			
			m_command_queue.Enqueue(item);
		}
		
		/// <summary>
		/// Dequeue the oldest item from the queue.  MUST be called from the owner thread.
		/// </summary>
		/// <returns>The released item if any, otherwise null.</returns>
		/// <exception cref="System.InvalidOperationException">Thrown when called from a thread other than the owner provided in the constructor.</exception>
		public T dequeue()
		{
			// Throws for any caller other than the owner, even when the queue is empty.
			if (Thread.CurrentThread.ManagedThreadId != m_owner_managed_thread_id)
				throw new System.InvalidOperationException("ConcurrentCommandQueue.dequeue was called from a thread other than the owner");
			
			// Returns null on an empty queue instead of throwing, as Queue.Dequeue would.
			return (Count == 0) ? null : m_command_queue.Dequeue() as T;
		}
	}
}
