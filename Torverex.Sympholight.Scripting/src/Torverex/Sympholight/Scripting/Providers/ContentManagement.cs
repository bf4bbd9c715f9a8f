/*
 * Gives scripts the design-time effect lists and lets them apply or reset pending media effect
 * changes. Every public method first asks the locator's license manager to check the current
 * method as a getter, before doing any work. The three effect getters share one path: they fetch a
 * sequence of the requested effect type from the design-time content provider, pass it to the
 * layout content provider to set layout and group names, and then copy it into an array. Apply and
 * reset go to the exchanger that was captured when the object was built.
 */
namespace Torverex.Sympholight.Scripting.Providers
{
	using System.Collections.Generic;
	using System.Linq;

	using Torverex.Contracts.Content;
	using Torverex.Contracts.Content.Effects;
	using Torverex.Sympholight.Scripting.Management;
	using global::License.Attributes;

	[ScriptLicense(License.Contracts.Internal.LicenseOptions.ScriptWriteValues)]
	internal sealed class ContentManagement : IContentManagement
	{
		/// <summary>
		/// Read once in the constructor and never replaced, so apply and reset always reach the
		/// same exchanger instance.
		/// </summary>
		private readonly IMediaContentExchanger _mediaContentExchanger;

		/// <summary>
		/// Throws NullReferenceException, not ArgumentNullException, if the locator holds no
		/// exchanger, so this object can only be built after the locator is populated.
		/// </summary>
		internal ContentManagement()
		{
			this._mediaContentExchanger = ScriptServiceLocator.MediaContentExchanger;

			if (this._mediaContentExchanger == null)
			{
				throw new System.NullReferenceException("The " + nameof(IMediaContentExchanger) + " must not be null.");
			}
		}

		public IVideoEffect[] GetVideoEffects()
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(
				License.Contracts.Internal.LicenseApi.Getter,
				System.Reflection.MethodBase.GetCurrentMethod());

			IEnumerable<IVideoEffect> videoEffectsEnumerator = ScriptServiceLocator.DesignTimeContentProvider.GetEffects<IVideoEffect>();

			// The array below is built only after the layout provider has been given the same
			// sequence.
			ScriptServiceLocator.LayoutContentProvider.SetLayoutAndGroupName(videoEffectsEnumerator);

			return videoEffectsEnumerator.ToArray();
		}

		public IImageEffect[] GetImageEffects()
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(
				License.Contracts.Internal.LicenseApi.Getter,
				System.Reflection.MethodBase.GetCurrentMethod());

			IEnumerable<IImageEffect> imageEffectsEnumerator = ScriptServiceLocator.DesignTimeContentProvider.GetEffects<IImageEffect>();

			ScriptServiceLocator.LayoutContentProvider.SetLayoutAndGroupName(imageEffectsEnumerator);

			return imageEffectsEnumerator.ToArray();
		}

		public IEffect[] GetEffects()
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(
				License.Contracts.Internal.LicenseApi.Getter,
				System.Reflection.MethodBase.GetCurrentMethod());

			IEnumerable<IEffect> effectsEnumerable = ScriptServiceLocator.DesignTimeContentProvider.GetEffects<IEffect>();

			ScriptServiceLocator.LayoutContentProvider.SetLayoutAndGroupName(effectsEnumerable);

			return effectsEnumerable.ToArray();
		}

		public bool ApplyMediaEffectChanges()
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(
				License.Contracts.Internal.LicenseApi.Getter,
				System.Reflection.MethodBase.GetCurrentMethod());

			// Passes the exchanger's result back to the script unchanged.
			return this._mediaContentExchanger.Apply();
		}

		public void ResetMediaEffectChanges()
		{
			ScriptServiceLocator.LicenseManager.CheckMethodLicense(
				License.Contracts.Internal.LicenseApi.Getter,
				System.Reflection.MethodBase.GetCurrentMethod());

			this._mediaContentExchanger.Reset();
		}
	}
}
