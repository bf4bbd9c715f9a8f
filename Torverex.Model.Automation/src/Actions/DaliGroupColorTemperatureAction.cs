/*
 * DALI group action that stores a colour temperature as a distributed int, which the repository
 * documents in Kelvin, next to the inherited group identifier.
 */
using Torverex.DistributedData;

namespace Torverex.Model.Automation.Actions
{
    public class DaliGroupColorTemperatureAction : DaliGroupBaseAction
    {
        public new const string ObjectType = "DaliGroupColorTemperatureAction";

        /// <summary>
        /// The distributed property that stores the Temperature.
        /// </summary>
        protected IDistributedObjectProperty<int> TemperatureProperty;

        public DaliGroupColorTemperatureAction(DistributedRepository owner, string type, string identifier) : base(
            owner, type, identifier)
        {
            // Starts at 2000 until ActionsRepository assigns the caller's value and commits; no
            // range check applies.
            TemperatureProperty =
                RegisterProperty<int>(nameof(Temperature), 2000);
        }

        public int Temperature
        {
            get => TemperatureProperty.Value; set => TemperatureProperty.Value = value;
        }
    }
}
