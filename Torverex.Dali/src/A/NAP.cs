/*
 * Builds the settings of a control-device configuration on top of HAP, with the protocol type
 * fixed to DaliInput. The constructor creates one property object per setting, and each receives
 * this.Properties together with a property id. Most settings are CG objects, two are SWP and one
 * is an RWP that takes an extra tolerance argument. GAP.P looks up a configuration's Properties by
 * property id when it copies a changed property to a device, so these ids are how a change reaches
 * the matching setting.
 */
using System;
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
   /// <summary>
   /// Settings of a control device: plug-and-play, button events, presence-sensor block times and
   /// light-sensor thresholds and timing.
   /// </summary>
   internal sealed class NAP : HAP
   {
      /// <summary>
      /// Each field holds one setting object, and the constructor gives each of them
      /// this.Properties, so a lookup by property id can reach it.
      /// </summary>
      internal CG P;

      internal CG K;

      internal CG W;

      internal CG S;

      internal CG V;

      internal CG J;

      internal CG U;

      internal SWP kl;

      internal SWP km;

      internal CG O;

      internal RWP kn;

      internal CG F;
      internal CG M;

      /// <summary>
      /// The base call fixes the protocol to DaliInput, so when GAP.S registers this configuration
      /// at an address that has no device entry, it creates a KCP entry for it.
      /// </summary>
      public NAP(byte shortAddress, Guid deviceId, DaliDeviceType deviceType)
         : base(DaliProtocolType.DaliInput, shortAddress, deviceId, deviceType)
      {
         // P is the only setting here that passes DH.TH.K; every other setting passes DH.TH.P. Its
         // value of 1 sits within a range of 0..255.
         this.P = new CG
         (
            this.Properties,
            DaliDevicePropertyIds.PropIdIsPlugAndPlay,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            1,
            0,
            255,
            DH.TH.K, 0u,
            false, null
         );

         // K, W and S all have the same shape, a value of 1 within 0..1, while V below starts at 0
         // within the same range.
         this.K = new CG
         (
            this.Properties,
            DaliDevicePropertyIds.PropIdBtnShortPress,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            1,
            0,
            1,
            DH.TH.P, 0u,
            false, null
         );

         this.W = new CG
         (
            this.Properties,
            DaliDevicePropertyIds.PropIdBtnLongPress,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            1,
            0,
            1,
            DH.TH.P, 0u,
            false, null
         );

         this.S = new CG
         (
            this.Properties,
            DaliDevicePropertyIds.PropIdBtnDoublePress,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            1,
            0,
            1,
            DH.TH.P, 0u,
            false, null
         );

         this.V = new CG
         (
            this.Properties,
            DaliDevicePropertyIds.PropIdBtnSwitch,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            0,
            0,
            1,
            DH.TH.P, 0u,
            false, null
         );

         // J and U are separate settings, each starting at 0 within 0..255.
         this.J = new CG
         (
            this.Properties,
            DaliDevicePropertyIds.PropIdPirBlockTimeMin,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            0,
            0,
            255,
            DH.TH.P, 0u,
            false, null
         );

         this.U = new CG
         (
            this.Properties,
            DaliDevicePropertyIds.PropIdPirBlockTimeMax,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            0,
            0,
            255,
            DH.TH.P, 0u,
            false, null
         );

         // kl and km are SWP objects with an upper bound of Int32.MaxValue, far above the
         // byte-sized ranges of the CG settings.
         this.kl = new SWP
         (
            this.Properties,
            DaliDevicePropertyIds.PropIdLsLuxMin,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            0,
            0,
            Int32.MaxValue,
            DH.TH.P, 0u,
            false, null
         );

         // km starts at 800 with a minimum of 1, while kl starts at 0 with a minimum of 0.
         this.km = new SWP
         (
            this.Properties,
            DaliDevicePropertyIds.PropIdLsLuxMax,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            800,
            1,
            Int32.MaxValue,
            DH.TH.P, 0u,
            false, null
         );

         // Unlike most settings here, the default 0 lies below the minimum 3 of the range 3..24.
         this.O = new CG
         (
            this.Properties,
            DaliDevicePropertyIds.PropIdLsDelta,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            0,
            3,
            24,
            DH.TH.P, 0u,
            false, null
         );

         // A floating-point setting with range 0..15.75. The last argument, 1e-05, looks like a
         // comparison tolerance.
         this.kn = new RWP
         (
            this.Properties,
            DaliDevicePropertyIds.PropIdLsSendTimeMin,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            0d,
            0d,
            15.75,
            DH.TH.P, 0u,
            false, null,
            1e-05
         );

         // F is an integer setting with a range of 0..155, while kn, which has the same Ls prefix,
         // is a floating-point RWP.
         this.F = new CG
         (
            this.Properties,
            DaliDevicePropertyIds.PropIdLsSendTimeMax,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            0,
            0,
            155,
            DH.TH.P, 0u,
            false, null
         );

         // M takes a value of 0 within 0..1.
         this.M = new CG
         (
            this.Properties,
            DaliDevicePropertyIds.PropIdLsHighResolution,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            0,
            0,
            1,
            DH.TH.P, 0u,
            false, null
         );
      }
   }
}
