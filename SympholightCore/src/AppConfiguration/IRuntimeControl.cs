/*
 * Declares a runtime control hook whose result tells the caller to continue as usual, call a
 * frontend action or stop the instance, with a return code passed out.
 */
namespace SympholightCore.AppConfiguration
{
    internal interface IRuntimeControl
    {
        RuntimeControlResult PerformRuntimeRelevantAction(out int returnCode);
        void PerformFrontendAction(ISympholightFrontend frontend);
    }

    public enum RuntimeControlResult
    {
        ContinueAsUsual,
        CallFrontend,
        StopInstance
    }

    internal enum PerformUpdateResult
    {
        Success,
        Error,
        UserCancel
    }
}
