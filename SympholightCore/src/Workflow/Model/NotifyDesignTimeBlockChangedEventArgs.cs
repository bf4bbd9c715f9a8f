/*
 * Event data carrying the design-time block that changed, fixed at construction.
 */
namespace SympholightCore.Workflow.Model {
    public sealed class NotifyDesignTimeBlockChangedEventArgs {
        public NotifyDesignTimeBlockChangedEventArgs(IDesignTimeBlock block) {
            Block = block;
        }

        public IDesignTimeBlock Block { get; }
    }
}
