/*
 * Hands scripts a fixed set of platform services through one static class. Each service is a
 * Providers object held in a static readonly field, and each public property runs a licence check
 * keyed to its own getter before returning that field. Scripts read torverex.Dmx, torverex.Logging
 * and so on without setting anything up first, but ScriptServiceLocator.LicenseManager must be
 * usable whenever a property is read.
 */
using Torverex.Contracts;
using Torverex.Contracts.Content;
using Torverex.Contracts.Scheduler;
using Torverex.Contracts.Dali;
using Torverex.Contracts.Dmx;
using Torverex.Contracts.Logging;
using Torverex.Contracts.Rdm;
using Torverex.Contracts.Workflow;
using Torverex.Contracts.Devices;
using Torverex.Contracts.UserAccess;
using Torverex.License.Contracts.Internal;
using System.Reflection;
using Torverex.Sympholight.Scripting.Management;

namespace Torverex.Sympholight.Scripting.Api;

/// <summary>
/// Static entry point for user scripts. Each service is built once when the class is first touched
/// and the same instance is handed out on every read; only reaching it through a property checks
/// the scripting licence.
/// </summary>
public static class torverex
{
    /// <summary>
    /// Initialisers run in textual order, top to bottom. If any provider constructor throws, the
    /// type initialiser fails, and every later access to any member of torverex throws
    /// TypeInitializationException, not just access to that one service.
    /// </summary>
    private static readonly IUserStorage _userStorage = new Providers.UserStorage();
    private static readonly IFileDownload _fileDownload = new Providers.FileDownload();
    private static readonly ISympholightConfiguration _configuration = new Providers.Configuration();
    private static readonly IContentManagement _contentManagement = new Providers.ContentManagement();
    private static readonly IControllerInfos _controllerInfos = new Providers.ControllerInfos();
    private static readonly IDevices _devices = new Providers.Devices();
    private static readonly IDmx _dmx = new Providers.Dmx();
    private static readonly IDali _dali = new Providers.Dali();
    private static readonly IGrandmaster _grandmaster = new Providers.Grandmaster();
    private static readonly ILogging _logging = new Providers.Logging();
    private static readonly IMediaLibrary _mediaLibrary = new Providers.MediaLibrary();
    private static readonly IMutexGroups _mutexGroups = new Providers.MutexGroups();
    private static readonly IRdm _rdm = new Providers.Rdm();
    private static readonly IScheduler _scheduler = new Providers.Scheduler();
    private static readonly ISequences _sequences = new Providers.Sequences();
    private static readonly ISystemInformation _systemInformation = new Providers.SystemInformation();
    /// <summary>
    /// These instances are shared by every caller of the class, so any state a provider keeps is
    /// seen by all scripts that read the same property.
    /// </summary>
    private static readonly IWorkflowBlocks _workflowBlocks = new Providers.WorkflowBlocks();

    /// <summary>
    /// Every getter checks the licence before returning, so a script without the scripting licence
    /// fails at the property access itself. The reflected method passed in is the getter, so each
    /// property can be licensed on its own.
    /// </summary>
    public static IUserStorage UserStorage
    {
        get
        {
            // MethodBase.GetCurrentMethod names this getter, so the check must stay inside it;
            // moving it into a shared helper would report the helper instead.
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            // The check runs again on each read and is not remembered. A script that keeps the
            // returned reference in a variable can go on using it without passing through this
            // check again.
            return _userStorage;
        }
    }

    /// <summary>
    /// Same pattern as UserStorage: the check comes first and the shared field is returned after
    /// it, so a refused licence leaves the field unreached.
    /// </summary>
    public static IFileDownload FileDownload
    {
        get
        {
            // The result of CheckMethodLicense, if it has one, is discarded, so a refusal can only
            // stop the read by throwing out of this getter.
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _fileDownload;
        }
    }

    public static ISympholightConfiguration Configuration
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _configuration;
        }
    }

    public static IContentManagement ContentManagement
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _contentManagement;
        }
    }

    public static IControllerInfos ControllerInfos
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _controllerInfos;
        }
    }

    public static IDevices Devices
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _devices;
        }
    }

    public static IDmx Dmx
    {
        get
        {
            // For example, reading torverex.Dmx twice runs the licence check twice, with the Dmx
            // get accessor as the method each time, and both reads return the same _dmx object.
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _dmx;
        }
    }

    public static IDali Dali
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _dali;
        }
    }

    public static IGrandmaster Grandmaster
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _grandmaster;
        }
    }

    /// <summary>
    /// Logging is guarded like every other property, so a script without the licence cannot log its
    /// own failure through this property either.
    /// </summary>
    public static ILogging Logging
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _logging;
        }
    }

    public static IMediaLibrary MediaLibrary
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _mediaLibrary;
        }
    }

    public static IMutexGroups MutexGroups
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _mutexGroups;
        }
    }

    public static IRdm Rdm
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _rdm;
        }
    }

    public static IScheduler Scheduler
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _scheduler;
        }
    }

    public static ISequences Sequences
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _sequences;
        }
    }

    public static ISystemInformation SystemInformation
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _systemInformation;
        }
    }

    /// <summary>
    /// To add a service, add a private static readonly field and a getter that calls the check
    /// inline with MethodBase.GetCurrentMethod(), as here, so the new property is licensed under
    /// its own accessor.
    /// </summary>
    public static IWorkflowBlocks WorkflowBlocks
    {
        get
        {
            ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _workflowBlocks;
        }
    }
}
