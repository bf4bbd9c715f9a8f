namespace Torverex.Devices.Contracts.Internal.Dali.Engine
{
  /// <summary>Pair of a key and a value.</summary>
  public class DaliKeyValuePair
  {
    /// <summary>Key.</summary>
    public string Key;
    
    /// <summary>Value.</summary>
    public object Value;

    /// <summary>Constructor.</summary>
    public DaliKeyValuePair(string key, object value)
    {
        // Key and value are public mutable fields, and no null check is made on either.
        Key = key;
        Value = value;
    }
  }
}
