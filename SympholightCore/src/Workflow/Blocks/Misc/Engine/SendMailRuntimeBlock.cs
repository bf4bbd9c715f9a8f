/*
 * Sends an e-mail each time the block runs with all its inputs available, and reports the outcome
 * through a completed or a failed event port. The connection settings (host, port, encryption,
 * sender, password) are read from block properties into a cached SMTP client. That client is
 * rebuilt on the next run after OnPropertyChanged flags a change. Subject and body come from data
 * ports when those ports exist, and from properties otherwise; if either port reports upstream
 * blocks still pending, no mail is sent. A flag held during the SendAsync call turns away
 * overlapping runs and rate-limits the resulting errors, and a failure counter suspends sending
 * for a while after repeated send errors.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading;

using Torverex.Base.Net;

using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// <see cref="RuntimeBlock"/> implementation for the <see cref="SendMailBlock"/>.
    /// </summary>
    sealed class SendMailRuntimeBlock : EventTriggeredRuntimeBlock
    {
        /// <summary>
        /// Window in milliseconds (Environment.TickCount units), here one minute, during which
        /// further "send in progress" collisions are only counted instead of logged.
        /// </summary>
        const int MessageRepetitionThreshold = 60000;
        /// <summary>
        /// Suspension period in milliseconds after too many consecutive failures; 300000 ms is
        /// reported as 300 seconds.
        /// </summary>
        const int SendExceptionTimeout = 300000;
        /// <summary>
        /// Number of consecutive failures tolerated; the suspension starts when the count exceeds
        /// it, that is, on the sixth failure in a row.
        /// </summary>
        const int SendExceptionThreshold = 5;

        readonly EnumRuntimeBlockProperty<SendMailEncryption> _propertyEncryption;
        readonly Int64RuntimeBlockProperty                    _propertyPort;
        readonly StringRuntimeBlockProperty                   _propertyHost;
        readonly StringRuntimeBlockProperty                   _propertyTo;
        readonly StringRuntimeBlockProperty                   _propertyCc;
        readonly StringRuntimeBlockProperty                   _propertyBcc;
        readonly StringRuntimeBlockProperty                   _propertyFrom;
        readonly SecureStringRuntimeBlockProperty             _propertyPassword;

        /// <summary>
        /// Either 0 or 1, switched only with Interlocked.Exchange; it is 1 while a run is inside
        /// the SendAsync call.
        /// </summary>
        int                                                   _sendInProgress;
        /// <summary>
        /// Null until the first run; after that it is reused until a connection setting changes.
        /// </summary>
        SmtpClient _client;
        /// <summary>
        /// Set by OnPropertyChanged and cleared by RunInternal when it rebuilds the client.
        /// </summary>
        bool _clientParamsChanged;
        /// <summary>
        /// Starts one tick more than SendExceptionTimeout in the past, so the first run sees a
        /// difference of 300001 &gt; 300000 and may send.
        /// </summary>
        int _lastSendExceptionTicks = Environment.TickCount - SendExceptionTimeout - 1;
        int _sendExceptionCount;
        /// <summary>
        /// Starts exactly one window in the past, so the first collision falls outside the window
        /// and is logged at once.
        /// </summary>
        int _lastInProgressMessageTicks = Environment.TickCount - MessageRepetitionThreshold;
        /// <summary>
        /// Collisions counted inside the current window; the total is reported with the next logged
        /// message and then reset.
        /// </summary>
        int _repeatedInProgressCount;


        /// <summary>
        /// Initializes a new <see cref="SendMailRuntimeBlock"/> instance.
        /// </summary>
        public SendMailRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized,
                                   Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) :
            base(owner, notifyInitialized, SendMailBlock.Type, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            _sendInProgress = 0;
            _clientParamsChanged = false;
            // Each setting is fetched once and kept for the block's lifetime; a property whose
            // runtime type differs from the cast throws InvalidCastException here.
            _propertyEncryption = (EnumRuntimeBlockProperty<SendMailEncryption>) GetProperty(SendMailBlock.PropertyEncryption);
            _propertyPort = (Int64RuntimeBlockProperty) GetProperty(SendMailBlock.PropertyPort);
            _propertyHost = (StringRuntimeBlockProperty) GetProperty(SendMailBlock.PropertyHost);
            _propertyTo = (StringRuntimeBlockProperty) GetProperty(SendMailBlock.PropertyTo);
            _propertyCc = (StringRuntimeBlockProperty) GetProperty(SendMailBlock.PropertyCc);
            _propertyBcc = (StringRuntimeBlockProperty) GetProperty(SendMailBlock.PropertyBcc);
            _propertyFrom = (StringRuntimeBlockProperty) GetProperty(SendMailBlock.PropertyFrom);
            _propertyPassword = (SecureStringRuntimeBlockProperty) GetProperty(SendMailBlock.PropertyPassword);
        }

        #region [RuntimeBlock] overrides

        /// <summary>
        /// Run internal
        /// </summary>
        protected override bool RunInternal(Object initiator, Object initiatorDescriptor, RuntimePort remoteInitiator,
                                            out List<RuntimeBlock> waitingForBlocks, ref Boolean blockRequestedReschedule)
        {
            // Stays null unless a port reports upstream blocks to wait for; a non-null value
            // suppresses sending below.
            waitingForBlocks = null;

            // The client is created lazily, so several setting changes between runs cost only one
            // rebuild.
            if (_client == null || _clientParamsChanged)
            {
                // The port is stored as Int64 and narrowed to int for the client factory.
                _client = SmtpClientFactory.CreateSmtpClient(_propertyHost.Value, (int) _propertyPort.Value,
                                                             _propertyEncryption.Value, _propertyFrom.Value,
                                                             _propertyPassword.Value);
                _clientParamsChanged = false;
            }

            String subject;
            // A subject port that exists takes precedence over the subject property.
            var subjectPort = (RuntimeDataPort<String>)GetPort(SendMailBlock.InputSubject.PortDescriptor);
            if (subjectPort != null)
            {
                List<RuntimeBlock> waitingForBlocksSubject;
                if (subjectPort.GetValue(subjectPort, out subject, out waitingForBlocksSubject))
                {
                    // Pending upstream blocks are passed back to the caller instead of sending
                    // with incomplete input.
                    if (waitingForBlocksSubject != null)
                    {
                        waitingForBlocks = waitingForBlocksSubject;
                    }
                }
            }
            else
            {
                // Used only when the block has no subject port.
                var subjectProperty = (StringRuntimeBlockProperty) GetProperty(SendMailBlock.InputSubject.PropertyDescriptor);
                subject = subjectProperty.Value;
            }

            String body;
            var bodyPort = (RuntimeDataPort<String>)GetPort(SendMailBlock.InputBody.PortDescriptor);
            if (bodyPort != null)
            {
                List<RuntimeBlock> waitingForBlocksBody;
                if (bodyPort.GetValue(bodyPort, out body, out waitingForBlocksBody))
                {
                    // If both inputs are pending, the body's pending blocks are appended to the
                    // list returned for the subject.
                    if (waitingForBlocksBody != null)
                    {
                        if (waitingForBlocks == null)
                            waitingForBlocks = waitingForBlocksBody;
                        else
                            waitingForBlocks.AddRange(waitingForBlocksBody);
                    }
                }
            }
            else
            {
                var bodyProperty = (StringRuntimeBlockProperty)GetProperty(SendMailBlock.InputBody.PropertyDescriptor);
                body = bodyProperty.Value;
            }

            // The mail is sent only when neither input is waiting; otherwise the method falls
            // through and returns true with waitingForBlocks set.
            if (waitingForBlocks == null)
            {
                // Atomically sets the flag to 1 and continues only if it was 0 before, so an
                // overlapping run goes to the else branch.
                if (Interlocked.Exchange(ref _sendInProgress, 1) == 0)
                {
                    try
                    {
                        // Casting the tick difference to uint keeps it correct when TickCount
                        // wraps. For example, last = int.MaxValue - 100 and now = int.MinValue +
                        // 100 gives 201. During the 300000 ms after a suspension starts, the mail
                        // is skipped without any message.
                        if (unchecked((uint)(Environment.TickCount - _lastSendExceptionTicks)) > SendExceptionTimeout)
                        {
                            // The callback runs when the send finishes; a non-null exception marks
                            // failure, and the failure and success paths each fire their own event
                            // port.
                            _client.SendAsync(subject, body, _propertyTo.Value, _propertyCc.Value,
                                              _propertyBcc.Value, ex =>
                                              {
                                                  try
                                                  {
                                                      if (ex != null)
                                                      {
                                                          var errMsg = String.Concat("Sending E-Mail failed. Message: ", ex.Message);
                                                          // When the inner exception has text, trailing CR, LF
                                                          // and periods are trimmed so the two messages join
                                                          // as "outer.\r\ninner" without doubled punctuation.
                                                          if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                                                          {
                                                              errMsg = errMsg.TrimEnd('\r', '\n', '.');
                                                              errMsg = errMsg + ".\r\n" + ex.InnerException.Message;
                                                          }
                                                          _notifier.Error(errMsg);

                                                          // When this count exceeds 5, the error reports count
                                                          // - 1 failures and 300 seconds, the suspension
                                                          // window starts now, and the count restarts at 0.
                                                          ++_sendExceptionCount; ;
                                                          if (_sendExceptionCount > SendExceptionThreshold)
                                                          {
                                                              _notifier.ErrorFormat("Unable to send mail for {0} times. Sleeping for {1} seconds.", _sendExceptionCount-1, SendExceptionTimeout/1000);
                                                              _lastSendExceptionTicks = Environment.TickCount;
                                                              _sendExceptionCount = 0;
                                                          }

                                                          ((RuntimeEventOutPort) GetPort(SendMailBlock.PortSendFailed)).FireEvent();
                                                      }
                                                      else
                                                      {
                                                          // Any successful send ends the failure streak.
                                                          _sendExceptionCount = 0;
                                                          ((RuntimeEventOutPort) GetPort(SendMailBlock.PortSendCompleted)).FireEvent();
                                                      }
                                                  }
                                                  catch (Exception e)
                                                  {
                                                      // Errors raised while handling the result are logged
                                                      // and swallowed, and a failure of the logging itself
                                                      // is ignored too, so nothing leaves the callback.
                                                      try
                                                      {
                                                          _notifier.ErrorFormat($"An error occured while trying to send a mail: {e}");
                                                      }
                                                      catch (Exception) { }
                                                  }
                                              });
                        }
                    }
                    finally
                    {
                        // The flag is released once SendAsync returns or throws; it does not wait
                        // for the send to finish.
                        Interlocked.Exchange(ref _sendInProgress, 0);
                    }
                }
                else
                {
                    var tmpTicks = Environment.TickCount;
                    
                    // Within one minute of the last logged collision, collisions are only counted.
                    if (tmpTicks < _lastInProgressMessageTicks + MessageRepetitionThreshold)
                    {
                        _repeatedInProgressCount++;
                    }
                    else
                    {
                        // Outside the window, one error is logged, including the number of
                        // collisions counted since the last log, and a new window starts at this
                        // tick.
                        if (_repeatedInProgressCount != 0)
                        {
                            _notifier.Error("Tried to send an E-Mail while a send operation was in progress (Repeated " + _repeatedInProgressCount.ToString() + " times).");
                            _repeatedInProgressCount = 0;
                        } else {
                            _notifier.Error("Tried to send an E-Mail while a send operation was in progress.");
                        }
                        _lastInProgressMessageTicks = tmpTicks;

                    }

                    // This is the only path that returns false.
                    return false;
                }
            }

            return true;
        }

        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            // Only these settings invalidate the client; To, Cc and Bcc are read fresh on every
            // send, so changing them does not force a rebuild.
            if(property.Descriptor == SendMailBlock.PropertyEncryption ||
               property.Descriptor == SendMailBlock.PropertyPort ||
               property.Descriptor == SendMailBlock.PropertyHost ||
               property.Descriptor == SendMailBlock.PropertyFrom ||
               property.Descriptor == SendMailBlock.PropertyPassword)
            {
                // defer creation of SmtpClient until needed
                _clientParamsChanged = true;
            }
        }

        #endregion
    }
}
