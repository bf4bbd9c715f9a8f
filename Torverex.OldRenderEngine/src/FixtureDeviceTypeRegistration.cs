using System;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Types;
using Torverex.Devices.Interfaces.Dali;
using log4net;

namespace Torverex.OldRenderEngine
{
    /// <summary>
    /// fixture device type registration delegator for the old render engine
    /// </summary>
    public class FixtureDeviceTypeRegistration : IFixtureDeviceTypeRegistration
    {
        /// <summary>
        /// logger
        /// </summary>
        private readonly ILog m_Log = LogManager.GetLogger(typeof(FixtureDeviceTypeRegistration).FullName);

        /// <summary>
        /// system model
        /// </summary>
        private readonly ISystemModel m_SystemModel;

        /// <summary>
        /// path helper
        /// </summary>
        private readonly IPathHelper m_PathHelper;

        /// <summary>
        /// single ctor
        /// </summary>
        /// <param name="systemModel">system model</param>
        /// <param name="pathHelper">path helper</param>
        /// <exception cref="ArgumentNullException">when system model or path helper are null</exception>
        public FixtureDeviceTypeRegistration(ISystemModel systemModel, IPathHelper pathHelper)
        {
            // Both dependencies are checked before either field is assigned, so a half-built
            // instance is never kept.
            if (systemModel == null)
            {
                throw new ArgumentNullException("systemModel");
            }
            if (pathHelper == null)
            {
                throw new ArgumentNullException("pathHelper");
            }
            m_SystemModel = systemModel;
            m_PathHelper = pathHelper;
        }

        /// <summary>
        /// registers fixture device types for the old render engine
        /// </summary>
        /// <param name="loadNotMerged">whether or not to load and register the not merged no graphics fixture</param>
        public void RegisterFixtureDeviceTypes(bool loadNotMerged)
        {
            // The built-in DALI ballast and input types are registered before any definitions read
            // from the setup files, so they are always present whatever the files contain.
            m_SystemModel.RegisterFixtureDeviceType(DaliBallastType.DaliBallast);
            m_SystemModel.RegisterFixtureDeviceType(DaliOsmInputTypes.DaliLightSensor);
            m_SystemModel.RegisterFixtureDeviceType(DaliOsmInputTypes.DaliPir);
            m_SystemModel.RegisterFixtureDeviceType(DaliOsmInputTypes.DaliButton);
            m_SystemModel.RegisterFixtureDeviceType(DaliStdInputTypes.DaliStdInputDevice);
            m_SystemModel.RegisterFixtureDeviceType(DaliStdInputTypes.DaliStdInputGeneric);
            m_SystemModel.RegisterFixtureDeviceType(DaliStdInputTypes.DaliStdInputPushButton);
            m_SystemModel.RegisterFixtureDeviceType(DaliStdInputTypes.DaliStdInputAbsolute);
            m_SystemModel.RegisterFixtureDeviceType(DaliStdInputTypes.DaliStdInputOccupancySensor);
            m_SystemModel.RegisterFixtureDeviceType(DaliStdInputTypes.DaliStdInputLightSensor);

            int customCount = 0;
            // Returns an array, and the loop below iterates it directly, so a null result would
            // throw here; an empty array only registers the built-in DALI types and logs zero.
            ISystemDeviceType[] fixtureGraphics = FixtureLibraryLoader.LoadFixtureLibrary(m_PathHelper, loadNotMerged);
            foreach (ISystemDeviceType deviceType in fixtureGraphics)
            {
                m_SystemModel.RegisterFixtureDeviceType(deviceType);
                // Every definition read is registered, but only those flagged as custom fixtures
                // are counted, so the logged number can be smaller than the number registered.
                if (deviceType.LayoutDescriptor.IsCustomFixture)
                {
                    customCount++;
                }
            }

            // Logged once per call; calling this method again reads the setup files again and
            // reports that run's count only.
            m_Log.Info("Loaded " + customCount + " custom fixtures");
        }
    }
}
namespace Torverex.OldRenderEngine.Internal
{
    /// <summary>
    /// The constructor ignores its string argument and the attribute has no members, so it carries
    /// no data at run time.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.All)]
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
