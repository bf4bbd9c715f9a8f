/*
 * Contract for a service exposing the current license level, DMX credits and feature flags, each
 * with a change event carrying ValueChangedEventArgs, plus a settable IsEnabled switch.
 */
using System.Diagnostics.CodeAnalysis;
using Torverex.Contracts.Internal.EventArgs;
using System;

namespace Torverex.Base.Protection
{
  internal interface IProtectionService
  {
    bool IsEnabled { get; set; }
    LicenseLevel LicenseLevel { get; }
    int DmxCredits { get; }
    SympholightDongleFeatures Features { get; }
    event EventHandler<ValueChangedEventArgs<LicenseLevel>> CurrentLicenseLevelChanged;
    event EventHandler<ValueChangedEventArgs<int>> DmxCreditsChanged;
    event EventHandler<ValueChangedEventArgs<SympholightDongleFeatures>> FeaturesChanged;
  }
}
