/*
 * Registers the content-object factory for the color-picker wheel type. CreateInstance builds an
 * ApColorPickerWheelImpl for each requested runtime object and passes along the owner, type, ID
 * and design-time identificator.
 */
using System;
using log4net;
using log4net.Core;
using Sympholight;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Scripting.Compatibility;
using Torverex.Content.Model;
using Enum = System.Enum;
using static System.Net.Mime.MediaTypeNames;
using Torverex.Contracts;
using Torverex.Devices;
using Newtonsoft.Json.Linq;

namespace SympholightCore.ActionPad
{
    internal class ApColorPickerWheelFactory : ContentObjectFactory
    {
        public ApColorPickerWheelFactory() : base(ApColorPickerWheel.Type)
        {
        }

        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id,
            object designTimeObjectIdentificator)
        {
            return new ApColorPickerWheelImpl(owner, ManufacturedType, id, designTimeObjectIdentificator);
        }

        /// <summary>
        /// Shared factory instance, created once when the class is first used.
        /// </summary>
        public static ApColorPickerWheelFactory Instance = new ApColorPickerWheelFactory();
    }
}
