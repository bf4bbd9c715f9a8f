/*
 * DALI group action that holds a brightness level as a distributed int. ActionsRepository creates
 * it under ObjectType, sets the level and the group, then commits.
 */
using Torverex.DistributedData;

namespace Torverex.Model.Automation.Actions
{
    public class DaliGroupBrightnessAction : DaliGroupBaseAction
    {
        public new const string ObjectType = "DaliGroupBrightnessAction";

        /// <summary>
        /// The distributed property that stores the brightness level.
        /// </summary>
        protected IDistributedObjectProperty<int> BrightLevelProperty;

        public DaliGroupBrightnessAction(DistributedRepository owner, string type, string identifier) : base(owner, type,
            identifier)
        {
            // Defaults to 100 when unset; the setter passes any int through without a range check.
            BrightLevelProperty =
                RegisterProperty<int>(nameof(BrightLevel), 100);
        }

        public int BrightLevel
        {
            get => BrightLevelProperty.Value; set => BrightLevelProperty.Value = value;
        }
    }
}
