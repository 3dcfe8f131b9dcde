using System;
using System.IO;
using System.Linq;
using DHI.CBS.Data;
using DHI.CBS.Utility;

namespace Example
{
  /// <summary>
  /// Reads the ESRI ASCII grid named first on the command line, writes it as a dfs2 file in the
  /// temporary folder under the projection string named second ("NON-UTM" when none), opens that
  /// file again and prints what it holds.
  /// </summary>
  public static class Program
  {
    public static void Main(string[] args)
    {
      string prjString = args.Length > 1 ? args[1] : "NON-UTM";
      bool status;
      ElevationRaster dem = EsriRasterASCII_DEMFactory.ReadEsriRasterAsciifile(args[0], out status);

      string dfs2FilePath = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(args[0]) + ".dfs2");
      Dfs2FileRasterElevationFactory.WriteDfs2File(dfs2FilePath, dem.nx, dem.ny, dem.dx, dem.dy,
        dem.LowerLeftCorner.X, dem.LowerLeftCorner.Y, prjString, dem.Rotation, dem.DelVal, "Elevation", dem.fArrar);

      ElevationRaster raster = Dfs2FileRasterElevationFactory.OpenDfs2File(dfs2FilePath, 1, out status);
      float[] values = raster.fArrar.Where(v => v != raster.DelVal).ToArray();
      Console.WriteLine("dfs2 file:         {0}", dfs2FilePath);
      Console.WriteLine("size:              {0} x {1}", raster.nx, raster.ny);
      Console.WriteLine("cell size:         {0} x {1}", raster.dx, raster.dy);
      Console.WriteLine("lower-left corner: {0}, {1}", raster.LowerLeftCorner.X, raster.LowerLeftCorner.Y);
      Console.WriteLine("lowest, highest:   {0}, {1}", values.Min(), values.Max());
    }
  }
}
