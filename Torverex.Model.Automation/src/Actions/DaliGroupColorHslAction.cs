/*
 * DALI group action that carries a colour as three distributed ints (hue, saturation and
 * luminance) alongside the group identifier inherited from DaliGroupBaseAction.
 * ActionsRepository.CreateDaliGroupColorHslAction creates it by ObjectType, assigns all three
 * values and the group, then commits once.
 */
using Torverex.DistributedData;

namespace Torverex.Model.Automation.Actions
{
    public class DaliGroupColorHslAction : DaliGroupBaseAction
    {
        public new const string ObjectType = "DaliGroupColorHslAction";

        /// <summary>
        /// The distributed property that stores the hue.
        /// </summary>
        protected IDistributedObjectProperty<int> HueProperty;

        /// <summary>
        /// The distributed property that stores the saturation.
        /// </summary>
        protected IDistributedObjectProperty<int> SaturationProperty;

        /// <summary>
        /// The distributed property that stores the luminance.
        /// </summary>
        protected IDistributedObjectProperty<int> LuminanceProperty;

        public DaliGroupColorHslAction(DistributedRepository owner, string type, string identifier) : base(owner, type,
            identifier)
        {
            // The defaults are hue 0, saturation 0 and luminance 100, which the repository
            // documents as degrees and percent; in the HSL model a saturation of 0 makes the hue
            // irrelevant.
            HueProperty =
                RegisterProperty<int>(nameof(Hue), 0);
            SaturationProperty =
                RegisterProperty<int>(nameof(Saturation), 0);
            LuminanceProperty =
                RegisterProperty<int>(nameof(Luminance), 100);
        }

        /// <summary>
        /// None of the three setters clamps or checks its value; out-of-range numbers are stored as
        /// given.
        /// </summary>
        public int Hue
        {
            get => HueProperty.Value; set => HueProperty.Value = value;
        }

        public int Saturation
        {
            get => SaturationProperty.Value; set => SaturationProperty.Value = value;
        }

        public int Luminance
        {
            get => LuminanceProperty.Value; set => LuminanceProperty.Value = value;
        }
    }
}
