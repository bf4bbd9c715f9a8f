/*
 * An EventArgs that carries one SequenceImpl, which only code in the same assembly can set and
 * which is null until set.
 */
using System;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
    public sealed class SequenceEventArgs : EventArgs
    {
        private SequenceImpl sequence;

        public SequenceEventArgs()
        {
        }

        public SequenceImpl Sequence
        {
            get { return this.sequence; }
            internal set { this.sequence = value; }
        }
    }
}
