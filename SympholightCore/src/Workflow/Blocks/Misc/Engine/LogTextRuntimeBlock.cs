/*
 * Writes a text message to log4net when the block's message input port triggers a run. RunInternal
 * first resolves a context name and a log level. Each comes from a fixed property or from a
 * connected data port, and no logging happens while either port still waits on upstream blocks.
 * The context becomes the logger name. The Notify property sends the message to the "Notify"
 * repository instead of "Log".
 */
namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    using log4net;
    using SympholightCore.Workflow.Blocks.Data;
    using SympholightCore.Workflow.Blocks.Misc.Model;
    using SympholightCore.Workflow.Engine;
    using SympholightCore.Workflow.Model;
    using System;
    using System.Collections.Generic;

    internal sealed class LogTextRuntimeBlock : RuntimeBlock
    {
        #region Port Definitions

        private readonly RuntimeDataPort<string> _messageDataInPort;

        #endregion

        public LogTextRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, LogTextBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            _messageDataInPort = this.GetPort<string, string>(LogTextBlock.Message);
        }

        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            // Descriptors are compared by reference, so runs started by any other port, such as
            // context or level, do nothing and still report success.
            if (initiatorDescriptor == LogTextBlock.Message)
            {
                var context = GetCurrentContextString(ref waitingForBlocks);
                var loglevel = GetCurrentLogLevel(ref waitingForBlocks);

                // A non-null list means an input port still waits on upstream blocks, so the
                // message is skipped in this run while true is still returned.
                if (waitingForBlocks == null)
                {
                    var message = _messageDataInPort.CurrentValue;

                    // GetLogger(repository, name) picks the "Log" or "Notify" repository and uses
                    // the resolved context as the logger name, so context "Pump1" logs under
                    // logger Pump1.
                    var logger = LogManager.GetLogger("Log", context);
                    var notificationLogger = LogManager.GetLogger("Notify", context);
                    // Null or empty text is dropped, and a LogLevel outside the four cases below
                    // is dropped silently as well.
                    if (!String.IsNullOrEmpty(message))
                    {
                        switch (loglevel)
                        {
                            case LogLevel.Debug:
                                // With Notify set, each level goes only to the notification
                                // logger, because the break inside the if skips the normal logger.
                                if (this.GetProperty(LogTextBlock.Notify).Value)
                                {
                                    notificationLogger.Debug(message);
                                    break;
                                }

                                logger.Debug(message);
                                break;
                            case LogLevel.Message:
                                if (this.GetProperty(LogTextBlock.Notify).Value)
                                {
                                    notificationLogger.Info(message);
                                    break;
                                }

                                logger.Info(message);
                                break;
                            case LogLevel.Warning:
                                if (this.GetProperty(LogTextBlock.Notify).Value)
                                {
                                    notificationLogger.Warn(message);
                                    break;
                                }

                                logger.Warn(message);
                                break;
                            case LogLevel.Error:
                                if (this.GetProperty(LogTextBlock.Notify).Value)
                                {
                                    notificationLogger.Error(message);
                                    break;
                                }

                                logger.Error(message);
                                break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the string property when the block has one, otherwise reads the context data port;
        /// a null or empty result becomes "NotSet".
        /// </summary>
        private string GetCurrentContextString(ref List<RuntimeBlock> waitingForBlocks)
        {
            string result;
            var property = GetProperty(LogTextBlock.Context.PropertyDescriptor) as RuntimeBlockProperty<string>;
            if (property != null)
            {
                result = property.Value;
            }
            else
            {
                var port = (RuntimeDataPort<string>)GetPort(LogTextBlock.Context.PortDescriptor);
                // When the port reports upstream blocks to wait for, a copy of that list is
                // returned through the ref parameter; otherwise the parameter keeps its incoming
                // value.
                port.GetValue(port, out result, out var newWaitingList);
                if (newWaitingList != null)
                {
                    waitingForBlocks = new List<RuntimeBlock>(newWaitingList);
                }
            }

            if (String.IsNullOrEmpty(result))
            {
                result = "NotSet";
            }

            return result;
        }

        /// <summary>
        /// Uses the LogLevel property when present, otherwise the text on the level port, and falls
        /// back to Message. Each helper that finds waiting blocks assigns its own fresh list, so
        /// when both ports wait, this call's list replaces the context port's.
        /// </summary>
        private LogLevel GetCurrentLogLevel(ref List<RuntimeBlock> waitingForBlocks)
        {
            var result = LogLevel.Message;
            if (GetProperty(LogTextBlock.Level.PropertyDescriptor) is RuntimeBlockProperty<LogLevel> property)
            {
                result = property.Value;
            }
            else
            {
                var port = (RuntimeDataPort<string>)GetPort(LogTextBlock.Level.PortDescriptor);
                port.GetValue(port, out var channel, out var newWaitingList);
                if (newWaitingList != null)
                {
                    waitingForBlocks = new List<RuntimeBlock>(newWaitingList);
                }
                else if (channel != null)
                {
                    // Matching is a case-insensitive substring search in fixed order, so
                    // "Debug/Error" gives Debug, "ERROR_42" gives Error, and "info" keeps Message.
                    if (channel.IndexOf("debug", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        result = LogLevel.Debug;
                    }
                    else if (channel.IndexOf("message", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        result = LogLevel.Message;
                    }
                    else if (channel.IndexOf("warning", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        result = LogLevel.Warning;
                    }
                    else if (channel.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        result = LogLevel.Error;
                    }
                }
            }

            return result;
        }
    }
}
