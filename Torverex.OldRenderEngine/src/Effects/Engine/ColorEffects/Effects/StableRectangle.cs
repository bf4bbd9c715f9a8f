namespace Torverex.OldRenderEngine.Effects.Engine.ColorEffects.Effects
{
  using Torverex.Scripting.Compatibility;

  /// <summary>
  /// Помощная структура для стабильной работы с прямоугольниками.
  /// </summary>
  internal struct StableRectangle
  {
    #region NB!!!

    public double Left;

    public double Top;

    public double Bottom;

    public double Right;

    #endregion

    #region Public methods.

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="left">Координата левого края по оси X.</param>
    /// <param name="top">Координата верхнего края по оси Y.</param>
    /// <param name="right">Координата правого края по оси X.</param>
    /// <param name="bottom">Координата нижнего края по оси Y.</param>
    public StableRectangle(double left, double top, double right, double bottom)
    {
      Left = left;
      Right = right;
      Top = top;
      Bottom = bottom;
    }

    /// <summary>
    /// Проверяет, пересекается ли данный прямоугольник с другим прямоугольником.
    /// </summary>
    /// <param name="rect">Прямоугольник для проверки.</param>
    /// <returns>True, если данный прямоугольник пересекает указанный иначе - false.</returns>
    public bool IntersectsWith(StableRectangle rect)
    {
      // Edges count as intersecting. Top is taken as the smaller Y, so Top <= Bottom is assumed.
      return (Left <= rect.Right) && (Right >= rect.Left) && (Top <= rect.Bottom) && (Bottom >= rect.Top);
    }

    /// <summary>
    /// Проверяет, содержит ли данный прямоугольник точку с заданными координатами.
    /// </summary>
    /// <param name="x">Координата по оси X.</param>
    /// <param name="y">Координата по оси Y.</param>
    /// <returns>True, если данный прямоугольник содержит указанную точку, иначе false.</returns>
    public bool Contains(double x, double y)
    {
      // The test is inclusive on all four edges.
      return (Left <= x && x <= Right && Top <= y && y <= Bottom);
    }

    /// <summary>
    /// Проверяет, содержит ли данный прямоугольник в себе другой прямоугольник.
    /// </summary>
    /// <param name="rect">Прямоугольник для проверки.</param>
    /// <returns>True, если данный прямоугольник содержит указанный иначе - false.</returns>
    public bool Contains(StableRectangle rect)
    {
      return (Left <= rect.Left && rect.Right <= Right && Top <= rect.Top && rect.Bottom <= Bottom);
    }

    #endregion
  }

  /// <summary>
  /// Помощная структура для стабильной работы в 2D дереве (QUADTREE).
  /// </summary>
  internal struct SearchRegion
  {
    /// <summary>
    /// Параметры области поиска.
    /// </summary>
    public StableRectangle Region;

    /// <summary>
    /// Индекс узла в массиве.
    /// </summary>
    public int NodeIndex;

    /// <summary>
    /// Информация о том, чей узел (X или Y).
    /// </summary>
    public bool IsXLevel;

    #region Public methods.

    /// <summary>
    /// The region is passed by ref only to avoid copying it; the struct keeps its own copy.
    /// </summary>
    public SearchRegion(ref StableRectangle region, int nodeIndex, bool isXLevel)
    {
      Region = region;
      NodeIndex = nodeIndex;
      IsXLevel = isXLevel;
    }

    #endregion
  }
}
