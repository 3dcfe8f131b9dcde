namespace DHI.CBS.Data
{
  /// <summary>
  /// Elevations on a regular grid. Cell (i, j) is at i + j * nx, row 0 at the bottom.
  /// </summary>
  public class ElevationRaster
  {
    /// <summary>
    /// Keeps the given array, not a copy, so a change to fArrar changes the raster.
    /// </summary>
    public ElevationRaster(Point lowerLeftCorner, int nx, int ny, double dx, double dy, double rotation, float delVal, float[] elevations)
    {
      LowerLeftCorner = lowerLeftCorner;
      this.nx = nx;
      this.ny = ny;
      this.dx = dx;
      this.dy = dy;
      Rotation = rotation;
      DelVal = delVal;
      fArrar = elevations;
    }

    public Point LowerLeftCorner { get; }
    public int nx { get; }
    public int ny { get; }
    public double dx { get; }
    public double dy { get; }
    public double Rotation { get; }
    public float DelVal { get; }
    public float[] fArrar { get; }

    public int PixelToKey(Pixel pixel)
    {
      return pixel.i + pixel.j * nx;
    }
  }
}
