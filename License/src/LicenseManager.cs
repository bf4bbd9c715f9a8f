/*
 * Decides whether a feature may be used through the Rest or the Script interface, going by the
 * licence level the protection service reports. The constructor reads the current level, fills one
 * feature set per interface and subscribes to level changes, each of which rebuilds both sets;
 * Dispose removes that subscription. HasLicense answers from the sets under a shared lock, and
 * CheckMethodLicense feeds it the feature named by the marker on a method or its declaring class,
 * throwing when that feature is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torverex.Base.Protection;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.License.Contracts.Internal;
using License.Attributes;

namespace License {
    internal class LicenseManager : ILicenseManager, IDisposable {
        #region private fields

        // The tiers of this manager on the levels of the protection service, in their order:
        // demo mode and no licence are below the lowest tier.
        private const LicenseLevel Lite = LicenseLevel.FullLicense;
        private const LicenseLevel Pro = LicenseLevel.FullLicenseContentManagementSystem;
        private const LicenseLevel Standard = LicenseLevel.DeveloperLicense;

        private readonly IProtectionService _protectionService;
        /// <summary>
        /// Features granted to each interface; both are rebuilt from scratch on every level change
        /// and are read or written only under _lockObject.
        /// </summary>
        private readonly HashSet<LicenseOptions> _scriptingLicenses;
        private readonly HashSet<LicenseOptions> _restLicenses;
        private readonly object _lockObject = new object();
        private volatile LicenseLevel _lastLicenseLevel;
        private bool _isDisposed;

        #endregion private fields

        public LicenseManager(IProtectionService protectionService) {
            _protectionService = protectionService;
            _scriptingLicenses = new HashSet<LicenseOptions>();
            _restLicenses = new HashSet<LicenseOptions>();
            // The sets are filled from the current level before the handler is attached, so
            // HasLicense has answers from construction on.
            _lastLicenseLevel = _protectionService.LicenseLevel;
            UpdateLicenses(_lastLicenseLevel);
            _protectionService.CurrentLicenseLevelChanged += HandleCurrentLicenseLevelChanged;
        }

        #region disposing

        public void Dispose() {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing) {
            if (!_isDisposed) {
                if (disposing) {
                    // Detaching drops the service's reference to this manager, so later level
                    // changes no longer rebuild the sets.
                    _protectionService.CurrentLicenseLevelChanged -= HandleCurrentLicenseLevelChanged;
                }
                _isDisposed = true;
            }
        }

        #endregion disposing

        #region ILicenseManager

        /// <summary>
        /// A single marker on the method decides, and the class marker is then ignored; otherwise
        /// the declaring type's single marker is checked, and with no marker on either the call
        /// returns without any check.
        /// </summary>
        public void CheckMethodLicense(LicenseApi api, MethodBase methodBase) {
            if (methodBase == null) {
                throw new ArgumentNullException(nameof(methodBase));
            }

            // GetCustomAttributes also matches every derived attribute, so a Rest marker and a
            // Script marker are read alike and checked against whichever api is passed.
            var attribute = (LicenseAttribute[])methodBase.GetCustomAttributes(typeof(LicenseAttribute));

            //check method attributes
            if (attribute.Length == 1) {
                if (!HasLicense(api, attribute[0].LicenseOptions)) {
                    throw new AccessViolationException("You have not the required permissions for this function: " + methodBase.Name);
                }
                return;
            }

            //check attribute on class
            attribute = (LicenseAttribute[])methodBase.DeclaringType?.GetCustomAttributes(typeof(LicenseAttribute));
            // The null check covers a method with no declaring type, where the null-conditional
            // call yields null instead of an array.
            if (attribute != null && attribute.Length == 1) {
                if (!HasLicense(api, attribute[0].LicenseOptions)) {
                    throw new AccessViolationException("You have not the required permissions for this class: " + methodBase.DeclaringType.Name);
                }
            }
        }

        /// <summary>
        /// Undefined is refused outright, while a value outside the enum throws. Example: at a
        /// level below Lite, Rest with None returns false but Script with None returns true.
        /// </summary>
        public bool HasLicense(LicenseApi api, LicenseOptions option) {
            lock (_lockObject) {
                switch (api) {
                    case LicenseApi.Undefined:
                        return false;

                    case LicenseApi.Rest:
                        return _restLicenses.Contains(option);

                    case LicenseApi.Script:
                        return _scriptingLicenses.Contains(option);

                    default:
                        throw new ArgumentOutOfRangeException(nameof(api), api, null);
                }
            }
        }

        #endregion ILicenseManager

        #region private methods

        /// <summary>
        /// The scripting interface always gets the base features, even below Lite, while the
        /// web interface gets nothing below Lite. Tier comparisons rely on the enum's numeric
        /// order.
        /// </summary>
        private void UpdateLicenses(LicenseLevel level) {
            // Both sets are rebuilt inside one lock, so a concurrent HasLicense never sees a
            // cleared or half-filled set.
            lock (_lockObject) {
                // Clearing first lets a lower level take features away, e.g. dropping from Pro to
                // Lite keeps the six base features but removes Alarmhandling.
                _restLicenses.Clear();
                if (level >= Lite) {
                    _restLicenses.Add(LicenseOptions.None);
                    _restLicenses.Add(LicenseOptions.Device);
                    _restLicenses.Add(LicenseOptions.Alarm);
                    _restLicenses.Add(LicenseOptions.History);
                    _restLicenses.Add(LicenseOptions.Recording);
                    _restLicenses.Add(LicenseOptions.Enduro);
                }
                if (level >= Pro) {
                    _restLicenses.Add(LicenseOptions.Alarmhandling);
                }

                // Scripting keeps the six base features at every level, so even demo mode or no
                // licence can use them.
                _scriptingLicenses.Clear();
                _scriptingLicenses.Add(LicenseOptions.None);
                _scriptingLicenses.Add(LicenseOptions.Device);
                _scriptingLicenses.Add(LicenseOptions.Alarm);
                _scriptingLicenses.Add(LicenseOptions.History);
                _scriptingLicenses.Add(LicenseOptions.Recording);
                _scriptingLicenses.Add(LicenseOptions.Enduro);
                if (level >= Pro) {
                    _scriptingLicenses.Add(LicenseOptions.Alarmhandling);
                }
                if (level >= Standard) {
                    _scriptingLicenses.Add(LicenseOptions.ManagementApi);
                }
            }
        }

        /// <summary>
        /// Runs on whatever thread the service raises the event on, which is why UpdateLicenses
        /// takes the lock.
        /// </summary>
        private void HandleCurrentLicenseLevelChanged(object sender, ValueChangedEventArgs<LicenseLevel> e) {
            _lastLicenseLevel = e.NewValue;
            UpdateLicenses(_lastLicenseLevel);
        }

        #endregion private methods
    }
}
