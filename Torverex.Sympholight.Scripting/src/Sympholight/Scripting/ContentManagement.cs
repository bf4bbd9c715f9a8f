/*
 * Exposes effects and pending media effect changes to scripts. Each method first runs the
 * scripting license check for itself, then forwards to the shared ScriptingContext. The effect
 * getters fetch effects of one interface type and let the effects service set their layout and
 * group name. They then return the effects as a new array. Apply and reset go to the media content
 * exchanger captured at construction.
 */
using Torverex.Contracts.Content;
using Torverex.Contracts.Content.Effects;
using Torverex.License.Contracts.Internal;
using System;
using System.Linq;
using System.Reflection;

namespace Sympholight.Scripting;
[LicenseRequirement(LicenseOptions.Content)]
sealed class ContentManagement : IContentManagement
{
	private readonly IMediaContentExchanger _mediaContentExchanger;
	/// <summary>
	/// Reads the exchanger once from ScriptingContext, so the context must be populated before
	/// construction. A null exchanger raises NullReferenceException here rather than on a later
	/// Apply or Reset call.
	/// </summary>
	internal ContentManagement()
	{
		this._mediaContentExchanger = ScriptingContext.MediaContentExchanger;
		if (this._mediaContentExchanger == null)
		{
			throw new NullReferenceException("mediaContentExchanger is null");
		}
	}
	public IVideoEffect[] GetVideoEffects()
	{
		ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		var videoEffects = ScriptingContext.Effects.GetEffects<IVideoEffect>();
		ScriptingContext.Effects.SetLayoutAndGroupName(videoEffects);
		return videoEffects.ToArray();
	}
	public IImageEffect[] GetImageEffects()
	{
		ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		var imageEffects = ScriptingContext.Effects.GetEffects<IImageEffect>();
		ScriptingContext.Effects.SetLayoutAndGroupName(imageEffects);
		return imageEffects.ToArray();
	}
	public IEffect[] GetEffects()
	{
		ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		var effects = ScriptingContext.Effects.GetEffects<IEffect>();
		ScriptingContext.Effects.SetLayoutAndGroupName(effects);
		return effects.ToArray();
	}
	public bool ApplyMediaEffectChanges()
	{
		ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		return this._mediaContentExchanger.Apply();
	}
	public void ResetMediaEffectChanges()
	{
		ScriptingContext.License.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
		this._mediaContentExchanger.Reset();
	}
}
