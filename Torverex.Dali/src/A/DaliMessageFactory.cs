/*
 * Builds DALI message objects from commands: a static factory picks a command's setter or getter
 * sequence type, resolves the target device as the command's grandparent, and fills an NBP with
 * objects in send order. Value carriers such as KL, FL, ML and XL are added ahead of the addressed
 * object that follows them. Some sequence types replace the fresh NBP with a specialised subclass,
 * and query runs also add entries to ib. The sealed NBP subclasses each fill a fixed sequence in
 * their constructor. Small helpers provide a shared wrapping counter and digit extraction from
 * strings.
 */
using System;
using Torverex.Dali;
using Torverex.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Dali.Engine;
using Torverex.Devices.Contracts.Internal.Interfaces.Dali;

namespace A
{
  /// <summary>
  /// Static class. Contains static methods that can be used to create new instances of the specific
  /// DaliMessage-derived classes. The methods usually only take parameters of such types that are used to command something.
  /// </summary>
  static class TBP
  {
    /// <summary>
    /// Running message counter.
    /// </summary>
    private static uint counter = 0;

    /// <summary>
    /// Returns the next counter value. After uint.MaxValue the counter starts again at 0.
    /// </summary>
    public static uint P()
    {
      // The counter is static and shared by every caller. Starting from 0, the first call returns
      // 1. After returning uint.MaxValue, the next call returns 0, so 0 comes back only after a
      // full wrap. Testing before incrementing gives the same result whether or not overflow
      // checking is on.
      if (counter==uint.MaxValue)
      {
        counter = 0;
      }
      else
      {
        counter++;
      }

      return counter;
    }

    /// <summary>
    /// Creates the message for the specific command and fills its sequence with the required message objects.
    /// </summary>
    /// <param name="command">The command that determines what objects are added to the sequence.</param>
    /// <param name="messageId">The id handed to the created message.</param>
    /// <param name="access">Selects the setter or the getter sequence of the command.</param>
    /// <returns>The message, or null if the command has no parent device object.</returns>
    public static NBP P(DH command, int messageId, LBP access)
    {
      // Null is rejected first. The NBP is created before the device lookup so every case below
      // can append to it, and the sequence type is fixed before the device is resolved.
      if (command == null)
      {
        throw new ArgumentException(a.b.g.S);
      }
      NBP returnMessage = new NBP(command, messageId, null);
      // LBP.P selects the setter sequence type; LBP.K, or any other value, selects the getter
      // type.
      EBP type = access == LBP.P ? command.SetterDaliCommandSequenceType : command.GetterDaliCommandSequenceType;
      // Both a missing parent and a grandparent that is not a DWP lead to the null return.
      DWP dbo = command.Parent?.Parent as DWP;
      if (dbo == null)
      {
        return null;
      }
      // Each case appends objects in send order, and every addressed object here uses
      // DaliAddressType.Group with the device's short address narrowed to a byte.
      switch (type)
      {
        case EBP.K:
          // Only a GWP gets the IG object, carrying its short address and pc value; for any other
          // DWP the sequence stays empty.
          GWP group = dbo as GWP;
          if (group != null)
          {
            returnMessage.W(new IG(DaliAddressType.Group, (byte)group.PropObjShortAddress.L, (byte)group.pc.L));
          }
          break;
        case EBP.W:
          returnMessage.W(new XE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.S:
          returnMessage.W(new DE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          returnMessage.W(new YE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          returnMessage.W(new TE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.V:
          returnMessage.W(new RE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.J:
          GWP gap = dbo as GWP;
          if (gap != null)
          {
            // When L and T of PropObjMemberOfGroups are equal, the empty NBP is returned.
            // Otherwise it is replaced by a ZKP carrying both values as ushort. A device that is
            // not a GWP also leaves the empty NBP.
            if (gap.PropObjMemberOfGroups.L == gap.PropObjMemberOfGroups.T)
            {
              break;
            }
            returnMessage = new ZKP(command, messageId, gap.PropObjShortAddress.L, (ushort)gap.PropObjMemberOfGroups.L, (ushort)gap.PropObjMemberOfGroups.T);
          }
          break;
        case EBP.U:
          returnMessage.W(new EE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          returnMessage.W(new LE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.O:
          // command.T is narrowed to a byte before KL, so bits above the low 8 are dropped; a T of
          // 300 goes out as 44.
          returnMessage.W(new KL((byte)command.T));
          returnMessage.W(new FN(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.F:
          returnMessage.W(new ME(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.M:
          returnMessage.W(new KL((byte)command.T));
          returnMessage.W(new XN(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.Q:
          returnMessage.W(new FE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.H:
          returnMessage.W(new KL((byte)command.T));
          returnMessage.W(new MN(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.N:
          returnMessage.W(new HE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.E:
          returnMessage.W(new KL((byte)command.T));
          returnMessage.W(new QN(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.L:
          returnMessage.W(new QE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.T:
          returnMessage.W(new KL((byte)command.T));
          returnMessage.W(new HN(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.D:
          // The fresh NBP is discarded and a JKP built from the short address takes its place;
          // EBP.BP below does the same with UKP.
          returnMessage = new JKP(command, messageId, (byte)dbo.PropObjShortAddress.L);
          break;
        case EBP.I:
          returnMessage.W(new KL((byte)command.T));
          returnMessage.W(new GN(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.BP:
          returnMessage = new UKP(command, messageId, (byte)dbo.PropObjShortAddress.L);
          break;
        case EBP.PP:
          returnMessage.W(new IN(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.KP:
          returnMessage.W(new VE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.AP:
          GWP keyInstanceParent = dbo as GWP;
          // Key instance cases need a GWP and a KeyInstanceNumber entry in command.P; without
          // either, nothing is added.
          if (keyInstanceParent == null || !command.P.ContainsKey("KeyInstanceNumber"))
          {
            break;
          }
          byte keyInstance = (byte)command.P["KeyInstanceNumber"];
          // Only values 0 to 15 are used to index pt; 16 or higher leaves the sequence empty.
          if (keyInstance < 16)
          {
            // An element whose L is byte.MaxValue gets EN alone, unless its L read through the DH
            // cast equals DH.YH.S, in which case nothing is added. Any other L is sent as KL
            // before NN.
            if (keyInstanceParent.pt[keyInstance].L == byte.MaxValue)
            {
              if (((DH)keyInstanceParent.pt[keyInstance]).L == DH.YH.S)
              {
                break;
              }
              returnMessage.W(new EN(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L, keyInstance));
            }
            else
            {
              returnMessage.W(new KL(keyInstanceParent.pt[keyInstance].L));
              returnMessage.W(new NN(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L, keyInstance));
            }
          }
          break;
        case EBP.WP:
          // This has the same guard as AP, but the key instance is only passed to NE and never
          // used to index pt.
          if (!(dbo is GWP) || !command.P.ContainsKey("KeyInstanceNumber"))
          {
            break;
          }
          byte keyInstance2 = (byte)command.P["KeyInstanceNumber"];
          if (keyInstance2 < 16)
          {
            returnMessage.W(new NE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L, keyInstance2));
          }
          break;
        case EBP.RP:
          // XL(6) precedes the addressed object here and in the next three cases, and later cases
          // send XL(8) the same way. QPP below fills XL from a DaliRealBallastDeviceType.
          returnMessage.W(new XL((byte)6));
          returnMessage.W(new YL(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.CP:
          returnMessage.W(new KL((byte)command.T));
          returnMessage.W(new XL((byte)6));
          returnMessage.W(new EL(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.SP:
          returnMessage.W(new XL((byte)6));
          returnMessage.W(new DL(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.VP:
          returnMessage.W(new XL((byte)6));
          returnMessage.W(new UT(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.JP:
          returnMessage.W(new KL((byte)command.T));
          returnMessage.W(new XL((byte)8));
          returnMessage.W(new SY(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.UP:
          returnMessage.W(new XL((byte)8));
          returnMessage.W(new JY(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.ZP:
          returnMessage.W(new XL((byte)8));
          returnMessage.W(new OY(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.OP:
          // This is the same run the colour query helper builds, except KL carries a fixed 2
          // instead of a value type.
          returnMessage.W(new KL((byte)2));
          returnMessage.W(new XL((byte)8));
          returnMessage.W(new XY(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          returnMessage.W(new SE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          returnMessage.W(new UE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          // ib gets three entries, -1, 0 and 1, equal in number to the addressed objects XY, SE
          // and UE added just above.
          returnMessage.ib.Add(-1);
          returnMessage.ib.Add(0);
          returnMessage.ib.Add(1);
          break;
        case EBP.XP:
          // The pattern match both tests for GWP and binds keyInstanceParent2, which is used below
          // to index pt.
          if (!(dbo is GWP keyInstanceParent2) || !command.P.ContainsKey("KeyInstanceNumber"))
          {
            break;
          }
          byte keyInstance3 = (byte)command.P["KeyInstanceNumber"];
          if (keyInstance3 >= 16)
          {
            break;
          }
          // In this branch EN is added only while the DH-typed L is below 2, and the case ends
          // after EN without sending a level.
          if (keyInstanceParent2.pt[keyInstance3].L == byte.MaxValue)
          {
            if ((int)((DH)keyInstanceParent2.pt[keyInstance3]).L >= 2)
            {
              break;
            }
            returnMessage.W(new EN(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L, keyInstance3));
            break;
          }
          ZCP levelCommand = command as ZCP;
          // Without a ZCP command, the level falls back to 65535. The low byte goes to KL and the
          // next byte to FL, so 4660 (0x1234) sends 0x34 then 0x12, and the fallback sends 0xFF
          // twice. Bits above the low 16 are not sent.
          uint level = (uint)(levelCommand?.L ?? 65535);
          returnMessage.W(new KL((byte)(level & 0xFF)));
          returnMessage.W(new FL((byte)((level >> 8) & 0xFF)));
          returnMessage.W(new XL((byte)8));
          returnMessage.W(new TT(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          // After the level objects and TT, the key instance's own L is sent as KL before NN, the
          // same tail as AP.
          returnMessage.W(new KL(keyInstanceParent2.pt[keyInstance3].L));
          returnMessage.W(new NN(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L, keyInstance3));
          break;
        case EBP.MP:
          // The eight colour cases share two helpers: setters pass an FG value, and queries pass
          // an MG value. Both helpers add nothing for a device that is not a GWP.
          AddColourValueSetter(returnMessage, dbo, command, GG.FG.S);
          break;
        case EBP.QP:
          AddColourValueQuery(returnMessage, dbo, GG.MG.S);
          break;
        case EBP.HP:
          AddColourValueSetter(returnMessage, dbo, command, GG.FG.W);
          break;
        case EBP.GP:
          AddColourValueQuery(returnMessage, dbo, GG.MG.K);
          break;
        case EBP.NP:
          AddColourValueSetter(returnMessage, dbo, command, GG.FG.K);
          break;
        case EBP.EP:
          AddColourValueQuery(returnMessage, dbo, GG.MG.W);
          break;
        case EBP.LP:
          AddColourValueSetter(returnMessage, dbo, command, GG.FG.P);
          break;
        case EBP.TP:
          AddColourValueQuery(returnMessage, dbo, GG.MG.P);
          break;
        case EBP.YP:
          returnMessage.W(new KL((byte)command.T));
          returnMessage.W(new XL((byte)8));
          returnMessage.W(new KY(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.DP:
          returnMessage.W(new KL((byte)command.T));
          returnMessage.W(new XL((byte)8));
          returnMessage.W(new VY(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          // KL is added once, before the first XL(8)/addressed pair, and the second pair has no KL
          // of its own.
          returnMessage.W(new XL((byte)8));
          returnMessage.W(new HT(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.IP:
          GWP ligApp2 = dbo as GWP;
          if (ligApp2 == null || !command.P.ContainsKey("KeyInstanceNumber"))
          {
            break;
          }
          byte keyInstance4 = (byte)command.P["KeyInstanceNumber"];
          if (keyInstance4 >= 16)
          {
            break;
          }
          if (ligApp2.pt[keyInstance4].L == byte.MaxValue)
          {
            if ((int)((DH)ligApp2.pt[keyInstance4]).L >= 2)
            {
              break;
            }
            returnMessage.W(new EN(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L, keyInstance4));
            break;
          }
          byte red, green, blue, white;
          // UIntToRgbw splits command.T into four bytes. Each byte is divided by 2.55 to give a
          // percentage, so 255 becomes 100 and 128 about 50.2, then mapped to a byte through the
          // device's dimming curve. Red, green and blue precede BY, and white precedes PY.
          DaliGeneric.UIntToRgbw((uint)command.T, out red, out green, out blue, out white);
          returnMessage.W(new KL(DaliGeneric.ConvertArcPercentToByte(dbo.CurrentDimmingCurve, red / 2.55, false)));
          returnMessage.W(new FL(DaliGeneric.ConvertArcPercentToByte(dbo.CurrentDimmingCurve, green / 2.55, false)));
          returnMessage.W(new ML(DaliGeneric.ConvertArcPercentToByte(dbo.CurrentDimmingCurve, blue / 2.55, false)));
          returnMessage.W(new XL((byte)8));
          returnMessage.W(new BY(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          returnMessage.W(new KL(DaliGeneric.ConvertArcPercentToByte(dbo.CurrentDimmingCurve, white / 2.55, false)));
          returnMessage.W(new XL((byte)8));
          returnMessage.W(new PY(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          // The key instance tail matches AP and XP.
          returnMessage.W(new KL(ligApp2.pt[keyInstance4].L));
          returnMessage.W(new NN(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L, keyInstance4));
          break;
        case EBP.PK:
          returnMessage.W(new KL((byte)command.T));
          returnMessage.W(new TY(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.KK:
          returnMessage.W(new PD(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.AK:
          returnMessage.W(new ZI(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          returnMessage.W(new VI(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          returnMessage.W(new SI(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.WK:
          returnMessage.W(new LD(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.CK:
          returnMessage.W(new YD(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.RK:
          returnMessage.W(new AI(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          returnMessage.W(new TD(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          // Two entries, 1 then 0, equal in number to the addressed objects AI and TD; UK below
          // adds the same pair.
          returnMessage.ib.Add(1);
          returnMessage.ib.Add(0);
          break;
        case EBP.SK:
          // Only a SWP carries the word; for any other command type the sequence stays empty.
          SWP wordCommand = command as SWP;
          if (wordCommand == null)
          {
            break;
          }
          // The high byte goes to DI before the low byte goes to OI, so 0x0A0B sends 0x0A then
          // 0x0B.
          byte highByte = (byte)((wordCommand.L >> 8) & 0xFF);
          byte lowByte = (byte)(wordCommand.L & 0xFF);
          returnMessage.W(new DI(highByte));
          returnMessage.W(new OI(lowByte));
          returnMessage.W(new CBP(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L, 0));
          break;
        case EBP.VK:
          returnMessage.W(new MD(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.ZK:
          returnMessage.W(new RI(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.JK:
          returnMessage.W(new CI(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        case EBP.UK:
          returnMessage.W(new CI(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          returnMessage.W(new RI(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          returnMessage.ib.Add(1);
          returnMessage.ib.Add(0);
          break;
        case EBP.OK:
          returnMessage.W(new KBP(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L, 0));
          returnMessage.W(new PBP(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L, 0));
          break;
        case EBP.XK:
          returnMessage.W(new BI(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
          break;
        default:
          {
            // Reached by any sequence type without a case, including EBP.P.
            throw new ArgumentException(a.b.g.rsi);
          }
        // FP and BK need no objects and return the NBP with an empty sequence; C# allows these
        // labels after default.
        case EBP.FP:
        case EBP.BK:
          return returnMessage;
      }
      return returnMessage;
    }

    public static string P(string s)
    {
      // Keeps the characters for which char.IsDigit is true, in their order, so "A12b3" yields
      // "123" and text without digits yields an empty string. A null s throws at str.Length.
      string returnString = string.Empty;
      string str = s;
      for (int j = 0; j < str.Length; j++)
      {
        char c = str[j];
        if (char.IsDigit(c))
        {
          returnString += c.ToString();
        }
      }
      return returnString;
    }

    public static bool P(string s, ref int i)
    {
      // With no digits, this returns false and leaves i as it was. Otherwise any sign is lost, so
      // "-42" gives 42, and digits beyond int range such as "2147483648" make int.Parse throw
      // OverflowException.
      string strE = P(s);
      if (strE.Length == 0)
      {
        return false;
      }
      i = int.Parse(strE);
      return true;
    }

    private static void AddColourValueSetter(NBP message, DWP dbo, DH command, GG.FG valueType)
    {
      // For a device that is not a GWP the message is left as it was, which from the factory means
      // empty. The level is split into KL and FL as in the XP case, then valueType goes out as ML,
      // followed by XL(8) and RY.
      if (dbo is GWP)
      {
        ZCP levelCommand = command as ZCP;
        uint level = (uint)(levelCommand?.L ?? 65535);
        message.W(new KL((byte)(level & 0xFF)));
        message.W(new FL((byte)((level >> 8) & 0xFF)));
        message.W(new ML((byte)valueType));
        message.W(new XL((byte)8));
        message.W(new RY(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
      }
    }

    private static void AddColourValueQuery(NBP message, DWP dbo, GG.MG valueType)
    {
      // Sends valueType as KL, then XL(8) and the three addressed queries, with ib entries -1, 0
      // and 1 added after them.
      if (dbo is GWP)
      {
        message.W(new KL((byte)valueType));
        message.W(new XL((byte)8));
        message.W(new XY(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
        message.W(new SE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
        message.W(new UE(DaliAddressType.Group, (byte)dbo.PropObjShortAddress.L));
        message.ib.Add(-1);
        message.ib.Add(0);
        message.ib.Add(1);
      }
    }

    /// <summary>
    /// Defines which sequence of messages is created for a command.
    /// </summary>
    internal enum EBP
    {
      /// <summary>
      /// P has no case in the factory switch, so asking for it reaches default and throws.
      /// </summary>
      P,
      K,
      W,
      S,
      V,
      J,
      U,
      O,
      F,
      M,
      Q,
      H,
      N,
      E,
      L,
      T,
      D,
      I,
      BP,
      PP,
      KP,
      AP,
      WP,
      CP,
      RP,
      SP,
      VP,
      ZP,
      JP,
      UP,
      OP,
      XP,
      /// <summary>
      /// FP, like BK, yields a message with an empty sequence.
      /// </summary>
      FP,
      MP,
      QP,
      HP,
      GP,
      NP,
      EP,
      LP,
      TP,
      YP,
      DP,
      IP,
      BK,
      PK,
      KK,
      AK,
      WK,
      CK,
      RK,
      SK,
      VK,
      ZK,
      JK,
      UK,
      OK,
      XK,
    }

    /// <summary>
    /// Selects the setter (P) or the getter (K) sequence of a command.
    /// </summary>
    internal enum LBP
    {
      /// <summary>
      /// P selects SetterDaliCommandSequenceType in the factory; K and any other value select the
      /// getter type.
      /// </summary>
      P,
      K
    }
  }


  /// <summary>
  /// Each sealed subclass below fills a fixed sequence through W in its constructor and passes null
  /// as the base's third argument, as the factory does. YBP holds one IG built from the given
  /// address type, short address and button instance.
  /// </summary>
  internal sealed class YBP : NBP
  {
    internal YBP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress, byte buttonInstanceNumber)
                        : base(command, messageId, null)
    {
      W(new IG(addressType, ownerShortAddress, buttonInstanceNumber));
    }
  }

  internal sealed class DBP : NBP
  {
    /// <summary>
    /// Adds value as KL before HN, the pair the factory builds for EBP.T, but with a caller-chosen
    /// address type.
    /// </summary>
    internal DBP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress, byte value)
                    : base(command, messageId, null)
    {
      W(new KL(value));
      W(new HN(addressType, ownerShortAddress));
    }
  }

  internal sealed class IBP : NBP
  {
    /// <summary>
    /// Adds value as KL before GN, the pair the factory builds for EBP.I.
    /// </summary>
    internal IBP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress, byte value)
                    : base(command, messageId, null)
    {
      W(new KL(value));
      W(new GN(addressType, ownerShortAddress));
    }
  }

  internal sealed class BPP : NBP
  {
    /// <summary>
    /// This class and the ones through OPP each hold a single addressed object; JPP also passes a
    /// button instance number, as YBP does.
    /// </summary>
    internal BPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new BN(addressType, ownerShortAddress));
    }
  }

  internal sealed class PPP : NBP
  {
    internal PPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new PN(addressType, ownerShortAddress));
    }
  }

  internal sealed class KPP : NBP
  {
    internal KPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new KN(addressType, ownerShortAddress));
    }
  }

  internal sealed class APP : NBP
  {
    internal APP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new AN(addressType, ownerShortAddress));
    }
  }

  internal sealed class WPP : NBP
  {
    internal WPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new WN(addressType, ownerShortAddress));
    }
  }

  internal sealed class CPP : NBP
  {
    internal CPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new CN(addressType, ownerShortAddress));
    }
  }

  internal sealed class RPP : NBP
  {
    internal RPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new RN(addressType, ownerShortAddress));
    }
  }

  internal sealed class SPP : NBP
  {
    internal SPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new SN(addressType, ownerShortAddress));
    }
  }

  internal sealed class VPP : NBP
  {
    internal VPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new VN(addressType, ownerShortAddress));
    }
  }

  internal sealed class ZPP : NBP
  {
    internal ZPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new ZN(addressType, ownerShortAddress));
    }
  }

  internal sealed class JPP : NBP
  {
    internal JPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress, byte buttonInstanceNumber)
                        : base(command, messageId, null)
    {
      W(new JN(addressType, ownerShortAddress, buttonInstanceNumber));
    }
  }

  internal sealed class UPP : NBP
  {
    internal UPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new UN(addressType, ownerShortAddress));
    }
  }

  internal sealed class OPP : NBP
  {
    internal OPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new ON(addressType, ownerShortAddress));
    }
  }

  internal sealed class XPP : NBP
  {
    internal XPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new BE(addressType, ownerShortAddress));
    }
  }

  internal sealed class FPP : NBP
  {
    internal FPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new CE(addressType, ownerShortAddress));
    }
  }

  internal sealed class MPP : NBP
  {
    internal MPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      // Holds the same VE object the factory adds for EBP.KP, with the caller's address type.
      W(new VE(addressType, ownerShortAddress));
    }
  }

  internal sealed class QPP : NBP
  {
    internal QPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress, DaliRealBallastDeviceType deviceType)
                        : base(command, messageId, null)
    {
      // The device type is narrowed to a byte and sent as XL ahead of BL.
      W(new XL((byte)deviceType));
      W(new BL(addressType, ownerShortAddress));
    }
  }

  internal sealed class HPP : NBP
  {
    internal HPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress)
                        : base(command, messageId, null)
    {
      W(new BD(addressType, ownerShortAddress));
    }
  }

  internal sealed class GPP : NBP
  {
    internal GPP(DH command, int messageId, DaliAddressType addressType, byte ownerShortAddress, DaliAddressType targetAddressType, byte groupOrShortAddress)
                        : base(command, messageId, null)
    {
      // GG.P turns the target into a byte in adr; when it returns false, nothing is added and the
      // sequence stays empty.
      if (GG.P(targetAddressType, groupOrShortAddress, true, DaliProtocolType.DaliStandard, out byte adr))
      {
        W(new KL(adr));
        W(new YN(addressType, ownerShortAddress));
      }
    }
  }

  internal sealed class NPP : NBP
  {
    internal NPP(DH command, int messageId)
                        : base(command, messageId, null)
    {
      W(new PL());
    }
  }

  internal sealed class EPP : NBP
  {
    internal EPP(DH command, int messageId, DaliAddressType addressType, byte device)
                        : base(command, messageId, null)
    {
      W(new AL(addressType, device));
    }
  }

  internal sealed class LPP : NBP
  {
    internal LPP(DH command, int messageId)
                        : base(command, messageId, null)
    {
      W(new WL());
    }
  }

  internal sealed class TPP : NBP
  {
    internal TPP(DH command, int messageId)
                        : base(command, messageId, null)
    {
      W(new CL());
    }
  }

  internal sealed class YPP : NBP
  {
    internal YPP(DH command, int messageId, byte initialisationToken)
                        : base(command, messageId, null)
    {
      // The token is passed unchanged into UL, the only object in the sequence.
      W(new UL(initialisationToken));
    }
  }

  internal sealed class DPP : NBP
  {
    internal DPP(DH command, int messageId)
                        : base(command, messageId, null)
    {
      W(new OL());
    }
  }

  internal sealed class IPP : NBP
  {
    internal IPP(DH command, int messageId, byte shortAddress)
                        : base(command, messageId, null)
    {
      // Sends the same DE, YE and TE objects as the factory's EBP.S case, for a short address
      // given directly rather than read from a device.
      W(new DE(DaliAddressType.Group, shortAddress));
      W(new YE(DaliAddressType.Group, shortAddress));
      W(new TE(DaliAddressType.Group, shortAddress));
    }
  }

  internal sealed class BKP : NBP
  {
    internal BKP(DH command, int messageId, byte value)
                        : base(command, messageId, null)
    {
      // The value is passed unchanged into JL, the only object in the sequence.
      W(new JL(value));
    }
  }

  internal sealed class PKP : NBP
  {
    internal PKP(DH command, int messageId)
                        : base(command, messageId, null)
    {
      W(new RL());
    }
  }
}
