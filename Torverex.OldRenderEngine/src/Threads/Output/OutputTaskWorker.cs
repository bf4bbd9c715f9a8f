/*
 * Takes stage states from its input channel and either drops them or sends them on. While frozen,
 * every state is held in a dispose list until UnFreeze disposes them all. Otherwise a state whose
 * output time is too close to now is disposed, and the rest are flushed by the engine and sent on
 * OutputQueue, which has to be set before states arrive.
 */
using System;
using System.Threading;

using log4net;

using Torverex.Base.Threading;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Engine;
using Torverex.OldRenderEngine.Engine.Core;

namespace Torverex.OldRenderEngine.Threads.Output
{
  #region Class OutputTaskWorker

  internal sealed class OutputTaskWorker : KpnProcess, IDisposable
  {
    #region Private Fields

    private readonly EngineCore m_engine;
    private volatile bool m_frozen;
    private readonly object m_stateQueueLock = new object();
    private KpnChannel<IStageState> m_outputQueue;
    private readonly KpnChannel<IStageState> m_inputChannel;
    private readonly System.Collections.Generic.List<IStageState> m_disposeQueue = new System.Collections.Generic.List<IStageState>();
    private readonly ILog log = LogManager.GetLogger(typeof(OutputTaskWorker));

    #endregion

    #region Constructors


    public OutputTaskWorker(EngineCore engine)
      : base("OutputTaskWorker", ThreadPriority.Highest)
    {
      m_engine = engine;
      m_inputChannel = CreateChannel<IStageState>();
    }
    #endregion

    #region Dispose
    public void Dispose()
    {
      InputChannel.Dispose();
    }
    #endregion

    #region Public Methods

    #region Properties



    public KpnChannel<IStageState> OutputQueue
    {
      get { return m_outputQueue; }
      set { m_outputQueue = value; }
    }

    public KpnChannel<IStageState> InputChannel
    {
      get { return m_inputChannel; }
    }
    #endregion

    #region Misc
    
    public void Freeze()
    {
      lock (m_stateQueueLock)
      {
        m_frozen = true;
      }
    }

    /// <summary>
    /// Disposes the states held while frozen and does nothing when not frozen.
    /// </summary>
    public void UnFreeze()
    {
      lock (m_stateQueueLock)
      {
        if (m_frozen)
        {
          foreach (IStageState state in m_disposeQueue)
          {
            m_engine.DisposeState(state);
          }
          m_disposeQueue.Clear();
          m_frozen = false;
        }
      }
    } 
    #endregion
    #endregion

    #region Protected Methods

    #region Process Function

    protected override void Process()
    {
      while (!IsTerminated)
      {
        try
        {
          IStageState state = Receive<IStageState>(InputChannel);
          if (state == null)
          {
            // A null state ends the loop.
            break;
          }

          // Explicit Enter and Exit release the lock before flushing and sending, so Freeze and
          // UnFreeze are not held up by output; a state already past this check still goes out
          // after Freeze returns.
          Monitor.Enter(m_stateQueueLock);
          if (m_frozen)
          {
            m_disposeQueue.Add(state);
            Monitor.Exit(m_stateQueueLock);
          }
          else
          {
            Monitor.Exit(m_stateQueueLock);
            long outputTime = state.OutputTime;
            // Example: if the calculated output time is 6000 ahead of the counter and the two
            // latencies add up to 8000, the state is disposed instead of being sent.
            if (m_engine.CalculateOutputTime(outputTime) - HighResolutionCounter.Microseconds < m_engine.OutputLatency + m_engine.MinRenderLatency)
            {
              m_engine.DisposeState(state);
            }
            else
            {
              m_engine.FlushState(state);
              OutputQueue.Send(state);
            }
          }
        }
        catch (Exception e)
        {
          // The exception is logged and reported as critical, and the loop goes on with the next
          // state.
          log.Error("Exception in TaskPool Thread" + e.Message, e);
          m_engine.NotifyCriticalError();
        }
      }
    } 
    #endregion
    #endregion
  }

  #endregion
}
