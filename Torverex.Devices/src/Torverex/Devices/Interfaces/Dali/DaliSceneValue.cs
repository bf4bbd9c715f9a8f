namespace Torverex.Devices.Interfaces.Dali
{
  /// <devdoc>
  /// <para>Collection of light properties.</para>
  /// </devdoc>
  public struct DaliSceneValue
  {
    /// <devdoc>
    /// <para>Hue in degrees.</para>
    /// </devdoc>
    public double Hue;
    /// <devdoc>
    /// <para>Saturation in %.</para>
    /// </devdoc>
    public double Saturation;
    /// <devdoc>
    /// <para>Light level in %.</para>
    /// </devdoc>
    public double Value;
    /// <devdoc>
    /// <para>Correlated Color Temperature in Kelvin.</para>
    /// </devdoc>
    public int Temperature;
    /// <devdoc>
    /// <para>Scene index.</para>
    /// </devdoc>
    public int Index;

    /// <devdoc>
    /// <para>Constructor.</para>
    /// </devdoc>
    public DaliSceneValue(DaliDeviceSceneDefinition scene, int index)
    {
      // The index must be valid for all four scene arrays of the definition. An index outside any
      // of them throws before the struct is filled.
      Hue = scene.SceneHues[index];
      Saturation = scene.SceneSaturations[index];
      Value = scene.SceneValues[index];
      Temperature = scene.SceneTemperatures[index];
      Index = index;
    }

    /// <summary>
    /// Copies all five fields, including Index, so the copy refers to the same scene slot.
    /// </summary>
    public DaliSceneValue(DaliSceneValue value)
    {
      Hue = value.Hue;
      Saturation = value.Saturation;
      Value = value.Value;
      Temperature = value.Temperature;
      Index = value.Index;
    }
  }
}
