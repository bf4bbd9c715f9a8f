namespace A
{
    using Torverex.Contracts;
    using Torverex.Contracts.Content;
    using Torverex.Contracts.Devices;
    using Torverex.Contracts.Exceptions;
    using Torverex.Contracts.Internal;
    using Torverex.Contracts.Internal.Content;
    using Torverex.Contracts.Internal.UserAccess;
    using Torverex.Contracts.Providers;
    using Torverex.Contracts.Rdm;
    using Torverex.Contracts.UserAccess;
    using Torverex.Contracts.Workflow;
    using Torverex.License.Contracts.Internal;
    using System;
    using System.Diagnostics;
    using System.Linq;

    [Obsolete("This class is deprecated and will be removed, soon.")]
    [A.WRM(0)]
    internal sealed class ScriptUserBackgroundJobs : IUserBackgroundJobs
    {
        private readonly IUserJobFactory jobFactory;
        
        internal ScriptUserBackgroundJobs()
        {
            this.jobFactory = A.ScriptServiceLocator.UserJobFactory;
            if ((this.jobFactory == null))
            {
                throw new NullReferenceException(HOM.K(1365));
            }
        }
        
        public IUserDefinedJob Create(Func<System.Threading.CancellationToken, object> job)
        {
            A.ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            if ((job == null))
            {
                throw new ArgumentNullException(HOM.K(4186));
            }
            return this.jobFactory.GetUserDefinedJob(job, 0);
        }
    }

    internal sealed class ScriptUserStorage : IUserStorage
    {
        private readonly IUserStorage storage;
        
        internal ScriptUserStorage()
        {
            this.storage = A.ScriptServiceLocator.UserStorage;
        }
        
        public string GetPath(UserLocation location)
        {
            return this.storage.GetPath(location);
        }
    }

    [A.WRM(0)]
    internal sealed class ScriptValueWorkflowBlock : IValueWorkflowBlock, IWorkflowBlock
    {
        private readonly IValueRuntimeBlock block;
        
        internal ScriptValueWorkflowBlock()
        {
        }
        
        public ScriptValueWorkflowBlock(Guid id)
        {
            A.ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            System.Collections.Generic.IEnumerable<IRuntimeBlock> blocks = A.ScriptServiceLocator.WorkflowRuntimeModelProvider.GetBlocksByType(WorkflowBlockType.ValueWorkflowBlock);
            this.block = null;
            this.block = blocks.Where(c => c.Id == id).Cast<IValueRuntimeBlock>().FirstOrDefault();
            if ((this.block == null))
            {
                throw new WorkflowBlockNotFoundException(HOM.K(4193));
            }
        }
        
        public Guid Id
        {
            get
            {
                return this.block.Id;
            }
        }
        
        public string DisplayName
        {
            get
            {
                return this.block.DisplayName;
            }
        }
        
        public string Type
        {
            get
            {
                return this.block.Type;
            }
        }
        
        public string ValueType
        {
            get
            {
                return this.block.ValueType;
            }
        }
        
        public Type GetValueType()
        {
            return this.block.GetValueType();
        }
        
        public void SetValueAsObject(object value)
        {
            this.block.SetValueAsObject(value);
        }
        
        public void SetValueAsString(string value)
        {
            this.block.SetValueAsString(value);
        }
        
        public void SetValueAsBool(bool value)
        {
            this.block.SetValueAsBool(value);
        }
        
        public void SetValueAsInt64(long value)
        {
            this.block.SetValueAsLong(value);
        }
        
        public void SetValueAsDouble(double value)
        {
            this.block.SetValueAsDouble(value);
        }
        
        public void SetValueAsDateTime(DateTime value)
        {
            this.block.SetValueAsDateTime(value);
        }
        
        public object GetValueAsObject()
        {
            return this.block.GetValueAsObject();
        }
        
        public string GetValueAsString()
        {
            return this.block.GetValueAsString();
        }
        
        public bool GetValueAsBool()
        {
            return this.block.GetValueAsBool();
        }
        
        public long GetValueAsInt64()
        {
            return this.block.GetValueAsLong();
        }
        
        public double GetValueAsDouble()
        {
            return this.block.GetValueAsDouble();
        }
        
        public DateTime GetValueAsDateTime()
        {
            return this.block.GetValueAsDateTime();
        }
    }

    internal sealed class ScriptWorkflowBlock : IWorkflowBlock
    {
        private readonly IRuntimeBlock block;
        
        internal ScriptWorkflowBlock()
        {
        }
        
        public ScriptWorkflowBlock(Guid id)
        {
            A.ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IRuntimeBlock found = A.ScriptServiceLocator.WorkflowRuntimeModelProvider.FindBlock(id);
            this.block = found ?? throw new ArgumentException(string.Format(HOM.K(4304), id));
        }
        
        public Guid Id
        {
            get
            {
                return this.block.Id;
            }
        }
        
        public string DisplayName
        {
            get
            {
                return this.block.DisplayName;
            }
        }
        
        public string Type
        {
            get
            {
                return this.block.Type;
            }
        }
    }

    internal sealed class ScriptWorkflowBlocks : IWorkflowBlocks
    {
        internal ScriptWorkflowBlocks()
        {
        }
        
        public int Count
        {
            get
            {
                A.ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
                return A.ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.Count();
            }
        }
        
        public IWorkflowBlock[] GetWorkflowBlocks()
        {
            A.ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IRuntimeBlock[] blocks = A.ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.ToArray();
            IWorkflowBlock[] result = new IWorkflowBlock[blocks.Length];
            for (int i = 0; (i < blocks.Length); i = (i + 1))
            {
                result[i] = new A.ScriptWorkflowBlock(blocks[i].Id);
            }
            return result;
        }
        
        public IValueWorkflowBlock[] GetValueWorkflowBlocks()
        {
            A.ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            System.Collections.Generic.IEnumerable<IRuntimeBlock> blocks = A.ScriptServiceLocator.WorkflowRuntimeModelProvider.GetBlocksByType(WorkflowBlockType.ValueWorkflowBlock);
            System.Collections.Generic.List<IValueWorkflowBlock> result = new System.Collections.Generic.List<IValueWorkflowBlock>();
            foreach (IRuntimeBlock block in blocks)
            {
                result.Add(new A.ScriptValueWorkflowBlock(block.Id));
            }
            return result.ToArray();
        }
        
        public IWorkflowBlock GetWorkflowBlockAt(int index)
        {
            A.ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IRuntimeBlock[] blocks = A.ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.ToArray();
            if (((index < 0) 
                        || (index > (blocks.Length - 1))))
            {
                throw new IndexOutOfRangeException(HOM.K(4397));
            }
            return new A.ScriptWorkflowBlock(blocks[index].Id);
        }
        
        public IWorkflowBlock GetWorkflowBlockById(Guid id)
        {
            A.ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            IRuntimeBlock[] blocks = A.ScriptServiceLocator.WorkflowRuntimeModelProvider.Blocks.ToArray();
            foreach (IRuntimeBlock block in blocks)
            {
                if ((block.Id == id))
                {
                    return new A.ScriptWorkflowBlock(id);
                }
            }
            throw new WorkflowBlockNotFoundException(HOM.K(4482));
        }
        
        public IValueWorkflowBlock GetValueWorkflowBlockById(Guid id)
        {
            A.ScriptServiceLocator.LicenseManager.CheckMethodLicense(LicenseApi.Scripting, System.Reflection.MethodBase.GetCurrentMethod());
            System.Collections.Generic.IEnumerable<IRuntimeBlock> blocks = A.ScriptServiceLocator.WorkflowRuntimeModelProvider.GetBlocksByType(WorkflowBlockType.ValueWorkflowBlock);
            foreach (IRuntimeBlock block in blocks)
            {
                if ((block.Id == id))
                {
                    return new A.ScriptValueWorkflowBlock(id);
                }
            }
            throw new WorkflowBlockNotFoundException(HOM.K(4482));
        }
    }

    [DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    internal sealed class Resources
    {
        private static System.Resources.ResourceManager resourceManager;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        internal Resources()
        {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(A.Resources.resourceManager, null))
                {
                    System.Resources.ResourceManager manager = new System.Resources.ResourceManager(HOM.K(4599), typeof(A.Resources).Assembly);
                    A.Resources.resourceManager = manager;
                }
                return A.Resources.resourceManager;
            }
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return A.Resources.resourceCulture;
            }
            set
            {
                A.Resources.resourceCulture = value;
            }
        }
        
        internal static string EffectNotFoundException
        {
            get
            {
                return A.Resources.ResourceManager.GetString(HOM.K(4610), A.Resources.resourceCulture);
            }
        }
        
        internal static string FailedToCreateEffectCloneException
        {
            get
            {
                return A.Resources.ResourceManager.GetString(HOM.K(4657), A.Resources.resourceCulture);
            }
        }
        
        internal static string MediumNotFoundException
        {
            get
            {
                return A.Resources.ResourceManager.GetString(HOM.K(4726), A.Resources.resourceCulture);
            }
        }
        
        internal static string MutexGroupNotFoundException
        {
            get
            {
                return A.Resources.ResourceManager.GetString(HOM.K(4773), A.Resources.resourceCulture);
            }
        }
        
        internal static string UnsupportedEffectTypeException
        {
            get
            {
                return A.Resources.ResourceManager.GetString(HOM.K(4828), A.Resources.resourceCulture);
            }
        }
        
        internal static string WrongMediaTypeException
        {
            get
            {
                return A.Resources.ResourceManager.GetString(HOM.K(4889), A.Resources.resourceCulture);
            }
        }
    }

    internal sealed class ScriptServiceLocator : IScriptServiceLocator, IDisposable
    {
        private static ILicenseManager licenseManager;
        
        private static IControllerInfos controllerInfos;
        
        private static IDevices devices;
        
        private static ILayoutContentProvider layoutContentProvider;
        
        private static ILogAccessProvider logAccessProvider;
        
        private static IMediaLibraryProvider mediaLibraryProvider;
        
        private static IRuntimeContentProvider runtimeContentProvider;
        
        private static ISystemInformation systemInformation;
        
        private static IWorkflowRuntimeModelProvider workflowRuntimeModelProvider;
        
        private static IRdm rdm;
        
        private static IRdmCommandBuilder rdmCommandBuilder;
        
        private static ISympholightConfiguration sympholightConfiguration;
        
        private static IDmxUniverseMerger dmxUniverseMerger;
        
        private static IScripting scripting;
        
        private static IUserJobFactory userJobFactory;
        
        private static IUserJobs userJobs;
        
        private static IUserStorage userStorage;
        
        private static IMediaContentExchanger mediaContentExchanger;
        
        private static IDesignTimeContentProvider designTimeContentProvider;
        
        private static IDaliAccessProvider daliAccessProvider;
        
        public ScriptServiceLocator()
        {
        }
        
        internal static IDesignTimeContentProvider DesignTimeContentProvider
        {
            get
            {
                return A.ScriptServiceLocator.designTimeContentProvider;
            }
            set
            {
                if (((A.ScriptServiceLocator.designTimeContentProvider == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.designTimeContentProvider = value;
                }
            }
        }
        
        internal static IUserJobFactory UserJobFactory
        {
            get
            {
                return A.ScriptServiceLocator.userJobFactory;
            }
            set
            {
                if (((A.ScriptServiceLocator.userJobFactory == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.userJobFactory = value;
                }
            }
        }
        
        internal static IUserJobs UserJobs
        {
            get
            {
                return A.ScriptServiceLocator.userJobs;
            }
            set
            {
                if (((A.ScriptServiceLocator.userJobs == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.userJobs = value;
                }
            }
        }
        
        internal static IUserStorage UserStorage
        {
            get
            {
                return A.ScriptServiceLocator.userStorage;
            }
            set
            {
                if (((A.ScriptServiceLocator.userStorage == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.userStorage = value;
                }
            }
        }
        
        internal static ILicenseManager LicenseManager
        {
            get
            {
                return A.ScriptServiceLocator.licenseManager;
            }
            set
            {
                if (((A.ScriptServiceLocator.licenseManager == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.licenseManager = value;
                }
            }
        }
        
        internal static IDaliAccessProvider DaliAccessProvider
        {
            get
            {
                return A.ScriptServiceLocator.daliAccessProvider;
            }
            set
            {
                if (((A.ScriptServiceLocator.daliAccessProvider == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.daliAccessProvider = value;
                }
            }
        }
        
        internal static IControllerInfos ControllerInfos
        {
            get
            {
                return A.ScriptServiceLocator.controllerInfos;
            }
            set
            {
                if (((A.ScriptServiceLocator.controllerInfos == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.controllerInfos = value;
                }
            }
        }
        
        internal static IDevices Devices
        {
            get
            {
                return A.ScriptServiceLocator.devices;
            }
            set
            {
                if (((A.ScriptServiceLocator.devices == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.devices = value;
                }
            }
        }
        
        internal static ILayoutContentProvider LayoutContentProvider
        {
            get
            {
                return A.ScriptServiceLocator.layoutContentProvider;
            }
            set
            {
                if (((A.ScriptServiceLocator.layoutContentProvider == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.layoutContentProvider = value;
                }
            }
        }
        
        internal static ILogAccessProvider LogAccessProvider
        {
            get
            {
                return A.ScriptServiceLocator.logAccessProvider;
            }
            set
            {
                if (((A.ScriptServiceLocator.logAccessProvider == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.logAccessProvider = value;
                }
            }
        }
        
        internal static IMediaLibraryProvider MediaLibraryProvider
        {
            get
            {
                return A.ScriptServiceLocator.mediaLibraryProvider;
            }
            set
            {
                if (((A.ScriptServiceLocator.mediaLibraryProvider == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.mediaLibraryProvider = value;
                }
            }
        }
        
        internal static IMediaContentExchanger MediaContentExchanger
        {
            get
            {
                return A.ScriptServiceLocator.mediaContentExchanger;
            }
            set
            {
                if (((A.ScriptServiceLocator.mediaContentExchanger == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.mediaContentExchanger = value;
                }
            }
        }
        
        internal static IRuntimeContentProvider RuntimeContentProvider
        {
            get
            {
                return A.ScriptServiceLocator.runtimeContentProvider;
            }
            set
            {
                if (((A.ScriptServiceLocator.runtimeContentProvider == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.runtimeContentProvider = value;
                }
            }
        }
        
        internal static ISystemInformation SystemInformation
        {
            get
            {
                return A.ScriptServiceLocator.systemInformation;
            }
            set
            {
                if (((A.ScriptServiceLocator.systemInformation == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.systemInformation = value;
                }
            }
        }
        
        internal static IWorkflowRuntimeModelProvider WorkflowRuntimeModelProvider
        {
            get
            {
                return A.ScriptServiceLocator.workflowRuntimeModelProvider;
            }
            set
            {
                if (((A.ScriptServiceLocator.workflowRuntimeModelProvider == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.workflowRuntimeModelProvider = value;
                }
            }
        }
        
        internal static IRdm Rdm
        {
            get
            {
                return A.ScriptServiceLocator.rdm;
            }
            set
            {
                if (((A.ScriptServiceLocator.rdm == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.rdm = value;
                }
            }
        }
        
        internal static IRdmCommandBuilder RdmCommandBuilder
        {
            get
            {
                return A.ScriptServiceLocator.rdmCommandBuilder;
            }
            set
            {
                if (((A.ScriptServiceLocator.rdmCommandBuilder == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.rdmCommandBuilder = value;
                }
            }
        }
        
        internal static IDmxUniverseMerger DmxUniverseMerger
        {
            get
            {
                return A.ScriptServiceLocator.dmxUniverseMerger;
            }
            set
            {
                if (((A.ScriptServiceLocator.dmxUniverseMerger == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.dmxUniverseMerger = value;
                }
            }
        }
        
        internal static IScripting Scripting
        {
            get
            {
                return A.ScriptServiceLocator.scripting;
            }
            set
            {
                if (((A.ScriptServiceLocator.scripting == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.scripting = value;
                }
            }
        }
        
        internal static ISympholightConfiguration SympholightConfiguration
        {
            get
            {
                return A.ScriptServiceLocator.sympholightConfiguration;
            }
            set
            {
                if (((A.ScriptServiceLocator.sympholightConfiguration == null) 
                            && (value != null)))
                {
                    A.ScriptServiceLocator.sympholightConfiguration = value;
                }
            }
        }
        
        public void Dispose()
        {
        }
        
        public event System.EventHandler BeforeDisposing;
    }
}
