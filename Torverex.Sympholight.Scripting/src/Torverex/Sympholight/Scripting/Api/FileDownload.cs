/*
 * Builds file-download jobs for scripts that save into a user storage location. Every overload
 * checks the scripting license for itself, validates its arguments, joins the storage path for the
 * location with a file name, and asks the job factory for a job marked as created by a workflow.
 * Overloads without a file name take it from the last segment of the source URI's path. The
 * storage and the factory both come from the scripting runtime singleton at construction.
 */
using System;
using System.IO;
using Torverex.Contracts.Internal.UserAccess;
using Torverex.Contracts.UserAccess;
using License;
using License.Attributes;
namespace Torverex.Sympholight.Scripting.Api;

internal sealed class FileDownload : IFileDownload
{
	private readonly IUserStorage userStorage;

	private readonly IUserJobFactory jobFactory;

	public IFileDownloadJob Create(string source, UserLocation destination, string fileName)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
		if (string.IsNullOrEmpty(source))
		{
			throw new ArgumentException(EncryptedStrings.Get(1399), EncryptedStrings.Get(1474));
		}
		if (string.IsNullOrEmpty(fileName))
		{
			throw new ArgumentException(EncryptedStrings.Get(1487), EncryptedStrings.Get(1568));
		}
		// new Uri throws UriFormatException for a relative or malformed string. The as cast yields
		// null, not an exception, if the factory's job is not an IFileDownloadJob.
		return jobFactory.GetFileDownloadJob(new Uri(source), Path.Combine(userStorage.GetPath(destination), fileName), UserJobCreatorInternal.Workflow) as IFileDownloadJob;
	}

	public IFileDownloadJob Create(Uri source, UserLocation destination, string fileName)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
		if (source == null)
		{
			throw new ArgumentNullException(EncryptedStrings.Get(1474));
		}
		if (string.IsNullOrEmpty(fileName))
		{
			throw new ArgumentException(EncryptedStrings.Get(1487), EncryptedStrings.Get(1568));
		}
		return jobFactory.GetFileDownloadJob(source, Path.Combine(userStorage.GetPath(destination), fileName), UserJobCreatorInternal.Workflow) as IFileDownloadJob;
	}

	public IFileDownloadJob Create(string source, UserLocation destination)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
		if (string.IsNullOrEmpty(source))
		{
			throw new ArgumentException(EncryptedStrings.Get(1399), EncryptedStrings.Get(1474));
		}
		Uri uri = new Uri(source);
		string path = userStorage.GetPath(destination);
		string fileName = Path.GetFileName(uri.AbsolutePath);
		// A name without an extension, such as download, is rejected as well as an empty one.
		if (string.IsNullOrEmpty(fileName) || !Path.HasExtension(fileName))
		{
			throw new ArgumentException(EncryptedStrings.Get(1585));
		}
		return jobFactory.GetFileDownloadJob(uri, Path.Combine(path, fileName), UserJobCreatorInternal.Workflow) as IFileDownloadJob;
	}

	public IFileDownloadJob Create(Uri source, UserLocation destination)
	{
		ScriptingRuntime.Instance.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
		if (source == null)
		{
			throw new ArgumentNullException(EncryptedStrings.Get(1474));
		}
		string path = userStorage.GetPath(destination);
		string fileName = Path.GetFileName(source.AbsolutePath);
		if (string.IsNullOrEmpty(fileName) || !Path.HasExtension(fileName))
		{
			throw new ArgumentException(EncryptedStrings.Get(1585));
		}
		return jobFactory.GetFileDownloadJob(source, Path.Combine(path, fileName), UserJobCreatorInternal.Workflow) as IFileDownloadJob;
	}

	internal FileDownload()
	{
		// The same runtime instance serves as both the storage and the job factory.
		userStorage = ScriptingRuntime.Instance;
		jobFactory = ScriptingRuntime.Instance;
		if (userStorage == null)
		{
			throw new NullReferenceException(EncryptedStrings.Get(1698));
		}
		if (jobFactory == null)
		{
			throw new NullReferenceException(EncryptedStrings.Get(1324));
		}
	}
}
