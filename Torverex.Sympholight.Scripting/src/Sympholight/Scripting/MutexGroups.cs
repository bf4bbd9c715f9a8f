using Torverex.Contracts.Content;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Providers;
using Torverex.License;
using Torverex.License.Contracts.Internal;
using System;
using System.Linq;
using System.Reflection;

namespace Sympholight.Scripting
{
    /// <summary>
    /// Controls mutually exclusive show groups by id. Every action looks up the group first, so an
    /// unknown id throws MutexGroupNotFoundException and nothing is played.
    /// </summary>
    [LicenseOptions(LicenseOptions.ScriptingProOnly)]
    internal sealed class MutexGroups : IMutexGroups
    {
        private readonly IRuntimeContentProvider myRuntimeContentProvider;

        /// <summary>
        /// Fails construction when the component provides no runtime content.
        /// </summary>
        internal MutexGroups()
        {
            myRuntimeContentProvider = Component.Instance;
            if (myRuntimeContentProvider == null) throw new ArgumentNullException("myRuntimeContentProvider");
        }

        #region Public methods

        #region GetMutexGroups

        /// <summary>
        /// Use this method to get all mutex group.
        /// </summary>
        public IMutexGroup[] GetMutexGroups()
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // Returns a copy of the groups taken at the time of the call.
            return myRuntimeContentProvider.MutexGroups.ToArray();
        }
        #endregion GetMutexGroups

        #region GetMutexGroup

        /// <summary>
        /// Use this method to get a specific mutex group.
        /// </summary>
        public IMutexGroup GetMutexGroupBy(int mutexGroupId)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return GetMutexGroup(mutexGroupId);
        }
        #endregion GetMutexGroup

        #region Play

        /// <summary>
        /// Use this method to start playing the mutex group.
        /// </summary>
        public void Play(int mutexGroupId)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            GetMutexGroup(mutexGroupId).Play();
        }

        #endregion Play

        #region Stop

        /// <summary>
        /// Use this method to stop playing the mutex group.
        /// </summary>
        public void Stop(int mutexGroupId)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            GetMutexGroup(mutexGroupId).Stop();
        }

        #endregion Stop

        #region Pause

        /// <summary>
        /// Use this method to pause playing the mutex group.
        /// </summary>
        public void Pause(int mutexGroupId)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            GetMutexGroup(mutexGroupId).Pause();
        }

        #endregion Pause

        #region Resume

        /// <summary>
        /// Use this method to resume playing the mutex group.
        /// </summary>
        public void Resume(int mutexGroupId)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // Resume maps to the group's Continue call.
            GetMutexGroup(mutexGroupId).Continue();
        }

        #endregion Resume

        #region NextSequence

        /// <summary>
        /// Use this method to advance to the next sequence of the mutex group.
        /// </summary>
        public void NextSequence(int mutexGroupId)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            GetMutexGroup(mutexGroupId).NextSequence();
        }

        #endregion NextSequence

        #region PreviousSequence

        /// <summary>
        /// Use this method to go back to the previous sequence of the mutex group.
        /// </summary>
        public void PreviousSequence(int mutexGroupId)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            GetMutexGroup(mutexGroupId).PreviousSequence();
        }

        #endregion PreviousSequence

        #endregion Public methods

        #region private methods

        /// <summary>
        /// This is the single lookup point, so a null group is never returned to callers.
        /// </summary>
        private IMutexGroup GetMutexGroup(int mutexGroupId)
        {
            Component.Instance.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            var mutexGroup = myRuntimeContentProvider.GetMutexGroup(mutexGroupId);
            if (mutexGroup == null)
                throw new MutexGroupNotFoundException(string.Format(Strings.MutexGroupNotFoundException,
                    mutexGroupId));

            return mutexGroup;
        }
        #endregion private methods
    }
}
