using Autofac;
using Torverex.Contracts.Content;
using Torverex.Contracts.Exceptions;
using License.Attributes;
using License;
using System;
using System.Linq;
using System.Reflection;

namespace A
{
    /// <summary>
    /// Script API of the ISequences type.
    /// </summary>
    [ScriptLicense(LicenseOptions.ScreenReplicationApi)]
    internal sealed class SequencesScriptApi : ISequences
    {
        /// <summary>
        /// Internal constructor.
        /// </summary>
        internal SequencesScriptApi()
        {

        }

        /// <summary>
        /// Gets the sequences count.
        /// </summary>
        public int Count
        {
            get
            {
                // The count is read from the sequences on each call, so it can change between
                // calls.
                JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return JTE.H.Sequences.Length;
            }
        }

        /// <summary>
        /// Gets all the available sequences.
        /// </summary>
        /// <returns>Collection of sequences.</returns>
        public ISequence[] GetSequences()
        {
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // Returns the sequences as they come from JTE.H, without wrapping, unlike the RDM API.
            return JTE.H.Sequences;
        }

        /// <summary>
        /// Gets a sequence at a given index.
        /// </summary>
        /// <param name="index">Index of the sequence.</param>
        /// <returns>Instance of ISequence.</returns>
        public ISequence GetSequenceAt(int index)
        {
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var sequences = JTE.H.Sequences;
            // Only the upper bound is checked. A negative index fails on the array access itself
            // with IndexOutOfRangeException.
            if (index > sequences.Length - 1)
            {
                throw new IndexOutOfRangeException("Index passed out of range.");
            }

            return sequences[index];
        }

        /// <summary>
        /// Gets a sequence by identifier.
        /// </summary>
        /// <param name="identifier">Identifier of the sequence.</param>
        /// <returns>Instance of ISequence if it is found.</returns>
        public ISequence GetSequenceByIdentifier(string identifier)
        {
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // The comparison is ordinal and case-sensitive. A null identifier matches only a
            // sequence whose Identifier is null.
            var sequence = JTE.H.Sequences?.FirstOrDefault(j => j.Identifier == identifier);
            if (sequence == null)
            {
                throw new SequenceNotFoundException("Sequence not found by identifier.");
            }

            return sequence;
        }

        /// <summary>
        /// Plays a sequence.
        /// </summary>
        /// <param name="identifier">Identifier of the sequence.</param>
        public void Play(string identifier)
        {
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // GetSequenceByIdentifier already throws when nothing matches, so the null check below
            // is never reached. The licence is checked twice on this path.
            var sequence = GetSequenceByIdentifier(identifier);
            if (sequence == null)
            {
                throw new SequenceNotFoundException("Sequence not found by identifier.");
            }

            sequence.Play();
        }

        /// <summary>
        /// Pauses a sequence.
        /// </summary>
        /// <param name="identifier">Identifier of the sequence.</param>
        public void Pause(string identifier)
        {
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var sequence = GetSequenceByIdentifier(identifier);
            if (sequence == null)
            {
                throw new SequenceNotFoundException("Sequence not found by identifier.");
            }

            sequence.Pause();
        }

        /// <summary>
        /// Stops a sequence.
        /// </summary>
        /// <param name="identifier">Identifier of the sequence.</param>
        public void Stop(string identifier)
        {
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var sequence = GetSequenceByIdentifier(identifier);
            if (sequence == null)
            {
                throw new SequenceNotFoundException("Sequence not found by identifier.");
            }

            sequence.Stop();
        }

        /// <summary>
        /// Resumes a sequence.
        /// </summary>
        /// <param name="identifier">Identifier of the sequence.</param>
        public void Resume(string identifier)
        {
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var sequence = GetSequenceByIdentifier(identifier);
            if (sequence == null)
            {
                throw new SequenceNotFoundException("Sequence not found by identifier.");
            }

            sequence.Resume();
        }

        /// <summary>
        /// Finishes a sequence.
        /// </summary>
        /// <param name="identifier">Identifier of the sequence.</param>
        public void Finish(string identifier)
        {
            JTE.H.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var sequence = GetSequenceByIdentifier(identifier);
            if (sequence == null)
            {
                throw new SequenceNotFoundException("Sequence not found by identifier.");
            }

            sequence.Finish();
        }
    }
}
