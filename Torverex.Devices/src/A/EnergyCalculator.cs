using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace A
{
   /// <summary>
   /// Calculates energy from power using a timer.
   /// </summary>
   internal sealed class EnergyCalculator : IDisposable
   {
      private readonly DataCollector owner;

      /// <summary>
      /// This holds the power samples for each device since the last calculation; after each run
      /// only the last sample is kept as the start of the next interval.
      /// </summary>
      private readonly Dictionary<Guid, List<Tuple<DateTime, double>>> history =
         new Dictionary<Guid, List<Tuple<DateTime, double>>>();

      private readonly object syncRoot = new object();

      private readonly Timer timer;
      private bool disposed;

      public EnergyCalculator(DataCollector outerInstance)
      {
         owner = outerInstance;

         // Start the calculation timer
         timer = new Timer(CalculateEnergy, null, 0, 5 * 60 * 1000);
      }

      public void Dispose()
      {
         ReleaseResources();
      }

      private void ReleaseResources()
      {
         if (!disposed)
         {
            // Stop the energy calculation timer
            timer.Dispose();

            // Calculate the energy of the remaining data
            CalculateEnergy(null);

            // Do not repeat...
            disposed = true;
         }
      }

      public void AddPowerSample(Guid sourceDevice, DateTime timestamp, double power)
      {
         List<Tuple<DateTime, double>> samples = null;
         lock (syncRoot)
         {
            if (!history.TryGetValue(sourceDevice, out samples))
            {
               samples = new List<Tuple<DateTime, double>>();
               history.Add(sourceDevice, samples);
            }

            // Add one entry
            samples.Add(new Tuple<DateTime, double>(timestamp, power));
         }
      }

      /// <summary>
      /// Calculates energy from a collection of time stamps and power.
      /// </summary>
      /// <param name="state">
      /// Not used.
      /// </param>
      private void CalculateEnergy(object state)
      {
         // Create a copy of the history for evaluation outside the lock
         Dictionary<Guid, List<Tuple<DateTime, double>>> copy = new Dictionary<Guid, List<Tuple<DateTime, double>>>();
         lock (syncRoot)
         {
            foreach (KeyValuePair<Guid, List<Tuple<DateTime, double>>> item in history)
            {
               // A device with a single sample has no interval yet, so it is left for a later run.
               if (item.Value.Count > 1)
               {
                  // Sort and copy the history by time
                  item.Value.Sort((a, b) => a.Item1.CompareTo(b.Item1));
                  List<Tuple<DateTime, double>> clone = new List<Tuple<DateTime, double>>(item.Value);

                  // Remove all but the last entry from the original history
                  item.Value.Clear();
                  // The last sample is kept so that the next run integrates from it without a gap.
                  // That sample is also the first entry in the next copy, so no interval is
                  // counted twice.
                  item.Value.Add(clone[clone.Count - 1]);

                  copy.Add(item.Key, clone);
               }
            }
         }

         foreach (KeyValuePair<Guid, List<Tuple<DateTime, double>>> item in copy)
         {
            // Calculate all the time differences and energy pieces
            double energy = 0;
            for (int i = 1; i < item.Value.Count; i++)
            {
               // Calculate elapsed time
               TimeSpan duration = item.Value[i].Item1 - item.Value[i - 1].Item1;

               // Use the power of the previous sample and calculate energy in kWh
               double power = item.Value[i - 1].Item2;
               // This is a left-rectangle rule, with each sample's power held until the next
               // sample. For example, 60 W held for 300 s gives 300 * 60 / 3600000 = 0.005 kWh.
               energy += duration.TotalSeconds * power / (1000.0 * 3600.0);
            }

            // The energy reported covers only the interval since the last run, not a running
            // total, and it carries the timestamp of the newest sample.
            owner.PushSensorData(item.Key, Torverex.Devices.Description.TorverexSensorType.Energy, 0, item.Value[item.Value.Count - 1].Item1, energy);
         }
      }
   }
}
