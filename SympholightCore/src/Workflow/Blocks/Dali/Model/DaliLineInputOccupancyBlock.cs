/*
 * Declares the DALI presence sensor line block type: five event outputs and seven boolean outputs
 * for occupancy and movement states. It also lists a subset of DaliLineInputGenericBlock's
 * descriptors. The static constructor reuses the generic block's address and instance number
 * filters and four of its outputs as the same object instances. Reading those fields triggers the
 * generic block's static constructor first. The block type has no plain properties and no instance
 * type filter. The finished Type is read by DaliLineInputOccupancyDesignTimeBlockFactory.
 */
#region Using

using System;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

#endregion

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
   #region common

   internal static class DaliLineInputOccupancyBlock
   {
      #region constants, variables, properties

      #region port ids

      internal static readonly string PortIdNoMovementEventOut = "NoMovementEventOut";
      internal static readonly string PortIdMovementEventOut = "MovementEventOut";
      internal static readonly string PortIdVacantEventOut = "VacantEventOut";
      /// <summary>
      /// The id string is "StillVacantEventOut", not a name built from the field name. The
      /// descriptor carries this string.
      /// </summary>
      internal static readonly string PortIdRepeatEventOut = "StillVacantEventOut";
      internal static readonly string PortIdOccupiedEventOut = "OccupiedEventOut";

      /// <summary>
      /// Ids for the boolean state outputs, used one-to-one with the descriptors below.
      /// </summary>
      internal static readonly string PortIdMovementOut = "MovementOut";
      internal static readonly string PortIdVacantOut = "VacantOut";
      internal static readonly string PortIdStillVacantOut = "StillVacantOut";
      internal static readonly string PortIdOccupiedOut = "OccupiedOut";
      internal static readonly string PortIdStillOccupiedOut = "StillOccupiedOut";
      internal static readonly string PortIdPresenceSensorOut = "PresenceSensorOut";
      internal static readonly string PortIdMovementSensorOut = "MovementSensorOut";

      #endregion

      // other

      internal static readonly IBlockType Type;

      // port descriptors

      internal static readonly EventOutPortDescriptor NoMovementEventOut;
      internal static readonly EventOutPortDescriptor MovementEventOut;
      internal static readonly EventOutPortDescriptor VacantEventOut;
      internal static readonly EventOutPortDescriptor RepeatEventOut;
      internal static readonly EventOutPortDescriptor OccupiedEventOut;
      internal static readonly BoolPortDescriptor MovementOut;
      internal static readonly BoolPortDescriptor VacantOut;
      internal static readonly BoolPortDescriptor StillVacantOut;
      internal static readonly BoolPortDescriptor OccupiedOut;
      internal static readonly BoolPortDescriptor StillOccupiedOut;
      internal static readonly BoolPortDescriptor PresenceSensorOut;
      internal static readonly BoolPortDescriptor MovementSensorOut;

      #endregion

      #region types, delegates 

      #endregion

      #region constructor, destructor

      /// <summary>
      /// Creates this block's own descriptors, then lists the shared ones. Touching
      /// DaliLineInputGenericBlock's static fields makes C# run that class's static constructor
      /// first, so the shared descriptors already exist when these arrays are built.
      /// </summary>
      static DaliLineInputOccupancyBlock()
      {
         NoMovementEventOut = new EventOutPortDescriptor(PortIdNoMovementEventOut, "No Movement");
         MovementEventOut = new EventOutPortDescriptor(PortIdMovementEventOut, "Movement");
         VacantEventOut = new EventOutPortDescriptor(PortIdVacantEventOut, "Vacant");
         RepeatEventOut = new EventOutPortDescriptor(PortIdRepeatEventOut, "Repeat");
         OccupiedEventOut = new EventOutPortDescriptor(PortIdOccupiedEventOut, "Occupied");
         MovementOut = new BoolPortDescriptor(PortIdMovementOut, "Movement", PortDirection.Out, AllowedPortModes.Active);
         VacantOut = new BoolPortDescriptor(PortIdVacantOut, "Vacant", PortDirection.Out, AllowedPortModes.Active);
         StillVacantOut = new BoolPortDescriptor(PortIdStillVacantOut, "Still Vacant", PortDirection.Out, AllowedPortModes.Active);
         OccupiedOut = new BoolPortDescriptor(PortIdOccupiedOut, "Occupied", PortDirection.Out, AllowedPortModes.Active);
         StillOccupiedOut = new BoolPortDescriptor(PortIdStillOccupiedOut, "Still Occupied", PortDirection.Out, AllowedPortModes.Active);
         PresenceSensorOut = new BoolPortDescriptor(PortIdPresenceSensorOut, "Presence Sensor", PortDirection.Out, AllowedPortModes.Active);
         MovementSensorOut = new BoolPortDescriptor(PortIdMovementSensorOut, "Movement Sensor", PortDirection.Out, AllowedPortModes.Active);

         // Four outputs are shared with the generic block: address, instance number, event value
         // and the new-value event. The value, minimum, maximum, instance type and resolution
         // outputs are left out.
         PortDescriptor[] portDescriptors = new PortDescriptor[]
                                               {
                                                  DaliLineInputGenericBlock.AddressOut,
                                                  DaliLineInputGenericBlock.InstanceNoOut,
                                                  DaliLineInputGenericBlock.EventValueOut,
                                                  DaliLineInputGenericBlock.NewValueEventOut,
                                                  NoMovementEventOut,
                                                  MovementEventOut,
                                                  VacantEventOut,
                                                  RepeatEventOut,
                                                  OccupiedEventOut,
                                                  MovementOut,
                                                  VacantOut,
                                                  StillVacantOut,
                                                  OccupiedOut,
                                                  StillOccupiedOut,
                                                  PresenceSensorOut,
                                                  MovementSensorOut,
                                               };

         // Empty, so this block has neither the percent nor the only-on-changes setting.
         BlockPropertyDescriptor[] blockPropertyDescriptors = new BlockPropertyDescriptor[]
         {
         };
         // Uses the generic block's address and instance number pairs, including any attributes
         // the generic constructor added to them. There is no instance type filter.
         InterchangeableInputDescriptor[] interchaengablePropertiesIn = new InterchangeableInputDescriptor[]{ 
            DaliLineInputGenericBlock.AddressIn,
            DaliLineInputGenericBlock.InstanceNoIn        
         };
         // Assigned last, after all descriptor arrays are complete.
         Type = new BlockType("DaliLineInputOccupancy", "DALI Presence Sensor Line ", false, true, portDescriptors, blockPropertyDescriptors, interchaengablePropertiesIn);
      }

      #endregion

      #region methods

      #region public

      #endregion
      #endregion
   }



   #endregion
}
