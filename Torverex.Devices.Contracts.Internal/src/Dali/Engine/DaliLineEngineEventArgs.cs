/*
 * Carries a line engine's state change to its event handlers: what happened, which engine raised
 * it, and a progress value with its own minimum and maximum. The constructor passes all three
 * through the property setters without checks, so a null engine or progress is stored as given.
 * Because every property has a public setter, a handler or the sender can still change the
 * instance after it has been raised.
 */
using System;

namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
  /// <summary> Dali line engine event arguments. </summary>
  public class DaliLineEngineEventArgs : EventArgs
  {
    public class DaliLineProgress
    {
      public readonly double Minimum;
      public readonly double Maximum;
      public readonly double Progress;

      public DaliLineProgress(double progress, double minimum, double maximum)
      {
        Progress = progress;
        Minimum = minimum;
        Maximum = maximum;
      }

      /// <summary>
      /// Compares the three values with double.Equals, so the match is exact with no tolerance, and
      /// two NaN values count as equal, unlike with ==. The argument must not be null, because its
      /// Progress is read first.
      /// </summary>
      public bool IsEqual(DaliLineProgress lineProgress)
      {
        if (lineProgress.Progress.Equals(Progress))
        {
          if (lineProgress.Minimum.Equals(Minimum))
          {
            if (lineProgress.Maximum.Equals(Maximum))
            {
              return true;
            }
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Covers the connection and scanning states, the addressing and initializing phases, and the
    /// error states a line can report.
    /// </summary>
    public enum DaliLineEngineEventType
    {
      Ready,
      Connected,
      Disconnected,
      Scanning,
      ScanningBallasts,
      ScanningInputs,
      Addressing,
      AddressingBallasts,
      AddressingInputs,
      Initializing,

      /// <summary>
      /// The wiring matrix (simulated line) checks its devices.
      /// </summary>
      WiringMatrixCheckStatus,

      /// <summary>
      /// The line reports more errors than allowed.
      /// </summary>
      ErrorLimitExceed,

      /// <summary>
      /// The line has no bus power supply.
      /// </summary>
      ErrorPowerSupply,

      InitializingDevice,
      InitializingMemberOfGroupsBallasts,
      InitializingRandomAddress,
      InitializingRealBallastStatus,
      InitializingRealBallastTemperature,
      InitializingRealBallastVirtualShortAddress,
      InitializingStates,
    }

    private IDaliLineEngine m_LineEngine;
    private DaliLineEngineEventType m_EventType;
    private DaliLineProgress m_Progress;

    /// <summary>
    /// Sets each value through its property, so any later change to a setter also applies here.
    /// </summary>
    public DaliLineEngineEventArgs(DaliLineEngineEventType eventType, IDaliLineEngine lineEngine, DaliLineProgress progress)
    {
      EventType = eventType;
      LineEngine = lineEngine;
      Progress = progress;
    }

    public IDaliLineEngine LineEngine
    {
      get { return m_LineEngine; }
      set { m_LineEngine = value; }
    }

    public DaliLineEngineEventType EventType
    {
      get { return m_EventType; }
      set { m_EventType = value; }
    }

    public DaliLineProgress Progress
    {
      get { return m_Progress; }
      set { m_Progress = value; }
    }
  }
}
