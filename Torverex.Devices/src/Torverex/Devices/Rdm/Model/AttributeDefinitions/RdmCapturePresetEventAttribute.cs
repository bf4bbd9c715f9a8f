namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using RunTimeModel;
    using Structs;

    /// <summary>
    /// Attribute for access to RDM parameter of type captureing an Preset
    /// </summary>
    public class RdmCapturePresetEventAttribute : RdmAttribute<RdmCapturePreset>
    {
        /// <summary>
        /// Starts with scene 1 and zero fade and wait times until a preset is captured.
        /// </summary>
        public RdmCapturePresetEventAttribute(
            String identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            DateTime lastChange)
            : base(identifier, model, parent, new RdmCapturePreset(1, 0, 0, 0), lastChange)
        { }

        /// <summary>
        /// Gets the scene number.
        /// </summary>
        public ushort SceneNumber
        {
            get
            {
                return this.Value.SceneNumber;
            }
        }

        /// <summary>
        /// Gets the fade up time.
        /// </summary>
        public ushort FadeUpTime
        {
            get
            {
                return this.Value.FadeUpTime;
            }
        }

        /// <summary>
        /// Gets the fade down time.
        /// </summary>
        public ushort FadeDownTime
        {
            get
            {
                return this.Value.FadeDownTime;
            }
        }

        /// <summary>
        /// Gets the wait time.
        /// </summary>
        public ushort WaitTime
        {
            get
            {
                return this.Value.WaitTime;
            }
        }

        /// <summary>
        /// Returns the base64 value.
        /// </summary>
        /// <returns></returns>
        public override String GetBase64TextValue()
        {
            // A capture is an action rather than a stored value, so no text form is produced.
            return null;
        }

        /// <summary>
        /// Returns the string value.
        /// </summary>
        /// <returns></returns>
        public override String GetTextValue()
        {
            // Returns null, callers must handle a missing text value.
            return null;
        }

        /// <summary>
        /// Creates a new Attribute with the parent given.
        /// </summary>
        /// <param name="newParent">The new parent.</param>
        /// <returns></returns>
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // The clone starts again from the default preset; the captured values are not copied.
            return new RdmCapturePresetEventAttribute(this.Identifier, this.RdmRunTimeModel, newParent, this.LastChange);
        }

        /// <summary>
        /// Captures the preset.
        /// </summary>
        /// <param name="sceneNumber">The scene number.</param>
        /// <param name="fadeUpTime">Duration of the fade up.</param>
        /// <param name="fadeDownTime">Duration of the fade down.</param>
        /// <param name="waitTime">Duration of the wait.</param>
        public void CapturePreset(ushort sceneNumber, ushort fadeUpTime, ushort fadeDownTime, ushort waitTime)
        {
            // All four values are written together so the request carries one consistent preset.
            RdmCapturePreset capturePeset = new RdmCapturePreset
                                       {
                                           SceneNumber = sceneNumber,
                                           FadeUpTime = fadeUpTime,
                                           FadeDownTime = fadeDownTime,
                                           WaitTime = waitTime
                                       };

            // Attribute API to RDM
            this.SetValue(capturePeset, true);
        }
    }
}
