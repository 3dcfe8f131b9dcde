// Stand-in for the dfs part of the dfs SDK, which no registry serves: only the members that src/
// calls, written from those calls.
using System;
using System.Collections.Generic;
using DHI.Generic.MikeZero.DFS.Converters;
using DHI.Generic.MikeZero.DFS.dfs123;
using DHI.Projections;

namespace DHI.Generic.MikeZero.DFS
{
  public enum SpaceAxisType
  {
    EqD2
  }

  public enum DfsSimpleType
  {
    Float
  }

  public enum DataValueType
  {
    Instantaneous
  }

  /// <summary>
  /// An equidistant 2D axis.
  /// </summary>
  public interface IDfsAxisEqD2
  {
    SpaceAxisType AxisType { get; }
    eumUnit AxisUnit { get; }
    int XCount { get; }
    double X0 { get; }
    double Dx { get; }
    int YCount { get; }
    double Y0 { get; }
    double Dy { get; }
  }

  internal class DfsAxisEqD2 : IDfsAxisEqD2
  {
    public SpaceAxisType AxisType { get { return SpaceAxisType.EqD2; } }
    public eumUnit AxisUnit { get; set; }
    public int XCount { get; set; }
    public double X0 { get; set; }
    public double Dx { get; set; }
    public int YCount { get; set; }
    public double Y0 { get; set; }
    public double Dy { get; set; }
  }

  /// <summary>
  /// The origin as a file keeps it: longitude and latitude, orientation from true north; a
  /// "NON-UTM" local grid keeps its origin and orientation as given.
  /// </summary>
  public class DfsProjection
  {
    public string WKTString { get; set; }
    public double Longitude { get; set; }
    public double Latitude { get; set; }
    public double Orientation { get; set; }
  }

  public class DfsTemporalAxis
  {
    public eumUnit TimeUnit { get; set; }
    public DateTime StartDateTime { get; set; }
    public double StartTimeOffset { get; set; }
    public double TimeStep { get; set; }
  }

  public class DfsFileInfo
  {
    public string FileTitle { get; set; }
    public string ApplicationTitle { get; set; }
    public int ApplicationVersion { get; set; }
    public DfsProjection Projection { get; set; }
    public DfsTemporalAxis TimeAxis { get; set; }
    public float DeleteValueFloat { get; set; }
    public int DataType { get; set; }
  }

  public class DfsDynamicItemInfo
  {
    public string Name { get; set; }
    public eumQuantity Quantity { get; set; }
    public DfsSimpleType DataType { get; set; }
    public DataValueType ValueType { get; set; }
  }

  public class DfsItemData
  {
    public float[] Data { get; set; }
  }

  public interface IDfsParameters
  {
    IList<DfsConvertToBaseUnit> Converters { get; }
  }

  internal class DfsParameters : IDfsParameters
  {
    public IList<DfsConvertToBaseUnit> Converters { get; } = new List<DfsConvertToBaseUnit>();
  }

  public static class DfsFileFactory
  {
    public static IDfsParameters CreateDefaultParameters()
    {
      return new DfsParameters();
    }

    public static Dfs2File Dfs2FileOpen(string path, IDfsParameters parameters)
    {
      return Dfs2File.Open(path, parameters);
    }
  }

  public class DfsFactory
  {
    /// <summary>
    /// Takes the origin in projection coordinates, in meters for a projected WKT, and the
    /// orientation from projection north.
    /// </summary>
    public DfsProjection CreateProjectionProjOrigin(string projection, double x0, double y0, double orientation)
    {
      DfsProjection result = new DfsProjection { WKTString = projection, Longitude = x0, Latitude = y0, Orientation = orientation };
      if (projection.ToUpper() != "NON-UTM")
      {
        Cartography cartography = new Cartography(projection, x0, y0, orientation, false);
        result.Longitude = cartography.Longitude;
        result.Latitude = cartography.Latitude;
        result.Orientation = cartography.Orientation;
      }
      return result;
    }

    public DfsTemporalAxis CreateTemporalEqCalendarAxis(eumUnit timeUnit, DateTime start, double startOffset, double step)
    {
      return new DfsTemporalAxis { TimeUnit = timeUnit, StartDateTime = start, StartTimeOffset = startOffset, TimeStep = step };
    }

    public IDfsAxisEqD2 CreateAxisEqD2(eumUnit unit, int xCount, double x0, double dx, int yCount, double y0, double dy)
    {
      return new DfsAxisEqD2 { AxisUnit = unit, XCount = xCount, X0 = x0, Dx = dx, YCount = yCount, Y0 = y0, Dy = dy };
    }
  }
}

namespace DHI.Generic.MikeZero.DFS.Converters
{
  /// <summary>
  /// Makes item values read in the base unit of their kind, delete values untouched.
  /// </summary>
  public class DfsConvertToBaseUnit
  {
    internal void Convert(eumUnit unit, float[] values, float delVal)
    {
      EUMWrapper.eumConvertItemArrayF((int)unit, EUMWrapper.BaseUnit((int)unit), values, values.Length, delVal);
    }
  }
}
