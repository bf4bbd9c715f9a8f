using System.Collections.Generic;

namespace Torverex.Devices.Rdm.Logic.Dispatcher
{
	/// <summary>
	/// The list is its own enumerator, so every caller of GetEnumerator shares one cursor; a walk
	/// started by one caller moves it for all.
	/// </summary>
	internal sealed class RdmDispatcherTaskList : IEnumerator<IRdmDispatcherTask>, ICollection<IRdmDispatcherTask>
	{
		public RdmDispatcherTaskList(int capacity = 256)
		{
			_tasks = new List<IRdmDispatcherTask>(capacity);
			// The field initializer has already created _tasksLock, so Reset can lock here. This
			// puts the cursor at -1 before the first MoveNext.
			Reset();
		}

		/// <summary>
		/// Gets whether this collection is empty.
		/// <para><b>Note:</b> This property is thread-safe</para>
		/// </summary>
		public bool IsEmpty => Count == 0;

		/// <summary>
		/// Gets the number of elements contained in this collection.
		/// <para><b>Note:</b> This property is thread-safe</para>
		/// </summary>
		public int Count
		{
			get
			{
				lock(_tasksLock)
				{
					return _tasks.Count;
				}
			}
		}

		/// <summary>
		/// Gets a copy of the contained tasks.
		/// <para><b>Note:</b> This property is thread-safe</para>
		/// </summary>
		public IReadOnlyList<IRdmDispatcherTask> QueuedTasks
		{
			get
			{
				lock(_tasksLock)
				{
					// This is a snapshot, so later adds and removes do not show in it.
					return new List<IRdmDispatcherTask>(_tasks);
				}
			}
		}


		public bool IsReadOnly => false;

		/// <summary>
		/// Gets an enumerator that iterates through this collection. If this class is itself the enumerator,
		/// then this same instance is returned.
		/// </summary>
		public IEnumerator<IRdmDispatcherTask> GetEnumerator()
		{
			return this;
		}

		/// <summary>
		/// Adds a task to the end of this collection.
		/// <para><b>Note:</b> This method is thread-safe</para>
		/// </summary>
		/// <param name="task">The task.</param>
		public void Add(IRdmDispatcherTask task)
		{
			lock(_tasksLock)
			{
				_tasks.Add(task);
			}
		}

		/// <summary>
		/// Removes all tasks from this collection.
		/// <para><b>Note:</b> This method is thread-safe</para>
		/// </summary>
		public void Clear()
		{
			// The lock is required so that the current enumeration cannot be invalidated
			lock(_tasksLock)
			{
				Reset();
				_tasks.Clear();
			}
		}

		/// <summary>
		/// Determines whether this collection contains an instance of <paramref name="item"/>.
		/// <para><b>Note:</b> This method is thread-safe</para>
		/// </summary>
		/// <param name="item">The item to search for.</param>
		/// <returns><c>true</c> if this collection contains <paramref name="item"/>, otherwise <c>false</c>.</returns>
		public bool Contains(IRdmDispatcherTask item)
		{
			lock(_tasksLock)
			{
				return _tasks.Contains(item);
			}
		}

		/// <summary>
		/// Copies the contents of this collection to the specified array.
		/// <para><b>Note:</b> This method is thread-safe</para>
		/// </summary>
		/// <param name="array">The destination array.</param>
		/// <param name="arrayIndex">The zero-based index in <paramref name="array"/> at which to begin copying.</param>
		/// <exception cref="ArgumentNullException"><paramref name="array"/> is <c>null</c>.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="arrayIndex"/> is negative.</exception>
		/// <exception cref="ArgumentException">The destination array is not large enough to contain the current contents.</exception>
		public void CopyTo(IRdmDispatcherTask[] array, int arrayIndex)
		{
			lock(_tasksLock)
			{
				_tasks.CopyTo(array, arrayIndex);
			}
		}

		/// <summary>
		/// Removes the first occurrence of <paramref name="item"/> from this queue.
		/// <para><b>Note:</b> This method is thread-safe</para>
		/// </summary>
		/// <param name="item">The value to remove.</param>
		public bool Remove(IRdmDispatcherTask item)
		{
			lock (_tasksLock)
			{
				var index = _tasks.IndexOf(item);
				if (index < 0)
				{
					// Element is not found
					return false;
				}
				// Removing at or before the cursor shifts the later items down one slot, so the
				// cursor steps back with them. With the cursor at 2, removing index 1 leaves the
				// cursor at 1, still on the same task. Removing the current task makes the next
				// MoveNext return the task that followed it.
				if (index <= _currentPosition)
				{
					_currentPosition--;
					if (_currentPosition < 0)
					{
						_currentPosition = -1;
					}
				}
				_tasks.RemoveAt(index);
				return true;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Disposing resets the cursor and keeps the tasks. A foreach over this object disposes it when the loop ends,
		/// so the next walk starts again at the first task.
		/// </summary>
		public void Dispose()
		{
			Reset();
		}



		/// <summary>
		/// Returns the current element. This may throw <see cref="ArgumentOutOfRangeException"/>
		/// if <see cref="MoveNext"/> has not yet been called or if the current element has been removed.
		/// <para><b>Note:</b> This property is thread-safe</para>
		/// </summary>
		public IRdmDispatcherTask Current
		{
			get
			{
				lock(_tasksLock)
				{
					return _tasks[_currentPosition];
				}
			}
		}

		object System.Collections.IEnumerator.Current => Current;

		/// <summary>
		/// Moves to the next element in this collection.
		/// <para><b>Note:</b> This method is thread-safe</para>
		/// </summary>
		/// <returns>A value indicating whether there are any subsequent elements.</returns>
		public bool MoveNext()
		{
			lock(_tasksLock)
			{
				var nextPosition = _currentPosition + 1;
				if (nextPosition < _tasks.Count)
				{
					_currentPosition = nextPosition;
					return true;
				}
			}
			// On false the cursor stays on the last task, so tasks added later are reached by the
			// next MoveNext without a Reset.
			return false;
		}

		/// <summary>
		/// Resets the state of enumeration. This causes <see cref="MoveNext"/> to
		/// start again at the first element.
		/// <para><b>Note:</b> This method is thread-safe</para>
		/// </summary>
		public void Reset()
		{
			lock(_tasksLock)
			{
				_currentPosition = -1;
			}
		}

		public void AddRange(IEnumerable<IRdmDispatcherTask> tasks)
		{
			lock (_tasksLock)
			{
				_tasks.AddRange(tasks);
			}
		}

		/// <summary>
		/// Each Remove takes the lock on its own, so other threads may act between removals.
		/// </summary>
		public void RemoveRange(IEnumerable<IRdmDispatcherTask> tasks)
		{
			foreach (var task in tasks)
			{
				Remove(task);
			}
		}

		private readonly object _tasksLock = new object();
		private readonly List<IRdmDispatcherTask> _tasks;
		private int _currentPosition;
	}
}
