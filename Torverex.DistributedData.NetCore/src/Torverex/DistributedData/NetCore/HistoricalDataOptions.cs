using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.DistributedData.NetCore
{
   /// <summary>
   /// Bound from the "HistoricalData" configuration section: the InfluxDB 1.x database of the history.
   /// </summary>
   [OptionBinding(Position)]
   public sealed class HistoricalDataOptions
   {
      public const string Position = "HistoricalData";

      public bool IsEnabled { get; set; }

      /// <summary>
      /// The address of the InfluxDB server; empty means the local server at http://127.0.0.1:8086.
      /// </summary>
      public string RemoteUrl { get; set; }

      public string UserName { get; set; }

      /// <summary>
      /// The password, AES-encrypted and Base64-encoded.
      /// </summary>
      public string Password { get; set; }

      /// <summary>
      /// The age after which samples are downsampled (default one day).
      /// </summary>
      public TimeSpan? DataDownsampleAge { get; set; }

      /// <summary>
      /// The age after which downsampled data is deleted (default 30 days).
      /// </summary>
      public TimeSpan? DataRetentionAge { get; set; }

      public override bool Equals(object obj)
      {
         return obj is HistoricalDataOptions other && IsEnabled == other.IsEnabled && RemoteUrl == other.RemoteUrl && UserName == other.UserName &&
                Password == other.Password && DataDownsampleAge == other.DataDownsampleAge && DataRetentionAge == other.DataRetentionAge;
      }

      public override int GetHashCode() => HashCode.Combine(IsEnabled, RemoteUrl, UserName, Password, DataDownsampleAge, DataRetentionAge);
   }
}
