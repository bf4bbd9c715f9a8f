/*
 * Declares the target notified around block property and interchangeable input type changes; the
 * ref parameter lets validation replace the proposed value, and the changed call receives the old
 * content.
 */
using System;

namespace SympholightCore.Workflow.Model
{
    internal interface IBlockChangeNotificationTarget
    {
        bool ValidateBlockPropertyChanging(IDesignTimeBlockProperty source, ref Object newValue);
        void NotifyBlockPropertyChanged(IDesignTimeBlockProperty source);
        void NotifyInterchangeableInputTypeChanging(IDesignTimeInterchangeableInput source,
            InterchangeableInputType newValue);
        void NotifyInterchangeableInputTypeChanged(IDesignTimeInterchangeableInput source,
            IInterchangeableInputContent oldContent);
    }
}
