/*
 * Skeleton for a standard DALI input type with placeholder "XXX" values: its static constructor
 * builds a SystemDeviceType from one integer attribute, adds the DALI line input function and
 * registers the type in DaliTypes.TypeCollection.
 */
using System.Collections.Generic;

using Torverex.Devices.Configuration.Descriptors;
using Torverex.Devices.Configuration.Types;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;
using Torverex.Devices.Contracts.Internal.Configuration.Types;

namespace Torverex.Devices.Interfaces.Dali
{
    public class DaliStdInputTypeTemplate
    {
        #region Instance Attributes

        public static readonly ISystemDeviceType DeviceType;

        public static readonly string Manufacturer = "HighCoTec GmbH";
        public static readonly string Name = "XXX";
        public static readonly string Identifier = "XXX";

        /// <summary>
        /// Declared before AttributeXXX so that static initialization, which runs in textual order,
        /// has already set them when the descriptor is built.
        /// </summary>
        public static string IdentifierXXX = "XXX";
        public static string DisplayTextXXX = "XXX";

        public static readonly IntegerAttributeDescriptor AttributeXXX = new IntegerAttributeDescriptor(DisplayTextXXX, IdentifierXXX, 10, 1, 255);

        #endregion Instance Attributes

        #region Type Definitions

        static DaliStdInputTypeTemplate()
        {
            List<AttributeDescriptorBase> attributeDescriptorBases = new List<AttributeDescriptorBase>
            {
                AttributeXXX
            };

            // DeviceType must be assigned here before CreateDaliLineInputFunction is called on it;
            // registration comes last, once the function and layout are in place.
            DeviceType = new SystemDeviceType(Manufacturer, null, Name, null, Identifier, false, attributeDescriptorBases, null, 0, null);

            DeviceType.CreateDaliLineInputFunction(DaliStdInputDeviceFunctionDescriptor.Type, null);

            DaliTypes.TypeCollection.Add(DeviceType);
        }

        #endregion Type Definitions
    }
}
