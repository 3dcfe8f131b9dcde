namespace DHI.CBS.Data
{
  /// <summary>
  /// The catchment number of each cell of a grid, cell (i, j) at i + j * nx; 0 is a cell in no
  /// catchment.
  /// </summary>
  public class CatchmentRaster
  {
    private readonly int[] numbers;

    public CatchmentRaster(int nx, int ny, int[] numbers)
    {
      this.nx = nx;
      this.ny = ny;
      this.numbers = numbers;
    }

    public int nx { get; }
    public int ny { get; }

    public int GetCatchmentNumber(int i, int j)
    {
      return numbers[i + j * nx];
    }
  }
}
