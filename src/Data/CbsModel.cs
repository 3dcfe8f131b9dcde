using System.Collections.Generic;

namespace DHI.CBS.Data
{
  /// <summary>
  /// A catchment delineation, built by the caller, as the dfs2 writer takes it.
  /// </summary>
  public class CbsModel
  {
    public CbsModel(ElevationRaster elevationRaster, DirectionRaster directionRaster, CatchmentRaster catchmentRaster, List<Catchment> catchments)
    {
      ElevationRaster = elevationRaster;
      DirectionRaster = directionRaster;
      CatchmentRaster = catchmentRaster;
      Catchments = catchments;
    }

    public ElevationRaster ElevationRaster { get; }
    public DirectionRaster DirectionRaster { get; }
    public CatchmentRaster CatchmentRaster { get; }
    public List<Catchment> Catchments { get; }
  }
}
