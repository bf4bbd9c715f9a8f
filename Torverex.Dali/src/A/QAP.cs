/*
 * Adds DT8 color properties to the base FAP's jp property set: type and value pairs for power-on
 * and system failure, an init color type, an RGBW interpretation mode, and sixteen RGBW and
 * sixteen TC scene values held in jx and jy. A change event on the init color type resets scenes
 * whose DH state is DH.YH.J: value 1 resets the TC scenes to 0xFFFF, and value 3 resets the RGBW
 * scenes to uint.MaxValue. K and W rewrite every RGBW or TC scene with a new DH.YH state while
 * keeping its value.
 */
using System.Collections.Generic;
using Torverex.Dali;
using Torverex.Devices.Contracts.Internal.Dali.Engine;

namespace A
{
   internal sealed class QAP : FAP
   {
      internal readonly CG jr;
      internal readonly ZCP js;
      internal readonly CG jt;
      internal readonly ZCP ju;
      internal readonly CG jv;
      internal readonly CG jw;
      internal readonly List<ZCP> jx;
      internal readonly List<ZCP> jy;

      internal QAP(XAP e)
         : base(e)
      {
         // CG takes its numbers in the same order as the ZCP calls below: default, then minimum
         // and maximum. Here that is 0xff within 0x00 to 0xff.
         this.jv = new CG(
            this.jp.Properties,
            DaliDevicePropertyIds.PropIdDt8InitColorType,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            0xff,
            0x00,
            0xff,
            DH.TH.S, 0u,
            false, null
         );

         // Unlike the other single properties, this one starts in DH.YH.S with a default of 0x00.
         this.jw = new CG(
            this.jp.Properties,
            DaliDevicePropertyIds.PropIdDt8ColorRgbwInterpretationMode,
            DH.YH.S,
            TBP.EBP.P,
            TBP.EBP.P,
            0x00,
            0x00,
            0xff,
            DH.TH.P, 0u,
            false, null
         );

         this.jr = new CG(
            this.jp.Properties,
            DaliDevicePropertyIds.PropIdDt8PowerOnColorType,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            0x00,
            0x00,
            0xff,
            DH.TH.U, 0u,
            false, null
         );

         // The default 0xffffff lies inside the full 32-bit range of a packed RGBW value. The
         // same holds for the system-failure value below.
         this.js = new ZCP(
            this.jp.Properties,
            DaliDevicePropertyIds.PropIdDt8PowerOnColorValue,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            0xffffff,
            0,
            uint.MaxValue,
            DH.TH.U, 0u,
            false, null
         );

         this.jt = new CG(
            this.jp.Properties,
            DaliDevicePropertyIds.PropIdDt8SystemFailureColorType,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            0x00,
            0x00,
            0xff,
            DH.TH.U, 0u,
            false, null
         );

         this.ju = new ZCP(
            this.jp.Properties,
            DaliDevicePropertyIds.PropIdDt8SystemFailureColorValue,
            DH.YH.P,
            TBP.EBP.P,
            TBP.EBP.P,
            0xffffff,
            0,
            uint.MaxValue,
            DH.TH.U, 0u,
            false, null
         );

         this.jx = new List<ZCP>();
         this.jy = new List<ZCP>();

         this.CreateTcScenes();
         this.CreateRgbwScenes();
      }

      /// <summary>
      /// Only the scene lists are released here. Each list is emptied after its entries are
      /// disposed, so a second call finds nothing to release.
      /// </summary>
      public override void Dispose()
      {
         this.DisposeTcScenes();
         this.DisposeRgbwScenes();
      }

      private void DisposeRgbwScenes()
      {
         foreach (ZCP color in this.jx)
         {
            color.Dispose();
         }

         this.jx.Clear();
      }

      private void DisposeTcScenes()
      {
         foreach (ZCP color in this.jy)
         {
            color.Dispose();
         }

         this.jy.Clear();
      }

      public override void P(DaliDevicePropertyEventArgs e)
      {
         // e.Value is unboxed straight to byte, so any other boxed type throws
         // InvalidCastException. Values other than 1 and 3 do nothing.
         if (e.PropertyId == DaliDevicePropertyIds.PropIdDt8InitColorType)
         {
            if ((byte)e.Value == 1)
            {
               this.S();
            }
            else if ((byte)e.Value == 3)
            {
               this.ApplyRgbwInit();
            }
         }
      }

      internal void K(DH.YH e)
      {
         foreach (ZCP color in this.jx)
         {
            // Reads the current uint value and writes it back unchanged with state e and true, so
            // only the state changes.
            uint value = color.L;

            color.L(value, e, true);
         }
      }

      internal void W(DH.YH e)
      {
         foreach (ZCP color in this.jy)
         {
            uint value = color.L;

            color.L(value, e, true);
         }
      }

      internal void S()
      {
         this.ResetTcScenes();
      }

      private void ApplyRgbwInit()
      {
         this.ResetRgbwScenes();
      }

      private void ResetRgbwScenes()
      {
         foreach (ZCP color in this.jx)
         {
            // The cast to DH selects the base member L, which holds a DH.YH state, rather than
            // ZCP's uint L. Only scenes still in DH.YH.J are reset, and they move to DH.YH.K with
            // false.
            if (((DH)color).L == DH.YH.J)
            {
               color.L(uint.MaxValue, DH.YH.K, false);
            }
         }
      }

      private void ResetTcScenes()
      {
         foreach (ZCP color in this.jy)
         {
            if (((DH)color).L == DH.YH.J)
            {
               // TC scenes reset to 0xFFFF, the top of their 1 to 65535 range.
               color.L(0xFFFF, DH.YH.K, false);
            }
         }
      }

      private void CreateRgbwScenes()
      {
         // The Count check stops a repeat call from adding a second set of sixteen.
         if (this.jx.Count == 0)
         {
            for (int index = 0; index <= 15; index++)
            {
               // Each id is the scene prefix plus the index as text; index 7, for example, gives
               // PropIdDt8ColorRgbwSceneX followed by "7". The dictionary stores the same index as
               // a byte under the key from CRP.P(7241).
               this.jx.Add
               (
                  new ZCP
                  (
                     this.jp.Properties,
                     DaliDevicePropertyIds.PropIdDt8ColorRgbwSceneX + index.ToString(),
                     DH.YH.J,
                     TBP.EBP.P,
                     TBP.EBP.P,
                     uint.MaxValue,
                     0,
                     uint.MaxValue,
                     DH.TH.W, 0u,
                     false,
                     new Dictionary<string, object>
                     {
                        { CRP.P(7241), (byte)index }
                     }
                  )
               );
            }
         }
      }

      private void CreateTcScenes()
      {
         if (this.jy.Count == 0)
         {
            for (int index = 0; index <= 15; index++)
            {
               // TC scenes differ from RGBW scenes in the second TBP value and in their range: 1
               // to 65535 with default 65535, against 0 to uint.MaxValue.
               this.jy.Add
               (
                  new ZCP
                  (
                     this.jp.Properties,
                     DaliDevicePropertyIds.PropIdDt8ColorTcSceneX + index.ToString(),
                     DH.YH.J,
                     TBP.EBP.P,
                     TBP.EBP.FP,
                     65535,
                     1,
                     65535,
                     DH.TH.W, 0u,
                     false,
                     new Dictionary<string, object>
                     {
                        { CRP.P(7241), (byte)index }
                     }
                  )
               );
            }
         }
      }
   }
}
