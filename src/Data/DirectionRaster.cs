namespace DHI.CBS.Data
{
  /// <summary>
  /// The flow direction of each cell of a grid, cell (i, j) at i + j * nx.
  /// </summary>
  public class DirectionRaster
  {
    /// <summary>
    /// Odd values are orthogonal neighbours, even values diagonal ones.
    /// </summary>
    public enum directionEnum
    {
      Notspecified = 0,
      Above = 1,
      Above_Right,
      Right,
      Below_Right,
      Below,
      Below_Left,
      Left,
      Above_Left = 8
    }

    private readonly directionEnum[] directions;

    public DirectionRaster(int nx, int ny, directionEnum[] directions)
    {
      this.nx = nx;
      this.ny = ny;
      this.directions = directions;
    }

    public int nx { get; }
    public int ny { get; }

    public directionEnum GetDirection(int i, int j)
    {
      return directions[i + j * nx];
    }
  }
}
