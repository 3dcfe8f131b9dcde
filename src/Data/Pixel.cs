namespace DHI.CBS.Data
{
  /// <summary>
  /// A raster cell: column i and row j, row 0 at the bottom.
  /// </summary>
  public class Pixel
  {
    public Pixel(int i, int j)
    {
      this.i = i;
      this.j = j;
    }

    public int i { get; }
    public int j { get; }
  }
}
