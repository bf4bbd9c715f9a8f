using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.DistributedData.NetCore
{
   /// <summary>
   /// Holds the root certificate (PEM) of the web server so that clients can download and trust it.
   /// </summary>
   [SingletonService]
   public sealed class RootCertificatePublisher
   {
      /// <summary>
      /// Gets or sets the PEM data of the root certificate, or null while the server has none.
      /// </summary>
      public byte[] CurrentRootCertificateData { get; set; }
   }
}
