using Logging.DistributedLogging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace Torverex.DistributedData.NetCore
{
  /// <summary>
  /// Adds the distributed logger to the logging setup.
  /// </summary>
  public static class DistributedLoggerExtensions
  {
    /// <summary>
    /// Adds the logger that issues every log message to the distributed data pool, where all instances can read it.
    /// </summary>
    public static ILoggingBuilder AddDistributedLogger(this ILoggingBuilder builder)
    {
      builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, DistributedLoggerProvider>());
      return builder;
    }
  }
}
