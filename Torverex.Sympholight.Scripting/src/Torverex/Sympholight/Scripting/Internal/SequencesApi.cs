/*
 * Gives scripts read access and playback control over the host's sequences. Every member calls
 * CheckMethodLicense and then reads ScriptingHost.Current.Sequences afresh, so no sequence list is
 * cached here. The playback methods resolve an identifier through GetSequenceByIdentifier, which
 * throws SequenceNotFoundException when nothing matches, and then call the matching method on that
 * sequence; the license check therefore runs twice per playback call.
 */
using System;
using System.Linq;
using System.Reflection;

using Torverex.Contracts.Content;
using Torverex.Contracts.Exceptions;
using Torverex.License.Contracts.Internal;
using Torverex.Sympholight.Scripting.Api;

namespace Torverex.Sympholight.Scripting.Internal
{
    [LicenseRequirement(LicenseOptions.ScriptingStarter)]
    internal sealed class SequencesApi : ISequences
    {
        #region Public methods
        public int Count
        {
            get
            {
                ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
                return ScriptingHost.Current.Sequences.Length;
            }
        }

        /// <summary>
        /// Returns the host's sequence array as given, without wrapping its elements.
        /// </summary>
        public ISequence[] GetSequences()
        {
            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return ScriptingHost.Current.Sequences;
        }

        /// <summary>
        /// Only the upper bound is checked: with three sequences, index 3 gives 3 &gt; 2 and throws
        /// with this class's message, while a negative index fails in the array access with the
        /// runtime's own IndexOutOfRangeException.
        /// </summary>
        public ISequence GetSequenceAt(int index)
        {
            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            ISequence[] sequences = ScriptingHost.Current.Sequences;
            if (index > sequences.Length - 1)
            {
                throw new IndexOutOfRangeException(Texts.Texts.String_8618);
            }
            return sequences[index];
        }

        public ISequence GetSequenceByIdentifier(string identifier)
        {
            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // Takes the first sequence whose Identifier equals the argument by string ==, so with
            // duplicates the earliest one wins; a null Sequences array yields null here and leads
            // to the not-found exception.
            ISequence sequence = ScriptingHost.Current.Sequences?.FirstOrDefault(x => x.Identifier == identifier);
            if (sequence == null)
            {
                throw new SequenceNotFoundException(Texts.Texts.String_8717);
            }

            return sequence;
        }

        /// <summary>
        /// Resolves the sequence on every call and forwards to ISequence.Play; Pause, Stop, Resume
        /// and Finish follow the same pattern.
        /// </summary>
        public void Play(string identifier)
        {
            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var currentSequence = GetSequenceByIdentifier(identifier);
            if (currentSequence == null)
            {
                throw new SequenceNotFoundException(Texts.Texts.String_8717);
            }
            currentSequence.Play();
        }

        public void Pause(string identifier)
        {
            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var currentSequence = GetSequenceByIdentifier(identifier);
            if (currentSequence == null)
            {
                throw new SequenceNotFoundException(Texts.Texts.String_8717);
            }
            currentSequence.Pause();
        }

        public void Stop(string identifier)
        {
            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var currentSequence = GetSequenceByIdentifier(identifier);
            if (currentSequence == null)
            {
                throw new SequenceNotFoundException(Texts.Texts.String_8717);
            }
            currentSequence.Stop();
        }

        public void Resume(string identifier)
        {
            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var currentSequence = GetSequenceByIdentifier(identifier);
            if (currentSequence == null)
            {
                throw new SequenceNotFoundException(Texts.Texts.String_8717);
            }
            currentSequence.Resume();
        }

        public void Finish(string identifier)
        {
            ScriptingHost.Current.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var currentSequence = GetSequenceByIdentifier(identifier);
            if (currentSequence == null)
            {
                throw new SequenceNotFoundException(Texts.Texts.String_8717);
            }
            currentSequence.Finish();
        }
        #endregion
    }
}
