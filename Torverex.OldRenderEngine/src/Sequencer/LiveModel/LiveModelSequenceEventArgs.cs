using System;

using Torverex.Content.Model;
using Torverex.OldRenderEngine.Sequencer.Engine;

namespace Torverex.OldRenderEngine.Sequencer.LiveModel
{
	/// <summary>
	/// Event args for live model sequence events
	/// </summary>
	public sealed class LiveModelSequenceEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the specification.
		/// </summary>
		/// <value>
		/// Live Model sequence specification.
		/// </value>
		public DesignTimeContentObject Specification { get; private set; }

		/// <summary>
		/// Gets the implementation.
		/// </summary>
		/// <value>
		/// SequenceImpl
		/// </value>
		public SequenceImpl Implementation { get; private set; }


		#region Public Member Functions

		/// <summary>
		/// Initializes the sequence event arguments object
		/// with a Sequence pair that can be fired via events
		/// </summary>
		/// <param name="spec">
		/// The specification for this sequence to be rendered.
		/// </param>
		/// <param name="sequence">
		/// The sequence item to be rendered.
		/// </param>
		public void Init(DesignTimeContentObject spec, SequenceImpl sequence)
		{
			// The setters are private, so Init is the only way to fill these. Both stay null until
			// it is called, and a later call replaces the two together.
			Specification = spec;
			Implementation = sequence;
		}

		#endregion // Public Member Functions
	}
}
