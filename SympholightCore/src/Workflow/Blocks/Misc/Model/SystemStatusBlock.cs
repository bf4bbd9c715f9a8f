using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using static SympholightCore.Workflow.Model.AllowedPortModes;
using static SympholightCore.Workflow.Model.PortDirection;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Defines the system status block type.
    /// </summary>
    internal static class SystemStatusBlock
    {
        // IMPORTANT: Do not modify the Name of the block type, since it will break existing projects.
        /// <summary>
        /// The only SystemStatusBlock <see cref="IBlockType"/> which can ever exist.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// The string port holding the device name.
        /// </summary>
        public static readonly StringPortDescriptor DeviceName;

        /// <summary>
        /// The port holding the model name of the running device.
        /// </summary>
        public static readonly StringPortDescriptor ModelName;

        /// <summary>
        /// The port holding the software version of the running device.
        /// </summary>
        public static readonly StringPortDescriptor SoftwareVersion;

        /// <summary>
        /// The port holding the licence level of the running device.
        /// </summary>
        public static readonly StringPortDescriptor LicenseLevel;

        /// <summary>
        /// The port holding whether output of the running device is muted.
        /// </summary>
        public static readonly BoolPortDescriptor IsMuted;

        /// <summary>
        /// The port holding the frame rate of the engine.
        /// </summary>
        public static readonly DoublePortDescriptor EngineFps;

        /// <summary>
        /// The port for getting the uptime of the running device (in seconds). 
        /// </summary>
        public static readonly Int64PortDescriptor UpTime;

        /// <summary>
        /// The port holding the current CPU load of the running device.
        /// </summary>
        public static readonly DoublePortDescriptor CpuLoad;

        /// <summary>
        /// The port holding the current memory usage of the running device.
        /// </summary>
        public static readonly DoublePortDescriptor MemoryUsage;

        /// <summary>
        /// The port holding the active networks of the running device, as a single string.
        /// </summary>
        public static readonly StringPortDescriptor ActiveNetworks;

        /// <summary>
        /// The port for getting the project name of the current project.
        /// </summary>
        public static readonly StringPortDescriptor ShowName;

        /// <summary>
        /// The port holding the date/time when the running show was saved.
        /// </summary>
        public static readonly StringPortDescriptor ShowSaveDate;

        /// <summary>
        /// The port for getting the number of network controllers configured in the current project.
        /// </summary>
        public static readonly Int64PortDescriptor TotalControllers;

        /// <summary>
        /// The port for getting the number of online network controllers in the current project.
        /// </summary>
        public static readonly Int64PortDescriptor OnlineControllers;

        /// <summary>
        /// The port for getting the number of offline network controllers in the current project.
        /// </summary>
        public static readonly Int64PortDescriptor OfflineControllers;

        /// <summary>
        /// The port holding the number of sequences in the current project.
        /// </summary>
        public static readonly Int64PortDescriptor SequencesTotal;

        /// <summary>
        /// The port holding the number of sequences currently running.
        /// </summary>
        public static readonly Int64PortDescriptor SequencesRunning;

        /// <summary>
        /// The port holding the name of the network controller that has (most recently) gone offline.
        /// </summary>
        public static readonly StringPortDescriptor LastOfflineController;

        /// <summary>
        /// The port holding the name of the network controller that has (most recently) gone online.
        /// </summary>
        public static readonly StringPortDescriptor LastOnlineController;

        /// <summary>
        /// The port holding whether this instance is the backup master.
        /// </summary>
        public static readonly BoolPortDescriptor IsBackupMaster;

        /// <summary>
        /// The port holding whether this instance is the backup slave.
        /// </summary>
        public static readonly BoolPortDescriptor IsBackupSlave;

        /// <summary>
        /// Builds every port before the block type, since the type takes the finished port array
        /// and this block has no properties.
        /// </summary>
        static SystemStatusBlock()
        {
            // The first argument is the stored port name; changing it breaks existing projects
            // just like renaming the block type. The second is only the display text.
            DeviceName = new StringPortDescriptor("DeviceName", "Device Name", Out, Active, null, 1, 1);
            ModelName = new StringPortDescriptor("ModelName", "Model Name", Out, Active, null, 1, 1);
            SoftwareVersion = new StringPortDescriptor("SoftwareVersion", "Software Version", Out, Active, null, 1, 1);
            LicenseLevel = new StringPortDescriptor("LicenseLevel", "License Level", Out, Active, null, 1, 1);
            IsMuted = new BoolPortDescriptor("IsMuted", "Is Muted", Out, Active, null, 1, 1);
            EngineFps = new DoublePortDescriptor("EngineFps", "Engine FPS", Out, Active, null, 1, 1);
            UpTime = new Int64PortDescriptor("UpTime", "Uptime", Out, Active, null, 1, 1);
            CpuLoad = new DoublePortDescriptor("CpuLoad", "CPU Load", Out, Active, null, 1, 1);
            MemoryUsage = new DoublePortDescriptor("MemoryUsage", "Memory Usage", Out, Active, null, 1, 1);
            ActiveNetworks = new StringPortDescriptor("ActiveNetworks", "Active Networks", Out, Active, null, 1, 1);
            ShowName = new StringPortDescriptor("ShowName", "Project Name", Out, Active, null, 1, 1);
            ShowSaveDate = new StringPortDescriptor("ShowSaveDate", "Project Save Date", Out, Active, null, 1, 1);
            // The stored name here differs from the field name, so the field can be renamed but
            // "ConfiguredControllers" must stay as it is.
            TotalControllers = new Int64PortDescriptor("ConfiguredControllers", "Total Controllers", Out, Active, null, 1, 1);
            OnlineControllers = new Int64PortDescriptor("OnlineControllers", "Online Controllers", Out, Active, null, 1, 1);
            OfflineControllers = new Int64PortDescriptor("OfflineControllers", "Offline Controllers", Out, Active, null, 1, 1);
            SequencesTotal = new Int64PortDescriptor("SequencesTotal", "Sequences Total", Out, Active, null, 1, 1);
            SequencesRunning = new Int64PortDescriptor("SequencesRunning", "Sequences Running", Out, Active, null, 1, 1);
            LastOfflineController = new StringPortDescriptor("LastOfflineController", "Last Offline Controller", Out, Active, null, 1, 1);
            LastOnlineController = new StringPortDescriptor("LastOnlineController", "Last Online Controller", Out, Active, null, 1, 1);
            IsBackupMaster = new BoolPortDescriptor("IsBackupMaster", "Is Backup Master", Out, Active, null, 1, 1);
            IsBackupSlave = new BoolPortDescriptor("IsBackupSlave", "Is Backup Slave", Out, Active, null, 1, 1);

            // Every port pushes its current value again when the workflow resumes after a pause,
            // so connected blocks see the latest status and not one that went stale during the
            // pause.
            var portDescriptors = new IPortDescriptor[]
            {
                DeviceName.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                ModelName.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                SoftwareVersion.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                LicenseLevel.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                IsMuted.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                EngineFps.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                UpTime.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                CpuLoad.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                MemoryUsage.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                ActiveNetworks.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                ShowName.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                ShowSaveDate.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                TotalControllers.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                OnlineControllers.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                OfflineControllers.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                SequencesTotal.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                SequencesRunning.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                LastOfflineController.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                LastOnlineController.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                IsBackupMaster.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue)),
                IsBackupSlave.AddAttributes(new ResumeAfterPauseBehaviorPortAttribute(ResumeAfterPauseBehavior.PushPortValue))
            };

            // The stored type name comes from nameof, so renaming this class changes the name
            // saved in projects.
            Type = new BlockType(nameof(SystemStatusBlock), "Observe System", false, portDescriptors, null, null);
        }
    }
}
