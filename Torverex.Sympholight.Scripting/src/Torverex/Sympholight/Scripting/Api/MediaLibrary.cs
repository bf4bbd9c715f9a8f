/*
 * Gives scripts access to the media library: listing items, removing an item or checking its use
 * by id, and creating encoding parameters and video import jobs. Its three providers are all taken
 * from the scripting runtime singleton at construction, which throws NullReferenceException if any
 * is missing. Every public member checks the scripting license for itself first.
 */
using System;
using System.Linq;
using Torverex.Contracts.Content;
using Torverex.Contracts.Exceptions;
using Torverex.Contracts.Internal.Content;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.Providers;
using Torverex.Contracts.UserAccess;
using License;
using License.Attributes;
namespace Torverex.Sympholight.Scripting.Api;

[ScriptLicenseAttribute(LicenseOptions.Basic)]
internal sealed class MediaLibrary : IMediaLibrary
{
	private readonly IMediaLibraryProvider mediaLibraryProvider;

	private readonly IDesignTimeContentProvider contentProvider;

	private readonly IUserJobFactory jobFactory;

	public IEncodingParameters CreateEncodingParameters()
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
		return new EncodingParameters();
	}

	public IEncodingParameters CreateEncodingParameters(int width, int height, int bitRate)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
		return new EncodingParameters(width, height, bitRate);
	}

	public IMediaLibraryItem[] Items
	{
		get
		{
			ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
			// Items are ordered by DisplayName with the default string comparer. The order is
			// stable, so equal names keep the provider's order. Cast then exposes the internal
			// item type through the public interface.
			return Enumerable.ToArray(Enumerable.Cast<IMediaLibraryItem>(Enumerable.OrderBy(mediaLibraryProvider.Items, (IMediaLibraryItemInternal item) => item.DisplayName)));
		}
	}

	public IMediaLibraryItem[] ItemsTree
	{
		get
		{
			ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
			// Sorting applies only to the sequence the provider returns for the tree, with the
			// same DisplayName ordering as Items.
			return Enumerable.ToArray(Enumerable.Cast<IMediaLibraryItem>(Enumerable.OrderBy(mediaLibraryProvider.ItemTree, (IMediaLibraryItemInternal item) => item.DisplayName)));
		}
	}

	internal MediaLibrary()
	{
		mediaLibraryProvider = ScriptingRuntime.Instance;
		if (mediaLibraryProvider == null)
		{
			throw new System.NullReferenceException(EncryptedStrings.Get(1140));
		}
		contentProvider = ScriptingRuntime.Instance;
		if (contentProvider == null)
		{
			throw new System.NullReferenceException(EncryptedStrings.Get(1227));
		}
		jobFactory = ScriptingRuntime.Instance;
		if (jobFactory == null)
		{
			throw new System.NullReferenceException(EncryptedStrings.Get(1324));
		}
	}

	public bool TryRemoveMediaLibraryItem(Guid id)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
		// An empty id throws instead of returning false, so callers can tell bad input from an
		// unknown item.
		if (id == Guid.Empty)
		{
			throw new ArgumentException(EncryptedStrings.Get(810), EncryptedStrings.Get(881));
		}
		// An unknown id returns false without calling Remove.
		if (mediaLibraryProvider.Contains(id))
		{
			mediaLibraryProvider.Remove(id);
			return true;
		}
		return false;
	}

	public bool IsItemInUse(Guid id)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
		if (id == Guid.Empty)
		{
			throw new ArgumentException(EncryptedStrings.Get(810), EncryptedStrings.Get(881));
		}
		// Usage is checked only for ids the library contains. Unknown ids report not in use.
		if (mediaLibraryProvider.Contains(id))
		{
			return contentProvider.IsInUse(id);
		}
		return false;
	}

	public IImportVideoJob CreateImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryPath)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
		// Passing null encoding parameters leaves encoding to the job factory. The license is
		// checked again inside the called overload.
		return CreateImportVideoJob(name, sourceFilename, sourceLocation, mediaLibraryPath, null);
	}

	public IImportVideoJob CreateImportVideoJob(string name, string sourceFilename, UserLocation sourceLocation, string mediaLibraryPath, IEncodingParameters encodingParameters)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
		// The name is passed through without a check. Only the source file name and the library
		// path must be non-empty.
		if (string.IsNullOrEmpty(sourceFilename))
		{
			throw new ArgumentException(EncryptedStrings.Get(886), EncryptedStrings.Get(979));
		}
		if (string.IsNullOrEmpty(mediaLibraryPath))
		{
			throw new ArgumentException(EncryptedStrings.Get(1008), EncryptedStrings.Get(1107));
		}
		// The source location goes to the factory as given; it is not resolved to a path here.
		return jobFactory.GetImportVideoJob(name, sourceFilename, sourceLocation, mediaLibraryPath, encodingParameters, UserJobCreatorInternal.Workflow);
	}
}
