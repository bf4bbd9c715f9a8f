/*
 * Exposes the runtime content provider's sequences to scripts: counting, listing, looking up by
 * index or identifier, and driving playback of one sequence by identifier. Every public member
 * first checks the script license for the calling method, then reads the provider's Sequences
 * array anew, so nothing is cached here. The playback methods resolve the sequence through
 * GetSequenceByIdentifier and forward the call to it.
 */
namespace Torverex.Sympholight.Scripting.Providers
{
	using System.Linq;
	using System.Reflection;
	using Contracts.Content;
	using Torverex.Contracts.Exceptions;
	using global::License.Attributes;
	using Torverex.License.Contracts.Internal;
	using Sympholight.Scripting.Management;

	[ScriptLicense(LicenseOptions.FullFeatured)]
	internal sealed class Sequences : ISequences
	{
		#region Create + Cleanup
		//---------------------------------------------------

		internal Sequences()
		{
		}

		//---------------------------------------------------
		#endregion

		public int Count
		{
			get
			{
				// MethodBase.GetCurrentMethod() passes this getter itself, so the license is
				// checked for each member separately.
				ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());
				return ScriptServiceLocator.RuntimeContentProvider.Sequences.Length;
			}
		}

		public ISequence[] GetSequences()
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());
			// This method adds no copy or wrapping of its own around the provider's array.
			return ScriptServiceLocator.RuntimeContentProvider.Sequences;
		}

		public ISequence GetSequenceAt(int index)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());
			var sequences = ScriptServiceLocator.RuntimeContentProvider.Sequences;
			// Only the upper bound is checked here: with 3 sequences, index 3 fails this test (3 >
			// 2), while a negative index passes and the array access below throws
			// IndexOutOfRangeException itself.
			if (index > sequences.Length - 1)
			{
				throw new System.IndexOutOfRangeException("Index was out of range. Must be non-negative and less than the size of the array.");
			}

			return sequences[index];
		}

		public ISequence GetSequenceByIdentifier(string identifier)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());
			// A null Sequences array yields null through ?. and so ends in the same not-found
			// exception; with duplicate identifiers the first match wins.
			var sequence = ScriptServiceLocator.RuntimeContentProvider.Sequences?.FirstOrDefault(item => item.Identifier == identifier);
			if (sequence == null)
			{
				throw new SequenceNotFoundException("A sequence with the specified identifier could not be found.");
			}

			return sequence;
		}

		public void Play(string identifier)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());
			// Runs a second license check for GetSequenceByIdentifier and throws
			// SequenceNotFoundException when no sequence matches.
			var sequence = GetSequenceByIdentifier(identifier);
			if (sequence == null)
			{
				throw new SequenceNotFoundException("A sequence with the specified identifier could not be found.");
			}
			sequence.Play();
		}

		public void Pause(string identifier)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());
			var sequence = GetSequenceByIdentifier(identifier);
			if (sequence == null)
			{
				throw new SequenceNotFoundException("A sequence with the specified identifier could not be found.");
			}
			sequence.Pause();
		}

		public void Stop(string identifier)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());
			var sequence = GetSequenceByIdentifier(identifier);
			if (sequence == null)
			{
				throw new SequenceNotFoundException("A sequence with the specified identifier could not be found.");
			}
			sequence.Stop();
		}

		public void Resume(string identifier)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());
			var sequence = GetSequenceByIdentifier(identifier);
			if (sequence == null)
			{
				throw new SequenceNotFoundException("A sequence with the specified identifier could not be found.");
			}
			sequence.Resume();
		}

		public void Finish(string identifier)
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.ApplicationProperties, MethodBase.GetCurrentMethod());
			var sequence = GetSequenceByIdentifier(identifier);
			if (sequence == null)
			{
				throw new SequenceNotFoundException("A sequence with the specified identifier could not be found.");
			}
			sequence.Finish();
		}
	}
}
