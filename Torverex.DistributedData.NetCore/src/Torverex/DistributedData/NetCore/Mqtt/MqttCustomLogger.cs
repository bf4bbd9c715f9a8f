/*
 * Adapts MQTTnet's internal logging to a Microsoft.Extensions.Logging ILogger. Each MQTTnet level
 * maps to the matching ILogger method, and the source, message, exception text and stack trace are
 * embedded in the logged string.
 */
using Microsoft.Extensions.Logging;
using MQTTnet.Diagnostics.Logger;

namespace Torverex.DistributedData.NetCore.Mqtt;

public class MqttCustomLogger(ILogger logger) : IMqttNetLogger
{
    private ILogger _logger = logger;

    /// <summary>
    /// IsEnabled starts true, and Publish does not check it itself.
    /// </summary>
    public bool IsEnabled { get; set; } = true;

    public void Publish(MqttNetLogLevel logLevel, string source, string message, object[] parameters,
        Exception exception)
    {
        // A failed client connection is logged as a warning carrying only the exception message,
        // rather than as an error with a stack trace. All four conditions must hold, so the same
        // message without an exception falls through to the switch and is logged as an error.
        if (logLevel == MqttNetLogLevel.Error
            && string.Equals(source, "MqttClient", StringComparison.Ordinal)
            && string.Equals(message, "Error while connecting with server", StringComparison.Ordinal)
            && exception != null)
        {
            _logger.LogWarning(exception.Message);
        }
        else
        {
            // Verbose maps to Trace, Info to Information, and Warning and Error map to their
            // namesakes.
            switch (logLevel)
            {
                case MqttNetLogLevel.Verbose:
                    // Because the text is built by interpolation, source and message become part
                    // of the log template itself.
                    _logger.LogTrace(
                        $"Source: '{source}' Message: '{message}' Exception: '{exception?.Message}' Stack Trace: '{exception?.StackTrace}'",
                        parameters, exception);
                    break;
                case MqttNetLogLevel.Info:
                    _logger.LogInformation(
                        $"Source: '{source}' Message: '{message}' Exception: '{exception?.Message}' Stack Trace: '{exception?.StackTrace}'",
                        parameters, exception);
                    break;
                case MqttNetLogLevel.Warning:
                    _logger.LogWarning(
                        $"Source: '{source}' Message: '{message}' Exception: '{exception?.Message}' Stack Trace: '{exception?.StackTrace}'",
                        parameters, exception);
                    break;
                case MqttNetLogLevel.Error:
                    _logger.LogError(
                        $"Source: '{source}' Message: '{message}' Exception: '{exception?.Message} Stack Trace: '{exception?.StackTrace}'",
                        parameters, exception);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
