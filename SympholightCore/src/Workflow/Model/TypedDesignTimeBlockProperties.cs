/*
 * Sealed, concrete design-time block property classes for fixed value types: color, serializable
 * data, string and secure string. Each only passes its descriptor, owning block and initial value
 * to the generic DesignTimeBlockProperty base, and pins the descriptor to the matching value type.
 * The serializable variant accepts any type implementing ISerializableData. A single-type data
 * port class adds one rule on top of DesignTimeDataPort: its descriptor must list exactly one data
 * type.
 */
using System;
using Torverex.Contracts.Internal.Scripting;
using Torverex.Scripting.Compatibility;
using Torverex.Base.Utils;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model
{
  internal sealed class ProPhotoColorDesignTimeBlockProperty : DesignTimeBlockProperty<ProPhotoColor>
  {
    public ProPhotoColorDesignTimeBlockProperty(BlockPropertyDescriptor<ProPhotoColor, ProPhotoColor> propertyDescriptor, IDesignTimeBlock owner, ProPhotoColor initialValue)
      : base(propertyDescriptor, owner, initialValue) { }
  }

  /// <summary>
  /// The generic constraint limits the property to ISerializableData types, and the descriptor must
  /// be the serializable descriptor for that same type.
  /// </summary>
  internal sealed class SerializableDesignTimeBlockProperty<TSerializableType> : DesignTimeBlockProperty<TSerializableType> where TSerializableType : ISerializableData
  {
    public SerializableDesignTimeBlockProperty(SerializableBlockPropertyDescriptor<TSerializableType> propertyDescriptor, IDesignTimeBlock owner, TSerializableType initialValue)
      : base(propertyDescriptor, owner, initialValue) { }
  }

  internal sealed class StringDesignTimeBlockProperty : DesignTimeBlockProperty<string>
  {
    public StringDesignTimeBlockProperty(BlockPropertyDescriptor<string, string> propertyDescriptor, IDesignTimeBlock owner, string initialValue)
      : base(propertyDescriptor, owner, initialValue) { }
  }

  internal sealed class SecureStringDesignTimeBlockProperty : DesignTimeBlockProperty<System.Security.SecureString>
  {
    public SecureStringDesignTimeBlockProperty(BlockPropertyDescriptor<System.Security.SecureString, System.Security.SecureString> propertyDescriptor, IDesignTimeBlock owner, System.Security.SecureString initialValue)
      : base(propertyDescriptor, owner, initialValue) { }
  }

  internal sealed class SingleTypeDesignTimeDataPort : DesignTimeDataPort, ISingleTypeDesignTimeDataPort
  {
    public SingleTypeDesignTimeDataPort(DataPortDescriptor portDescriptor, IDesignTimeBlock owner)
      : base(portDescriptor, owner)
    {
      // The check runs after the base constructor, so a descriptor with zero or two or more data
      // types throws ArgumentException even though the base has already built the port.
      if (portDescriptor.DataTypes.Length != 1) { throw new ArgumentException("This class must be initialized with a port descriptor with exactly one data type."); }
    }
  }

}
