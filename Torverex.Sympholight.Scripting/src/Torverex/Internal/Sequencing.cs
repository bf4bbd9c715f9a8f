/*
 * Lets scripts query sequences and drive their playback by identifier, reading
 * SympholightScripting.Instance.Sequences again on each call. Every public member first runs the
 * license check for the current method. Lookups by identifier throw SequenceNotFoundException
 * rather than returning null. Play, Pause, Stop, Resume and Finish resolve the sequence that way
 * and then call the matching method on it.
 */
using System;
using System.Linq;
using System.Reflection;
using Torverex.Contracts.Content;
using Torverex.Contracts.Exceptions;
using Torverex.License.Contracts.Internal;
using Torverex.Sympholight.Scripting.Api;

namespace Torverex.Internal
{
    [License( LicenseOptions.Sequencing )]
    internal sealed class Sequencing : ISequences
    {
        internal Sequencing()
        {
        }

        #region Implementation of ISequences

        public int Count
        {
            get
            {
                SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
                // Reads the length of the instance's sequence array on every call, so the count
                // follows any change there.
                return SympholightScripting.Instance.Sequences.Length;
            }
        }

        #endregion

        #region Implementation of ISequences

        public ISequence[] GetSequences()
        {
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            return SympholightScripting.Instance.Sequences;
        }

        public ISequence GetSequenceAt( int index )
        {
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            ISequence[] sequences = SympholightScripting.Instance.Sequences;

            // Only the upper bound is checked. With three sequences, index 3 fails here with the
            // custom message, while a negative index fails at the array access with the runtime's
            // own IndexOutOfRangeException.
            if ( index > sequences.Length - 1 )
            {
                throw new IndexOutOfRangeException( "There is no existing sequence at the index range." );
            }

            return sequences[index];
        }

        public ISequence GetSequenceByIdentifier( string identifier )
        {
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            // The null-conditional makes a null sequence array behave like no match. Identifiers
            // compare ordinally and case-sensitively, and the first match wins.
            ISequence sequence = SympholightScripting.Instance.Sequences?.FirstOrDefault( seqObj => seqObj.Identifier == identifier );

            if ( sequence is null )
            {
                throw new SequenceNotFoundException( "Sequence was not found by its identifier." );
            }

            return sequence;
        }

        public void Play( string identifier )
        {
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            // GetSequenceByIdentifier runs the license check again and throws
            // SequenceNotFoundException itself when nothing matches.
            ISequence sequence = GetSequenceByIdentifier( identifier );
            if ( sequence is null )
            {
                throw new SequenceNotFoundException( "Sequence was not found by its identifier." );
            }
            sequence.Play();
        }

        public void Pause( string identifier )
        {
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            ISequence sequence = GetSequenceByIdentifier( identifier );
            if ( sequence is null )
            {
                throw new SequenceNotFoundException( "Sequence was not found by its identifier." );
            }
            sequence.Pause();
        }

        public void Stop( string identifier )
        {
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            ISequence sequence = GetSequenceByIdentifier( identifier );
            if ( sequence is null )
            {
                throw new SequenceNotFoundException( "Sequence was not found by its identifier." );
            }
            sequence.Stop();
        }

        public void Resume( string identifier )
        {
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            ISequence sequence = GetSequenceByIdentifier( identifier );
            if ( sequence is null )
            {
                throw new SequenceNotFoundException( "Sequence was not found by its identifier." );
            }
            sequence.Resume();
        }

        public void Finish( string identifier )
        {
            SympholightScripting.Instance.CheckMethodLicense( LicenseApi.Scripting, MethodBase.GetCurrentMethod() );
            ISequence sequence = GetSequenceByIdentifier( identifier );
            if ( sequence is null )
            {
                throw new SequenceNotFoundException( "Sequence was not found by its identifier." );
            }
            sequence.Finish();
        }

        #endregion
    }
}
