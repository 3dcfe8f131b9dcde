/*
 * Round-trips small grids through Dfs2FileRasterElevationFactory in a temporary folder, checking
 * the size, values, delete value, cell size, lower-left corner and rotation read back under UTM, a
 * UTM variant in US survey feet, NON-UTM and a geographic WKT. Further tests cover GetRasterInfo
 * and GetLowerLeftCorner, and the six items that the delineation writer puts into one file. xUnit
 * makes a new instance for each test, so each test has its own TempFolder, which Dispose releases
 * afterwards.
 */
using System;
using System.Collections.Generic;
using DHI.CBS.Data;
using DHI.Generic.MikeZero;
using DHI.Generic.MikeZero.DFS;
using DHI.Generic.MikeZero.DFS.dfs123;
using Xunit;

namespace DHI.CBS.Utility.Tests
{
  public class Dfs2FileRasterElevationFactoryTests : IDisposable
  {
    private const string Utm33N = "PROJCS[\"WGS 84 / UTM zone 33N\",GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],"
      + "PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"latitude_of_origin\",0],"
      + "PARAMETER[\"central_meridian\",15],PARAMETER[\"scale_factor\",0.9996],PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1]]";
    private const string Wgs84 = "GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]],PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]]";
    /// <summary>
    /// A 3 x 2 grid whose third value equals the delete value -1 that WriteAndOpen passes, so it
    /// must come back as -1.
    /// </summary>
    private static readonly float[] Values = { 1, 2, -1, 4, 5, 6 };
    private readonly TempFolder temp = new TempFolder();

    public void Dispose()
    {
      temp.Dispose();
    }

    private ElevationRaster WriteAndOpen(string prjString, double easting, double northing, double orientation)
    {
      string path = temp.File("dem.dfs2");
      Dfs2FileRasterElevationFactory.WriteDfs2File(path, 3, 2, 30, 30, easting, northing, prjString, orientation, -1, "Elevation", Values);
      bool status;
      ElevationRaster raster = Dfs2FileRasterElevationFactory.OpenDfs2File(path, 1, out status);
      Assert.True(status);
      return raster;
    }

    [Fact]
    public void WriteThenOpenDfs2File_UnderUtm_GivesValuesCellSizeCornerAndRotation()
    {
      // Off the central meridian, where projection north and true north differ.
      ElevationRaster raster = WriteAndOpen(Utm33N, 700000, 6600000, 30);

      Assert.Equal((3, 2), (raster.nx, raster.ny));
      Assert.Equal(Values, raster.fArrar);
      Assert.Equal(-1, raster.DelVal);
      Assert.Equal(30, raster.dx, 1e-9);
      Assert.Equal(30, raster.dy, 1e-9);
      double a = 30 * Math.PI / 180;
      // The expected corner lies half a 30 m cell back along both grid axes from the written
      // origin, turned by 30 degrees: 700000 - 12.99 - 7.5 = 699979.51 and 6600000 + 7.5 - 12.99 =
      // 6599994.51.
      Assert.Equal(700000 - 15 * Math.Cos(a) - 15 * Math.Sin(a), raster.LowerLeftCorner.X, 1e-3);
      Assert.Equal(6600000 + 15 * Math.Sin(a) - 15 * Math.Cos(a), raster.LowerLeftCorner.Y, 1e-3);
      // Rotation comes back as the negative of the written orientation, even though the meridian
      // convergence away from the central meridian is applied on writing and removed on reading.
      Assert.Equal(-30, raster.Rotation, 1e-6);
    }

    [Fact]
    public void OpenDfs2File_WktInUsFeet_DividesCornerAndCellSizeByItsFactor()
    {
      const double factor = 0.304800609601219;
      ElevationRaster raster = WriteAndOpen(Utm33N.Replace("UNIT[\"metre\",1]", "UNIT[\"US survey foot\"," + factor + "]"), 500000, 100000, 0);

      // The corner and the cell size are written in meters and read back in the WKT's linear unit,
      // so 30 m becomes about 98.425 US survey feet.
      Assert.Equal(30 / factor, raster.dx, 1e-6);
      Assert.Equal(499985 / factor, raster.LowerLeftCorner.X, 1e-3);
      Assert.Equal(99985 / factor, raster.LowerLeftCorner.Y, 1e-3);
    }

    [Fact]
    public void OpenDfs2File_NonUtm_KeepsOriginAndFlipsRotation()
    {
      ElevationRaster raster = WriteAndOpen("NON-UTM", 100, 200, 10);

      // Under NON-UTM the corner is the written origin with no half-cell shift, and only the sign
      // of the rotation changes.
      Assert.Equal((100.0, 200.0, -10.0, 30.0), (raster.LowerLeftCorner.X, raster.LowerLeftCorner.Y, raster.Rotation, raster.dx));
    }

    [Fact]
    public void OpenDfs2File_GeographicWithDegreeAxis_KeepsDegrees()
    {
      // Written as another program would, since WriteDfs2File gives a meter axis.
      string path = temp.File("geo.dfs2");
      DfsFactory factory = new DfsFactory();
      Dfs2Builder builder = Dfs2Builder.Create("", "", 1);
      builder.SetGeographicalProjection(factory.CreateProjectionProjOrigin(Wgs84, 12, 55, 0));
      builder.SetTemporalAxis(factory.CreateTemporalEqCalendarAxis(eumUnit.eumUsec, DateTime.Now, 0, 1));
      // A degree axis with a 0.01 by 0.02 cell; because the WKT is geographic, the projection
      // keeps the origin at longitude 12 and latitude 55.
      builder.SetSpatialAxis(factory.CreateAxisEqD2(eumUnit.eumUdegree, 3, 0, 0.01, 2, 0, 0.02));
      builder.AddDynamicItem("Elevation", eumQuantity.Create(eumItem.eumIElevation, eumUnit.eumUmeter), DfsSimpleType.Float, DataValueType.Instantaneous);
      builder.CreateFile(path);
      Dfs2File file = builder.GetFile();
      file.WriteItemTimeStepNext(0, Values);
      file.Close();

      bool status;
      ElevationRaster raster = Dfs2FileRasterElevationFactory.OpenDfs2File(path, 1, out status);

      Assert.Equal(0.01, raster.dx, 1e-12);
      Assert.Equal(0.02, raster.dy, 1e-12);
      // Half a cell back from the origin, in degrees: 12 - 0.005 = 11.995 and 55 - 0.01 = 54.99.
      Assert.Equal(11.995, raster.LowerLeftCorner.X, 1e-9);
      Assert.Equal(54.99, raster.LowerLeftCorner.Y, 1e-9);
    }

    [Fact]
    public void OpenDfs2File_BadPathOrItemNumber_Throws()
    {
      bool status;
      string path = temp.File("dem.dfs2");
      Dfs2FileRasterElevationFactory.WriteDfs2File(path, 3, 2, 30, 30, 0, 0, "NON-UTM", 0, -1, "Elevation", Values);

      // xUnit's Assert.Throws requires exactly System.Exception, so the factory must raise that
      // type for an empty path, a missing file, item 0 and item 2 of this one-item file.
      Assert.Throws<Exception>(() => Dfs2FileRasterElevationFactory.OpenDfs2File("", 1, out status));
      Assert.Throws<Exception>(() => Dfs2FileRasterElevationFactory.OpenDfs2File(temp.File("missing.dfs2"), 1, out status));
      Assert.Throws<Exception>(() => Dfs2FileRasterElevationFactory.OpenDfs2File(path, 0, out status));
      Assert.Throws<Exception>(() => Dfs2FileRasterElevationFactory.OpenDfs2File(path, 2, out status));
    }

    [Fact]
    public void GetRasterInfo_ReadsHeader()
    {
      string path = temp.File("dem.dfs2");
      // dy differs from dx so that a swap would show; the corner is half a cell back: 500000 - 15
      // = 499985 and 100000 - 10 = 99990.
      Dfs2FileRasterElevationFactory.WriteDfs2File(path, 3, 2, 30, 20, 500000, 100000, Utm33N, 0, -1, "Elevation", Values);
      int nx, ny;
      double dx, dy, easting, northing, rotation;
      string sProjStr;
      bool status;
      Dfs2FileRasterElevationFactory.GetRasterInfo(path, 1, out nx, out ny, out dx, out dy, out easting, out northing, out rotation, out sProjStr, out status);

      Assert.True(status);
      Assert.Equal((3, 2, 30.0, 20.0, Utm33N), (nx, ny, dx, dy, sProjStr));
      Assert.Equal(499985, easting, 1e-3);
      Assert.Equal(99990, northing, 1e-3);
      Assert.Equal(0, rotation, 1e-9);
    }

    [Fact]
    public void GetRasterInfo_MissingFile_GivesStatusFalseAndDefaults()
    {
      int nx, ny;
      double dx, dy, easting, northing, rotation;
      string sProjStr;
      bool status;
      Dfs2FileRasterElevationFactory.GetRasterInfo(temp.File("missing.dfs2"), 1, out nx, out ny, out dx, out dy, out easting, out northing, out rotation, out sProjStr, out status);

      Assert.False(status);
      // A missing file gives zero counts, a cell size of 1, a zero corner and rotation, and an
      // empty projection string.
      Assert.Equal((0, 0, 1.0, 1.0, 0.0, 0.0, 0.0, ""), (nx, ny, dx, dy, easting, northing, rotation, sProjStr));
    }

    [Fact]
    public void GetLowerLeftCorner_UtmOnEquatorAtCentralMeridian()
    {
      double easting, northing, rotation;
      // Longitude 15 and latitude 0 project to the false easting 500000 and northing 0 on the
      // central meridian, where convergence is zero; half of a 30 m cell back gives 499985 and
      // -15.
      Dfs2FileRasterElevationFactory.GetLowerLeftCorner(30, 30, Utm33N, 15, 0, 0, out easting, out northing, out rotation);

      Assert.Equal(499985, easting, 1e-3);
      Assert.Equal(-15, northing, 1e-3);
      Assert.Equal(0, rotation, 1e-9);
    }

    [Fact]
    public void WritePreprocessedDelineationData_WritesSixItemsInOrder()
    {
      // One cell for each direction, and one value outside the enum.
      float[] elevations = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
      ElevationRaster raster = new ElevationRaster(new Point(100, 200), 5, 2, 10, 10, 0, -1, elevations);
      DirectionRaster.directionEnum[] directions = new DirectionRaster.directionEnum[10];
      for (int k = 0; k < 10; k++)
      {
        // k runs over every enum code 0 to 8, and 9 is a value the enum doesn't define.
        directions[k] = (DirectionRaster.directionEnum)k;
      }
      // 0 is a cell in no catchment.
      int[] numbers = { 1, 1, 0, 2, 2, 1, 1, 0, 2, 2 };
      List<Catchment> catchments = new List<Catchment>
      {
        new Catchment(new Pixel(0, 0), new Pixel(1, 1)),
        new Catchment(new Pixel(4, 0), new Pixel(3, 1))
      };
      CbsModel model = new CbsModel(raster, new DirectionRaster(5, 2, directions), new CatchmentRaster(5, 2, numbers), catchments);
      string path = temp.File("delineation.dfs2");

      Dfs2FileRasterElevationFactory.WritePreprocessedDelineationDataInDfs2Format(model, path);

      // Each call reopens the file for one item number and returns that item's values.
      Func<int, float[]> item = itemNo =>
      {
        bool status;
        return Dfs2FileRasterElevationFactory.OpenDfs2File(path, itemNo, out status).fArrar;
      };
      Assert.Equal(elevations, item(1));
      // Item 2 marks local minima with 1 at keys 0 and 4, from Pixels (0, 0) and (4, 0); item 3
      // marks outlets at 1 + 5 = 6 and 3 + 5 = 8; every other cell is the delete value -1.
      Assert.Equal(new float[] { 1, -1, -1, -1, 1, -1, -1, -1, -1, -1 }, item(2));
      Assert.Equal(new float[] { -1, -1, -1, -1, -1, -1, 1, -1, 1, -1 }, item(3));
      // Notspecified, then clockwise from Above (north, +y) to Above_Left, then none: odd codes
      // are orthogonal neighbours, even ones diagonal.
      Assert.Equal(new float[] { 0, 0, 0.7f, 1, 0.7f, 0, -0.7f, -1, -0.7f, -1 }, item(4));
      // The y component: 1 for Above, 0.7 for the diagonals above, -1 and -0.7 below; 0 for
      // Notspecified, Left and Right; -1, the delete value, for code 9.
      Assert.Equal(new float[] { 0, 1, 0.7f, 0, -0.7f, -1, -0.7f, 0, 0.7f, -1 }, item(5));
      // Catchment numbers with 0 replaced by the delete value -1.
      Assert.Equal(new float[] { 1, 1, -1, 2, 2, 1, 1, -1, 2, 2 }, item(6));
      // The file holds six items, so asking for item 7 throws.
      Assert.Throws<Exception>(() => item(7));
    }
  }
}
