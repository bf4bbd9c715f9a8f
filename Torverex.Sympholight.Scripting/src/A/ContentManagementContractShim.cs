/*
 * Gives scripts effect lists and the apply and reset of media-effect changes through
 * IContentManagement. Effect lookups go to Shim.P, and apply and reset go to an
 * IMediaContentExchanger that is resolved once when the object is built. Every public method first
 * calls CheckMethodLicense with LicenseApi.Scripting and its own MethodBase, then does its work.
 */
using Torverex.Contracts.Content;
using Torverex.Contracts.Content.Effects;
using Torverex.License;
using Torverex.License.Contracts.Internal;
using S;
using System;
using System.Linq;
using System.Reflection;

namespace A;

[TypeShim(LicenseOptions.Included)]
internal sealed class ContentManagementContractShim : IContentManagement
{
    private readonly IMediaContentExchanger _mediaContentExchanger;

    internal ContentManagementContractShim()
    {
        // The exchanger is resolved only here, and a null result throws NullReferenceException. So
        // the object is never built without one, and Apply and Reset below never run against a
        // null field.
        _mediaContentExchanger = Shim.P.Resolve<IMediaContentExchanger>() ??
                                 throw new NullReferenceException(DecodeStrings.CONTAINER_COULD_NOT_RESOLVE);
    }

    public IVideoEffect[] GetVideoEffects()
    {
        Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
        var videoEffects = Shim.P.GetEffects<IVideoEffect>();
        // SetLayoutAndGroupName is given the collection before ToArray, so the array is built only
        // after that call has run.
        Shim.P.SetLayoutAndGroupName(videoEffects);

        return videoEffects.ToArray();
    }

    public IImageEffect[] GetImageEffects()
    {
        Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
        var imageEffects = Shim.P.GetEffects<IImageEffect>();
        Shim.P.SetLayoutAndGroupName(imageEffects);

        return imageEffects.ToArray();
    }

    public IEffect[] GetEffects()
    {
        Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
        var allEffects = Shim.P.GetEffects<IEffect>();
        Shim.P.SetLayoutAndGroupName(allEffects);

        return allEffects.ToArray();
    }

    public bool ApplyMediaEffectChanges()
    {
        Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
        return _mediaContentExchanger.Apply();
    }

    public void ResetMediaEffectChanges()
    {
        Shim.P.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
        _mediaContentExchanger.Reset();
    }
}
