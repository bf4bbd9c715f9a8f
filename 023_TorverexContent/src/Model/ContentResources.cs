namespace Torverex.Content.Model
{
    /// <summary>
    /// Texts of the content model (ContentResources); the original resource is not available, so each value is
    /// worded plainly from its key.
    /// </summary>
    internal static class ContentResources
    {
        public static readonly string MutexGroupDescription = "Mutex Group Description";

        public static readonly string MutexGroupMethodContinue = "Mutex Group Method Continue";

        public static readonly string MutexGroupMethodGotoSequence = "Mutex Group Method Goto Sequence";

        public static readonly string MutexGroupMethodGotoSequenceArg0Description = "Mutex Group Method Goto Sequence Arg0 Description";

        public static readonly string MutexGroupMethodGotoSequenceArg0Name = "Mutex Group Method Goto Sequence Arg0 Name";

        public static readonly string MutexGroupMethodNextSequence = "Mutex Group Method Next Sequence";

        public static readonly string MutexGroupMethodPause = "Mutex Group Method Pause";

        public static readonly string MutexGroupMethodPrevSequence = "Mutex Group Method Prev Sequence";

        public static readonly string MutexGroupMethodStart = "Mutex Group Method Start";

        public static readonly string MutexGroupMethodStop = "Mutex Group Method Stop";

        public static readonly string MutexGroupName = "Mutex Group Name";

        public static readonly string MutexGroupPropertyMutexIdDescription = "Mutex Group Property Mutex Id Description";

        public static readonly string MutexGroupPropertyMutexIdName = "Mutex Group Property Mutex Id Name";

        public static readonly string MutexGroupPropertyMutexSequenceName = "Mutex Group Property Mutex Sequence Name";
    }
}
