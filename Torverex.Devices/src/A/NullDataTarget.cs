using Torverex.Devices.DataCollection;

namespace A
{
   /// <summary>
   /// Specialized IDataTarget implementation that is a null-target, i.e. will never succeed.
   /// </summary>
   internal sealed class NullDataTarget : DataTarget
   {
      internal NullDataTarget(string configuration)
         : base(configuration)
      {
      }

      public override bool PushData(System.Collections.Generic.IReadOnlyCollection<CollectedData> data)
      {
         // Pushes always fail here, so the collector keeps saving the data and backs off to the 60
         // second interval.
         return false;
      }

      /// <summary>
      /// Gets a string presenting the connection status.
      /// </summary>
      /// <returns>A string.</returns>
      public override string GetConnectionStatus()
      {
         return "Cannot get device configuration from FTP server.";
      }

   }
}
