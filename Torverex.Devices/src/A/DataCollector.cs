using A;
using Torverex.Base.Utils;
using Torverex.Devices.Arrangement;
using Torverex.Devices.DataCollection;
using Torverex.Devices.Description;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

// ReSharper disable once CheckNamespace
namespace A
{
   /// <summary>
   /// Collects and stores selected data and performs delivery to a data target.
   /// </summary>
   /// <remarks>
   /// This class will queue collected data before trying to transfer them to a data target.
   /// Data that could not be transferred, or that is still queued when this instance is disposed,
   /// is written to a local file and loaded again later.
   /// Collected data is transmitted to the data target on a separate thread.
   /// Random delays are introduced to spread the transfers of multiple devices.
   /// </remarks>
   internal sealed class DataCollector : IDataCollector, IDisposable
   {
      #region data members

      /// <summary>
      /// The lock object used for synchronization.
      /// </summary>
      private readonly object syncRoot = new object();

      /// <summary>
      /// The queue holding the data items to transfer to the data target.
      /// </summary>
      private readonly Queue<CollectedData> pendingData = new Queue<CollectedData>();

      /// <summary>
      /// The energy calculation class.
      /// </summary>
      private readonly EnergyCalculator energyCalculator;

      /// <summary>
      /// The random number generator used for timing delays. The intention is that multiple devices
      /// will generate temporal separation.
      /// </summary>
      private readonly Random random = new Random((int)DateTime.Now.Ticks);

      /// <summary>
      /// The active transfer thread, if there is one.
      /// </summary>
      private Thread transferThread;

      /// <summary>
      /// Tells the transfer thread it needs to stop.
      /// </summary>
      private volatile bool stopRequested;

      /// <summary>
      /// A string holding the path of the storage directory.
      /// </summary>
      private string storageDirectory;

      /// <summary>
      /// The path of the primary storage file.
      /// </summary>
      private string primaryStorageFile;

      /// <summary>
      /// The path of the secondary storage file.
      /// </summary>
      private string secondaryStorageFile;

      /// <summary>
      /// A value, in the range 0..6 indicating the "retry interval" in 10s of seconds.
      /// </summary>
      private int retryInterval;

      /// <summary>
      /// Tells the <see cref="Dispose"/> method was already invoked.
      /// </summary>
      private bool disposed;

      /// <summary>
      /// The data target to send data to.
      /// </summary>
      private DataTarget dataTarget;

      /// <summary>
      /// An internal field implementing <see cref="DataSetsCollected"/>.
      /// </summary>
      private long dataSetsCollected;

      /// <summary>
      /// An internal field implementing <see cref="DateTimeProvider"/>.
      /// </summary>
      private IDateTimeProvider dateTimeProvider;

      /// <summary>
      /// An internal field that keeps track of <see cref="DataSetsTransferred"/>.
      /// </summary>
      private long dataSetsTransferred;

      /// <summary>
      /// An internal field implementing <see cref="DataKeepingThreshold"/>.
      /// </summary>
      private TimeSpan dataKeepingThreshold = TimeSpan.FromDays(7);

      #endregion
      /// <summary>
      /// Initializes a new instance of the <see cref="DataCollector"/> class.
      /// </summary>
      public DataCollector()
      {
         // The calculator starts its timer at once with a zero due time, so it may call back into
         // PushSensorData before the rest of this constructor has run; with no target set yet,
         // that call discards the data.
         energyCalculator = new EnergyCalculator(this);

         // Use the temporary directory for storage
         SetStorageDirectory(null);

         // Initial retry interval of 20 seconds
         retryInterval = 2;

         // Load data file
         LoadStoredData(isPrimaryStorage: true);

         // Start the data collection thread
         stopRequested = false;
         // The thread starts only after the storage paths, retry interval and reloaded queue are
         // in place, because the loop reads all three on its first pass.
         transferThread = new Thread(TransferLoop);
         transferThread.Start();
      }

      /// <inheritdoc />
      public void Dispose()
      {
         // Dispose is idempotent: a second call finds the disposed flag set and does nothing.
         ReleaseResources();
      }

      /// <summary>
      /// Disposes in implementation-dependent ways all resources occupied by this instance.
      /// </summary>
      private void ReleaseResources()
      {
         // The calculator is disposed first so that the energy figure it pushes for the remaining
         // samples still lands in the queue before that queue is saved.
         if (!disposed)
         {
            // Stop the energy calculation timer
            energyCalculator.Dispose();

            // Stop the data collection thread and save un-transferred data if there is a thread.
            if (transferThread != null)
            {
               // Join blocks until the loop sees the flag, which can take up to about 200 ms of
               // sleeping plus a whole transfer in progress.
               stopRequested = true;
               transferThread.Join();
               // The flag is reset after the join so the field is back in its initial state.
               stopRequested = false;
               transferThread = null;

               // Save data not yet transferred
               SavePendingData();
            }

            // The flag is set only after the pending data has been saved; if SaveData throws,
            // disposed stays false and a later call will try again.
            disposed = true;
         }
      }

      /// <summary>
      /// Accesses the data target for collected data.
      /// </summary>
      /// <remarks>A value of <c>null</c> may be passed to disable data collection.</remarks>
      public DataTarget Target
      {
         get
         {
            return dataTarget;
         }
         set
         {
            dataTarget = value;
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the check and the call cannot cause a null invocation.
            var target = TargetChanged;
            if (target != null)
            {
               target(this, EventArgs.Empty);
            }
         }
      }

      /// <summary>
      /// Gets or sets details about how long data will be kept, if they cannot be sent to a data target.
      /// </summary>
      public TimeSpan DataKeepingThreshold
      {
         get
         {
            return dataKeepingThreshold;
         }
         set
         {
            // The threshold is only stored; nothing in this class applies it when data is saved or
            // loaded.
            dataKeepingThreshold = value;
         }
      }

      /// <summary>
      /// Gets or sets an object implementing <see cref="IDateTimeProvider"/> that will be used
      /// to resample time-based data.
      /// </summary>
      public IDateTimeProvider DateTimeProvider
      {
         get
         {
            return dateTimeProvider;
         }
         set
         {
            dateTimeProvider = value;
         }
      }

      /// <summary>
      /// Gets the total number of data sets accepted by this instance. 
      /// </summary>
      public long DataSetsCollected
      {
         get
         {
            return dataSetsCollected;
         }
      }

      /// <summary>
      /// Gets the total number of data sets sent to the data target by this instance. 
      /// </summary>
      public long DataSetsTransferred
      {
         get
         {
            return dataSetsTransferred;
         }
         private set
         {
            dataSetsTransferred = value;
         }
      }

      /// <summary>
      /// Raised when the <see cref="Target"/> changed.
      /// </summary>
      public event EventHandler TargetChanged;

      /// <summary>
      /// Sets the storage directory and configures the primary and secondary file paths.
      /// </summary>
      /// <remarks>
      /// If the parameter is a <c>null</c> or empty string, the global temporary directory is used.
      /// A missing directory is created.
      /// </remarks>
      public void SetStorageDirectory(string path)
      {
         if (string.IsNullOrEmpty(path))
         {
            // GetTempPath can differ per user and per machine, so data stored there is reloaded
            // only when the process runs under the same environment.
            path = System.IO.Path.GetTempPath();
         }

         if (!System.IO.Directory.Exists(path))
         {
            System.IO.Directory.CreateDirectory(path);
         }

         // The file names are fixed, so two collectors that share one directory will append to and
         // reload each other's files.
         storageDirectory = path;
         primaryStorageFile = System.IO.Path.Combine(storageDirectory, "cbPConfig0.dtCfg");
         // The leading dot hides the secondary file on Unix-like systems; the primary name has no
         // dot.
         secondaryStorageFile = System.IO.Path.Combine(storageDirectory, ".cbPConfig1.dtCfg");
      }

      /// <inheritdoc />
      public void PushConfiguration(IReadOnlyCollection<Layout> layouts)
      {
         // Do not collect data if there is no target
         if (Target == null || layouts == null)
         {
            // A null layout list is ignored rather than counted, just like data arriving while no
            // target is set.
            return;
         }

         lock (syncRoot)
         {
            // Count the data item
            dataSetsCollected++;

            // Create configuration event
            var item = new CollectedConfigurationData(layouts);

            // Store collected data item
            pendingData.Enqueue(item);
         }
      }

      /// <inheritdoc />
      public void PushSensorData(Guid sourceDevice, TorverexSensorType sensorType, int sensorIndex, DateTime timestamp, double value)
      {
         // Do not collect data if there is no target
         if (Target == null)
         {
            // Discard the supplied data
            return;
         }

         // Integrate power history to get energy
         if (sensorType == TorverexSensorType.Power)
         {
            // The sample reaches the energy history even though the raw power reading is queued
            // below as well, so the target receives both power and the energy derived from it.
            energyCalculator.AddPowerSample(sourceDevice, timestamp, value);
         }

         // Save the data item, whatever the data format is
         lock (syncRoot)
         {
            // Count the data item
            dataSetsCollected++;

            // Create sensor data event
            var item = new CollectedSensorData(sourceDevice, sensorType, sensorIndex, timestamp, value);

            // Store collected data item
            pendingData.Enqueue(item);
         }
      }

      /// <inheritdoc />
      public void PushTrackingTagDetection(Guid detectorDevice, string tagType, string tagAddress, DateTime timestamp, double distanceIndicator)
      {
         // Do not collect data if there is no target
         if (Target == null)
         {
            // Discard the supplied data
            return;
         }

         // Save the data item, whatever the data format is
         lock (syncRoot)
         {
            // Count the data item
            dataSetsCollected++;

            // Create TT device data event
            var item = new CollectedTagData(detectorDevice, tagType, tagAddress, timestamp, distanceIndicator);

            // Store collected data item
            pendingData.Enqueue(item);
         }
      }

      /// <summary>
      /// Periodically tries to transfer held data to the preset target.
      /// </summary>
      /// <remarks>
      /// After a delay depending on the retry interval (with some randomness introduced), this method
      /// submits up to 256 queued data items to the selected
      /// <see cref="T:Torverex.Devices.DataCollection.DataTarget"/>. How the data is saved in the target
      /// is target-dependent.
      /// If the transfer fails, the data is saved to the storage file and the retry interval is increased.
      /// </remarks>
      private void TransferLoop()
      {
         // Maximum number of data items per transfer
         int bufferSize = 256;

         // This is the container holding data for each transfer session
         List<CollectedData> transferData = new List<CollectedData>(bufferSize);
         // The loop runs until stopRequested is set; the only exit is the break below.
         while (true)
         {
            // Wait for the retry interval
            int loops = (retryInterval * 10 * 1000) + 950 + random.Next(0, 50);
            // The wait is sliced into 200 ms steps so that a stop request is seen within about 200
            // ms instead of after the whole interval. For example, retryInterval 2 gives 20000 +
            // 950 + 0..49 ms, which is 104 slices and a remainder of 150..199 ms.
            while (!stopRequested && loops >= 200)
            {
               Thread.Sleep(200);
               loops -= 200;
            }

            // Is request to exit?
            if (stopRequested)
            {
               break;
            }

            // Wait the fraction of a second
            if (loops > 0)
            {
               // The remainder below 200 ms is slept in one piece and is never interrupted by a
               // stop request.
               Thread.Sleep(loops);
            }

            // Transfer data if there is any
            int available = Math.Min(bufferSize, pendingData.Count);
            // The count is read outside the lock, but that is harmless: only this thread dequeues
            // while the loop runs, and producers can only make the queue longer, so at least this
            // many items are there.
            if (available > 0)
            {
               // Copy data into transfer container
               transferData.Clear();
               lock (syncRoot)
               {
                  for (int i = 0; i < available; i++)
                  {
                     CollectedData nextData = pendingData.Dequeue();
                     transferData.Add(nextData);
                  }
               }

               // Transfer data...
               if (transferData.Count > 0)
               {
                  // Target is read once, so a change on another thread cannot swap the target
                  // between the null check and the push.
                  var connection = Target;
                  if (connection != null && connection.PushData(transferData))
                  {
                     // Adjust timeout
                     DataSetsTransferred += transferData.Count;
                     // Stored data is reloaded only after a failure streak has ended, which means
                     // a successful push while retryInterval was still 0 never reloads anything.
                     if (retryInterval > 0)
                     {
                        // Reload data saved while the transfer failed
                        LoadStoredData(false);
                     }

                     // After a success, the next wait is just under one second (0 * 10000 + 950 +
                     // 0..49 ms).
                     retryInterval = 0;
                  }
                  else
                  {
                     // Save data not yet transferred
                     try
                     {
                        SaveData(transferData);
                     }
                     catch (Exception)
                     {
                        // Keep the batch in memory so it is sent or saved on a later pass
                        lock (syncRoot)
                        {
                           foreach (CollectedData item in transferData)
                           {
                              pendingData.Enqueue(item);
                           }
                        }
                     }

                     // Stepwise increase the retry interval up to 60 seconds
                     retryInterval = retryInterval < 6 ? retryInterval + 1 : 6;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Appends the supplied data as JSON lines to the primary storage file.
      /// </summary>
      /// <remarks>
      /// If the file does not exist, it is created.
      /// This method is allowed to throw an exception.
      /// </remarks>
      private void SaveData(IEnumerable<CollectedData> elements)
      {
         // The file is opened in Append mode, so a batch that fails repeatedly is appended again
         // on each failure; FileShare.ReadWrite lets the file be read or written by others while
         // this stream is open.
         using (System.IO.FileStream ws = System.IO.File.Open(primaryStorageFile, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite))
         {
            foreach (CollectedData element in elements)
            {
               // Convert to Json strings and encode as UTF-8
               string str = element.ToJsonString();
               // One item is written per line, because LoadStoredData reads exactly one JSON
               // object from each line.
               byte[] dat = Encoding.UTF8.GetBytes(str + Environment.NewLine);
               ws.Write(dat, 0, dat.Length);
            }
         }
      }

      /// <summary>
      /// Saves held data to disk at the release operation.
      /// </summary>
      private void SavePendingData()
      {
         lock (syncRoot)
         {
            // The lock keeps producers from adding items while the queue is written and cleared,
            // so nothing is lost between the two steps.
            SaveData(pendingData);

            // Clear after it has been written, only.
            pendingData.Clear();
         }
      }

      /// <summary>
      /// Reloads the data saved at the previous session.
      /// </summary>
      /// <remarks>This method doesn't throw an exception...</remarks>
      private void LoadStoredData(bool isPrimaryStorage)
      {
         try
         {
            // The primary file is moved to the secondary name before it is read, so that new
            // failures written while loading go to a fresh primary file and are not read back in
            // the same pass.
            if (System.IO.File.Exists(primaryStorageFile))
            {
               // Delete the secondary copy, if it is there, before creating a new one
               if (System.IO.File.Exists(secondaryStorageFile))
               {
                  // Any secondary file left over is deleted before the move; data that was never
                  // reloaded from it is lost.
                  System.IO.File.Delete(secondaryStorageFile);
               }

               System.IO.File.Move(primaryStorageFile, secondaryStorageFile);
            }

            // The secondary file is deleted after a successful load, so the same items are not
            // read again on a later reload.
            if (System.IO.File.Exists(secondaryStorageFile))
            {
               using (System.IO.StreamReader sr = new System.IO.StreamReader(secondaryStorageFile))
               {
                  string str;
                  while ((str = sr.ReadLine()) != null)
                  {
                     // Skip empty lines
                     str = str.Trim();
                     // Lines shorter than 10 characters after trimming are treated as blank or
                     // junk and skipped; no serialized item is expected to be that short.
                     if (str.Length >= 10)
                     {
                        // This should be a JSON string
                        if (str[0] != '{')
                        {
                           // This exception leaves the loop, and the catch below swallows it, so
                           // the lines after the bad one are not loaded; items already queued stay
                           // in the queue.
                           throw new InvalidOperationException("Loading of obsolete DTD file format.");
                        }

                        lock (syncRoot)
                        {
                           CollectedData element = CollectedData.FromJsonString(str);
                           if (element != null)
                           {
                              // Count the data item only when loading at startup
                              if (isPrimaryStorage)
                              {
                                 // At startup the reloaded items count as collected. On later
                                 // reloads they are not counted again, because they were counted
                                 // when they were first pushed.
                                 dataSetsCollected++;
                              }

                              pendingData.Enqueue(element);
                           }
                        }
                     }
                  }
               }

               System.IO.File.Delete(secondaryStorageFile);
            }
         }
         catch (Exception)
         {
            // Do nothing
         }
      }
   }
}
