/*
 * UAP is a four-field key compared by P. OAP is a lock-guarded list of NBP commands, trimmed from
 * the front, in which a new command replaces the last queued one whose ih matches, and from which
 * commands are taken in insertion order. XAP builds the standard device's property objects, adds
 * or removes FAP extensions from the Dt6 and Dt8 enable settings, and forwards each property event
 * to its extensions; a Dt6 dimming-curve event also resets kc and refreshes every property in jm.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.Devices.Contracts.Internal;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Dali;
using Torverex.Dali.Engine;

namespace A
{
	internal sealed class UAP
	{
		public readonly DaliProtocolType ir;
		public readonly DaliAddressType it;
		public readonly Byte iu;
		public UAP.JAP iv;
		public UAP(DaliProtocolType protocol, DaliAddressType addressType, Byte address, UAP.JAP kind)
		{
			ir = protocol;
			it = addressType;
			iu = address;
			iv = kind;
		}
		/// <summary>
		/// True only when kind, protocol, address type and address all match; a null other throws
		/// NullReferenceException at the first comparison.
		/// </summary>
		public Boolean P(UAP other)
		{
			if(iv != other.iv)
			{
				return false;
			}
			if(ir != other.ir)
			{
				return false;
			}
			if(it != other.it)
			{
				return false;
			}
			return iu == other.iu;
		}
		public enum JAP
		{
			P,
			K,
			W,
			S,
			V,
			J
		}
	}
	internal sealed class OAP
	{
		private Int32 size;
		private Boolean isEmpty;
		private readonly List<NBP> items = new List<NBP>();
		private readonly Object syncRoot = new Object();
		public OAP(Int32 capacity)
		{
			IsEmpty = true;
			Size = capacity;
		}
		public Int32 Count
		{
			get
			{
				return items.Count;
			}
		}
		public Int32 Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}
		public Boolean IsEmpty
		{
			get
			{
				return isEmpty;
			}
			private set
			{
				isEmpty = value;
			}
		}
		public NBP P()
		{
			if(IsEmpty)
			{
				return null;
			}
			return items[0];
		}
		public void P(NBP command)
		{
			if(command == null)
			{
				return;
			}
			lock(syncRoot)
			{
				// Trimming runs before the add: while Count exceeds Size the head is disposed and
				// removed, so with Size 2 and three queued one is dropped and the add can leave
				// three.
				while(items.Count > Size)
				{
					items[0]?.Dispose();
					items.RemoveAt(0);
				}
				// Scans from the back; the first command with the same target is disposed and the
				// new one takes its slot, keeping that queue position, instead of being appended.
				for(Int32 i = (items.Count - 1); i >= 0; i--)
				{
					NBP queued = items[i];
					if(HasSameTarget(command, queued))
					{
						items[i]?.Dispose();
						items[i] = command;
						return;
					}
				}
				items.Add(command);
				IsEmpty = false;
			}
		}
		/// <summary>
		/// Never waits: if another thread holds syncRoot it returns false with command null;
		/// otherwise it removes the head, updates IsEmpty and returns true only when something was
		/// taken.
		/// </summary>
		public Boolean P(out NBP command)
		{
			command = null;
			if(Monitor.TryEnter(syncRoot))
			{
				try
				{
					if(items.Count > 0)
					{
						command = items[0];
						items.RemoveAt(0);
						IsEmpty = (items.Count == 0);
					}
				}
				finally
				{
					Monitor.Exit(syncRoot);
				}
				return command != null;
			}
			return false;
		}
		/// <summary>
		/// A null ih on either side never matches, so such a command is always appended and is
		/// never replaced.
		/// </summary>
		private static Boolean HasSameTarget(NBP first, NBP second)
		{
			if(first.ih == null || second.ih == null)
			{
				return false;
			}
			return first.ih.P(second.ih);
		}
	}
	internal sealed class XAP : HAP
	{
		internal readonly ZCP ja;
		internal readonly FWP jb;
		internal readonly FWP jc;
		internal readonly FWP W;
		internal readonly FWP S;
		internal readonly CG jd;
		internal readonly CG je;
		internal readonly CG jf;
		internal readonly List<FWP> jm = new List<FWP>();
		internal readonly List<FWP> jg;
		internal readonly ZCP jh;
		internal readonly ZCP ji;
		internal readonly RWP jj;
		internal readonly RWP jk;
		internal readonly RWP jl;
		private Dictionary<DaliRealBallastDeviceType, FAP> extensions = new Dictionary<DaliRealBallastDeviceType, FAP>();
		private Boolean disposed;
		public XAP(Byte address, Guid id, DaliDeviceType deviceType) : base(DaliProtocolType.DaliStandard, address, id, deviceType)
		{
			// Each property object is built over the base Properties under its property id; jm
			// gathers the four level properties and the 16 scenes so RefreshLevels can reach them
			// together.
			ja = new ZCP(Properties, DaliDevicePropertyIds.PropIdMemberOfGroups, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 0, 0, 65535, DH.TH.U, 0, false, null);
			jb = new FWP(Properties, DaliDevicePropertyIds.PropIdMinLevel, DH.YH.P, TBP.EBP.P, TBP.EBP.P, ((Byte)0), ((Byte)0), ((Byte)254), DH.TH.W, 0, false, null, 0.00001);
			jc = new FWP(Properties, DaliDevicePropertyIds.PropIdMaxLevel, DH.YH.P, TBP.EBP.P, TBP.EBP.P, ((Byte)254), ((Byte)0), ((Byte)254), DH.TH.W, 0, false, null, 0.00001);
			W = new FWP(Properties, DaliDevicePropertyIds.PropIdSystemFailureLevel, DH.YH.P, TBP.EBP.P, TBP.EBP.P, ((Byte)254), ((Byte)0), ((Byte)255), DH.TH.W, 0, false, null, 0.00001);
			S = new FWP(Properties, DaliDevicePropertyIds.PropIdPowerOnLevel, DH.YH.P, TBP.EBP.P, TBP.EBP.P, ((Byte)(240)), ((Byte)(0)), ((Byte)(255)), DH.TH.W, 0, false, null, 0.00001);
			jd = new CG(Properties, DaliDevicePropertyIds.PropIdFadeTime, DH.YH.P, TBP.EBP.P, TBP.EBP.P, ((Byte)0), ((Byte)0), ((Byte)15), DH.TH.W, 0, false, null);
			je = new CG(Properties, DaliDevicePropertyIds.PropIdFadeRate, DH.YH.P, TBP.EBP.P, TBP.EBP.P, ((Byte)0), ((Byte)0), ((Byte)15), DH.TH.W, 0, false, null);
			jf = new CG(Properties, DaliDevicePropertyIds.PropIdBallastColorType, DH.YH.P, TBP.EBP.P, TBP.EBP.P, ((Byte)(0)), ((Byte)(0)), ((Byte)(8)), DH.TH.W, 0, false, null);
			jm.Add(jb);
			jm.Add(jc);
			jm.Add(W);
			jm.Add(S);
			jg = new List<FWP>();
			// Scene ids are PropIdSceneX followed by 0 through 15; each carries its index as a
			// Byte in a one-entry dictionary under the key CRP.P(7241) and is added to both jg and
			// jm.
			for(Int32 i = 0; i < 16; i++)
			{
				FWP scene = new FWP(Properties, DaliDevicePropertyIds.PropIdSceneX + i.ToString(), DH.YH.P, TBP.EBP.P, TBP.EBP.P, ((Byte)(255)), ((Byte)(0)), ((Byte)(255)), DH.TH.W, 0, false, new Dictionary<String, Object>() {{ CRP.P(7241), ((Byte)(i)) }}, 0.00001);
				jg.Add(scene);
				jm.Add(scene);
			}
			jh = new ZCP(Properties, DaliDevicePropertyIds.PropIdTemperatureKelvinMin, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 2000, 2000, 19999, DH.TH.P, 0, false, null);
			ji = new ZCP(Properties, DaliDevicePropertyIds.PropIdTemperatureKelvinMax, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 20000, 2000, 20000, DH.TH.P, 0, false, null);
			jj = new RWP(Properties, DaliDevicePropertyIds.PropIdElectricPowerLightOff, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 5.0, 0.0, Double.MaxValue, DH.TH.P, 0, false, null, 0.00001);
			jk = new RWP(Properties, DaliDevicePropertyIds.PropIdElectricPowerMin, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 10.0, 0.0, Double.MaxValue, DH.TH.P, 0, false, null, 0.00001);
			jl = new RWP(Properties, DaliDevicePropertyIds.PropIdElectricPowerMax, DH.YH.P, TBP.EBP.P, TBP.EBP.P, 20.0, 0.0, Double.MaxValue, DH.TH.P, 0, false, null, 0.00001);
		}
		/// <summary>
		/// Runs once; jm is cleared first, and the scenes are still disposed through jg, which
		/// keeps its own references.
		/// </summary>
		public override void Dispose()
		{
			if(disposed)
			{
				return;
			}
			disposed = true;
			jm.Clear();
			ja?.Dispose();
			jb?.Dispose();
			jc?.Dispose();
			W?.Dispose();
			S?.Dispose();
			jd?.Dispose();
			je?.Dispose();
			foreach(FWP scene in jg)
			{
				scene.Dispose();
			}
		}
		private void RemoveExtension(DaliRealBallastDeviceType extensionType)
		{
			FAP extension;
			if(extensions.TryGetValue(extensionType, out extension))
			{
				extensions.Remove(extensionType);
				if(extension != null)
				{
					extension.Dispose();
				}
			}
		}
		/// <summary>
		/// Base handling runs first. For the Dt6 curve id, a Byte value sets kc (0 gives
		/// Logarithmic, any other Linear), and RefreshLevels runs even when the value is null or
		/// not a Byte; then every non-null extension gets the same args.
		/// </summary>
		public override void P(DaliDevicePropertyEventArgs args)
		{
			base.P(args);
			if(args.PropertyId == DaliDevicePropertyIds.PropIdDt6DimmingCurve)
			{
				if(args.Value != null && args.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
				{
					Byte curve = (Byte)(Object)(args.Value);
					kc = (curve == 0) ? DaliBallastDimmingCurveType.Logarithmic : DaliBallastDimmingCurveType.Linear;
				}
				RefreshLevels();
			}
			foreach(KeyValuePair<DaliRealBallastDeviceType, FAP> entry in extensions)
			{
				entry.Value?.P(args);
			}
		}
		/// <summary>
		/// Returns a new set, so changing it does not alter the extensions dictionary.
		/// </summary>
		public HashSet<DaliRealBallastDeviceType> I()
		{
			HashSet<DaliRealBallastDeviceType> result = new HashSet<DaliRealBallastDeviceType>();
			foreach(KeyValuePair<DaliRealBallastDeviceType, FAP> entry in extensions)
			{
				result.Add(entry.Key);
			}
			return result;
		}
		public void I(List<DaliKeyValuePair> settings)
		{
			foreach(DaliKeyValuePair setting in settings)
			{
				if(setting.Key == DaliDevicePropertyIds.ExtensionIdDt6Enabled)
				{
					SetExtension(DaliRealBallastDeviceType.Dt6LedModules, (Boolean)(Object)(setting.Value));
				}
				else if(setting.Key == DaliDevicePropertyIds.ExtensionIdDt8Enabled)
				{
					SetExtension(DaliRealBallastDeviceType.Dt8ColorControl, (Boolean)(Object)(setting.Value));
				}
			}
		}
		/// <summary>
		/// Returns at once when setting or handler is null; the two extension ids are consumed here
		/// and every other key goes to base.K.
		/// </summary>
		protected override void K(DaliBallastDimmingCurveType curveType, EH handler, DaliKeyValuePair setting)
		{
			if(setting == null || handler == null)
			{
				return;
			}
			if(setting.Key == DaliDevicePropertyIds.ExtensionIdDt6Enabled)
			{
				SetExtension(DaliRealBallastDeviceType.Dt6LedModules, (Boolean)(Object)(setting.Value));
				return;
			}
			else if(setting.Key == DaliDevicePropertyIds.ExtensionIdDt8Enabled)
			{
				SetExtension(DaliRealBallastDeviceType.Dt8ColorControl, (Boolean)(Object)(setting.Value));
				return;
			}
			base.K(curveType, handler, setting);
		}
		/// <summary>
		/// Calls yz on each entry from last to first, skipping nulls; after Dispose jm is empty, so
		/// nothing runs.
		/// </summary>
		private void RefreshLevels()
		{
			for(Int32 i = (jm.Count - 1); i >= 0; i--)
			{
				jm[i]?.yz();
			}
		}
		private void SetExtension(DaliRealBallastDeviceType extensionType, Boolean enabled)
		{
			if(enabled)
			{
				AddExtension(extensionType);
				return;
			}
			RemoveExtension(extensionType);
		}
		/// <summary>
		/// An existing entry is kept, so enabling twice builds no second extension; Dt6 creates MAP
		/// and Dt8 creates QAP, both bound to this device, and other types are ignored.
		/// </summary>
		private void AddExtension(DaliRealBallastDeviceType extensionType)
		{
			if(extensions.ContainsKey(extensionType))
			{
				return;
			}
			switch(extensionType)
			{
			case DaliRealBallastDeviceType.Dt6LedModules:
				extensions.Add(extensionType, new MAP(this));
				break;
			case DaliRealBallastDeviceType.Dt8ColorControl:
				extensions.Add(extensionType, new QAP(this));
				break;
			default:
				break;
			}
		}
	}
	/// <summary>
	/// jp is the owning XAP, set once; subclasses supply Dispose and P, which XAP.P calls for each
	/// property event.
	/// </summary>
	internal abstract class FAP : IDisposable
	{
		public readonly XAP jp;
		public abstract void Dispose();
		public abstract void P(DaliDevicePropertyEventArgs args);
		protected FAP(XAP owner)
		{
			jp = owner;
		}
	}
	internal sealed class MAP : FAP
	{
		internal readonly CG jq;
		/// <summary>
		/// Builds the Dt6 dimming-curve property on the owner's Properties, the id that XAP.P
		/// checks to switch kc.
		/// </summary>
		internal MAP(XAP owner) : base(owner)
		{
			jq = new CG(jp.Properties, DaliDevicePropertyIds.PropIdDt6DimmingCurve, DH.YH.P, TBP.EBP.P, TBP.EBP.P, ((Byte)0), ((Byte)0), ((Byte)0xFF), DH.TH.K, 0, false, null);
		}
		public override void Dispose()
		{
			jq?.Dispose();
		}
		/// <summary>
		/// Empty: the curve event is handled in XAP.P itself.
		/// </summary>
		public override void P(DaliDevicePropertyEventArgs args)
		{
		}
	}
}
