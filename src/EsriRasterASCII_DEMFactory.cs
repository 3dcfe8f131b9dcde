/*
 * Reads ESRI ASCII grid files into ElevationRaster objects. ReadHeader takes the last token of
 * each of the first five lines, in the order column count, row count, x corner, y corner and cell
 * size. ReadEsriRasterAsciifile then detects an optional nodata line and fills the array starting
 * from the last row, so row 0 of the array is the bottom row of the grid. GetRasterInfo reads only
 * the header, and ConvertRasterUnit converts a raster's elevations in place.
 */
using System;
using System.Globalization;
using System.IO;
using DHI.CBS.Data;
using DHI.Generic.MikeZero;

namespace DHI.CBS.Utility
{
  public static class EsriRasterASCII_DEMFactory
  {
    public static ElevationRaster ReadEsriRasterAsciifile(string filePath, out bool status)
    {
      string s = String.Empty;
      string delimiters = " ,\t";
      char[] delimiterChars = delimiters.ToCharArray();

      FileStream aFile = new FileStream(filePath, FileMode.Open, FileAccess.Read);
      using StreamReader sReader = new StreamReader(aFile);

      //-----read Header
      int nx;
      int ny;
      double cellsize;
      double xllcorner;
      double yllcorner;
      // A header that can't be read gives no raster and status false.
      ReadHeader(sReader, out nx, out ny, out cellsize, out xllcorner, out yllcorner, out status);
      // A header that fails to parse returns null with status false.
      if (!status)
      {
        return null;
      }

      double rot = 0;

      //----read elevations.
      s = sReader.ReadLine();
      string[] words = s.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
      float delVal = -9999;
      // A sixth line whose token count differs from nx is taken as the nodata line, and its last
      // token becomes the delete value. For example, with nx = 3, "NODATA_value -9999" has 2
      // tokens. Otherwise the line is the first data row and -9999 is used.
      if (words.Length != nx)//should be a delVal But header didnt not contain nodataVAlue
      {
        delVal = Convert.ToSingle(words[words.Length - 1], CultureInfo.InvariantCulture);
        s = sReader.ReadLine();
      }

      float[] elevations = new float[nx * ny];
      int readCells = 0;
      // The file lists the top row first, so filling starts at row ny - 1. With nx = 3 and ny = 2,
      // the first value goes to index 3 and the fourth value to index 0.
      int tempx = 0; int tempy = ny - 1;

      // Values are counted token by token, so line breaks do not have to match rows. Reading stops
      // at end of file or after nx * ny values.
      while (s != null && readCells < nx * ny)
      {
        string[] words1 = s.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
        foreach (string word in words1)
        {
          float f32 = float.Parse(word, NumberStyles.Float, CultureInfo.InvariantCulture);
          int index = tempy * nx + tempx;

          readCells++;
          tempx++;
          if (tempx == nx)
          {
            tempx = 0;
            tempy--;
          }
          elevations[index] = f32;
        }
        
        s = sReader.ReadLine();///read next row
      }

      // A file that ends before all nx * ny values are read throws.
      if (readCells != nx * ny)
      { throw new Exception("Invalid number of pixels found."); }

      // Cells are square, and the rotation is 0.
      ElevationRaster elevationRaster = new ElevationRaster(new Point(xllcorner, yllcorner),
        nx, ny, cellsize, cellsize, rot, delVal, elevations);

      status = true;

      return elevationRaster;
    }

    //------------------------------------
    public static void ConvertRasterUnit(int fromUnitKey, int toUnitKey, ElevationRaster dem)
    {
      // Equal unit keys leave the raster untouched.
      if (fromUnitKey == toUnitKey)
      {
        return;
      }
      float[] Delevation = dem.fArrar;
      int n = dem.nx * dem.ny;
      float DelVal = dem.DelVal;
      // The wrapper works on the raster's own array, so the elevations are changed in place.
      EUMWrapper.eumConvertItemArrayF(fromUnitKey, toUnitKey, Delevation, n, DelVal);
    }

    //------------------------------------
    public static void GetRasterInfo(string filePath, out int nx, out int ny, out double cellsize, out double xllcorner, out double yllcorner, out bool status)
    {
      // Reads only the header. If the file cannot be opened, it returns the defaults with status
      // false.
      try
      {
        FileStream aFile = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        using StreamReader sReader = new StreamReader(aFile);
        // Status and the out values come from ReadHeader. The catch below only handles failures to
        // open the file.
        ReadHeader(sReader, out nx, out ny, out cellsize, out xllcorner, out yllcorner, out status);
        return;
      }
      catch { }

      //error
      nx = 0; ny = 0; cellsize = 1; xllcorner = 0; yllcorner = 0;
      status = false;
    }

    //------------------------------------
    public static void ReadHeader(StreamReader sReader, out int nx, out int ny, out double cellsize, out double xllcorner, out double yllcorner, out bool status)
    {
      // Any failure, such as a missing line, a line with no tokens or a value that cannot be
      // parsed, leads to the defaults below with status false.
      try
      {
        string delimiters = " ,\t";
        char[] delimiterChars = delimiters.ToCharArray();

        string s = sReader.ReadLine();
        string[] words = s.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);

        //-----read Header
        nx = Convert.ToInt32(words[words.Length - 1]);
        s = sReader.ReadLine();
        words = s.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
        ny = Convert.ToInt32(words[words.Length - 1]);
        s = sReader.ReadLine();
        words = s.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
        xllcorner = Convert.ToDouble(words[words.Length - 1], CultureInfo.InvariantCulture);
        s = sReader.ReadLine();
        words = s.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
        yllcorner = Convert.ToDouble(words[words.Length - 1], CultureInfo.InvariantCulture);
        s = sReader.ReadLine();
        words = s.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
        cellsize = Convert.ToDouble(words[words.Length - 1], CultureInfo.InvariantCulture); status = true;
        return;
      }
      catch { }
      //error
      nx = 0; ny = 0; cellsize = 1; xllcorner = 0; yllcorner = 0;
      status = false;
    }
  }

}
