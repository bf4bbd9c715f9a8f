/*
 * Declares the contract between the core instance and a user-facing frontend: initialization,
 * update checking and installing, log appending, running and shutdown.
 */
using log4net.Repository.Hierarchy;

namespace SympholightCore.AppConfiguration
{
    public interface ISympholightFrontend
    {
        SympholightInstance Backend { get; }
        void VisualizeInitialization();
        /// <summary>
        /// The version and installer values come back through out parameters, and PrepareUpdate
        /// takes the same three values as inputs.
        /// </summary>
        bool CheckForUpdates(out string currentVersion, out string newVersion, out string installerPath);
        bool PrepareUpdate(string currentVersion, string newVersion, string installerPath);
        bool PerformUpdate();
        bool Initialize();
        void PrepareInitialize();
        void AppendLogFrontend(bool silent, Hierarchy loggerHierarchy, Hierarchy notifierHierarchy);
        int RunFrontend();
        bool RequestShutdown();
        void Deinitialize();
    }
}
