// Stand-in for the projection part of the dfs SDK, which no registry serves: only the members that
// src/ calls, written from those calls. ProjNET reads the WKT and does the map projection.
using System;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace DHI.Projections
{
  public static class MapProjection
  {
    /// <summary>
    /// False for a projected WKT and for a name that is no WKT, such as "NON-UTM".
    /// </summary>
    public static bool IsGeographical(string projection)
    {
      try
      {
        return new CoordinateSystemFactory().CreateFromWkt(projection) is GeographicCoordinateSystem;
      }
      catch
      {
        return false;
      }
    }
  }

  /// <summary>
  /// A local grid on a map projection: its origin and its orientation, the angle of the grid's
  /// y-axis clockwise from north. Projected coordinates are in meters whatever the WKT's linear
  /// unit; a geographic system's are its longitude and latitude.
  /// </summary>
  public class Cartography
  {
    private readonly double east;
    private readonly double north;

    /// <summary>
    /// With geographicOrigin the origin is a longitude and latitude and the orientation is from
    /// true north; else the origin is in projected coordinates and the orientation is from
    /// projection north.
    /// </summary>
    public Cartography(string projection, double x0, double y0, double orientation, bool geographicOrigin)
    {
      ProjectedCoordinateSystem pcs = new CoordinateSystemFactory().CreateFromWkt(projection) as ProjectedCoordinateSystem;
      Longitude = east = x0;
      Latitude = north = y0;
      Orientation = ProjectionNorth = orientation;
      if (pcs == null)
      {
        return;
      }
      MathTransform toProj = new CoordinateTransformationFactory().CreateFromCoordinateSystems(pcs.GeographicCoordinateSystem, pcs).MathTransform;
      double metersPerUnit = pcs.LinearUnit.MetersPerUnit;
      if (!geographicOrigin)
      {
        (Longitude, Latitude) = toProj.Inverse().Transform(x0 / metersPerUnit, y0 / metersPerUnit);
      }
      // The meridian convergence: the angle of true north clockwise from projection north.
      (double e0, double n0) = toProj.Transform(Longitude, Latitude);
      (double e1, double n1) = toProj.Transform(Longitude, Latitude + 1e-4);
      double convergence = Math.Atan2(e1 - e0, n1 - n0) * 180 / Math.PI;
      if (geographicOrigin)
      {
        east = e0 * metersPerUnit;
        north = n0 * metersPerUnit;
        ProjectionNorth = orientation + convergence;
      }
      else
      {
        Orientation = orientation - convergence;
      }
    }

    internal double Longitude { get; }
    internal double Latitude { get; }
    internal double Orientation { get; }

    /// <summary>
    /// The grid's orientation from projection north at the origin.
    /// </summary>
    public double ProjectionNorth { get; }

    /// <summary>
    /// Turns local grid coordinates by ProjectionNorth and adds them to the projected origin.
    /// </summary>
    public void Xy2Proj(double x, double y, out double easting, out double northing)
    {
      double a = ProjectionNorth * Math.PI / 180;
      easting = east + x * Math.Cos(a) + y * Math.Sin(a);
      northing = north - x * Math.Sin(a) + y * Math.Cos(a);
    }
  }
}
