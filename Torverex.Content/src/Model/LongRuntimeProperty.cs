using Torverex.Base.Data.Serialization;

namespace Torverex.Content.Model
{
  /// <summary>
  /// Runtime-Side container LongProperty entity that holds a long value.
  /// </summary>
  internal sealed class LongRuntimeProperty : RuntimeProperty<long>
  {
    /// <summary>
    /// The value starts from the descriptor's initial value.
    /// </summary>
    public LongRuntimeProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<long, long> description)
      : base(owner, description, description.InitialValue)
    {
    }
  }
}
