namespace Torverex.Content.Model
{
    /// <summary>
    /// Texts of the content model (ContentResources); the original resource is not available, so each value is
    /// worded plainly from its key; the method names are those that 028's MutexGroupImpl implements
    /// ([ContentObjectMethod]), since scripts and the remote control call the methods by these names.
    /// </summary>
    internal static class ContentResources
    {
        public static readonly string MutexGroupDescription = "Mutex Group Description";

        public static readonly string MutexGroupMethodContinue = "Continue";

        public static readonly string MutexGroupMethodGotoSequence = "GotoSequence";

        public static readonly string MutexGroupMethodGotoSequenceArg0Description = "Name, number or index of sequence";

        public static readonly string MutexGroupMethodGotoSequenceArg0Name = "Sequence";

        public static readonly string MutexGroupMethodNextSequence = "NextSequence";

        public static readonly string MutexGroupMethodPause = "Pause";

        public static readonly string MutexGroupMethodPrevSequence = "PreviousSequence";

        public static readonly string MutexGroupMethodStart = "Start";

        public static readonly string MutexGroupMethodStop = "Stop";

        public static readonly string MutexGroupName = "Mutex Group Name";

        public static readonly string MutexGroupPropertyMutexIdDescription = "Mutex Group Property Mutex Id Description";

        public static readonly string MutexGroupPropertyMutexIdName = "Mutex Group Property Mutex Id Name";

        public static readonly string MutexGroupPropertyMutexSequenceName = "Mutex Group Property Mutex Sequence Name";
    }
}
