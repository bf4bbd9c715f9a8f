/*
 * Holds a message value as a byte array on top of LH. Constructors take raw bytes or a ulong,
 * setters turn null into an empty array, and equality, copying and ordering work on the byte
 * contents.
 */
namespace Torverex.Dali {
  using Torverex.Devices.Contracts.Internal.Dali.Engine;
  using Torverex.Devices.Contracts.Internal.Interfaces.Dali;
  using System;
  using System.Collections.Generic;
  /// <summary>
  /// Provides properties and methods for byte array messages.
  /// </summary>
  sealed class KX: LH {
    public KX(TH owner, string name, LH.QH priority, UX.EX first, UX.EX second, byte[] value, LH.XH kind, uint index, bool flag, byte address = 255, Dictionary<string, object> properties = null)
      : base(owner, name, priority, first, second, value, kind, index, flag, address, properties) {
    }
    /// <summary>
    /// The ulong becomes eight bytes in the platform's byte order, as produced by
    /// BitConverter.GetBytes.
    /// </summary>
    public KX(string name, ulong value, LH.XH kind, uint index, bool flag, byte address = 255, Dictionary<string, object> properties = null)
      : base(null, name, LH.QH.K, UX.EX.None, UX.EX.None, BitConverter.GetBytes(value), kind, index, flag, address, properties) {
      this.L = this.L == null ? new byte[0] : this.L;
    }

    /// <summary>
    /// Stored in the base P member; a null assignment is kept as an empty array.
    /// </summary>
    public byte[] L {
      get { return (byte[])base.P; }
      set { base.P = value == null ? new byte[0] : value; }
    }
    public byte[] P {
      get { return (byte[])base.L; }
      set { base.L = value == null ? new byte[0] : value; }
    }
    public override bool U(object value) {
      if(value == null) {
        return false;
      }
      if(GetType() != value.GetType()) {
        return false;
      }
      KX other = (KX)value;
      // Compares array contents. Two distinct arrays holding the same bytes are equal here.
      return this.L == other.L || (this.L != null && other.L != null && System.Linq.Enumerable.SequenceEqual(this.L, other.L));
    }
    /// <summary>
    /// Null becomes an empty array before the base call.
    /// </summary>
    public void L(byte[] value, LH.QH priority, bool force = false, Guid id = new Guid()) {
      if(value == null) {
        value = new byte[0];
      }
      base.L(value, priority, force, id);
    }
    /// <summary>
    /// Reuses the priority read from base.L.
    /// </summary>
    public void L(byte[] value, bool force = false) {
      LH.QH iPriority = base.L;
      this.L(value, iPriority, force);
    }
    /// <summary>
    /// A null list throws; otherwise LH.L(data, 8, 0) runs on the list first and its resulting
    /// contents become the value.
    /// </summary>
    public override void T(List<byte> data) {
      if(data == null) {
        throw new System.ArgumentNullException(QBY.K(7779));
      }
      LH.L(data, 8, 0);
      this.L = data.ToArray();
    }
    /// <summary>
    /// Copies the value only from another KX; other LH types are ignored and null throws.
    /// </summary>
    public override void H(LH other) {
      if(other == null) {
        throw new System.ArgumentNullException(QBY.K(7804));
      }
      KX byteMessage = other as KX;
      if(byteMessage != null) {
        this.L = byteMessage.L;
      }
    }
    /// <summary>
    /// Orders by length first, longer being greater, then by the first differing byte compared
    /// unsigned. E.g. {1,2} against {1,3} gives -1 and {0,0,0} against {9,9} gives 1. A non-KX or
    /// null argument throws ArgumentException.
    /// </summary>
    public override int CompareTo(object value) {
      KX otherMessage = value as KX;
      if(!(value is KX)) {
        throw new ArgumentException(QBY.K(7833));
      }
      if(otherMessage.L == null) {
        throw new ArgumentException(QBY.K(7922));
      }
      byte[] thisValue = this.L;
      byte[] otherValue = otherMessage.L;
      if(thisValue == null || otherValue == null) {
        throw new ArgumentException(QBY.K(8066));
      }
      if(thisValue.Length == otherValue.Length) {
        for(int i = 0; i < thisValue.Length; i++) {
          if(thisValue[i] != otherValue[i]) {
            return thisValue[i] >= otherValue[i] ? 1 : -1;
          }
        }
        return 0;
      } else {
        return thisValue.Length >= otherValue.Length ? 1 : -1;
      }
    }
  }
}
