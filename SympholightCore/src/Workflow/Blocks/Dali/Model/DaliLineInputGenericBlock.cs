/*
 * Declares the DALI generic input line block type: its two boolean settings, three filter inputs
 * and nine outputs. The static constructor creates every descriptor and groups them into output
 * ports, block properties and interchangeable inputs. It then builds the shared BlockType from
 * those groups. DaliLineInputOccupancyBlock reuses several of these descriptor instances, and both
 * design-time factories read Type from here. As a result, whatever is built or attached in this
 * constructor also shapes those other blocks.
 */
#region Using

using System;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

#endregion

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
   #region common

   internal static class DaliLineInputGenericBlock
   {
      #region constants, variables, properties

      #region property ids

      /// <summary>
      /// Property ids are the keys under which the property descriptors are created. Static field
      /// initializers run before the static constructor body, so these strings are already set when
      /// the constructor reads them.
      /// </summary>
      internal static readonly string PropIdValueOutInPercent = "ValueOutInPercent";
      internal static readonly string PropIdDoValueEventOnlyOnChanges = "DoValueEventOnlyOnChanges";
      #endregion

      #region port ids

      /// <summary>
      /// Each input id is used twice: once for the passive port and once for the block property in
      /// the same interchangeable pair, so both forms of an input share one id.
      /// </summary>
      internal static readonly string PortIdAddressIn = "AddressIn";
      internal static readonly string PortIdInstanceNoIn = "InstanceNoIn";
      internal static readonly string PortIdInstanceTypeIn = "InstanceTypeIn";

      /// <summary>
      /// Output port ids; each is handed to exactly one descriptor below.
      /// </summary>
      internal static readonly string PortIdEventValueOut = "EventValueOut";
      internal static readonly string PortIdValueOut = "ValueOut";
      internal static readonly string PortIdValueMinOut = "ValueMinOut";
      internal static readonly string PortIdValueMaxOut = "ValueMaxOut";
      internal static readonly string PortIdAddressOut = "AddressOut";
      internal static readonly string PortIdInstanceNoOut = "InstanceNoOut";
      internal static readonly string PortIdInstanceTypeOut = "InstanceTypeOut";
      internal static readonly string PortIdResolutionOut = "ResolutionOut";
      internal static readonly string PortIdNewValueEventOut = "NewValueEventOut";

      #endregion

      // other

      internal static readonly IBlockType Type;

      // property descriptors

      public static readonly BoolBlockPropertyDescriptor IsValueOutInPercent;
      public static readonly BoolBlockPropertyDescriptor DoValueEventOnlyOnChanges;

      // input descriptors

      internal static readonly InterchangeableInputDescriptor AddressIn;
      internal static readonly InterchangeableInputDescriptor InstanceNoIn;
      internal static readonly InterchangeableInputDescriptor InstanceTypeIn;

      // port descriptors

      internal static readonly Int64PortDescriptor EventValueOut;
      internal static readonly DoublePortDescriptor ValueOut;
      internal static readonly DoublePortDescriptor ValueMinOut;
      internal static readonly DoublePortDescriptor ValueMaxOut;
      internal static readonly Int64PortDescriptor AddressOut;
      internal static readonly Int64PortDescriptor InstanceNoOut;
      internal static readonly Int64PortDescriptor InstanceTypeOut;
      internal static readonly Int64PortDescriptor ResolutionOut;
      internal static readonly EventOutPortDescriptor NewValueEventOut;

      #endregion

      #region types, delegates 

      #endregion

      #region constructor, destructor

      /// <summary>
      /// Builds the descriptors first and assigns Type last. Because C# runs this constructor
      /// before the first access to any static field, a reader of Type, such as a factory's base
      /// call, always gets a fully assembled block type.
      /// </summary>
      static DaliLineInputGenericBlock()
      {
         // general block configuration

         IsValueOutInPercent = new BoolBlockPropertyDescriptor(PropIdValueOutInPercent, "Value in Percent", true,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable, 
            "Show the value, value min and max in percent.");

         // Both boolean settings default to true and are readable at design time and runtime.
         DoValueEventOnlyOnChanges = new BoolBlockPropertyDescriptor(PropIdDoValueEventOnlyOnChanges, "Only Value Changes", true,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable, 
            "Enable this if you will get events only on value changes.");

         // The address filter can come from a passive string input port or from a string property
         // that defaults to empty. According to its description, an empty value means no address
         // filter.
         AddressIn = new InterchangeableInputDescriptor(
            new StringPortDescriptor(
               PortIdAddressIn, "Address", PortDirection.In, AllowedPortModes.Passive),
            new StringBlockPropertyDescriptor(
               PortIdAddressIn,
               "Address",
               "",
               WorkflowPropertyAccess.DesignTimeRuntimeReadable,
               "Input Address Filter: 0..63, you can select multiple devices by comma separated list e.g. '1,5,7,8' or empty for no device address filter to get all devices on the line."),
            InterchangeableInputType.Property);

         // Same pattern as the address filter: a string port or a string property with an empty
         // default, so a comma-separated list of instance numbers can be given.
         InstanceNoIn = new InterchangeableInputDescriptor(
            new StringPortDescriptor(
               PortIdInstanceNoIn, "Instance Number", PortDirection.In, AllowedPortModes.Passive),
            new StringBlockPropertyDescriptor(
               PortIdInstanceNoIn,
               "Instance No",
               "",
               WorkflowPropertyAccess.DesignTimeRuntimeReadable,
               "Instance Number: 0..31 for single instance, you can select multiple instances by comma separated list e.g. '1,5,7,8' or empty for no instance number filter to get all instances of the device.\n" +
               "The instance number of the input instance inside the input device. A input device can have until 32 instances. "),
            InterchangeableInputType.Property);

         // Unlike the other two filters, this pair combines an Int64 port with an enum property
         // whose default is DaliInputInstanceTypeFilter.All.
         InstanceTypeIn = new InterchangeableInputDescriptor(
                           new Int64PortDescriptor(
                              PortIdInstanceTypeIn, "Instance Type", PortDirection.In, AllowedPortModes.Passive),
                           new EnumBlockPropertyDescriptor<DaliInputInstanceTypeFilter>(PortIdInstanceTypeIn, "Instance Type",DaliInputInstanceTypeFilter.All,
                              WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                              "Instance Type Filter: 0..31 for instance type, 32 for all types -> no filter."),
                              InterchangeableInputType.Property);

         // out descriptors

         EventValueOut = new Int64PortDescriptor(PortIdEventValueOut, "Event Value", PortDirection.Out, AllowedPortModes.Active);
         ValueOut = new DoublePortDescriptor(PortIdValueOut, "Value", PortDirection.Out, AllowedPortModes.Active);
         ValueMinOut = new DoublePortDescriptor(PortIdValueMinOut, "Value Min", PortDirection.Out, AllowedPortModes.Active);
         ValueMaxOut = new DoublePortDescriptor(PortIdValueMaxOut, "Value Max", PortDirection.Out, AllowedPortModes.Active);
         AddressOut = new Int64PortDescriptor(PortIdAddressOut, "Address", PortDirection.Out, AllowedPortModes.Active);
         InstanceNoOut = new Int64PortDescriptor(PortIdInstanceNoOut, "Instance No", PortDirection.Out, AllowedPortModes.Active);
         InstanceTypeOut = new Int64PortDescriptor(PortIdInstanceTypeOut, "Instance Type", PortDirection.Out, AllowedPortModes.Active);
         ResolutionOut = new Int64PortDescriptor(PortIdResolutionOut, "Resolution", PortDirection.Out, AllowedPortModes.Active);
         NewValueEventOut = new EventOutPortDescriptor(PortIdNewValueEventOut, "New Value");

         // Only outputs go in this array. The three filter inputs reach BlockType separately
         // through the interchangeable array.
         PortDescriptor[] portDescriptors = new PortDescriptor[]
                                               {
                                                  AddressOut,
                                                  InstanceNoOut,
                                                  InstanceTypeOut,
                                                  EventValueOut,
                                                  ValueOut,
                                                  ValueMinOut,
                                                  ValueMaxOut,
                                                  ResolutionOut,
                                                  NewValueEventOut,
                                               };

         // Only the two boolean settings are plain properties; the filters are not listed here
         // because each lives in its interchangeable pair.
         BlockPropertyDescriptor[] blockPropertyDescriptors = new BlockPropertyDescriptor[]{ 
            IsValueOutInPercent,
            DoValueEventOnlyOnChanges
         };

         // add property must be unqueued 
         AddressIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
         // These descriptor objects are also listed by DaliLineInputOccupancyBlock, so attributes
         // added here are on the same instances that block uses.
         InstanceNoIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());
         InstanceTypeIn.PortDescriptor.AddAttributes(new PortInputValuesUnqueuedAttribute());

         InterchangeableInputDescriptor[] interchaengablePropertiesIn = new InterchangeableInputDescriptor[]{ 
            AddressIn,
            InstanceNoIn,
            InstanceTypeIn       
         };
         // Combines the three arrays into the block type that both the design-time factory and the
         // block instances refer to.
         Type = new BlockType("DaliLineInputGeneric", "DALI Generic Input Line ", false, true, portDescriptors, blockPropertyDescriptors, interchaengablePropertiesIn);
      }

      #endregion

      #region methods

      #region public

      #endregion
      #endregion
   }



   #endregion
}
