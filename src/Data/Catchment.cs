namespace DHI.CBS.Data
{
  /// <summary>
  /// A catchment's local minimum and outlet.
  /// </summary>
  public class Catchment
  {
    public Catchment(Pixel locMin, Pixel outletPixel)
    {
      LocMin = locMin;
      OutletPixel = outletPixel;
    }

    public Pixel LocMin { get; }
    public Pixel OutletPixel { get; }
  }
}
