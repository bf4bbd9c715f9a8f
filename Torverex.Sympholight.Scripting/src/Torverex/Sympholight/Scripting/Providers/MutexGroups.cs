/*
 * Lets scripts list mutex groups and control one by id: play, stop, pause, resume and step between
 * sequences. Each public member checks its own license, then resolves the group through the
 * private lookup. That lookup checks its license again and turns a missing group into
 * MutexGroupNotFoundException, so the control methods never act on null. The runtime content
 * provider is read from ScriptServiceLocator once, in the constructor.
 */
using System;
using System.Linq;
using System.Reflection;
using Torverex.Contracts.Content;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Providers;
using Torverex.Sympholight.Scripting.Management;
using Torverex.Sympholight.Scripting.Properties;
using License.Attributes;
using Torverex.License.Contracts.Internal;

namespace Torverex.Sympholight.Scripting.Providers
{
    [ScriptLicense(LicenseOptions.LicensedRuntime)]
    internal sealed class MutexGroups : IMutexGroups
    {
        private readonly IRuntimeContentProvider _runtimeContentProvider;

        internal MutexGroups()
        {
            _runtimeContentProvider = ScriptServiceLocator.RuntimeContentProvider;
            // A missing provider raises ArgumentNullException naming the field, so the object
            // cannot exist without it.
            if (_runtimeContentProvider == null)
                throw new ArgumentNullException(nameof(_runtimeContentProvider));
        }

        public IMutexGroup[] GetMutexGroups()
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            // ToArray copies the provider's current groups into a new array, so later changes to
            // the provider's collection do not change which groups the caller holds.
            return _runtimeContentProvider.MutexGroups.ToArray();
        }

        public IMutexGroup GetMutexGroupBy(int mutexGroupId)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            return GetMutexGroupById(mutexGroupId);
        }

        public void Play(int mutexGroupId)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            GetMutexGroupById(mutexGroupId).Play();
        }

        public void Stop(int mutexGroupId)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            GetMutexGroupById(mutexGroupId).Stop();
        }

        public void Pause(int mutexGroupId)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            GetMutexGroupById(mutexGroupId).Pause();
        }

        public void Resume(int mutexGroupId)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            // Resume maps onto the group's Continue method.
            GetMutexGroupById(mutexGroupId).Continue();
        }

        public void NextSequence(int mutexGroupId)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            GetMutexGroupById(mutexGroupId).NextSequence();
        }

        public void PreviousSequence(int mutexGroupId)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            GetMutexGroupById(mutexGroupId).PreviousSequence();
        }

        private IMutexGroup GetMutexGroupById(int mutexGroupId)
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Runtime, MethodBase.GetCurrentMethod());

            var mutexGroup = _runtimeContentProvider.GetMutexGroup(mutexGroupId);

            // A null from the provider means no group has that id. The id is formatted into the
            // resource message, so id 7 shows up in the exception text.
            if (mutexGroup == null)
                throw new MutexGroupNotFoundException(
                    string.Format(Resources.MutexGroupNotFoundException, mutexGroupId));

            return mutexGroup;
        }
    }
}
