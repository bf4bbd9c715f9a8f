/*
 * Gives scripts access to media effects, and is tagged with the ContentManagement script license
 * option. Every public method first has the license manager check the calling method, then
 * forwards the work. Effect queries go to the media library provider from ScriptServiceLocator.
 * Apply and reset go to the media content exchanger, which is captured when the instance is built.
 * ScriptServiceLocator.MediaContentExchanger must therefore be registered before construction, and
 * MediaLibraryProvider and LicenseManager before any call.
 */
namespace A {
    using Autofac;
    using License.Attributes;
    using License.Contracts;
    using Torverex.Contracts;
    using Torverex.Contracts.Content;
    using Torverex.Contracts.Content.Effects;
    using Torverex.Contracts.Devices;
    using Torverex.Contracts.Dmx;
    using Torverex.Contracts.Exceptions;
    using Torverex.Contracts.Internal;
    using Torverex.Contracts.Internal.Content;
    using Torverex.Contracts.Internal.UserAccess;
    using Torverex.Contracts.Providers;
    using Torverex.Contracts.Rdm;
    using Torverex.Contracts.Scheduler;
    using Torverex.Contracts.UserAccess;
    using Torverex.Sympholight.Scripting.Api;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Reflection;
    
    [ScriptLicense(License.LicenseOptions.ContentManagement)]
    internal sealed class ScriptContentManagement : IContentManagement {
        
        private readonly IMediaContentExchanger mediaContentExchanger;

        internal ScriptContentManagement() {
            // The exchanger is read once here. The locator's setter never replaces a set value, so
            // the captured reference stays the current one.
            this.mediaContentExchanger = ScriptServiceLocator.MediaContentExchanger;
            if (object.ReferenceEquals(this.mediaContentExchanger, null)) {
                // Construction fails with NullReferenceException if the host has not registered
                // the exchanger yet.
                throw new NullReferenceException(EME.H(338));
            }
        }
        
        public IVideoEffect[] GetVideoEffects() {
            // Passes this method's own reflection info, so the license check is made against
            // GetVideoEffects itself.
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IEnumerable<IVideoEffect> effects = ScriptServiceLocator.MediaLibraryProvider.GetEffects<IVideoEffect>();
            // The same sequence is handed to SetLayoutAndGroupName first and only then copied into
            // the returned array.
            ScriptServiceLocator.MediaLibraryProvider.SetLayoutAndGroupName(effects);
            return effects.ToArray();
        }
        
        public IImageEffect[] GetImageEffects() {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IEnumerable<IImageEffect> effects = ScriptServiceLocator.MediaLibraryProvider.GetEffects<IImageEffect>();
            ScriptServiceLocator.MediaLibraryProvider.SetLayoutAndGroupName(effects);
            return effects.ToArray();
        }
        
        public IEffect[] GetEffects() {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IEnumerable<IEffect> effects = ScriptServiceLocator.MediaLibraryProvider.GetEffects<IEffect>();
            ScriptServiceLocator.MediaLibraryProvider.SetLayoutAndGroupName(effects);
            // Same flow as the typed queries, but requested as IEffect, so every effect type the
            // provider yields for that type argument is returned.
            return effects.ToArray();
        }
        
        public bool ApplyMediaEffectChanges() {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            // Returns whatever the exchanger reports for applying the pending media effect
            // changes.
            return this.mediaContentExchanger.Apply();
        }
        
        public void ResetMediaEffectChanges() {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(License.LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            // Counterpart of ApplyMediaEffectChanges, and forwarded to the exchanger in the same
            // way.
            this.mediaContentExchanger.Reset();
        }
    }
}
