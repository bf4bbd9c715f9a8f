namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
  /// <summary>
  /// Класс-контекст данных в RangeSearch-запросах.
  /// </summary>
  internal class RangeSearchContext
  {
    #region Readonly fields.

    /// <summary>
    /// Стек областей поиска.
    /// </summary>
    internal readonly SearchRegion[] Regions;

    /// <summary>
    /// Выходной массив в RangeSearch запросах.
    /// </summary>
    internal readonly int[] Indices;

    #endregion

    #region Public methods.

    /// <summary>
    /// Конструктор по количеству вершин в дереве
    /// </summary>
    /// <param name="maxDepth">Максимальная глубина дерева.</param>
    public RangeSearchContext(int maxDepth)
    {
      Regions = new SearchRegion[maxDepth];
      // Both arrays are sized by maxDepth; the stack can hold only that many regions at once.
      Indices = new int[maxDepth];
    }

    /// <summary>
    /// Проверяет, пуст ли стек областей.
    /// </summary>
    public bool RegionsEmpty => RegionCount == 0;

    /// <summary>
    /// Количество областей в стеке.
    /// </summary>
    public int RegionCount { get; private set; }

    /// <summary>
    /// Очищает структуру.
    /// </summary>
    public void Clear()
    {
      RegionCount = 0;
    }

    #endregion

    #region Private methods.

    /// <summary>
    /// Includes a region and its node index into the internal stack.
    /// </summary>
    /// <param name="region"></param>
    /// <param name="nodeIndex"></param>
    /// <param name="isXLevel"></param>
    /// <param name="context">Search context.</param>
    internal unsafe void PushRegion(ref StableRectangle region, int nodeIndex, bool isXLevel, SearchRegion* context)
    {
      // The caller passes a pointer to pinned Regions storage. There is no bounds check, so
      // pushing past the capacity writes past the array.
      var newRegion = context + RegionCount;
      ++RegionCount;

      newRegion->Region = region;
      newRegion->NodeIndex = nodeIndex;
      newRegion->IsXLevel = isXLevel;
    }

    /// <summary>
    /// Extracts next node with respect to level from LIFO stack.
    /// </summary>
    /// <param name="region"></param>
    /// <param name="nodeIndex"></param>
    /// <param name="isXLevel"></param>
    /// <param name="context">Search context.</param>
    internal unsafe void PopRegion(out StableRectangle region, out int nodeIndex, out bool isXLevel, SearchRegion* context)
    {
      // Popping an empty stack makes RegionCount negative and reads before the array; check
      // RegionsEmpty first.
      var lastRegion = context + (--RegionCount);

      region = lastRegion->Region;
      nodeIndex = lastRegion->NodeIndex;
      isXLevel = lastRegion->IsXLevel;
    }

    #endregion
  }
}
