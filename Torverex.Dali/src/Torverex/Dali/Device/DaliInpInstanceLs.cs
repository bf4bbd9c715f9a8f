/*
 * Occupancy sensor input instance that adds hold, report and dead-time timer properties to the
 * base input instance. It passes input type 3, so the base computes Mask as 2^n - 1 at every
 * resolution. It keeps the base colour hook, so the dark blink phase stays at red, green and blue
 * 0.
 */
using Torverex.Dali.Annotations;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using static Torverex.Dali.DaliDevicePropertyIds;

namespace Torverex.Dali.Device
{
	#region DaliInstancesInp
	
	/// <summary>
	/// Occupancy sensor input instance
	/// </summary>
	internal sealed class DaliInpInstanceLs : DaliInpInstance
	{
		#region Constructor
		
		/// <summary>
		/// Each timer is a byte property with default 0 and range 0 to 255, bound to its own set
		/// and get usages and to the base instance number.
		/// </summary>
		public DaliInpInstanceLs(byte instance, [NotNull] DaliDevice device, DaliDeviceType instanceType) : base(instance, 3, device, instanceType)
		{
			PropObjHoldTimer = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceOsHoldTimer,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.InpSetInstanceOsHoldTimer,
				DaliPropUsage.PropUsage.InpGetInstanceOsHoldTimer,
				0,
				0, 255,
				Prop.PropPriority.Standard,
				0,
				true,
				Instance);
			
			PropObjReportTimer = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceOsReportTimer,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.InpSetInstanceOsReportTimer,
				DaliPropUsage.PropUsage.InpGetInstanceOsReportTimer,
				0,
				0, 255, 
				Prop.PropPriority.Standard,
				0,
				true,
				Instance);
			
			PropObjDeadtimeTimer = new PropertyObjectByte(
				Properties,
				propIdPrefix + DaliDevicePropertyIds.PropIdInpInstanceOsDeadtimeTimer,
				Prop.PropType.MethodResult,
				DaliPropUsage.PropUsage.InpSetInstanceOsDeadtimeTimer,
				DaliPropUsage.PropUsage.InpGetInstanceOsDeadtimeTimer,
				0,
				0, 255, 
				Prop.PropPriority.Standard,
				0,
				true,
				Instance);
		}
		
		#endregion
		
		#region Public Variables

		public PropertyObjectByte PropObjHoldTimer
		{
			get => propObjHoldTimer;
			protected set => propObjHoldTimer = value;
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

		#region Internal

		/// <summary>
		/// Backing fields filled once in the constructor.
		/// </summary>
		private PropertyObjectByte propObjHoldTimer;
		private PropertyObjectByte propObjReportTimer;
		private PropertyObjectByte propObjDeadtimeTimer;

		#endregion
	}
	
	#endregion
}
