/*
 * Models a standard DALI ballast as a set of device properties, a bounded queue of pending PN
 * commands, and add-on handlers for the Dt6 and Dt8 device types. MEA builds its level, fade,
 * group, colour-temperature and power properties when constructed, and adds or drops extension
 * handlers when status pairs carry the Dt6 or Dt8 enable flags. Property events reach MEA first,
 * which refreshes its level properties on a Dt6 dimming-curve change and then forwards each event
 * to every active extension. QEA holds pending commands under one lock and replaces a queued
 * command whose ix key matches a new one rather than keeping both.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali.Model;

namespace A
{
	/// <summary>
	/// Key of protocol, address type, address and read/write type; only the read/write type in jj
	/// can change after construction.
	/// </summary>
	internal sealed class TEA
	{
		#region Public members
		public enum UEA
		{
			H,
			E,
			I,
			K,
			F,
			U
		}

		public readonly DaliProtocolType jg;
		public readonly DaliAddressType jh;
		public readonly byte ji;
		public UEA jj;

		public TEA(DaliProtocolType protocolType, DaliAddressType addressType, byte daliAddress, UEA readWriteType)
		{
			jg = protocolType;
			jh = addressType;
			ji = daliAddress;
			jj = readWriteType;
		}

		/// <summary>
		/// Compares the read/write type first, then protocol and address type, and finally the
		/// address; all four must be equal. A null argument throws on the first comparison.
		/// </summary>
		public bool H(TEA other)
		{
			if (jj != other.jj)
			{
				return false;
			}

			if (jg != other.jg)
			{
				return false;
			}

			if (jh != other.jh)
			{
				return false;
			}

			return ji == other.ji;
		}
		#endregion
	}

	/// <summary>
	/// Command queue whose list is only touched by the H methods while they hold syncRoot; Count
	/// reads it without the lock.
	/// </summary>
	internal sealed class QEA
	{
		#region Private and Protected Members
		/// <summary>
		/// Commands in arrival order; index 0 is the next one handed out.
		/// </summary>
		private readonly List<PN> commands = new List<PN>();
		private readonly object syncRoot = new object();
		private int size;
		/// <summary>
		/// Set to false on append and recomputed on removal; replacing a queued command leaves it
		/// unchanged.
		/// </summary>
		private bool isEmpty;
		#endregion

		public QEA(int size)
		{
			IsEmpty = true;
			Size = size;
		}

		#region Public Members
		public int Count
		{
			get
			{
				return commands.Count;
			}
		}
		public int Size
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

		public bool IsEmpty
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

		/// <summary>
		/// Reads IsEmpty and the first command under the lock.
		/// </summary>
		public PN H()
		{
			lock (syncRoot)
			{
				// Returns the head without removing it; returns null when the queue is flagged
				// empty or has no entries.
				if (!IsEmpty && commands.Count > 0)
				{
					return commands[0];
				}
			}

			return null;
		}

		/// <summary>
		/// Adds a command, or swaps it in for a queued one with a matching key; a null command is
		/// ignored.
		/// </summary>
		public void H(PN command)
		{
			if (command == null)
			{
				return;
			}

			lock (syncRoot)
			{
				// Disposes and drops the oldest entries while the list holds more than Size.
				// Because this runs before the append, the list can hold Size + 1 afterwards: with
				// Size 2 and three queued, one is removed and the new command makes three again.
				while (commands.Count > Size)
				{
					commands[0]?.Dispose();
					commands.RemoveAt(0);
				}

				// Searches newest to oldest; the first match is disposed and overwritten at its
				// own index, so the new command takes the older one's place in the order instead
				// of going to the back.
				for (int i = commands.Count - 1; i >= 0; --i)
				{
					PN item = commands[i];
					if (H(command, item))
					{
						commands[i]?.Dispose();
						commands[i] = command;
						return;
					}
				}

				commands.Add(command);
				IsEmpty = false;
			}
		}

		/// <summary>
		/// Removes and returns the head without waiting: if another thread holds the lock it
		/// returns false at once, just as on an empty queue, so a false result does not prove the
		/// queue is empty.
		/// </summary>
		public bool H(out PN result)
		{
			result = null;
			if (Monitor.TryEnter(syncRoot))
			{
				try
				{
					if (0 < commands.Count)
					{
						result = commands[0];
						commands.RemoveAt(0);
						IsEmpty = commands.Count == 0;
					}
				}
				finally
				{
					Monitor.Exit(syncRoot);
				}

				return result != null;
			}

			return false;
		}
		#endregion

		#region Private and Protected Methods
		/// <summary>
		/// A command without an ix key never matches, so it is always appended.
		/// </summary>
		private static bool H(PN newCommand, PN oldCommand)
		{
			if (newCommand.ix == null ||
				oldCommand.ix == null)
			{
				return false;
			}

			return newCommand.ix.H(oldCommand.ix);
		}
		#endregion
	}

	/// <summary>
	/// Standard-protocol ballast. ka gathers the four level properties and the 16 scene levels so
	/// they can be refreshed together; extensions maps each enabled device type to its handler.
	/// </summary>
	internal sealed class MEA : LEA
	{
		#region Public and Internal Members
		internal readonly GCA jo;
		internal readonly DBA jp;
		internal readonly DBA jq;
		internal readonly DBA I;
		internal readonly DBA K;
		internal readonly KZ jr;
		internal readonly KZ js;
		internal readonly KZ jt;
		internal readonly List<DBA> ju;
		internal readonly GCA jv;
		internal readonly GCA jw;
		internal readonly KBA jx;
		internal readonly KBA jy;
		internal readonly KBA jz;
		#endregion

		#region Private and Protected Members
		internal readonly List<DBA> ka = new List<DBA>();
		private readonly Dictionary<DaliRealBallastDeviceType, DEA> extensions = new Dictionary<DaliRealBallastDeviceType, DEA>();
		private bool disposed;
		#endregion

		public MEA(byte busAddress, Guid busObjectId, DaliDeviceType deviceType)
			: base(DaliProtocolType.DaliStandard, busAddress, busObjectId, deviceType)
		{
			// All properties register in the inherited Properties collection: group membership,
			// minimum, maximum, system-failure and power-on levels, fade time and rate, colour
			// type, scenes, colour temperature and electric power.
			jo = new GCA(Properties, DaliDevicePropertyIds.PropIdMemberOfGroups, HZ.NW.H, VN.JN.H, VN.JN.H, 0u, 0, 65535, HZ.SW.T);
			jp = new DBA(Properties, DaliDevicePropertyIds.PropIdMinLevel, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 254, HZ.SW.I);
			jq = new DBA(Properties, DaliDevicePropertyIds.PropIdMaxLevel, HZ.NW.H, VN.JN.H, VN.JN.H, 254, 0, 254, HZ.SW.I);
			I = new DBA(Properties, DaliDevicePropertyIds.PropIdSystemFailureLevel, HZ.NW.H, VN.JN.H, VN.JN.H, 254, 0, 255, HZ.SW.I);
			K = new DBA(Properties, DaliDevicePropertyIds.PropIdPowerOnLevel, HZ.NW.H, VN.JN.H, VN.JN.H, 240, 0, 255, HZ.SW.I);
			jr = new KZ(Properties, DaliDevicePropertyIds.PropIdFadeTime, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 15, HZ.SW.I);
			js = new KZ(Properties, DaliDevicePropertyIds.PropIdFadeRate, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 15, HZ.SW.I);
			jt = new KZ(Properties, DaliDevicePropertyIds.PropIdBallastColorType, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 8, HZ.SW.I);

			ka.Add(jp);
			ka.Add(jq);
			ka.Add(I);
			ka.Add(K);

			ju = new List<DBA>();
			// Scene n gets property id PropIdSceneX + n and SceneNo n in its additional info; for
			// example scene 3 uses PropIdSceneX + 3. Each scene is also added to ka.
			for (int sceneNo = 0; sceneNo < 16; sceneNo++)
			{
				DBA scene = new DBA(Properties, DaliDevicePropertyIds.PropIdSceneX + sceneNo, HZ.NW.H, VN.JN.H, VN.JN.H, 255, 0, 255, HZ.SW.I, additionalInfo: new Dictionary<string, object>() { { "SceneNo", (byte)sceneNo } });
				ju.Add(scene);
				ka.Add(scene);
			}

			jv = new GCA(Properties, DaliDevicePropertyIds.PropIdTemperatureKelvinMin, HZ.NW.H, VN.JN.H, VN.JN.H, 2000u, 2000, 19999, HZ.SW.H);
			jw = new GCA(Properties, DaliDevicePropertyIds.PropIdTemperatureKelvinMax, HZ.NW.H, VN.JN.H, VN.JN.H, 20000u, 2000, 20000, HZ.SW.H);

			jx = new KBA(Properties, DaliDevicePropertyIds.PropIdElectricPowerLightOff, HZ.NW.H, VN.JN.H, VN.JN.H, 5.0, 0.0, double.MaxValue, HZ.SW.H);
			jy = new KBA(Properties, DaliDevicePropertyIds.PropIdElectricPowerMin, HZ.NW.H, VN.JN.H, VN.JN.H, 10.0, 0.0, double.MaxValue, HZ.SW.H);
			jz = new KBA(Properties, DaliDevicePropertyIds.PropIdElectricPowerMax, HZ.NW.H, VN.JN.H, VN.JN.H, 20.0, 0.0, double.MaxValue, HZ.SW.H);
		}

		#region Public Members
		// Disposing.
		public override void Dispose()
		{
			// The flag turns repeated calls into no-ops.
			if (disposed == true)
			{
				return;
			}

			disposed = true;

			ka.Clear();

			jo?.Dispose();
			jp?.Dispose();
			jq?.Dispose();
			I?.Dispose();
			K?.Dispose();
			jr?.Dispose();
			js?.Dispose();

			foreach (DBA scene in ju)
			{
				scene.Dispose();
			}
		}

		/// <summary>
		/// Runs the base handling first. On a Dt6 dimming-curve event, a byte value of 0 selects
		/// the logarithmic curve and any other byte selects linear. The levels are refreshed on
		/// every such event, even when the value is missing, and the event is then passed to each
		/// extension.
		/// </summary>
		public override void H(DaliDevicePropertyEventArgs e)
		{
			base.H(e);

			if (e.PropertyId == DaliDevicePropertyIds.PropIdDt6DimmingCurve)
			{
				if (e.Value != null && e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte)
				{
					byte curveType = (byte)e.Value;
					kq = (curveType == 0) ? DaliBallastDimmingCurveType.Logarithmic : DaliBallastDimmingCurveType.Linear;
				}

				UpdateLevels();
			}

			foreach (KeyValuePair<DaliRealBallastDeviceType, DEA> item in extensions)
			{
				item.Value?.H(e);
			}
		}

		/// <summary>
		/// Returns a new set of the device types whose extensions are present now.
		/// </summary>
		public HashSet<DaliRealBallastDeviceType> N()
		{
			HashSet<DaliRealBallastDeviceType> duplicateDtTypes = new HashSet<DaliRealBallastDeviceType>();
			foreach (KeyValuePair<DaliRealBallastDeviceType, DEA> item in extensions)
			{
				duplicateDtTypes.Add(item.Key);
			}

			return duplicateDtTypes;
		}

		/// <summary>
		/// Applies only the Dt6 and Dt8 enable flags in the list and skips other keys; their values
		/// must be boxed bools or the cast throws.
		/// </summary>
		public void N(List<DaliKeyValuePair> status)
		{
			foreach (DaliKeyValuePair param in status)
			{
				if (param.Key == DaliDevicePropertyIds.ExtensionIdDt6Enabled)
				{
					SetExtension(DaliRealBallastDeviceType.Dt6LedModules, (bool)param.Value);
					continue;
				}

				if (param.Key == DaliDevicePropertyIds.ExtensionIdDt8Enabled)
				{
					SetExtension(DaliRealBallastDeviceType.Dt8ColorControl, (bool)param.Value);
					continue;
				}
			}
		}
		#endregion

		#region Private and Protected Members
		/// <summary>
		/// Extension flags are handled here and not passed on; every other pair goes to the base. A
		/// null pair or target returns before the base is reached.
		/// </summary>
		protected override void E(DaliBallastDimmingCurveType dimmingCurve, OW target, DaliKeyValuePair pair)
		{
			if (pair == null || target == null)
			{
				return;
			}

			if (pair.Key == DaliDevicePropertyIds.ExtensionIdDt6Enabled)
			{
				SetExtension(DaliRealBallastDeviceType.Dt6LedModules, (bool)pair.Value);
				return;
			}

			if (pair.Key == DaliDevicePropertyIds.ExtensionIdDt8Enabled)
			{
				SetExtension(DaliRealBallastDeviceType.Dt8ColorControl, (bool)pair.Value);
				return;
			}

			base.E(dimmingCurve, target, pair);
		}

		private void UpdateLevels()
		{
			// Used after a dimming-curve change; calls zn on every level and scene in ka, from
			// last to first.
			for (int i = ka.Count - 1; i >= 0; --i)
			{
				ka[i]?.zn();
			}
		}

		private void SetExtension(DaliRealBallastDeviceType deviceType, bool enabled)
		{
			if (enabled)
			{
				AddExtension(deviceType);
				return;
			}

			RemoveExtension(deviceType);
		}

		/// <summary>
		/// The entry is removed before its handler is disposed; an absent type is ignored.
		/// </summary>
		private void RemoveExtension(DaliRealBallastDeviceType deviceType)
		{
			if (extensions.TryGetValue(deviceType, out var value))
			{
				extensions.Remove(deviceType);
				if (value != null)
				{
					value.Dispose();
				}
			}
		}

		/// <summary>
		/// An existing extension is kept as it is, so enabling twice still leaves one handler. Only
		/// Dt6 and Dt8 have handlers; other types add nothing.
		/// </summary>
		private void AddExtension(DaliRealBallastDeviceType deviceType)
		{
			if (extensions.ContainsKey(deviceType))
			{
				return;
			}

			switch (deviceType)
			{
				case DaliRealBallastDeviceType.Dt6LedModules:
					extensions.Add(deviceType, new WEA(this));
					break;
				case DaliRealBallastDeviceType.Dt8ColorControl:
					extensions.Add(deviceType, new ZEA(this));
					break;
			}
		}
		#endregion
	}

	/// <summary>
	/// Base for the extension handlers; each keeps its ballast in kd and creates its properties in
	/// that ballast's Properties collection.
	/// </summary>
	internal abstract class DEA : IDisposable
	{
		public readonly MEA kd;

		public abstract void Dispose();
		public abstract void H(DaliDevicePropertyEventArgs e);

		protected DEA(MEA ballast)
		{
			kd = ballast;
		}
	}

	/// <summary>
	/// Dt6 handler: owns the dimming-curve property that MEA.H watches; its own event hook does
	/// nothing.
	/// </summary>
	internal sealed class WEA : DEA
	{
		internal readonly KZ ke;

		internal WEA(MEA ballast)
			: base(ballast)
		{
			ke = new KZ(kd.Properties, DaliDevicePropertyIds.PropIdDt6DimmingCurve, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 255, HZ.SW.E);
		}

		public override void Dispose()
		{
			ke?.Dispose();
		}

		public override void H(DaliDevicePropertyEventArgs e)
		{
		}
	}

	/// <summary>
	/// Dt8 colour handler. kl holds 16 RGB scene properties and km holds 16 colour-temperature (Tc)
	/// scene properties; a change of the initial colour type resets the scenes of the other kind.
	/// </summary>
	internal sealed class ZEA : DEA
	{
		#region Public Members
		internal readonly KZ kf;
		internal readonly GCA kg;
		internal readonly KZ kh;
		internal readonly GCA ki;
		internal readonly KZ kj;
		internal readonly KZ kk;
		internal readonly List<GCA> kl;
		internal readonly List<GCA> km;
		#endregion

		internal ZEA(MEA ballast)
			: base(ballast)
		{
			kj = new KZ(kd.Properties, DaliDevicePropertyIds.PropIdDt8InitColorType, HZ.NW.H, VN.JN.H, VN.JN.H, 0xFF, 0, 255, HZ.SW.K);
			kk = new KZ(kd.Properties, DaliDevicePropertyIds.PropIdDt8ColorRgbwInterpretationMode, HZ.NW.K, VN.JN.H, VN.JN.H, 0, 0, 255, HZ.SW.H);
			kf = new KZ(kd.Properties, DaliDevicePropertyIds.PropIdDt8PowerOnColorType, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 255, HZ.SW.T);
			kg = new GCA(kd.Properties, DaliDevicePropertyIds.PropIdDt8PowerOnColorValue, HZ.NW.H, VN.JN.H, VN.JN.H, 0xFFFFFF, 0, uint.MaxValue, HZ.SW.T);
			kh = new KZ(kd.Properties, DaliDevicePropertyIds.PropIdDt8SystemFailureColorType, HZ.NW.H, VN.JN.H, VN.JN.H, 0, 0, 255, HZ.SW.T);
			ki = new GCA(kd.Properties, DaliDevicePropertyIds.PropIdDt8SystemFailureColorValue, HZ.NW.H, VN.JN.H, VN.JN.H, 0xFFFFFF, 0, uint.MaxValue, HZ.SW.T);

			// Create list so deletion won't fail (Deletion may happen when device is created!).
			kl = new List<GCA>();
			km = new List<GCA>();

			CreateColorTcSceneProperties();
			CreateColorRgbSceneProperties();
		}

		#region Public Members
		/// <summary>
		/// Disposes the scene lists first, then the six single properties.
		/// </summary>
		public override void Dispose()
		{
			DestroyColorTcSceneProperties();
			DestroyColorRgbSceneProperties();
			kf?.Dispose();
			kg?.Dispose();
			kh?.Dispose();
			ki?.Dispose();
			kj?.Dispose();
			kk?.Dispose();
		}

		public override void H(DaliDevicePropertyEventArgs e)
		{
			// Only the initial colour type event is handled: value 1 resets the Tc scenes, value 3
			// resets the RGB scenes, and other values change nothing. The value must be a boxed
			// byte.
			if (e.PropertyId == DaliDevicePropertyIds.PropIdDt8InitColorType)
			{
				if ((byte)e.Value == 1) // RGBWAF
				{
					K();
				}
				else if ((byte)e.Value == 3) // Type Tc
				{
					SelectColorTypeTc();
				}
			}
		}
		#endregion

		#region Internal Members
		/// <summary>
		/// Writes every RGB scene in kl back with its current value under the given type.
		/// </summary>
		internal void E(HZ.NW type)
		{
			foreach (GCA item in kl)
			{
				uint temp = item.get_O();
				item.O(temp, type, true);
			}
		}

		/// <summary>
		/// Does the same for the Tc scenes in km.
		/// </summary>
		internal void I(HZ.NW type)
		{
			foreach (GCA item in km)
			{
				uint temp = item.get_O();
				item.O(temp, type, true);
			}
		}

		internal void K()
		{
			SetColorTcScenes();
		}
		#endregion

		#region Private and Protected Members
		/// <summary>
		/// Disposes each scene and clears the list, so a second call finds nothing to dispose.
		/// </summary>
		private void DestroyColorRgbSceneProperties()
		{
			foreach (GCA item in kl)
			{
				item.Dispose();
			}

			kl.Clear();
		}

		private void DestroyColorTcSceneProperties()
		{
			foreach (GCA item in km)
			{
				item.Dispose();
			}

			km.Clear();
		}

		private void SelectColorTypeTc()
		{
			SetColorRgbScenes();
		}

		private void SetColorRgbScenes()
		{
			// Only scenes whose state is still NW.U are reset.
			foreach (GCA item in kl)
			{
				if (((HZ)item).get_O() == HZ.NW.U)
				{
					// RGBWAF defined Scenes are set to NoFunction when type tc is selected.
					item.O(uint.MaxValue, HZ.NW.E, false);
				}
			}
		}

		private void SetColorTcScenes()
		{
			// Only scenes whose state is still NW.U are reset.
			foreach (GCA item in km)
			{
				if (((HZ)item).get_O() == HZ.NW.U)
				{
					// Tc defined Scenes are set to NoFunction when type rgbwaf is selected.
					item.O(0xFFFF, HZ.NW.E, false);
				}
			}
		}

		/// <summary>
		/// Builds the 16 scenes only while the list is empty, so a second call adds no duplicates.
		/// Scene i uses PropIdDt8ColorRgbwSceneX + i and starts at uint.MaxValue, the same value
		/// that SetColorRgbScenes writes back.
		/// </summary>
		private void CreateColorRgbSceneProperties()
		{
			if (kl.Count == 0)
			{
				for (int i = 0; i < 16; ++i)
				{
					kl.Add(new GCA(kd.Properties, DaliDevicePropertyIds.PropIdDt8ColorRgbwSceneX + i, HZ.NW.U, VN.JN.H, VN.JN.H, uint.MaxValue, 0, uint.MaxValue, HZ.SW.I, additionalInfo: new Dictionary<string, object>() { { "SceneNo", (byte)i } }));
				}
			}
		}

		/// <summary>
		/// Works like the RGB set but uses PropIdDt8ColorTcSceneX + i and starts at 0xFFFF, the
		/// same value that SetColorTcScenes writes back.
		/// </summary>
		private void CreateColorTcSceneProperties()
		{
			if (km.Count == 0)
			{
				for (int i = 0; i < 16; ++i)
				{
					km.Add(new GCA(kd.Properties, DaliDevicePropertyIds.PropIdDt8ColorTcSceneX + i, HZ.NW.U, VN.JN.H, VN.JN.MA, 0xFFFF, 1, 0xFFFF, HZ.SW.I, additionalInfo: new Dictionary<string, object>() { { "SceneNo", (byte)i } }));
				}
			}
		}
		#endregion
	}
}
