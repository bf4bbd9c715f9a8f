/*
 * Light sensor input instance that adds hysteresis, minimum hysteresis, report timer and dead-time
 * timer properties and shows its scaled value as grey. It passes input type 4 to the base, which
 * selects the shifted Mask for resolutions above 10. As a result, a full-scale frame value maps to
 * full grey at any resolution from 1 upward.
 */
using System;
using Torverex.Dali.Annotations;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using static Torverex.Dali.DaliDevicePropertyIds;

namespace Torverex.Dali.Device
{
	#region DaliInstancesInp
	
	/// <summary>
	/// Light sensor input instance
	/// </summary>
	internal sealed class DaliInpInstanceLi : DaliInpInstance
	{
		#region Constructor
		
		/// <summary>
		/// The base constructor runs first, so Properties, propIdPrefix and Instance are set before
		/// the four byte properties below are created.
		/// </summary>
		public DaliInpInstanceLi(byte instance, [NotNull] DaliDevice device, DaliDeviceType instanceType) : base(instance, 4, device, instanceType)
		{
			// Create device properties
			PropObjHysteresis = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceLsHysteresis,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.InpSetInstanceLsHysteresis,
				DaliPropUsage.PropUsage.InpGetInstanceLsHysteresis,
				0,
				0, 255,
				Prop.PropPriority.Standard,
				0,
				true,
				Instance);
			
			PropObjHysteresisMin = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceLsHysteresisMin,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.InpSetInstanceLsHysteresisMin,
				DaliPropUsage.PropUsage.InpGetInstanceLsHysteresisMin,
				0,
				0, 255,
				Prop.PropPriority.Standard,
				0,
				true,
				Instance);
			
			PropObjReportTimer = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceLsReportTimer,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.InpSetInstanceLsReportTimer,
				DaliPropUsage.PropUsage.InpGetInstanceLsReportTimer,
				0,
				0, 255, 
				Prop.PropPriority.Standard,
				0,
				true,
				Instance);
			
			PropObjDeadtimeTimer = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceLsDeadtimeTimer,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.InpSetInstanceLsDeadtimeTimer,
				DaliPropUsage.PropUsage.InpGetInstanceLsDeadtimeTimer,
				0,
				0, 255, 
				Prop.PropPriority.Standard,
				0,
				true,
				Instance);
		}
		
		#endregion
		
		#region Public Variables

		public PropertyObjectByte PropObjHysteresis
		{
			get => propObjHysteresis;
			protected set => propObjHysteresis = value;
		}

		public PropertyObjectByte PropObjHysteresisMin
		{
			get => propObjHysteresisMin;
			protected set => propObjHysteresisMin = value;
		}

		public PropertyObjectByte PropObjReportTimer
		{
			get => propObjReportTimer;
			protected set => propObjReportTimer = value;
		}

		public PropertyObjectByte PropObjDeadtimeTimer
		{
			get => propObjDeadtimeTimer;
			protected set => propObjDeadtimeTimer = value;
		}

		#endregion
		
		#region Event Handling

		/// <summary>
		/// Adds nothing to the base conversion and notification.
		/// </summary>
		public override void HandleForwardFrame(DaliForwardFrame forwardFrame, DaliBusType type)
		{
			base.HandleForwardFrame( forwardFrame, type );
		}

		/// <summary>
		/// Scales the value against Mask with integer arithmetic and uses 0 when Mask is 0. The
		/// result is clamped to 0 to 255 because a received latch value can exceed Mask. Example:
		/// Mask 4092 and value 2112 give 2112*255/4092 = 131, so red, green and blue are all 131.
		/// Alpha is left as passed in.
		/// </summary>
		public override void GenerateScriptColorArgbYBitArray(ref byte a, ref byte r, ref byte g, ref byte b)
		{
			byte brightness = Convert.ToByte( DaliGeneric.Limit<double>( 0d, 255d, Mask > 0 ? shortInput2 * 255 / Mask : 0 ) );

			r = brightness;
			g = brightness;
			b = brightness;
		}

		#endregion

		#region Internal

		/// <summary>
		/// Backing fields filled once in the constructor; since the class is sealed, only its own
		/// protected setters can replace them.
		/// </summary>
		private PropertyObjectByte propObjHysteresis;
		private PropertyObjectByte propObjHysteresisMin;
		private PropertyObjectByte propObjReportTimer;
		private PropertyObjectByte propObjDeadtimeTimer;

		#endregion
	}
	
	#endregion
}
