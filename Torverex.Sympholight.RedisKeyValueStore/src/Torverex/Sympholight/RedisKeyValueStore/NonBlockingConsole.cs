using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Diagnostics;

namespace Torverex.Sympholight.RedisKeyValueStore
{
	/// <summary>
	///		This class provides a non-blocking debug/trace console facility.  Messages are queued
	///		in a non-blocking manner and a dedicated background thread is started.
	///		To enable the detailed message overload, use the 'NBCACTIVE' compiler directive:
	///			1.  Right click on the current REDIS project file in Solution Explorer and choose menu item
	///				'Unload Project'.
	///			2.  Modify the project file to include the text 'NBCACTIVE' in the 'DefineConstants' 
	///				xml element.				
	///		Make sure you have <PropertyGroup> defined for the build type that you're currently using (i.e.
	///		Debug or Release).
	///		Right-Click on the project file name in Solution Explorer and choose menu item 'Reload Project'.
	///		When 'NBCACTIVE' isn't used, calls to the detailed overload aren't included in the build.
	/// </summary>
	/// <remarks>
	///		The blocking collection is unbounded, so adding items does not block.
	///		If the application exits, items remaining in the collection are lost.
	/// </remarks>
	public static class NonBlockingConsole
	{
		/// <summary>
		/// The collection has no bound, so Add never waits for free space.
		/// </summary>
		private static readonly BlockingCollection<string> blockingCollection = new BlockingCollection<string>();
		private static readonly Thread thread;
		private static bool keepRunning = true;

		static NonBlockingConsole()
		{
			thread = new Thread(new ThreadStart (delegate() {
				while (keepRunning) {
					var currentPlatform = System.Environment.OSVersion.Platform;
				}
			}));
			// A background thread does not keep the process alive, so queued messages are dropped
			// when the application exits.
			thread.IsBackground = true;
			thread.Start();
		}

		public static void Shutdown()
		{
			// This only clears the loop flag. Messages already queued stay in the collection, and
			// later calls can still add more.
			keepRunning = false;
		}

        /// <summary>
        /// Queues a message for the console.
        /// </summary>
        /// <param name="message">the value to write</param>
		[Conditional("DEBUG")]
		public static void WriteLine(string message)
		{
			// The compiler drops calls to this overload unless DEBUG is defined when the calling
			// code is built.
			blockingCollection.Add(message);
		}


        /// <summary>
        /// Queues a message with its context for the console.
        /// </summary>
        /// <param name="message">the message to log</param>
        /// <param name="className">the name of the class that the message is being logged from</param>
        /// <param name="threadName">the name of the thread associated with the message being logged</param>
        /// <param name="methodName">the name of the method from which the message is being logged</param>
        /// <param name="transactionNumber">A unique number that tracks the flow of an instance of execution</param>
		[Conditional("NBCACTIVE")]
		public static void WriteLine(string message, string className, string threadName, string methodName, long transactionNumber = -1)
		{
            // A transactionNumber of -1 means no suffix is added. For example, message "x", class
            // "C", thread "T", method "M" and number 7 give "[C.M(thread T)]: x (7)".
            var logMessage = $"[{className}.{methodName}(thread {threadName})]: {message}" + (transactionNumber != -1 ? $" ({transactionNumber})" : string.Empty);
            blockingCollection.Add(logMessage);
		}
	}
}
