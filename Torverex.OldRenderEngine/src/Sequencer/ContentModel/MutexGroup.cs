using System;
using Torverex.Common;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Sequencer.ContentModel
{
    /// <summary>
    /// Defines the content model for mutex groups.
    /// </summary>
    public static class MutexGroup
    {
        /// <summary>
        /// Name of the Start method.
        /// </summary>
        public static String MethodStart = "Start";
        /// <summary>
        /// Name of the Pause method.
        /// </summary>
        public static String MethodPause = "Pause";
        /// <summary>
        /// Name of the Continue method.
        /// </summary>
        public static String MethodContinue = "Continue";
        /// <summary>
        /// Name of the Stop method.
        /// </summary>
        public static String MethodStop = "Stop";
        /// <summary>
        /// Name or the NextSequence method.
        /// </summary>
        public static String MethodNextSequence = "NextSequence";
        /// <summary>
        /// Name of the PreviousSequence method.
        /// </summary>
        public static String MethodPrevSequence = "PreviousSequence";
        /// <summary>
        /// Name of the GotoSequence method.
        /// </summary>
        public static String MethodGotoSequence = "GotoSequence";

        /// <summary>
        /// Descriptor of the Start method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorStart =
            new ContentObjectMethodDescriptor(MethodStart, null, null,
               Methods.MutexGroupMethods.StartGroup);
        /// <summary>
        /// Descriptor of the Pause method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorPause =
            new ContentObjectMethodDescriptor(MethodPause, null, null,
               Methods.MutexGroupMethods.PauseGroup);
        /// <summary>
        /// Descriptor of the Continue method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorContinue =
            new ContentObjectMethodDescriptor(MethodContinue, null, null,
               Methods.MutexGroupMethods.ContinueGroup);
        /// <summary>
        /// Descriptor of the Stop method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorStop =
            new ContentObjectMethodDescriptor(MethodStop, null, null,
                Methods.MutexGroupMethods.StopGroup);
        /// <summary>
        /// Descriptor of the NextSequence method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorNextSequence =
             new ContentObjectMethodDescriptor(MethodNextSequence, null, null,
                 Methods.MutexGroupMethods.NextSequence);
        /// <summary>
        /// Descriptor of the PreviousSequence method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorPrevSequence =
            new ContentObjectMethodDescriptor(MethodPrevSequence, null, null,
                Methods.MutexGroupMethods.PreviousSequence);
        /// <summary>
        /// Descriptor of the GotoSequence method.
        /// </summary>
        public static readonly ContentObjectMethodDescriptor MethodDescriptorGotoSequence =
            new ContentObjectMethodDescriptor(MethodGotoSequence,
                new[] { new ContentObjectMethodArgument(IntProperty.Type, "Sequence", ContentObjectMethodArgumentDirection.In, "Name, number or index of sequence") },
                null,
                Methods.MutexGroupMethods.GotoSequence);

        /// <summary>
        /// ID of the mutex group.
        /// </summary>
        public static readonly IntPropertyDescriptor PropertyDescriptorMutexId =
            new IntPropertyDescriptor("MutexId", ContentObjectPropertyAccess.Configurable | ContentObjectPropertyAccess.Constant, 0,
                Methods.MutexGroupPropertyAccessors.GetMutexId);

        /// <summary>
        /// Class of the mutex group.
        /// </summary>
        public static readonly ContentClass Class =
            new ContentClass(nameof(RuntimeMutexGroup), nameof(RuntimeMutexGroup),
                  RuntimeClassSource.Get<RuntimeMutexGroup>(),
                  new[] { PropertyDescriptorMutexId },
                  new[]
                  {
                      MethodDescriptorStart, MethodDescriptorPause, MethodDescriptorContinue, MethodDescriptorStop,
                      MethodDescriptorNextSequence, MethodDescriptorPrevSequence, MethodDescriptorGotoSequence
                  });
        /// <summary>
        /// Type of the mutex group.
        /// </summary>
        public static readonly ContentObjectType Type = new ContentObjectType(nameof(RuntimeMutexGroup), nameof(RuntimeMutexGroup), Class);
    }
}
