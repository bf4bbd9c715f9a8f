/*
 * Options class for the Log section, holding a single debug-enabled flag.
 */
using Torverex.Fundamentals.DependencyInjection;

namespace Torverex.DistributedData.NetCore
{
   [OptionBinding("Log")]
   public class LogDataOptions
   {
      public const string Position = "Log";

      public bool IsDebugEnabled { get; set; }
   }
}
