using System;
using System.Collections.Generic;
using Torverex.Base.Utils;

namespace Torverex.Dali
{
  /// <summary>
  /// Implements the Dali Processor.
  /// </summary>
  internal abstract class UH : OH, VW
  {
    public volatile bool K;
    private readonly FX commandProcessor;
    private readonly MI lineEngine;
    private uint waitForSequenceIdIsSent;
    public abstract void V(UH.VH request);

    /// <summary>
    /// Initializes a new instance of the <see cref="UH"/> Processor.
    /// </summary>
    protected UH(string name, MI lineEngine) : base(name, null)
    {
      if (lineEngine == null)
      {
        throw new ArgumentNullException("lineEngine");
      }
      if (lineEngine.na == null)
      {
        throw new NullReferenceException("No command processor defined in dali line engine");
      }
      this.lineEngine = lineEngine;
      this.commandProcessor = lineEngine.na;

      // Registers this processor with the command processor; Dispose unregisters it again.
      this.CommandProcessor.L(this);

      // The main condition blocks ticks while a sent sequence is still pending; see CH.K().
      MainStateCondition = new CH(this);
      WaitForSequenceIdIsSent = 0U;
      this.K = false;
    }

    /// <summary>
    /// Releases all resources of the <c>IDaliProcessor</c> that might be blocking while waiting for a response is received.
    /// </summary>
    public override void Dispose()
    {
      CommandProcessor.P(this);
      base.Dispose();
    }

    /// <summary>
    /// Gets the command processor.
    /// </summary>
    public FX CommandProcessor
    {
      get
      {
        return this.commandProcessor;
      }
    }

    /// <summary>
    /// Gets the device engine.
    /// </summary>
    public MI LineEngine
    {
      get
      {
        return this.lineEngine;
      }
    }

    public uint WaitForSequenceIdIsSent
    {
      get
      {
        return this.waitForSequenceIdIsSent;
      }
      internal set
      {
        this.waitForSequenceIdIsSent = value;
      }
    }

    public void N(BX sequence)
    {
      // Only the awaited sequence releases the wait; reports for any other id are ignored.
      if (sequence.SequenceId == this.WaitForSequenceIdIsSent)
      {
        this.WaitForSequenceIdIsSent = 0U;
      }
    }

    /// <summary>
    /// Stores the sequenceid to be expected for reply.
    /// </summary>
    /// <param name="sequence">Cached processor command.</param>
    internal void L(BX sequence)
    {
      // A null sequence is ignored and leaves the awaited id as it is.
      if (sequence == null)
      {
        return;
      }

      // do not call waitformessage since processor is always running regardless of states manager state
      this.WaitForSequenceIdIsSent = sequence.SequenceId;

      CommandProcessor.L(sequence);
    }

    /// <summary>
    /// Dali processor command parameters.
    /// </summary>
    internal sealed class VH : Dictionary<string, object>
    {
      /// <summary>
      /// Initializes a new instance of the <see cref="CommandParameters"/> class.
      /// </summary>
      public VH(Dictionary<string, object> parameters) : base()
      {
        if (parameters != null)
        {
          foreach (KeyValuePair<string, object> keyValuePair in parameters)
          {
            // Add throws on a duplicate key; keys from one source dictionary are already unique.
            this.Add(keyValuePair.Key, keyValuePair.Value);
          }
        }
      }

      public VH() : base()
      {
      }
    }

    /// <summary>
    /// Implements a IStateCondition used for blocking a state of IStatesManager when a Dali processor command has not been sent yet.
    /// </summary>
    protected sealed class BH : DH, BW
    {
      private readonly UH processor;
      private BX sequence;

      /// <summary>
      /// Initializes a new instance of the <see cref="DaliSequenceStateCondition"/> class.
      /// The sequence state condition is valid when a processor command has been successfully sent to specified <c>SequenceNumber</c>.
      /// </summary>
      /// <param name="assignedState">Assigned/containing state of this state condition.</param>
      /// <param name="initialBlockingTimeInMs">Initial blocking time in milliseconds, try to process the command after this time.</param>
      public BH(YH assignedState, UH processor, long initialBlockingTimeInMs) : base(assignedState, initialBlockingTimeInMs)
      {
        if (processor == null)
        {
          throw new ArgumentNullException("Processor");
        }

        this.processor = processor;
      }

      public UH Processor
      {
        get
        {
          return this.processor;
        }
      }

      public BX Sequence
      {
        get
        {
          return this.sequence;
        }
        set
        {
          this.sequence = value;
        }
      }

      /// <summary>
      /// Blocks state until the cached dali processor command <c>BX</c> received a confirmation and leaves the block state.
      /// </summary>
      /// <param name="sequence">Processor command.</param>
      public void N(BX sequence)
      {
        // Let this state precede if result ist not null and command sequence does not equal cached sequence
        if ((sequence != null) && (sequence != this.Sequence))
        {
          // Leave block state
          return;
        }

        // Reached for the cached sequence or a null one, and then ends the blocking.
        this.BlockingUntilMicros = 0L;
      }

      /// <summary>
      /// Clears this state condition.
      /// </summary>
      public override void M()
      {
        base.M();
        // Drops the cached sequence so a later report cannot match a command from an earlier tick.
        this.Sequence = null;
      }
    }

    /// <summary>
    /// Implements a IStateCondition used for blocking a state of IStatesManager until an answer is received from a device command.
    /// </summary>
    internal sealed class EH : DH, NW
    {
      private UH processor;
      private AH.PH commandSetType;
      private uint command;
      private bool isSentTwice;

      /// <summary>
      /// Initializes a new instance of the <see cref="DaliResponseStateCondition"/> class.
      /// </summary>
      /// <param name="assignedState">Assigned/containing state of this state condition.</param>
      /// <param name="initialBlockingTimeInMs">Initial blocking time in milliseconds.</param>
      /// <param name="commandSetType">DALI command set type.</param>
      /// <param name="id">DALI command id.</param>
      /// <param name="isSentTwice">DALI command was sent twice or once.</param>
      public EH(YH assignedState, UH processor, long initialBlockingTimeInMs, AH.PH commandSetType, uint id, bool isSentTwice) : base(assignedState, initialBlockingTimeInMs)
      {
        if (processor == null)
        {
          throw new ArgumentNullException("Processor");
        }

        this.Processor = processor;
        this.CommandSetType = commandSetType;
        this.Command = id;

        this.IsSentTwice = isSentTwice;
      }

      public UH Processor
      {
        get
        {
          return this.processor;
        }
        set
        {
          this.processor = value;
        }
      }

      public AH.PH CommandSetType
      {
        get
        {
          return this.commandSetType;
        }
        set
        {
          this.commandSetType = value;
        }
      }

      public uint Command
      {
        get
        {
          return this.command;
        }
        set
        {
          this.command = value;
        }
      }

      public bool IsSentTwice
      {
        get
        {
          return this.isSentTwice;
        }
        set
        {
          this.isSentTwice = value;
        }
      }

      /// <summary>
      /// State is blocking when the response is either a simple or inverted acknowledge. When a response was received from stored
      /// device command, then the blocking is released and the set property or target value has gotten successful.
      /// </summary>
      /// <param name="response">Device response to current command.</param>
      /// <param name="daliLineState">Dali line state/level.</param>
      public void Q(AH response, AI _)
      {
        // frame need to contain BACK
        if (response.CommandSetType != this.CommandSetType)
        {
          // Leave block state, no answer back.
          return;
        }

        // ignore messages which have the wrong id (maybe these do not equal because these are from another sender)
        // This command is not being handled if already addressed
        if (response.Command != this.Command)
        {
          // Leave block state, no answer back.
          return;
        }

        // A response counts only when command set, command id and the sent-twice flag all match.
        if (response.IsSentTwice != this.IsSentTwice)
        {
          // Leave block state, no answer back.
          return;
        }

        // Ending the blocking lets the assigned state run its action on the next tick.
        this.BlockingUntilMicros = 0L;
      }

      public override void D()
      {
        base.D();

        // Registers as a response listener only while initialized; M() removes it.
        Processor.LineEngine.mz.K(this);
      }

      public override void M()
      {
        // Unregisters before the base reset, so no response can change this condition after it was
        // reset.
        Processor.LineEngine.mz.D(this);

        base.M();
      }
    }

    /// <summary>
    /// DALI command state condition
    /// Is always blocked except command processor is idle and sequence to wait for is released.
    /// </summary>
    internal sealed class CH : ZH
    {
      private readonly UH processor;

      /// <summary>
      /// 1000000000 ms is the initial time; after D() the condition stays held only while a
      /// sequence is still pending.
      /// </summary>
      public CH(UH processor) : base("Command is idle", processor, 1000000000L)
      {
        if (processor == null)
        {
          throw new ArgumentNullException("Processor");
        }

        this.processor = processor;
      }

      public UH Processor
      {
        get
        {
          return this.processor;
        }
      }

      public override bool K()
      {
        if (this.BlockingUntilMicros == 0L)
        {
          return false;
        }

        // Leave block state because blocking time for 
        //    state condition is over
        if (this.L())
        {
          // not blocked
          return false;
        }

        // Held while a sent sequence still waits for its send confirmation, which N(BX) clears to
        // zero.
        return this.Processor.WaitForSequenceIdIsSent != 0U;
      }
    }
  }
}
