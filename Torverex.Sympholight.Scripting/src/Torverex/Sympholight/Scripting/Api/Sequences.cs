using System;
using System.Linq;
using System.Reflection;
using Torverex.Contracts;
using Torverex.Contracts.Content;
using Torverex.Contracts.Exceptions;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Api
{
    /// <summary>
    /// The ScriptSequences API.
    /// </summary>
    /// <seealso cref="Torverex.Contracts.Content.ISequences" />
    /// <example>
    /// <para>This example is showing how to get a list of all sequences. All sequences will be set to play repeat and the sequences will be played once.</para>
    /// <code source="..\Torverex.Sympholight.Scripting.Api.Examples\Api\SequenceExamples.cs" region="Example_Sequences" language="csharp" />
    /// </example>
    [WORKS_WITH_MINIMUM_LICENSE_TYPE(LicenseOptions.Free)]
    sealed class Sequences : ISequences
    {
        /// <summary>
        /// Gets the existing count of sequence.
        /// </summary>
        /// <value>
        /// Returns the count of sequences.
        /// </value>
        public int Count
        {
            get
            {
                Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                // The license is checked on every read.
                return Hub.Instance.Sequences.Length;
            }
        }

        /// <summary>
        /// Returns an array of ISequences.
        /// </summary>
        /// <returns></returns>
        public ISequence[] GetSequences()
        {
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // Returns the hub's array directly rather than a copy.
            return Hub.Instance.Sequences;
        }

        /// <summary>
        /// Gets a sequence by its index.
        /// </summary>
        /// <param name="index">Index of a sequence. First sequence has index 0.</param>
        /// <returns>Returns an instance of type <see cref="ISequence"/></returns>
        /// <exception cref="IndexOutOfRangeException">Throws when index is out of range of the ISequences.</exception>
        public ISequence GetSequenceAt(int index)
        {
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var sequences = Hub.Instance.Sequences;
            // Only the upper bound is checked here. A negative index reaches the array indexer,
            // which also throws IndexOutOfRangeException.
            if (index > sequences.Length - 1)
            {
                throw new IndexOutOfRangeException("Index is out of bounds");
            }
            return sequences[index];
        }

        /// <summary>
        /// Return the Sequence by its identifier
        /// </summary>
        /// <param name="identifier">Identifier of the Sequence</param>
        /// <returns>Returns an instance of type <see cref="ISequence"/></returns>
        public ISequence GetSequenceByIdentifier(string identifier)
        {
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // A null sequence array from the hub is treated like no match. With duplicate
            // identifiers the first sequence wins, and comparison is ordinal.
            var sequence = Hub.Instance.Sequences?.FirstOrDefault(s => s.Identifier == identifier);
            if (sequence == null)
            {
                // Unlike scheduler lookups, a missing sequence raises an exception instead of
                // returning null.
                throw new SequenceNotFoundException("Could not find Sequence identified by the given identifier.");
            }
            return sequence;
        }

        /// <summary>
        /// Starts the playback of the sequence identified by the <see cref="string">identifier</see>.
        /// </summary>
        /// <param name="identifier">Identifier of the Sequence to play.</param>
        public void Play(string identifier)
        {
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // The lookup checks the license again and throws SequenceNotFoundException itself when
            // nothing matches.
            var sequence = GetSequenceByIdentifier(identifier);
            if (sequence == null)
            {
                throw new SequenceNotFoundException("Could not find Sequence identified by the given identifier.");
            }

            sequence.Play();
        }

        /// <summary>
        /// Pauses the playback of the sequence identified by the <see cref="string">identifier</see>.
        /// </summary>
        /// <param name="identifier">Identifier of the Sequence to pause.</param>
        public void Pause(string identifier)
        {
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // The lookup throws SequenceNotFoundException when the identifier matches no sequence.
            var sequence = GetSequenceByIdentifier(identifier);
            if (sequence == null)
            {
                throw new SequenceNotFoundException("Could not find Sequence identified by the given identifier.");
            }

            sequence.Pause();
        }

        /// <summary>
        /// Stops the playback of the sequence identified by the <see cref="string">identifier</see>.
        /// </summary>
        /// <param name="identifier">Identifier of the Sequence to stop.</param>
        public void Stop(string identifier)
        {
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // The lookup throws SequenceNotFoundException when the identifier matches no sequence.
            var sequence = GetSequenceByIdentifier(identifier);
            if (sequence == null)
            {
                throw new SequenceNotFoundException("Could not find Sequence identified by the given identifier.");
            }

            sequence.Stop();
        }

        /// <summary>
        /// Resumes a paused sequence identified by the <see cref="string">identifier</see>.
        /// </summary>
        /// <param name="identifier">Identifier of the sequence.</param>
        public void Resume(string identifier)
        {
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // The lookup throws SequenceNotFoundException when the identifier matches no sequence.
            var sequence = GetSequenceByIdentifier(identifier);
            if (sequence == null)
            {
                throw new SequenceNotFoundException("Could not find Sequence identified by the given identifier.");
            }

            sequence.Resume();
        }

        /// <summary>
        /// Resumes a paused sequence identified by the <see cref="string">identifier</see> and stops as soon as the last cue in the sequence is displayed.
        /// </summary>
        /// <remarks>If the <see cref="ISequence"/> was in 'Loop' by the play command it will now stop as soon as the last Cue in the <see cref="ISequence"/> is displayed.</remarks>
        /// <param name="identifier">Identifier of the <see cref="ISequence"/>.</param>
        public void Finish(string identifier)
        {
            Hub.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // The lookup throws SequenceNotFoundException when the identifier matches no sequence.
            var sequence = GetSequenceByIdentifier(identifier);
            if (sequence == null)
            {
                throw new SequenceNotFoundException("Could not find Sequence identified by the given identifier.");
            }

            sequence.Finish();
        }
    }
}
