/*
 * Base for render effects that fill value buffers. Render borrows a buffer from the injected
 * manager, lets the subclass fill it through DoRender, and either returns it or releases it and
 * returns null. Target positions and size go to subclass hooks, and repeated identical sizes are
 * filtered out. Static helpers build and read a normalized gamma lookup table.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torverex.Contracts.Internal.Utils;
using Torverex.Content.Model;

namespace Torverex.OldRenderEngine.Effects.Engine
{
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  internal abstract class RenderEffectImpl<TPositionType, TValueType> : EffectImpl, IRenderEffect<TPositionType, TValueType>,
    IPositionDependentEffect<TPositionType>
  {
    private readonly IValueBufferManager<TValueType> _bufferManager;

    /// <summary>
    /// This flag makes the first UpdateSize always reach DoUpdateSize, even when the size equals
    /// the default value already held in _size.
    /// </summary>
    private bool _isSizeInitialized;
    private TPositionType _size;

    protected const int GammaTableSteps = 500;

    protected RenderEffectImpl(RuntimeContent owner, ContentObjectType type,
      Guid id, IValueBufferManager<TValueType> bufferManager, object designTimeObjectIdentificator)
      : base(owner, type, id, designTimeObjectIdentificator)
    {
      if (bufferManager == null)
      {
        throw new ArgumentNullException(nameof(bufferManager));
      }

      _bufferManager = bufferManager;
    }

    public void UpdateTargetPositions(TPositionType[] positions)
    {
      DoUpdateTargetPositions(positions);
    }

    public void UpdateSize(TPositionType size)
    {
      if (_isSizeInitialized && _size.Equals(size))
      {
        return;
      }

      _isSizeInitialized = true;
      _size = size;
      DoUpdateSize(size);
    }

    public virtual IValueBuffer<TValueType> Render(long position, long length, int startChannel, int channelCount)
    {
      IValueBuffer<TValueType> result = _bufferManager.AllocateBuffer(channelCount);

      // False means nothing was rendered, so the buffer goes back to the manager and the caller
      // gets null instead of an unfilled buffer; because the base DoRender returns false, a
      // subclass that does not override it always yields null.
      if (!DoRender(position, length, startChannel, result))
      {
        result.Release();
        return null;
      }

      return result;
    }

    protected virtual bool DoRender(long position, long length, int startChannel, IValueBuffer<TValueType> values)
    {
      return false;
    }

    protected virtual void DoUpdateTargetPositions(TPositionType[] positions)
    {
    }

    protected virtual void DoUpdateSize(TPositionType size)
    {
    }

    /// <summary>
    /// Each entry starts as i^gamma and is then divided by the largest entry, so the table runs
    /// from 0 to 1; with gamma 2 and 500 steps, entry 250 becomes 62500/249001 ≈ 0.251 and entry
    /// 499 becomes 1.
    /// </summary>
    protected static float[] CreateGammaTable(double gamma, int steps)
    {
      Array gammaTable = Array.CreateInstance(typeof (float), steps);
      for (int i = 0; i < gammaTable.Length; i++)
      {
        double y = Math.Pow(i, gamma);
        gammaTable.SetValue((float) y, i);
      }

      // normalization
      double maxVal = 0;
      for (int i = 0; i < gammaTable.Length; i++)
      {
        if (maxVal < (float) gammaTable.GetValue(i))
        {
          maxVal = (float) gammaTable.GetValue(i);
        }
      }
      for (int i = 0; i < gammaTable.Length; i++)
      {
        gammaTable.SetValue((float) ((float) gammaTable.GetValue(i)/maxVal), i);
      }

      return (float[]) gammaTable;
    }

    public static float GetGammaValueFromTable(ref float[] gammaTable, float value)
    {
      // search for the gamma corrected value
      // if intensity is in between gamma table entries, the lower entry is returned
      double stepSize = 1.0/gammaTable.Length;
      // Scaling by the table length and truncating picks the lower entry: with 500 entries, 0.5
      // maps to index 250, while 1.0 maps to 500, which the clamp below turns into the last entry.
      int index = (int) (value/stepSize);
      if (index < 0)
      {
        return gammaTable[0];
      }
      if (index >= gammaTable.Length)
      {
        return gammaTable[gammaTable.Length - 1];
      }
      return gammaTable[index];
    }

    public float GetGammaCorrectedValue(ref float[] gammaTable, float value, double gamma)
    {
      // A gamma within 0.001 of 1 counts as linear, so the value is returned unchanged and the
      // table is not read.
      if (Math.Abs(gamma - 1.0) < 0.001)
      {
        return value;
      }

      return GetGammaValueFromTable(ref gammaTable, value);
    }

    ContentObjectType IEffect.Type
    {
      get { return Type; }
    }
  }
}
