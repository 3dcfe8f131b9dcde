/*
 * Tests EsriRasterASCII_DEMFactory on ESRI ASCII grids written into a temporary folder. They check
 * the header fields, NODATA handling, the row order, rows wrapped over several lines, the error
 * paths with their status values, and ConvertRasterUnit. Several tests also check that the reader
 * releases its file.
 */
using System;
using System.IO;
using DHI.CBS.Data;
using DHI.Generic.MikeZero;
using Xunit;

namespace DHI.CBS.Utility.Tests
{
  public class EsriRasterASCII_DEMFactoryTests : IDisposable
  {
    /// <summary>
    /// No NODATA line here, so each test appends one or leaves it out.
    /// </summary>
    private const string Header = "ncols 3\nnrows 2\nxllcorner 100.5\nyllcorner 200\ncellsize 10\n";
    private readonly TempFolder temp = new TempFolder();

    public void Dispose()
    {
      temp.Dispose();
    }

    private ElevationRaster Read(string text)
    {
      bool status;
      ElevationRaster raster = EsriRasterASCII_DEMFactory.ReadEsriRasterAsciifile(temp.File("grid.asc", text), out status);
      Assert.True(status);
      return raster;
    }

    /// <summary>
    /// A file left open by a reader can't be opened for writing with no sharing.
    /// </summary>
    private static void AssertClosed(string path)
    {
      // This open fails with an IOException while any other handle to the file is still open.
      new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
    }

    [Fact]
    public void ReadEsriRasterAsciifile_ReadsHeaderNodataAndRowsNorthToSouth()
    {
      ElevationRaster raster = Read(Header + "NODATA_value -1\n1 2 3\n4 -1 6\n");

      Assert.Equal(3, raster.nx);
      Assert.Equal(2, raster.ny);
      Assert.Equal(10, raster.dx);
      Assert.Equal(10, raster.dy);
      Assert.Equal(100.5, raster.LowerLeftCorner.X);
      Assert.Equal(200, raster.LowerLeftCorner.Y);
      Assert.Equal(-1, raster.DelVal);
      // File rows run north to south while raster row 0 is at the bottom, so the last file row
      // takes keys 0 to 2.
      Assert.Equal(new float[] { 4, -1, 6, 1, 2, 3 }, raster.fArrar);
      AssertClosed(temp.File("grid.asc"));
    }

    [Fact]
    public void ReadEsriRasterAsciifile_WithoutNodataLine_DeleteValueIsMinus9999()
    {
      ElevationRaster raster = Read(Header + "1 2 3\n4 5 6\n");

      Assert.Equal(-9999, raster.DelVal);
      Assert.Equal(new float[] { 4, 5, 6, 1, 2, 3 }, raster.fArrar);

      // Doubled, leading and trailing blanks in the first row don't make it a NODATA line.
      raster = Read(Header + " 1  2 3 \n4 5 6\n");
      Assert.Equal(-9999, raster.DelVal);
      Assert.Equal(new float[] { 4, 5, 6, 1, 2, 3 }, raster.fArrar);
    }

    [Fact]
    public void ReadEsriRasterAsciifile_RowsWrappedOverLines()
    {
      // Values are counted across line breaks, so a row may span several lines.
      ElevationRaster raster = Read(Header + "NODATA_value -9999\n1 2\n3 4\n5\n6\n");

      Assert.Equal(new float[] { 4, 5, 6, 1, 2, 3 }, raster.fArrar);
    }

    [Fact]
    public void ReadEsriRasterAsciifile_TooFewValuesThrows_BadHeaderGivesStatusFalse()
    {
      bool status;
      string path = temp.File("short.asc", Header + "NODATA_value -9999\n1 2 3\n4 5\n");

      // Too few values throws a plain Exception, and the file must still be closed afterwards; an
      // unreadable header instead returns null with status false.
      Exception ex = Assert.Throws<Exception>(() => EsriRasterASCII_DEMFactory.ReadEsriRasterAsciifile(path, out status));
      Assert.Equal("Invalid number of pixels found.", ex.Message);
      AssertClosed(path);

      path = temp.File("bad.asc", Header.Replace("nrows 2", "nrows two") + "1 2 3\n4 5 6\n");
      Assert.Null(EsriRasterASCII_DEMFactory.ReadEsriRasterAsciifile(path, out status));
      Assert.False(status);
    }

    [Fact]
    public void GetRasterInfo_ReadsHeaderOnly()
    {
      int nx, ny;
      double cellsize, xllcorner, yllcorner;
      bool status;
      // Blanks at the ends of the header lines are no values.
      string path = temp.File("header.asc", Header.Replace("\n", " \n"));
      EsriRasterASCII_DEMFactory.GetRasterInfo(path, out nx, out ny, out cellsize, out xllcorner, out yllcorner, out status);

      Assert.True(status);
      Assert.Equal((3, 2, 10.0, 100.5, 200.0), (nx, ny, cellsize, xllcorner, yllcorner));
      AssertClosed(path);
    }

    [Fact]
    public void GetRasterInfoAndReadHeader_MissingFileOrBadHeader_GiveStatusFalseAndDefaults()
    {
      int nx, ny;
      double cellsize, xllcorner, yllcorner;
      bool status;
      EsriRasterASCII_DEMFactory.GetRasterInfo(temp.File("missing.asc"), out nx, out ny, out cellsize, out xllcorner, out yllcorner, out status);
      Assert.False(status);
      // The defaults are zero counts, a cell size of 1 and a zero corner.
      Assert.Equal((0, 0, 1.0, 0.0, 0.0), (nx, ny, cellsize, xllcorner, yllcorner));

      // A one-byte stream holding "x" is not a header.
      EsriRasterASCII_DEMFactory.ReadHeader(new StreamReader(new MemoryStream(new byte[] { (byte)'x' })), out nx, out ny, out cellsize, out xllcorner, out yllcorner, out status);
      Assert.False(status);
      Assert.Equal((0, 0, 1.0, 0.0, 0.0), (nx, ny, cellsize, xllcorner, yllcorner));
    }

    [Fact]
    public void ConvertRasterUnit_FeetToMeters_InPlace_DeleteValuesUntouched()
    {
      ElevationRaster raster = Read(Header + "NODATA_value -9999\n10 -9999 0\n1 2 3\n");
      float[] values = raster.fArrar;

      EsriRasterASCII_DEMFactory.ConvertRasterUnit((int)eumUnit.eumUfeet, (int)eumUnit.eumUmeter, raster);

      // The conversion works in place on the raster's own array.
      Assert.Same(values, raster.fArrar);
      // The array holds 1, 2, 3, 10, -9999, 0 after the row flip; each value times 0.3048, except
      // the delete value -9999.
      Assert.Equal(new float[] { 0.3048f, 0.6096f, 0.9144f, 3.048f, -9999, 0 }, raster.fArrar);
    }

    [Fact]
    public void ConvertRasterUnit_SameKey_LeavesValues()
    {
      ElevationRaster raster = Read(Header + "1 2 3\n4 5 6\n");

      // The same unit on both sides gives a factor of 1, so the values are unchanged.
      EsriRasterASCII_DEMFactory.ConvertRasterUnit((int)eumUnit.eumUfeet, (int)eumUnit.eumUfeet, raster);

      Assert.Equal(new float[] { 4, 5, 6, 1, 2, 3 }, raster.fArrar);
    }
  }
}
