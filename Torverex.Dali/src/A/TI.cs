/*
 * Holds the colour settings of one DALI control gear as property objects registered in
 * qu.Properties, plus sixteen colour-temperature and sixteen RGBW scene entries created in the
 * constructor. Bus commands come in through K. K either changes the temporary colour type and
 * values or answers a query with a reflection frame. Activate then passes the temporary colour to
 * qu.qh, but only when qu.qp holds the mode set by InitTunableWhite or InitRgbw. Property-change
 * events come in through D, where a new init colour type chooses the tunable-white, RGBW or plain
 * setup. The temporary colour type byte is shared state: adf, ada, StoreScene and RemoveScene
 * branch on 1 for colour temperature and 3 for RGBW.
 */
using System;
using System.Collections.Generic;

using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace A {
internal sealed class TI: CI {
      /// <summary>
      /// Set only by D when the features byte changes, from bit 1 of that byte, and written as 0 or
      /// 1.
      /// </summary>
      internal readonly DX supportColorTemperature;
      /// <summary>
      /// Set only by D, to 1 when the channel count in bits 5..7 of the features byte is above zero
      /// and to 0 otherwise.
      /// </summary>
      internal readonly DX supportColorRgb;
      /// <summary>
      /// D watches changes to this property: 1 runs InitTunableWhite, 3 runs InitRgbw, and any
      /// other value runs InitNormal.
      /// </summary>
      internal readonly DX initColorType;
      /// <summary>
      /// The features byte that F, N, acy and J decode. Those accessors return false or 0 unless
      /// this property's state is LH.QH.S.
      /// </summary>
      internal readonly DX colorTypeFeatures;
      /// <summary>
      /// Activate reads this value: when it is 1, a temporary white level is blended into the red,
      /// green and blue parts.
      /// </summary>
      internal readonly DX rgbwInterpretationMode;
      /// <summary>
      /// Holds 65535 until a colour temperature is set. Activate and
      /// SetTemporaryColorTemperatureFromData treat 65535 as "no value".
      /// </summary>
      internal readonly ZW temporaryColorTemperature;
      internal readonly ZW reportColorTemperature;
      internal readonly ZW colorTemperature;
      internal readonly ZW colorTemperatureCoolest;
      internal readonly ZW colorTemperatureWarmest;
      /// <summary>
      /// Seeded from qu.pw in InitTunableWhite and in D. The PhysicalWarmest setter keeps
      /// colorTemperatureWarmest from going above it.
      /// </summary>
      internal readonly ZW physicalCoolest;
      internal readonly ZW physicalWarmest;
      internal readonly DX temporaryRed;
      internal readonly DX reportRed;
      internal readonly DX red;
      internal readonly DX temporaryGreen;
      internal readonly DX reportGreen;
      internal readonly DX green;
      internal readonly DX temporaryBlue;
      internal readonly DX reportBlue;
      internal readonly DX blue;
      internal readonly DX temporaryWhite;
      internal readonly DX reportWhite;
      internal readonly DX white;
      /// <summary>
      /// Only these two fields are built with a setter command sequence and no getter sequence.
      /// </summary>
      internal readonly DX rgbwafControl;
      internal readonly DX assignedColor;
      /// <summary>
      /// Compared with 1 (colour temperature) and 3 (RGBW) by adf, ada, StoreScene and RemoveScene.
      /// Anything else, including 255, counts as no active colour type.
      /// </summary>
      internal readonly DX temporaryColorType;
      internal readonly DX reportColorType;
      internal readonly DX sceneColorType;
      internal readonly DX sceneColorValue;
      internal readonly DX powerOnColorType;
      internal readonly ZW powerOnColorValue;
      internal readonly DX systemFailureColorType;
      internal readonly ZW systemFailureColorValue;
      internal readonly DX gearFeaturesStatus;
      internal readonly DX colorStatus;
      /// <summary>
      /// Sixteen entries, indexed by scene number. Each one stores an RGBW colour packed by
      /// DaliGeneric.RgbwToUInt, and uint.MaxValue means empty.
      /// </summary>
      internal readonly List<ZW> rgbwScenes;
      /// <summary>
      /// Sixteen entries, indexed by scene number. Each one stores a mirek value, and 65535 means
      /// empty.
      /// </summary>
      internal readonly List<ZW> colorTemperatureScenes;

      /// <summary>
      /// Builds every property against qu.Properties, then the scene lists. The two lists must
      /// exist before CreateColorTemperatureScenes and CreateRgbwScenes run, because those methods
      /// add to them.
      /// </summary>
      internal TI(EI e)
            : base(e) {
            supportColorTemperature = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8SupportColorTemperature, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, (byte) 1, LH.XH.K, 0U, true, byte.MaxValue, null);
            supportColorRgb = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8SupportColorRgb, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, (byte) 1, LH.XH.K, 0U, true, byte.MaxValue, null);
            rgbwInterpretationMode = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8ColorRgbwInterpretationMode, LH.QH.S, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.K, 0U, false, byte.MaxValue, null);
            initColorType = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8InitColorType, LH.QH.S, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.S);
            colorTypeFeatures = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8ColorTypeFeatures, LH.QH.M, UX.EX.None, UX.EX.Std1Dt8GetColorTypeFeatures, 0, 0, byte.MaxValue, LH.XH.S);
            // Both physical limits start at 65535 with a range of 1..65535. Until InitTunableWhite
            // or D seeds them from the Kelvin limits, they hold the top of their range.
            physicalWarmest = new ZW(qu.Properties, DaliDevicePropertyIds.PropIdDt8ColorTemperatureTcPhysicalWarmest, LH.QH.M, UX.EX.None, UX.EX.None, 65535U, 1U, 65535U, LH.XH.S);
            physicalCoolest = new ZW(qu.Properties, DaliDevicePropertyIds.PropIdDt8ColorTemperatureTcPhysicalCoolest, LH.QH.M, UX.EX.None, UX.EX.None, 65535U, 1U, 65535U, LH.XH.S);
            // The configured warmest limit starts at 65534 and the coolest at 1, so together they
            // cover the whole normal range from 1 to 65534.
            colorTemperatureWarmest = new ZW(qu.Properties, DaliDevicePropertyIds.PropIdDt8ColorTemperatureTcWarmest, LH.QH.M, UX.EX.None, UX.EX.Std1Dt8GetColorTemperatureTcWarmest, 65534U, 1U, 65534U, LH.XH.S, 0U, true);
            colorTemperatureCoolest = new ZW(qu.Properties, DaliDevicePropertyIds.PropIdDt8ColorTemperatureTcCoolest, LH.QH.M, UX.EX.None, UX.EX.Std1Dt8GetColorTemperatureTcCoolest, 1U, 1U, 65534U, LH.XH.S, 0U, true);
            rgbwafControl = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8RgbwafControl, LH.QH.K, UX.EX.Std1Dt8SetRgbwafControl, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.S);
            assignedColor = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8AssignedColor, LH.QH.K, UX.EX.Std1Dt8SetAssignedColor, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.S);
            temporaryRed = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8TemporaryRedDimLevel, LH.QH.M, UX.EX.None, UX.EX.None, (byte) 255, 0, byte.MaxValue, LH.XH.S);
            reportRed = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8ReportRedDimLevel, LH.QH.M, UX.EX.None, UX.EX.None, (byte) 255, 0, byte.MaxValue, LH.XH.S);
            red = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8RedDimLevel, LH.QH.M, UX.EX.None, UX.EX.None, (byte) 255, 0, byte.MaxValue, LH.XH.S);
            temporaryGreen = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8TemporaryGreenDimLevel, LH.QH.M, UX.EX.None, UX.EX.None, (byte) 255, 0, byte.MaxValue, LH.XH.S);
            reportGreen = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8ReportGreenDimLevel, LH.QH.M, UX.EX.None, UX.EX.None, (byte) 255, 0, byte.MaxValue, LH.XH.S);
            green = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8GreenDimLevel, LH.QH.M, UX.EX.None, UX.EX.None, (byte) 255, 0, byte.MaxValue, LH.XH.S);
            temporaryBlue = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8TemporaryBlueDimLevel, LH.QH.M, UX.EX.None, UX.EX.None, (byte) 255, 0, byte.MaxValue, LH.XH.S);
            reportBlue = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8ReportBlueDimLevel, LH.QH.M, UX.EX.None, UX.EX.None, (byte) 255, 0, byte.MaxValue, LH.XH.S);
            blue = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8BlueDimLevel, LH.QH.M, UX.EX.None, UX.EX.None, (byte) 255, 0, byte.MaxValue, LH.XH.S);
            temporaryWhite = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8TemporaryWhiteDimLevel, LH.QH.M, UX.EX.None, UX.EX.None, (byte) 255, 0, byte.MaxValue, LH.XH.S);
            reportWhite = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8ReportWhiteDimLevel, LH.QH.M, UX.EX.None, UX.EX.None, (byte) 255, 0, byte.MaxValue, LH.XH.S);
            white = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8WhiteDimLevel, LH.QH.M, UX.EX.None, UX.EX.None, (byte) 255, 0, byte.MaxValue, LH.XH.S);
            // 65535 lies above the normal maximum of 65534 and is registered as an entry of the
            // ExceptionalValues list.
            temporaryColorTemperature
                  = new ZW(qu.Properties, DaliDevicePropertyIds.PropIdDt8TemporaryColorTemperatureTc, LH.QH.M, UX.EX.None, UX.EX.None, 65535U, 1U, 65534U, LH.XH.S) {
                        ExceptionalValues = new List<uint> { 65535 }
                  };

            reportColorTemperature
                  = new ZW(qu.Properties, DaliDevicePropertyIds.PropIdDt8ReportColorTemperatureTc, LH.QH.M, UX.EX.None, UX.EX.None, 65535U, 1U, 65534U, LH.XH.S) {
                        ExceptionalValues = new List<uint> { 65535 }
                  };

            colorTemperature
                  = new ZW(qu.Properties, DaliDevicePropertyIds.PropIdDt8ColorTemperatureTc, LH.QH.M, UX.EX.None, UX.EX.Std1Dt8GetColorTemperatureTc, 65535U, 1U, 65534U, LH.XH.S, 0U, true) {
                        ExceptionalValues = new List<uint> { 65535 }
                  };

            temporaryColorType = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8TemporaryColorType, LH.QH.K, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.S);
            reportColorType = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8ReportColorType, LH.QH.M, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.S);
            sceneColorType = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8Scene0To15ColorType, LH.QH.M, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.S);
            sceneColorValue = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8Scene0To15ColorValue, LH.QH.M, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.S);
            powerOnColorType = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8PowerOnColorType, LH.QH.M, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.S);
            // The power-on and system-failure colour values start at 16777215 and may use the full
            // uint range, because ada may store a packed RGBW value in them.
            powerOnColorValue = new ZW(qu.Properties, DaliDevicePropertyIds.PropIdDt8PowerOnColorValue, LH.QH.M, UX.EX.None, UX.EX.None, 16777215U, 0U, uint.MaxValue, LH.XH.S);
            systemFailureColorType = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8SystemFailureColorType, LH.QH.M, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.S);
            systemFailureColorValue = new ZW(qu.Properties, DaliDevicePropertyIds.PropIdDt8SystemFailureColorValue, LH.QH.M, UX.EX.None, UX.EX.None, 16777215U, 0U, uint.MaxValue, LH.XH.S);
            // Starts at 1 and has both a setter and a getter command sequence. The AutoActivation,
            // AutoCalibrationSupported and AutoCalibrationRecoverySupported properties work on bit
            // indexes 0, 6 and 7 of its value.
            gearFeaturesStatus = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8GearFeaturesStatus, LH.QH.D, UX.EX.Std1Dt8SetGearFeaturesStatus, UX.EX.Std1Dt8GetGearFeaturesStatus, 1, 0, byte.MaxValue, LH.XH.S);
            colorStatus = new DX(qu.Properties, DaliDevicePropertyIds.PropIdDt8ColorStatus, LH.QH.M, UX.EX.None, UX.EX.None, 0, 0, byte.MaxValue, LH.XH.S);
            rgbwScenes = new List<ZW>();
            colorTemperatureScenes = new List<ZW>();

            // Both creators skip their work when their list already has entries, so scenes are
            // never added twice.
            CreateColorTemperatureScenes();
            CreateRgbwScenes();
      }
      
      /// <summary>
      /// Disposes every scene entry, then clears both lists. After that, indexing a scene in
      /// StoreScene or RemoveScene throws.
      /// </summary>
      public override void Dispose() {
            DisposeColorTemperatureScenes();
            DisposeRgbwScenes();
      }
      
      private void DisposeRgbwScenes() {
            foreach(ZW scene in rgbwScenes) {
                  scene.Dispose();
            }

            rgbwScenes.Clear();
      }
      
      private void DisposeColorTemperatureScenes() {
            foreach(ZW scene in colorTemperatureScenes) {
                  scene.Dispose();
            }

            colorTemperatureScenes.Clear();
      }
      
      protected bool AutoCalibrationSupported {
            // Passes bit index 6 of the gear-features value to DaliCommandBase.O. The setter
            // writes nothing when DaliCommandBase.K reports true for the wanted value, and
            // otherwise writes back the byte rebuilt with bit 6 changed.
            get => DaliCommandBase.O(gearFeaturesStatus.L, 6);
            set {
                  if (DaliCommandBase.K(gearFeaturesStatus.L, value, 6)) {
                        return;
                  }

                  gearFeaturesStatus.L((byte) DaliCommandBase.K(gearFeaturesStatus.L, 6, value), LH.QH.S, false, default(Guid));
            }
      }
      protected bool AutoCalibrationRecoverySupported {
            // Works like AutoCalibrationSupported but on bit index 7 of the same gear-features
            // byte.
            get => DaliCommandBase.O(gearFeaturesStatus.L, 7);
            set {
                  if (DaliCommandBase.K(gearFeaturesStatus.L, value, 7)) {
                        return;
                  }

                  gearFeaturesStatus.L((byte) DaliCommandBase.K(gearFeaturesStatus.L, 7, value), LH.QH.S, false, default(Guid));
            }
      }
      protected uint TemporaryColorTemperature {
            get => temporaryColorTemperature.L;
            set => temporaryColorTemperature.L(value, LH.QH.S, false, default(Guid));
      }
      protected uint ColorTemperatureWarmest {
            get => colorTemperatureWarmest.L;
            set => colorTemperatureWarmest.L(value, LH.QH.S, false, default(Guid));
      }
      protected uint ColorTemperatureCoolest {
            get => colorTemperatureCoolest.L;
            set => colorTemperatureCoolest.L(value, LH.QH.S, false, default(Guid));
      }
      /// <summary>
      /// Setting the physical warmest limit also calls the two-argument form on
      /// colorTemperatureCoolest with both physical limits. It then lowers the configured warmest
      /// limit to fit. For example, a physical warmest of 370 with a configured warmest of 400
      /// leaves the configured warmest at 370.
      /// </summary>
      protected uint PhysicalWarmest {
            get => physicalWarmest.L;
            set {
                  physicalWarmest.L(value, LH.QH.S, false, default(Guid));
                  colorTemperatureCoolest.L(physicalCoolest.L, physicalWarmest.L);
                  if (PhysicalWarmest < ColorTemperatureWarmest) {
                        ColorTemperatureWarmest = PhysicalWarmest;
                  }
            }
      }
      /// <summary>
      /// Unlike PhysicalWarmest, this setter only passes both physical limits to
      /// colorTemperatureCoolest and does not change the configured warmest limit.
      /// </summary>
      protected uint PhysicalCoolest {
            get => physicalCoolest.L;
            set {
                  physicalCoolest.L(value, LH.QH.S, false, default(Guid));
                  colorTemperatureCoolest.L(physicalCoolest.L, physicalWarmest.L);
            }
      }
      internal bool AutoActivation {
            // Bit index 0 of the gear-features byte. The private setter follows the same
            // skip-or-rewrite pattern as the other gear-features flags.
            get => DaliCommandBase.O(gearFeaturesStatus.L, 0);
            private set {
                  if (DaliCommandBase.K(gearFeaturesStatus.L, value, 0)) {
                        return;
                  }

                  gearFeaturesStatus.L((byte) DaliCommandBase.K(gearFeaturesStatus.L, 0, value), LH.QH.S, false, default(Guid));
            }
      }
      internal byte ReportColorType {
            get => reportColorType.L;
            set => reportColorType.L = value;
      }

      public override bool K(AH e, AI @as) {
            bool flag = true;

            switch ((DaliCommandBase.VG) e.Command) {
                  case DaliCommandBase.VG.K: {
                              ResetTemporaryColorType();
                        
                              return true;
                        }
                  
                  case DaliCommandBase.VG.D: {
                              CancelTemporaryColorType();
                        
                              return true;
                        }
                  
                  case DaliCommandBase.VG.M: {
                              Activate(e.TimestampInMicros);
                        
                              return true;
                        }
                  
                  case DaliCommandBase.VG.N: {
                              SetTemporaryColorTemperatureFromData();
                        
                              return true;
                        }
                  
                  case DaliCommandBase.VG.V: {
                              HandleUnusedCommand();
                        
                              return true;
                        }
                  
                  case DaliCommandBase.VG.E: {
                              HandleIgnoredCommand();
                        
                              return true;
                        }
                  
                  case DaliCommandBase.VG.U: {
                              SelectPrimaryColorType();
                        
                              return true;
                        }
                  
                  case DaliCommandBase.VG.T: {
                              // The three data values of qu, cast to QI, are passed in order as
                              // the red, green and blue levels.
                              SetTemporaryRgb(((QI) qu).NY, ((QI) qu).VY, ((QI) qu).BY);
                        
                              return true;
                        }
                  
                  case DaliCommandBase.VG.H: {
                              // The same three data values are passed, but SetTemporaryWhite
                              // stores only the first one.
                              SetTemporaryWhite(((QI) qu).NY, ((QI) qu).VY, ((QI) qu).BY);
                        
                              return true;
                        }
                  
                  case DaliCommandBase.VG.Q: {
                              SelectRgbwColorType();
                        
                              return true;
                        }
                  
                  case DaliCommandBase.VG.W: {
                              // The first two data values form the low and high bytes of the
                              // limit, and the third selects which limit is written.
                              SetColorTemperatureLimit(((QI) qu).NY, ((QI) qu).VY, ((QI) qu).BY);
                        
                              return true;
                        }
                  
                  case DaliCommandBase.VG.MY: {
                        // Replies with the current gear-features byte, including the bits used by
                        // the auto-activation and auto-calibration properties.
                        @as.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(gearFeaturesStatus.L, byte.MaxValue);
                  
                        return false;
                  }
                  
                  case DaliCommandBase.VG.OY: {
                        @as.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(GetColorTypeFeatures(), byte.MaxValue);
                  
                        return false;
                  }
                  
                  case DaliCommandBase.VG.FY: {
                        // Always replies with the constant 2, whatever the current state.
                        @as.SendResponseFrame = DaliCommandFrame.CreateBusReflectionFrame8Bit(2, byte.MaxValue);

                        return false;
                  }
                  
                  default: {
                        throw new ArgumentOutOfRangeException();
                  }
                  
                  case DaliCommandBase.VG.S: 
                  case DaliCommandBase.VG.O: 
                  case DaliCommandBase.VG.J: 
                  case DaliCommandBase.VG.F: 
                  case DaliCommandBase.VG.L: 
                  case DaliCommandBase.VG.P: 
                  case DaliCommandBase.VG.I: 
                  case DaliCommandBase.VG.KY: 
                  case DaliCommandBase.VG.YY: 
                  case DaliCommandBase.VG.DY: 
                  case DaliCommandBase.VG.SY: 
                  case DaliCommandBase.VG.ZY: 
                  case DaliCommandBase.VG.JY: 
                  case DaliCommandBase.VG.RY: 
                        return flag;
            }
      }

      /// <summary>
      /// Tests bit 0 of a features byte. For example, 0x62 gives false.
      /// </summary>
      public static bool S(byte e) => (e & 1) == 1;

      public bool F() {
            // Gives true only when the features property is in state LH.QH.S and bit 0 of its
            // value is set.
            return ((LH) colorTypeFeatures).L == LH.QH.S && S(colorTypeFeatures.L);
      }
      
      /// <summary>
      /// Tests bit 1 of a features byte. For example, 0x62 (binary 0110 0010) gives true. D uses
      /// this bit for supportColorTemperature.
      /// </summary>
      public static bool O(byte e) => (e >> 1 & 1) == 1;
      
      public bool N() {
            return ((LH) colorTypeFeatures).L == LH.QH.S && O(colorTypeFeatures.L);
      }
      
      /// <summary>
      /// Extracts the 3-bit field in bits 2..4, so the result is 0..7. For example, 0x62 &gt;&gt; 2
      /// is 24, and 24 &amp; 7 is 0.
      /// </summary>
      public static byte acz(byte e) => (byte) (e >> 2 & 7);
      
      /// <summary>
      /// Returns 0 when the features property is not in state LH.QH.S. This means 0 stands both for
      /// no data and for a field that really is zero.
      /// </summary>
      public byte acy() {
            if (((LH) colorTypeFeatures).L != LH.QH.S) {
                  return 0;
            }

            return acz(colorTypeFeatures.L);
      }
      
      /// <summary>
      /// Extracts bits 5..7 as 0..7. For example, 0x62 &gt;&gt; 5 gives 3. D treats any value above
      /// 0 as RGB support.
      /// </summary>
      public static byte adc(byte e) => (byte) (e >> 5 & 7);
      
      /// <summary>
      /// Like acy, this returns 0 unless the features property is in state LH.QH.S.
      /// </summary>
      public byte J() {
            if (((LH) colorTypeFeatures).L != LH.QH.S) {
                  return 0;
            }

            return adc(colorTypeFeatures.L);
      }

      public override void M() {
      }

      /// <summary>
      /// Handles property changes in a fixed order, and each matching branch returns. The order is:
      /// init colour type, then scene properties (ignored), then the features byte, then the
      /// minimum and maximum Kelvin values. Every other property id is ignored.
      /// </summary>
      public override void D(DaliDevicePropertyEventArgs e) {
            if (e.PropertyId == DaliDevicePropertyIds.PropIdDt8InitColorType) {
                  if ((byte) e.Value == 1) {
                        InitTunableWhite();

                        return;
                  }

                  if ((byte) e.Value == 3) {
                        InitRgbw();

                        return;
                  }

                  InitNormal();

                  return;
            }

            // Scene ids are the X prefix followed by an index, so the Contains check catches
            // changes to all 32 scene entries and no init logic runs for them.
            if (e.PropertyId.Contains(DaliDevicePropertyIds.PropIdDt8ColorTcSceneX) || e.PropertyId.Contains(DaliDevicePropertyIds.PropIdDt8ColorRgbwSceneX)) {
                  return;
            }

            // Derives the two support flags from a new features byte. RGB support counts as
            // present when the RGBWAF channel count in bits 5..7 is above 0.
            if (e.PropertyId == DaliDevicePropertyIds.PropIdDt8ColorTypeFeatures) {
                  // A features change whose value is not a byte falls through to the Kelvin checks
                  // below, and because its id matches neither of them, nothing happens.
                  if (e.ValueType == DaliDevicePropertyEventArgs.PropertyValueType.Byte) {
                        byte features = (byte) e.Value;

                        supportColorTemperature.L(O(features) ? (byte) 1 : (byte) 0, LH.QH.S, false, default(Guid));
                        supportColorRgb.L(adc(features) > 0 ? (byte) 1 : (byte) 0, LH.QH.S, false, default(Guid));

                        return;
                  }
            }

            if (e.PropertyId == DaliDevicePropertyIds.PropIdTemperatureKelvinMin) {
                  // The lowest Kelvin value maps to the warmest limit. Both the physical limit and
                  // the configured limit are overwritten with the converted value, in state
                  // LH.QH.D.
                  physicalWarmest.L(DaliGeneric.KelvinToMirek(qu.pw.L), LH.QH.D, false, default(Guid));
                  colorTemperatureWarmest.L(DaliGeneric.KelvinToMirek(qu.pw.L), LH.QH.D, false, default(Guid));

                  return;
            }

            if (e.PropertyId != DaliDevicePropertyIds.PropIdTemperatureKelvinMax) {
                  return;
            }

            // The highest Kelvin value maps to the coolest limits in the same way.
            physicalCoolest.L(DaliGeneric.KelvinToMirek(qu.px.L), LH.QH.D, false, default(Guid));
            colorTemperatureCoolest.L(DaliGeneric.KelvinToMirek(qu.px.L), LH.QH.D, false, default(Guid));
      }
      
      /// <summary>
      /// Copies the temporary colour into the report properties according to the temporary type: 1
      /// copies the mirek value, and 3 copies all four RGBW levels. Any other type marks the report
      /// type as 255 and leaves the report values unchanged.
      /// </summary>
      public void adf() {
            switch (temporaryColorType.L) {
                  case 1: {
                        reportColorType.L = temporaryColorType.L;
                        reportColorTemperature.L = temporaryColorTemperature.L;

                        break;
                  }
                  
                  case 3: {
                        reportColorType.L = temporaryColorType.L;
                        reportRed.L = temporaryRed.L;
                        reportGreen.L = temporaryGreen.L;
                        reportBlue.L = temporaryBlue.L;
                        reportWhite.L = temporaryWhite.L;
            
                        break;
                  }
                  
                  default: {
                        reportColorType.L = byte.MaxValue;

                        break;
                  }
            }
      }
      
      /// <summary>
      /// Copies the temporary colour into the system-failure settings in the same way as adf. For
      /// RGBW, the four levels are packed into one uint with DaliGeneric.RgbwToUInt. Any other type
      /// sets the failure colour type to 255 and keeps the old value.
      /// </summary>
      public void ada() {
            switch (temporaryColorType.L) {
                  case 1: {
                        systemFailureColorType.L = temporaryColorType.L;
                        systemFailureColorValue.L = temporaryColorTemperature.L;

                        break;
                  }
                  
                  case 3: {
                        systemFailureColorType.L = temporaryColorType.L;
                        systemFailureColorValue.L = DaliGeneric.RgbwToUInt(temporaryRed.L, temporaryGreen.L, temporaryBlue.L, temporaryWhite.L);
            
                        break;
                  }
                  
                  default: {
                        systemFailureColorType.L = byte.MaxValue;

                        break;
                  }
            }
      }

      protected byte GetColorTypeFeatures() {
            return colorTypeFeatures.L;
      }

      /// <summary>
      /// Sets the temporary type first, then writes each level to both the temporary and report
      /// properties. Activate reads the temporary red, green and blue values later.
      /// </summary>
      protected void SetTemporaryRgb(byte redLevel, byte greenLevel, byte blueLevel) {
            SetTemporaryColorType(YW.O);
            temporaryRed.L(redLevel, LH.QH.S, false, default(Guid));
            temporaryGreen.L(greenLevel, LH.QH.S, false, default(Guid));
            temporaryBlue.L(blueLevel, LH.QH.S, false, default(Guid));
            reportRed.L(redLevel, LH.QH.S, false, default(Guid));
            reportGreen.L(greenLevel, LH.QH.S, false, default(Guid));
            reportBlue.L(blueLevel, LH.QH.S, false, default(Guid));
      }
      
      /// <summary>
      /// Only whiteLevel is stored. The two optional parameters let the command dispatcher pass all
      /// three data values.
      /// </summary>
      protected void SetTemporaryWhite(byte whiteLevel, byte secondLevel = byte.MaxValue, byte thirdLevel = byte.MaxValue) {
            SetTemporaryColorType(YW.O);
            temporaryWhite.L(whiteLevel, LH.QH.S, false, default(Guid));
            reportWhite.L(whiteLevel, LH.QH.S, false, default(Guid));
      }

      /// <summary>
      /// Switches qu.qp to the mode that Activate handles as colour temperature. It then attaches
      /// setter command sequences to the four limits and reseeds all four from the Kelvin values in
      /// qu.pw and qu.px. Finally it empties the colour-temperature scenes.
      /// </summary>
      protected void InitTunableWhite() {
            qu.qp = EI.BI.D;
            physicalWarmest.SetterDaliCommandSequenceType = UX.EX.Std1Dt8SetColorTemperatureTcPhysicalWarmest;
            physicalCoolest.SetterDaliCommandSequenceType = UX.EX.Std1Dt8SetColorTemperatureTcPhysicalCoolest;
            colorTemperatureWarmest.SetterDaliCommandSequenceType = UX.EX.Std1Dt8SetColorTemperatureTcWarmest;
            colorTemperatureCoolest.SetterDaliCommandSequenceType = UX.EX.Std1Dt8SetColorTemperatureTcCoolest;
            physicalWarmest.L(DaliGeneric.KelvinToMirek(qu.pw.L), LH.QH.D, false, default(Guid));
            physicalCoolest.L(DaliGeneric.KelvinToMirek(qu.px.L), LH.QH.D, false, default(Guid));
            colorTemperatureWarmest.L(DaliGeneric.KelvinToMirek(qu.pw.L), LH.QH.D, false, default(Guid));
            colorTemperatureCoolest.L(DaliGeneric.KelvinToMirek(qu.px.L), LH.QH.D, false, default(Guid));

            ResetColorTemperatureScenes();
      }
      
      protected void InitRgbw() {
            // Switches qu.qp to the mode that Activate handles as RGB output, then empties the
            // RGBW scenes.
            qu.qp = EI.BI.M;
            PrepareRgbw();
            ResetRgbwScenes();
      }

      /// <summary>
      /// Unlike SetTemporaryRgb, this writes the white level too and does not change the temporary
      /// colour type.
      /// </summary>
      internal void SetRgbw(byte redLevel, byte greenLevel, byte blueLevel, byte whiteLevel) {
            temporaryRed.L(redLevel, LH.QH.S, false, default(Guid));
            temporaryGreen.L(greenLevel, LH.QH.S, false, default(Guid));
            temporaryBlue.L(blueLevel, LH.QH.S, false, default(Guid));
            temporaryWhite.L(whiteLevel, LH.QH.S, false, default(Guid));
            reportRed.L(redLevel, LH.QH.S, false, default(Guid));
            reportGreen.L(greenLevel, LH.QH.S, false, default(Guid));
            reportBlue.L(blueLevel, LH.QH.S, false, default(Guid));
            reportWhite.L(whiteLevel, LH.QH.S, false, default(Guid));
      }

      /// <summary>
      /// Writes the same mirek value to the temporary and report properties. It does not set the
      /// temporary colour type, so StoreScene and adf still depend on the type already set.
      /// </summary>
      internal void SetColorTemperature(uint mirek) {
            temporaryColorTemperature.L(mirek, LH.QH.S, false, default(Guid));
            reportColorTemperature.L(mirek, LH.QH.S, false, default(Guid));
      }

      internal void PrepareRgbw() {
      }

      internal void GetTemporaryRgb(out byte redLevel, out byte greenLevel, out byte blueLevel) {
            redLevel = temporaryRed.L;
            greenLevel = temporaryGreen.L;
            blueLevel = temporaryBlue.L;
      }

      /// <summary>
      /// Writing 255 to all three channels makes Activate skip RGB output until new levels arrive.
      /// </summary>
      internal void ResetTemporaryRgb() {
            temporaryRed.L = byte.MaxValue;
            temporaryGreen.L = byte.MaxValue;
            temporaryBlue.L = byte.MaxValue;
      }

      internal void GetTemporaryColorTemperature(out uint mirek) {
            mirek = temporaryColorTemperature.L;
      }

      /// <summary>
      /// The scene must be 0..15, because both lists hold exactly 16 entries; a larger index makes
      /// the list indexer throw. A successful store resets the temporary type to 255, so a second
      /// store with no new colour command returns false.
      /// </summary>
      internal bool StoreScene(byte scene) {
            if (temporaryColorType.L == 1) {
                  colorTemperatureScenes[scene]?.L(temporaryColorTemperature.L, LH.QH.S, false, default(Guid));
                  temporaryColorType.L = byte.MaxValue;

                  return true;
            }

            if (temporaryColorType.L != 3) {
                  return false;
            }

            rgbwScenes[scene]?.L(DaliGeneric.RgbwToUInt(temporaryRed.L, temporaryGreen.L, temporaryBlue.L, temporaryWhite.L), LH.QH.S, false, default(Guid));
            temporaryColorType.L = byte.MaxValue;

            return true;
      }
      
      /// <summary>
      /// Clears a stored scene to its list's mask value. Because the first branch sets the type to
      /// 255, at most one of the two lists is cleared per call.
      /// </summary>
      internal void RemoveScene(byte scene) {
            // Writing 65535 puts the colour-temperature entry back to the value it had when
            // created.
            if (temporaryColorType.L == 1) {
                  colorTemperatureScenes[scene]?.L(65535U, LH.QH.S, false, default(Guid));
                  temporaryColorType.L = byte.MaxValue;
            }

            if (temporaryColorType.L != 3) {
                  return;
            }

            rgbwScenes[scene]?.L(uint.MaxValue, LH.QH.S, false, default(Guid));
            temporaryColorType.L = byte.MaxValue;
      }

      /// <summary>
      /// Rebuilds a 16-bit value from two bytes. For example, high 0x01 and low 0x72 give 256 + 114
      /// = 370. These writes go straight to the fields, so the adjustments in the PhysicalWarmest
      /// and PhysicalCoolest setters do not run. An unknown selector writes nothing.
      /// </summary>
      private void SetColorTemperatureLimit(byte low, byte high, byte limit) {
            switch ((DaliCommandBase.BG) limit) {
                  default: {
                        return;
                  }
                  
                  case DaliCommandBase.BG.K: {
                        colorTemperatureCoolest.L((uint) ((high << 8) + low), LH.QH.S, false, default(Guid));

                        break;
                  }
                  
                  case DaliCommandBase.BG.D: {
                        colorTemperatureWarmest.L((uint) ((high << 8) + low), LH.QH.S, false, default(Guid));

                        break;
                  }
                  
                  case DaliCommandBase.BG.M: {
                        physicalCoolest.L((uint) ((high << 8) + low), LH.QH.S, false, default(Guid));

                        break;
                  }
                  
                  case DaliCommandBase.BG.S: {
                        physicalWarmest.L((uint) ((high << 8) + low), LH.QH.S, false, default(Guid));

                        break;
                  }
            }
      }

      /// <summary>
      /// Puts every property in qu.qe into state LH.QH.D and selects the mode that Activate
      /// ignores.
      /// </summary>
      private void InitNormal() {
            qu.qp = EI.BI.K;
            SetPropertyStates(LH.QH.D);
      }
      
      private void HandleIgnoredCommand() {
      }
      
      private void HandleUnusedCommand() {
      }

      /// <summary>
      /// Does something only in the tunable-white or RGB mode. In every other mode the command has
      /// no effect.
      /// </summary>
      private void Activate(long timestampInMicros) {
            switch (qu.qp) {
                  case EI.BI.D: {
                        long now = qu.aco();

                        GetTemporaryColorTemperature(out uint mirek);

                        // 65535 means no colour temperature has been set, so no output is sent.
                        if (mirek == 65535) {
                              break;
                        }

                        // The arc level from qu.pn is turned into a percentage on the current
                        // dimming curve and divided by 100, so a full level is passed as 1.0 along
                        // with the colour in Kelvin.
                        qu.qh.K(timestampInMicros, now, DaliGeneric.ConvertArcByteToPercent(qu.CurrentDimmingCurve, qu.pn.L, false) / 100d, DaliGeneric.MirekToKelvin(mirek));

                        break;
                  }
                  
                  case EI.BI.M: {
                        long now = qu.aco();

                        GetTemporaryRgb(out byte redLevel, out byte greenLevel, out byte blueLevel);

                        // Any channel still at 255, as ResetTemporaryRgb leaves it, counts as
                        // unset and stops the output.
                        if (redLevel == byte.MaxValue || greenLevel == byte.MaxValue || blueLevel == byte.MaxValue) {
                              break;
                        }

                        // Dividing by 254 scales each level to 0..1. For example, 127 becomes 0.5
                        // and 254 becomes 1.0.
                        double redPart = redLevel / 254d;
                        double greenPart = greenLevel / 254d;
                        double bluePart = blueLevel / 254d;

                        // Each colour part is blended toward full: part × (1 − w) + w. For
                        // example, red 127 and white 127 give 0.5 × 0.5 + 0.5 = 0.75, and white
                        // 254 drives all three parts to 1.0.
                        if (rgbwInterpretationMode.L == 1) {
                              if (temporaryWhite.L != byte.MaxValue) {
                                    double whitePart = temporaryWhite.L / 254d;
                                    double remaining = 1.0 - whitePart;

                                    redPart = (redPart * remaining) + whitePart;
                                    greenPart = (greenPart * remaining) + whitePart;
                                    bluePart = (bluePart * remaining) + whitePart;
                              }
                        }

                        qu.qh.S(timestampInMicros, now, redPart, greenPart, bluePart);

                        break;
                  }
            }
      }
      
      /// <summary>
      /// Each entry's id is the RGBW scene prefix plus the index "0".."15". Its metadata holds that
      /// index as a byte, its state starts as LH.QH.J, and its value starts at uint.MaxValue, which
      /// means empty.
      /// </summary>
      private void CreateRgbwScenes() {
            if (rgbwScenes.Count == 0) {
                  for (int i = 0; i < 16; i++) {
                        rgbwScenes
                              .Add(
                                    new ZW(qu.Properties, DaliDevicePropertyIds.PropIdDt8ColorRgbwSceneX + i.ToString(), LH.QH.J, UX.EX.Std1Dt8SetRgbScene, UX.EX.None, uint.MaxValue, 0U, uint.MaxValue, LH.XH.M, 0U, false, byte.MaxValue,
                                          new Dictionary<string, object> { { "Index", (byte) i }, }
                                    )
                              );
                  }
            }
      }
      
      /// <summary>
      /// Resets the device properties to state LH.QH.S. Only scenes still in state LH.QH.J, the
      /// state they were created with, are set back to empty; entries in other states keep their
      /// values.
      /// </summary>
      private void ResetRgbwScenes() {
            SetPropertyStates(LH.QH.S);
            foreach (ZW scene in rgbwScenes) {
                  if (((LH) scene).L == LH.QH.J) {
                        scene.L(uint.MaxValue, LH.QH.D, false, default(Guid));
                  }
            }
      }

      /// <summary>
      /// Built like the RGBW scenes, but with a range of 1..65535, 65535 as the empty value, and
      /// both setter and getter command sequences.
      /// </summary>
      private void CreateColorTemperatureScenes() {
            if (colorTemperatureScenes.Count == 0) {
                  for (int i = 0; i < 16; i++) {
                        colorTemperatureScenes
                              .Add(
                                    new ZW(qu.Properties, DaliDevicePropertyIds.PropIdDt8ColorTcSceneX + i.ToString(), LH.QH.J, UX.EX.Std1Dt8SetColorTemperatureScene, UX.EX.Std1Dt8GetColorTemperatureScene, 65535U, 1U, 65535U, LH.XH.M, 0U, false,
                                          byte.MaxValue,
                                          new Dictionary<string, object> { { "Index", (byte) i }, }
                                    )
                              );
                  }
            }
      }
      
      /// <summary>
      /// Applies the given state to every property in qu.qe. It is used by InitNormal and by both
      /// scene-reset methods.
      /// </summary>
      private void SetPropertyStates(LH.QH state) {
            foreach (DX property in qu.qe) {
                  ((LH) property).L = state;
            }
      }
      
      /// <summary>
      /// Empties the colour-temperature scenes with 65535, again only those still in state LH.QH.J.
      /// </summary>
      private void ResetColorTemperatureScenes() {
            SetPropertyStates(LH.QH.S);
            foreach (ZW scene in colorTemperatureScenes) {
                  if (((LH) scene).L == LH.QH.J) {
                        scene.L(65535U, LH.QH.D, false, default(Guid));
                  }
            }
      }
      
      private void SelectRgbwColorType() {
            SetTemporaryColorType(YW.O);
      }
      
      private void SelectPrimaryColorType() {
            SetTemporaryColorType(YW.K);
      }
      
      /// <summary>
      /// The temporary type is set even when the two data bytes decode to 65535. In that case
      /// colorTemperature keeps its old value, and the temporary value stays at 65535, so Activate
      /// will skip output.
      /// </summary>
      private void SetTemporaryColorTemperatureFromData() {
            SetTemporaryColorType(YW.S);
            temporaryColorTemperature.L = DaliGeneric.K(((QI) qu).NY, ((QI) qu).VY);
            if (temporaryColorTemperature.L == 65535U) {
                  return;
            }

            colorTemperature.L(temporaryColorTemperature.L, LH.QH.S, false, default(Guid));
      }
      
      /// <summary>
      /// This and ResetTemporaryColorType both set the type to YW.None, so the two commands behave
      /// the same.
      /// </summary>
      private void CancelTemporaryColorType() {
            SetTemporaryColorType(YW.None);
      }
      
      private void ResetTemporaryColorType() {
            SetTemporaryColorType(YW.None);
      }
      
      /// <summary>
      /// Narrows the enum value to a byte. adf, ada and the scene methods compare this byte with 1
      /// and 3.
      /// </summary>
      private void SetTemporaryColorType(YW colorType) {
            temporaryColorType.L = (byte) colorType;
      }
}
}
