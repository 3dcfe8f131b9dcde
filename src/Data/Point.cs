namespace DHI.CBS.Data
{
  /// <summary>
  /// A map coordinate.
  /// </summary>
  public class Point
  {
    public Point(double x, double y)
    {
      X = x;
      Y = y;
    }

    public double X { get; }
    public double Y { get; }
  }
}
