namespace Torverex.Base.SingleInstance
{
    /// <summary>
    /// Lets only one instance run per key and hands command line arguments on to it.
    /// </summary>
    public interface ISingleInstanceControl
    {
        // return value specifies if this instance is the primary instance
        // args specifies additional command line arguments
        bool RegisterInstance(string key, string[] commandLineArgs);
        /// <summary>
        /// Checks for another instance without registering this one.
        /// </summary>
        bool IsAnotherInstanceRunning(string key);
        void UnregisterInstance();
    }
}
