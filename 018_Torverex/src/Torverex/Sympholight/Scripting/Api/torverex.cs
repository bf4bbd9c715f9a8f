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

namespace Torverex.Sympholight.Scripting.Api;

/// <summary>
/// Static entry point for user scripts. Each service is built once when the class is first touched
/// and the same instance is handed out on every read; only reaching it through a property checks
/// the scripting licence.
/// </summary>
public static class torverex
{
    private static readonly IUserStorage _userStorage = new ScriptUserStorage();
    private static readonly IFileDownload _fileDownload = new ScriptFileDownload();
    private static readonly ISympholightConfiguration _configuration = new ScriptConfiguration();
    private static readonly IContentManagement _contentManagement = new ScriptContentManagement();
    private static readonly IControllerInfos _controllerInfos = new ScriptControllerInfos();
    private static readonly IDevices _devices = new ScriptDevices();
    private static readonly IDmx _dmx = new ScriptDmx();
    private static readonly IDali _dali = new ScriptDali();
    private static readonly IGrandmaster _grandmaster = new ScriptGrandmaster();
    private static readonly ILogging _logging = new ScriptLogging();
    private static readonly IMediaLibrary _mediaLibrary = new ScriptMediaLibrary();
    private static readonly IMutexGroups _mutexGroups = new ScriptMutexGroups();
    private static readonly IRdm _rdm = new ScriptRdm();
    private static readonly IScheduler _scheduler = new ScriptScheduler();
    private static readonly ISequences _sequences = new ScriptSequences();
    private static readonly ISystemInformation _systemInformation = new ScriptSystemInformation();
    private static readonly IWorkflowBlocks _workflowBlocks = new ScriptWorkflowBlocks();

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
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _userStorage;
        }
    }

    public static IFileDownload FileDownload
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _fileDownload;
        }
    }

    public static ISympholightConfiguration Configuration
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _configuration;
        }
    }

    public static IContentManagement ContentManagement
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _contentManagement;
        }
    }

    public static IControllerInfos ControllerInfos
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _controllerInfos;
        }
    }

    public static IDevices Devices
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _devices;
        }
    }

    public static IDmx Dmx
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _dmx;
        }
    }

    public static IDali Dali
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _dali;
        }
    }

    public static IGrandmaster Grandmaster
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _grandmaster;
        }
    }

    public static ILogging Logging
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _logging;
        }
    }

    public static IMediaLibrary MediaLibrary
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _mediaLibrary;
        }
    }

    public static IMutexGroups MutexGroups
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _mutexGroups;
        }
    }

    public static IRdm Rdm
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _rdm;
        }
    }

    public static IScheduler Scheduler
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _scheduler;
        }
    }

    public static ISequences Sequences
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _sequences;
        }
    }

    public static ISystemInformation SystemInformation
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _systemInformation;
        }
    }

    public static IWorkflowBlocks WorkflowBlocks
    {
        get
        {
            ScriptLicense.Validator.CheckMethodLicense(LicenseApi.Scripting, MethodBase.GetCurrentMethod());
            return _workflowBlocks;
        }
    }
}
