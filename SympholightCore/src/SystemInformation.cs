/*
 * Reports live status figures for the controller through ISystemInformation. Every property is
 * computed on each read from the services passed to the constructor, and nothing is cached. CPU
 * and memory figures become null when IPlatformFeatures says it cannot measure them. Disk figures
 * come from the drive whose root directory is the nearest ancestor of the media library folder,
 * found by walking up that folder's parents.
 */
using System;
using System.IO;
using System.Reflection;
using Torverex.Base.Utils;
using Torverex.Contracts;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Interfaces.Protocols.ENet.Management;

namespace SympholightCore
{
    public class SystemInformation: ISystemInformation
    {
        private readonly IPlatformFeatures _platformFeatures;
        private readonly ISympholightConfigurationInternal _configuration;
        private readonly SympholightHardwareBase _hardwareBase;
        private readonly IENetSympholightDataProvider _dataProvider;
        private readonly IEngineCoreInternal _engine;
        private readonly Torverex.Contracts.Internal.IPathHelper _pathHelper;
        /// <summary>
        /// Unit names indexed by how many times SizeSuffix divided the value by 1024: index 0 is
        /// plain bytes, and each step up is 1024 times larger.
        /// </summary>
        private static readonly string[] _sizeSuffixes = { "Bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        public SystemInformation(IPlatformFeatures platformFeatures,
                                 ISympholightConfigurationInternal configuration,
                                 SympholightHardwareBase hardwareBase,
                                 IENetSympholightDataProvider dataProvider,
                                 IEngineCoreInternal engine,
                                 Torverex.Contracts.Internal.IPathHelper pathHelper)
        {
            _platformFeatures = platformFeatures;
            _configuration = configuration;
            _hardwareBase = hardwareBase;
            _dataProvider = dataProvider;
            _engine = engine;
            _pathHelper = pathHelper;
        }

        public string Name
        {
            get
            {
                // The configured name may hold placeholders: %u becomes the current user name and
                // %h the machine name. For example, "Core-%h" on machine LAB1 reads as
                // "Core-LAB1".
                return _configuration.Name.Replace(@"%u", Environment.UserName).Replace(@"%h", Environment.MachineName);
            }
        }

        public string HardwareDescription
        {
            get
            {
                // A hardware base with no matching case, including any combination of flags, gives
                // null.
                switch (_hardwareBase)
                {
                    case SympholightHardwareBase.Desktop:
                        return "e:cue Sympholight Application";
                    case SympholightHardwareBase.Lce2:
                        return "e:cue LCE";
                    case SympholightHardwareBase.TestAdapterUi:
                        return "e:cue Sympholight Test Adapter UI";
                    case SympholightHardwareBase.Server:
                        return "e:cue Sympholight Server";
                    case SympholightHardwareBase.SymplCoreS:
                        return "e:cue SYMPL Core S";
                    case SympholightHardwareBase.SymplCoreM:
                        return "e:cue SYMPL Core M";
                    case SympholightHardwareBase.FathomUi:
                        return "Fathom UI / Gateway";
                    default:
                        return null;
                }
            }
        }

        public string SystemVersion
        {
            get
            {
                // Reports only the first three version parts (major, minor, build) of the
                // executing assembly.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
        }
        
        public float EngineFps
        {
            get { return _engine.Fps; }
        }
        
        public long LatePacketsCount
        {
            get { return _dataProvider.LateDatagrams; }
        }

        public double? CpuLoad
        {
            get
            {
                // The platform's reading is divided by 100, so a reading of 45 is returned as
                // 0.45.
                return _platformFeatures.CanGetProcessorLoad
                    ? _platformFeatures.GetProcessorLoad() / 100d
                    : null;
            }
        }

        public double? MemoryUsage
        {
            get
            {
                double? memoryUsage = null;
                // Memory in use is total minus free, and it is computed only when both values are
                // available; otherwise null. For example, total 2048 and free 512 give 1536, in
                // the platform's units.
                if (_platformFeatures.CanGetMemoryFree && _platformFeatures.CanGetMemoryTotal)
                {
                    memoryUsage = _platformFeatures.GetTotalMemory() - _platformFeatures.GetFreeMemory(); 
                }

                return memoryUsage;
            }
        }

        public double? MemoryTotal
        {
            get
            {
                return _platformFeatures.CanGetMemoryTotal
                     ? _platformFeatures.GetTotalMemory()
                     : null;
            }
        }

        public TimeSpan SystemUpTime
        {
            get
            {
                // The counter's microseconds are divided by 1000 to get milliseconds. For example,
                // 2,500,000 µs gives 2500 ms, which is 2.5 seconds.
                return TimeSpan.FromMilliseconds(HighResolutionCounter.Microseconds/1000d);
            }
        }

        public int UsedDiskSpace
        {
            get
            {
                return GetUsedSpace();
            }
        }
        
        public string AvailableDiskSpaceDescription
        {
            get
            {
                return GetAvailableSpaceDescription();
            }
        }

        /// <summary>
        /// Returns the used share of the media library's drive as a whole percent, truncated.
        /// Returns 0 when no drive root matches the folder or any of its parents.
        /// </summary>
        private int GetUsedSpace()
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            DirectoryInfo driveInfo = new DirectoryInfo(_pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.None, "MediaLibrary"));
            DriveInfo curDrive = null;
            // Walks from the media library folder toward the root, testing each directory against
            // every drive root, until one matches or the parents run out. Matching is exact,
            // case-sensitive string equality of full paths.
            while (driveInfo != null && curDrive == null)
            {
                    for (int i = 0; i < drives.Length; i++)
                    {
                        if (driveInfo.FullName.Equals(drives[i].RootDirectory.FullName))
                        {
                            curDrive = drives[i];
                            break;
                        }
                    }
                
                driveInfo = driveInfo.Parent;
            }
            int result;
            if (curDrive != null)
            {
                long availableFreeSpace = curDrive.AvailableFreeSpace;
                long totalSize = curDrive.TotalSize;
                // Used space is scaled to a percent and truncated by the int cast. For example, a
                // total of 1000 with 250 free gives (750 × 100) / 1000 = 75.
                result = (int) (((totalSize - availableFreeSpace)*100.0)/totalSize);
            }
            else
            {
                result = 0;
            }
            
            return result;
        }

        /// <summary>
        /// Finds the drive the same way as GetUsedSpace and formats its free and total sizes with
        /// SizeSuffix. Returns "unknown" when no drive matches.
        /// </summary>
        private string GetAvailableSpaceDescription()
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            DirectoryInfo driveInfo = new DirectoryInfo(_pathHelper.GetPath(RootPathKind.LocalData, VersionedPath.None, "MediaLibrary"));
            DriveInfo curDrive = null;
            while (driveInfo != null && curDrive == null)
            {
                for (int i = 0; i < drives.Length; i++)
                {
                    if (driveInfo.FullName.Equals(drives[i].RootDirectory.FullName))
                    {
                        curDrive = drives[i];
                        break;
                    }
                }
            
                driveInfo = driveInfo.Parent;
            }

            string result;
            if (curDrive != null)
            {
                long availableFreeSpace = curDrive.AvailableFreeSpace;
                long totalSize = curDrive.TotalSize;
                var aFreeSpace = SizeSuffix(availableFreeSpace);
                var aTotalSize = SizeSuffix(totalSize);
                result = aFreeSpace + " of " + aTotalSize + " available";
            }
            else
            {
                result = "unknown";
            }
            
            return result;
        }

        /// <summary>
        /// Divides by 1024 while the next quotient would round to at least 1. For example, 1536
        /// becomes 1.5 and i becomes 1, giving "1.5 KB". Decimal rounding sends halves to even, so
        /// 512 stays in bytes, while 513 becomes "0.5 KB" and 600 becomes "0.6 KB". Bytes use the
        /// culture's default number of decimals; larger units use one. A negative value is
        /// formatted from its absolute value, with a leading minus.
        /// </summary>
        private static string SizeSuffix(long value)
        {
            if (value < 0) 
                return "-" + SizeSuffix(-value);

            var i = 0;
            decimal dblSByte = value;
            while (Math.Round(dblSByte / 1024) >= 1)
            {
                dblSByte = dblSByte / 1024;
                i++;
            }
 
            if (i != 0)
                return string.Format("{0:n1} {1}", dblSByte, _sizeSuffixes[i]);
            return string.Format("{0:n} {1}", dblSByte, _sizeSuffixes[i]);
        }
    }
}
