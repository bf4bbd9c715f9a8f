using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.DistributedData.NetCore
{
   /// <summary>
   /// Bound from the "DataHubClient" configuration section: the DataHub this instance joins.
   /// </summary>
   [OptionBinding(Position)]
   public sealed class DataHubClientOptions
   {
      public const string Position = "DataHubClient";

      public bool IsEnabled { get; set; }

      /// <summary>
      /// The address of the hub, for example "https://backend:5001/datahub".
      /// </summary>
      public string Server { get; set; }

      public string UserName { get; set; }

      public string Password { get; set; }

      public bool IgnoreInvalidServerCertificates { get; set; }

      public override bool Equals(object obj)
      {
         return obj is DataHubClientOptions other && IsEnabled == other.IsEnabled && Server == other.Server && UserName == other.UserName &&
                Password == other.Password && IgnoreInvalidServerCertificates == other.IgnoreInvalidServerCertificates;
      }

      public override int GetHashCode() => HashCode.Combine(IsEnabled, Server, UserName, Password, IgnoreInvalidServerCertificates);
   }
}
