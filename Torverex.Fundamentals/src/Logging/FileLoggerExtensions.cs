using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Configuration;

namespace Torverex.Fundamentals.Logging;

/// <summary>
/// Adds the file logger to the logging setup.
/// </summary>
public static class FileLoggerExtensions {
    /// <summary>
    /// Adds the file logger; its options come from the "Logging:File" configuration section and then from <paramref name="configure"/>.
    /// </summary>
    public static ILoggingBuilder AddFile(this ILoggingBuilder builder, Action<FileLoggerOptions> configure) {
        builder.AddConfiguration();
        builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<ILoggerProvider, FileLoggerProvider>());
        LoggerProviderOptions.RegisterProviderOptions<FileLoggerOptions, FileLoggerProvider>(builder.Services);

        if (configure != null)
            builder.Services.Configure(configure);

        return builder;
    }
}
