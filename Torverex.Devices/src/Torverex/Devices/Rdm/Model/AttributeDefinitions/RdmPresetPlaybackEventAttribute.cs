namespace Torverex.Devices.Rdm.Model.AttributeDefinitions
{
    using System;
    using System.Collections.Generic;
    using RunTimeModel;
    using Structs;

    /// <summary>
    /// Attribute for access to RDM parameter of type PresetPlayback
    /// </summary>
    public class RdmPresetPlaybackEventAttribute : RdmAttribute<RdmPresetPlayback>
    {
        public RdmPresetPlaybackEventAttribute(
            String identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent, 
            RdmPresetPlayback value, 
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<RdmPresetPlayback>> linkedAttributes = null)
            : base(identifier, model, parent, value, lastChange, hiddenElement, linkedAttributes)
        { }

        /// <summary>
        /// Starts with scene 0 at level 255 until a preset is played.
        /// </summary>
        public RdmPresetPlaybackEventAttribute(
            String identifier, 
            IRdmRunTimeModel model, 
            RdmElement parent,
            DateTime lastChange,
            bool hiddenElement = false,
            IEnumerable<RdmAttribute<RdmPresetPlayback>> linkedAttributes = null)
            : this(identifier, model, parent, new RdmPresetPlayback(0, 255), lastChange, hiddenElement, linkedAttributes)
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
        /// Gets the scene level.
        /// </summary>
        public byte SceneLevel
        {
            get
            {
                return this.Value.SceneLevel;
            }
        }

        /// <summary>
        /// Returns the base64 value.
        /// </summary>
        /// <returns></returns>
        public override String GetBase64TextValue()
        {
            // Playback is an action rather than a stored value, so no text form is produced.
            return null;
        }

        /// <summary>
        /// Returns the string value.
        /// </summary>
        /// <returns></returns>
        public override String GetTextValue()
        {
            return null;
        }

        /// <summary>
        /// Creates a new Attribute with the parent given.
        /// </summary>
        /// <param name="newParent">The new parent.</param>
        /// <returns></returns>
        public override RdmAttributeBase Clone(RdmElement newParent)
        {
            // Unlike capture, the clone copies the current scene and level.
            return new RdmPresetPlaybackEventAttribute(this.Identifier, this.RdmRunTimeModel, newParent, this.Value, this.LastChange, this.IsHiddenElement, this.LinkedAttributes);
        }

        /// <summary>
        /// Plays the preset.
        /// </summary>
        /// <param name="sceneNumber">The scene number.</param>
        /// <param name="level">The level.</param>
        public void PlayPreset(ushort sceneNumber, byte level)
        {
            // Scene and level are sent together so the request carries one consistent playback.
            var uiRdmPresetPlayback = new RdmPresetPlayback(sceneNumber, level);
      
            // Attribute API to RDM
            this.SetValue(uiRdmPresetPlayback, true);
        }
    }
}
