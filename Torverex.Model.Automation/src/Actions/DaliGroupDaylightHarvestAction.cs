using Torverex.DistributedData;

namespace Torverex.Model.Automation.Actions
{
    /// <summary>
    /// Daylight harvesting action for a DALI group, working either as a ramp or towards a target
    /// value.
    /// </summary>
    public class DaliGroupDaylightHarvestAction : DaliGroupBaseAction
    {
        public new const string ObjectType = "DaliGroupDaylightHarvestAction";

        /// <summary>
        /// The distributed property that stores the target value.
        /// </summary>
        protected IDistributedObjectProperty<double> TargetValueProperty;

        /// <summary>
        /// The distributed property that stores the boolean value to indicate the type of the action.
        /// </summary>
        protected IDistributedObjectProperty<bool> IsRampProperty;

        /// <summary>
        /// The distributed property that stores the ramp gradient value.
        /// </summary>
        protected IDistributedObjectProperty<double> RampGradientProperty;

        /// <summary>
        /// Defaults are target 0, no ramp and gradient 0.
        /// </summary>
        public DaliGroupDaylightHarvestAction(DistributedRepository owner, string type, string identifier) : base(
            owner, type, identifier)
        {
            TargetValueProperty =
                RegisterProperty<double>(nameof(TargetValue), 0);
            IsRampProperty =
                RegisterProperty<bool>(nameof(IsRamp), false);
            RampGradientProperty =
                RegisterProperty<double>(nameof(RampGradient), 0);
        }

        /// <summary>
        /// Target value of the harvesting.
        /// </summary>
        public double TargetValue
        {
            get => TargetValueProperty.Value; set => TargetValueProperty.Value = value;
        }

        /// <summary>
        /// Selects ramp behaviour; the factory sets this together with the gradient.
        /// </summary>
        public bool IsRamp
        {
            get => IsRampProperty.Value; set => IsRampProperty.Value = value;
        }

        /// <summary>
        /// Ramp gradient, relevant when IsRamp is true.
        /// </summary>
        public double RampGradient
        {
            get => RampGradientProperty.Value; set => RampGradientProperty.Value = value;
        }
    }
}
