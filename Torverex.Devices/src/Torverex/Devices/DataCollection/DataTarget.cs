using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

// ReSharper disable once CheckNamespace
namespace Torverex.Devices.DataCollection
{
   /// <summary>
   /// Representation of a data target for transferring collected data to.
   /// </summary>
   /// <remarks>
   /// Each implementation of this class can be initialized from a factory method using a configuration
   /// string which they themselves must support.
   /// </remarks>
   public abstract class DataTarget
   {
      // Constant
      private readonly string configuration;

      /// <summary>
      /// The only setter is protected and neither target shown here sets it, so the value stays 0
      /// unless a subclass assigns it.
      /// </summary>
      private int timeout;

      /// <summary>
      /// Pushes the supplied data to the target.
      /// </summary>
      /// <param name="data">The data to push to the target.</param>
      /// <returns><c>true</c> if the data transfer was successful, <c>false</c> otherwise.</returns>
      public abstract bool PushData(IReadOnlyCollection<CollectedData> data);

      /// <summary>
      /// Gets a string presenting the connection status.
      /// </summary>
      /// <returns>A string.</returns>
      public abstract string GetConnectionStatus();

      /// <summary>
      /// Initializes a new instance of the <see cref="DataTarget"/> class.
      /// </summary>
      /// <param name="configuration">The configuration string for this instance.</param>
      protected DataTarget(string configuration)
      {
         this.configuration = configuration;
      }

      /// <summary>
      /// Gets the configuration for this data target. 
      /// </summary>
      public string Configuration
      {
         get
         {
            return configuration;
         }
      }

      /// <summary>
      /// Gets or sets the timeout in milliseconds. 
      /// </summary>
      public int Timeout
      {
         get
         {
            return timeout;
         }
         protected set
         {
            timeout = value;
         }
      }

      /// <summary>
      /// Creates a data target from the input.
      /// </summary>
      /// <param name="config">A string holding "DTA0" followed by Json encoded data.</param>
      /// <returns>
      /// A <see cref="DataTarget"/> object, <c>null</c> if the string is not a data target configuration.
      /// </returns>
      public static DataTarget CreateFromConfigData(string config)
      {
         // A string without the ordinal prefix gives null. A string with the prefix always gives
         // some target, even when it cannot be parsed.
         if (config != null && config.StartsWith("DTA0", StringComparison.Ordinal))
         {
            // The targets are given the Json that follows the prefix.
            config = config.Substring(4);
            try
            {
               JObject o = JObject.Parse(config);
               // If ProtocolType is missing, the indexer returns null and the call throws, and the
               // catch then returns a NullDataTarget.
               string value = o["ProtocolType"].Value<string>();
               switch (value)
               {
                  case "wca":
                     return new A.WebServiceDataTarget(config);

                  case "gup":
                     return new A.FileDataTarget(config);
               }

               // For an unknown protocol a target is still returned, and it always fails, so the
               // data is kept on disk instead of being dropped.
               return new A.NullDataTarget(config);
            }
            catch (Exception)
            {
               return new A.NullDataTarget(config);
            }
         }

         return null;
      }
   }
}
