/*
 * Describes the DALI push-button line input block type, built once in a static constructor. Port
 * ids come from the descriptor field names. The button ports are put after the ports shared with
 * the generic DALI line input block. Address and instance number are offered as interchangeable
 * inputs. The resulting Type is what the design-time factory and design-time block for this block
 * are built on.
 */
using System;
using System.Collections.Generic;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Dali.Model
{
  public class DaliLineInputPushButtonBlock
  {
    /// <summary>
    /// nameof gives the field name as a compile-time string, so each id is set before the static
    /// constructor body runs. It also stays in step if a descriptor field is renamed, but renaming
    /// still changes the persisted port id.
    /// </summary>
    internal static readonly string PortIdButtonReleasedOut = nameof(ButtonReleasedOut);
    internal static readonly string PortIdButtonPressedOut = nameof(ButtonPressedOut);
    internal static readonly string PortIdShortPressEventOut = nameof(ShortPressEventOut);
    internal static readonly string PortIdDoublePressEventOut = nameof(DoublePressEventOut);
    internal static readonly string PortIdLongPressStartEventOut = nameof(LongPressStartEventOut);
    internal static readonly string PortIdLongPressRepeatEventOut = nameof(LongPressRepeatEventOut);
    internal static readonly string PortIdLongPressStopEventOut = nameof(LongPressStopEventOut);
    internal static readonly string PortIdButtonFreeEventOut = nameof(ButtonFreeEventOut);
    internal static readonly string PortIdButtonStuckEventOut = nameof(ButtonStuckEventOut);

    /// <summary>
    /// Assigned only in the static constructor, after every port descriptor it lists has been
    /// created.
    /// </summary>
    internal static readonly IBlockType Type;
    internal static readonly BoolPortDescriptor ButtonReleasedOut;
    internal static readonly BoolPortDescriptor ButtonPressedOut;
    internal static readonly EventOutPortDescriptor ShortPressEventOut;
    internal static readonly EventOutPortDescriptor DoublePressEventOut;
    internal static readonly EventOutPortDescriptor LongPressStartEventOut;
    internal static readonly EventOutPortDescriptor LongPressRepeatEventOut;
    internal static readonly EventOutPortDescriptor LongPressStopEventOut;
    internal static readonly EventOutPortDescriptor ButtonFreeEventOut;
    internal static readonly EventOutPortDescriptor ButtonStuckEventOut;

    static DaliLineInputPushButtonBlock()
    {
      // Both state ports are boolean outputs that allow only the Active port mode, unlike the
      // event ports below, which take just an id and a label.
      ButtonReleasedOut = new BoolPortDescriptor(PortIdButtonReleasedOut, "Button Released", PortDirection.Out,
          AllowedPortModes.Active);
      ButtonPressedOut = new BoolPortDescriptor(PortIdButtonPressedOut, "Button Pressed", PortDirection.Out,
          AllowedPortModes.Active);
      ShortPressEventOut = new EventOutPortDescriptor(PortIdShortPressEventOut, "ShortPress");
      DoublePressEventOut = new EventOutPortDescriptor(PortIdDoublePressEventOut, "DoublePress");
      LongPressStartEventOut = new EventOutPortDescriptor(PortIdLongPressStartEventOut, "LongPressStart");
      LongPressRepeatEventOut = new EventOutPortDescriptor(PortIdLongPressRepeatEventOut, "LongPressRepeat");
      LongPressStopEventOut = new EventOutPortDescriptor(PortIdLongPressStopEventOut, "LongPressStop");
      ButtonFreeEventOut = new EventOutPortDescriptor(PortIdButtonFreeEventOut, "ButtonFree");
      ButtonStuckEventOut = new EventOutPortDescriptor(PortIdButtonStuckEventOut, "ButtonStuck");

      // Port order here is the order handed to BlockType. The four shared generic ports come
      // first, and ButtonPressedOut is listed before ButtonReleasedOut even though the fields are
      // declared the other way round.
      var ports = new PortDescriptor[]
      {
        DaliLineInputGenericBlock.AddressOut,
        DaliLineInputGenericBlock.InstanceNoOut,
        DaliLineInputGenericBlock.EventValueOut,
        DaliLineInputGenericBlock.NewValueEventOut,
        ButtonPressedOut,
        ButtonReleasedOut,
        ShortPressEventOut,
        DoublePressEventOut,
        LongPressStartEventOut,
        LongPressRepeatEventOut,
        LongPressStopEventOut,
        ButtonFreeEventOut,
        ButtonStuckEventOut
      };

      // The block declares no properties of its own, so an empty array is passed rather than null.
      IList<BlockPropertyDescriptor> properties = new BlockPropertyDescriptor[]
      {
      };

      // These are the input counterparts of the AddressOut and InstanceNoOut ports taken from the
      // generic line input block above.
      IList<InterchangeableInputDescriptor> interchangeableInputs = new InterchangeableInputDescriptor[]
      {
        DaliLineInputGenericBlock.AddressIn,
        DaliLineInputGenericBlock.InstanceNoIn
      };

      // Uses the BlockType overload that also takes interchangeable inputs, with its two flags
      // fixed to false and true.
      Type = new BlockType("DaliLineInputPushButton", "DALI Button Line", false, true, ports, properties,
          interchangeableInputs);
    }
  }
}
