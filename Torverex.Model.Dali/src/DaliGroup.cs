/*
 * Represents a lighting group as a distributed object with two string properties and a set of
 * control commands. The constructor registers the property handles that the read-only accessors
 * read. Each command does no local work: it passes its own method name and its arguments to the
 * base class's InvokeEverywhere.
 */
using System;
using Torverex.DistributedData;

namespace Torverex.Model.Dali
{
    public class DaliGroup : DistributedObject
    {
        #region Properties
        public string DisplayName => DisplayNameProperty.Value;
        public string LayoutName => LayoutNameProperty.Value;
        #endregion

        #region Protected Properties
        protected IDistributedObjectProperty<string> DisplayNameProperty;
        protected IDistributedObjectProperty<string> LayoutNameProperty;
        #endregion

        #region Constructors
        public DaliGroup(DistributedRepository owner, string type, string identifier) : base(owner, type, identifier)
        {
            // Both properties are registered with a null initial value, so DisplayName and
            // LayoutName return null until a value is set.
            DisplayNameProperty = RegisterProperty<string>("DisplayName", null);
            LayoutNameProperty = RegisterProperty<string>("LayoutName", null);
        }
        #endregion

        #region Group Control Methods
        public virtual void ExecCmdOff()
        {
            // nameof ties the invoked name to this method's name, so renaming a command changes
            // the name that is sent; the empty array stands for no arguments.
            InvokeEverywhere(nameof(ExecCmdOff), Array.Empty<object>());
        }

        public virtual void ExecCmdOn()
        {
            InvokeEverywhere(nameof(ExecCmdOn), Array.Empty<object>());
        }

        public virtual void ExecCmdLightingLevel(double arcValue)
        {
            InvokeEverywhere(nameof(ExecCmdLightingLevel), arcValue);
        }

        public virtual void ExecCmdColorTemperature(int temperatureKelvin)
        {
            InvokeEverywhere(nameof(ExecCmdColorTemperature), temperatureKelvin);
        }

        public virtual void ExecCmdColorHsl(double hue, double saturation, double luminance)
        {
            InvokeEverywhere(nameof(ExecCmdColorHsl), hue, saturation, luminance);
        }

        public virtual void ExecCmdSceneNumber(int sceneNumber)
        {
            InvokeEverywhere(nameof(ExecCmdSceneNumber), sceneNumber);
        }

        public virtual void ExecCmdDaylightHarvest(double targetValue, bool isRamp, double rampGradient)
        {
            // The three values are passed positionally, in the same order as the method's
            // parameters.
            InvokeEverywhere(nameof(ExecCmdDaylightHarvest), targetValue, isRamp, rampGradient);
        }

        #endregion
    }
}
