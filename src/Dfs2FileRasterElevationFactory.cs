/*
 * Reads dfs2 grid files into ElevationRaster objects and writes rasters and catchment-delineation
 * results back out as dfs2 files. OpenDfs2File gets the grid size, cell size, projection string,
 * origin and one item's values from _ReadDfs2Item. It then turns the origin into a lower-left
 * corner with GetLowerLeftCorner and divides the coordinates by a factor parsed from the
 * projection string. GetRasterInfo reads only the header geometry and reports failure through
 * status and default values instead of throwing. Both writers build a file with one time step
 * through Dfs2Builder, then write each item's data in the order the items were added.
 */
using System;
using System.IO;
using System.Linq;
using DHI.Projections;
using DHI.Generic.MikeZero;
using DHI.Generic.MikeZero.DFS;
using DHI.Generic.MikeZero.DFS.dfs123;


using DHI.CBS.Data;

using DHI.Generic.MikeZero.DFS.Converters;

using System.Globalization;

namespace DHI.CBS.Utility
{
  public static class Dfs2FileRasterElevationFactory
  {
    /// <summary>
    /// Reading errors reach the caller as exceptions, because _ReadDfs2Item either returns true or
    /// throws, so status only ever receives true here. Only time step 1 of item itemNo (1-based) is
    /// read.
    /// </summary>
    public static ElevationRaster OpenDfs2File(string dfs2FilePath, int itemNo, out bool status)
    {
      double x0, y0, rot;
      int nx, ny;
      float delVal;
      float[] elev;
      double deltax, deltay;
      string prjStr;
      string itemName;
      status = _ReadDfs2Item(dfs2FilePath, itemNo, out nx, out ny, out deltax, out deltay, out x0, out y0, out prjStr, out rot, out delVal, out itemName, out elev);
      double easting, northing, rotation;
      GetLowerLeftCorner(deltax, deltay, prjStr, x0, y0, rot, out easting, out northing, out rotation);

      // Stays 1 when the projection string has no PROJECTION keyword or when the parsing below
      // throws for any reason.
      double UnitConversionFactor = 1;      
      try
      {
        // workaround: Becasue of a bug in VC++ interface to MIKE Zero EUM dll
        // EUM_UINT_METER is linear is returned
        int ix = prjStr.IndexOf("PROJECTION");
        if (ix == -1)
          UnitConversionFactor = 1;
        else
        {
          // The steps cut the string down to the first UNIT after PROJECTION, then keep the text
          // between that UNIT's first comma and the next "]". For a fragment UNIT["Foot",0.3048]]
          // this leaves "0.3048".
          string prjTS1 = prjStr.Substring(ix);
          int iu = prjTS1.IndexOf("UNIT");
          string prjTS2 = prjTS1.Substring(iu);
          int ic = prjTS2.IndexOf(",");
          string prjTS3 = prjTS2.Substring(ic);
          // ib is the length of the number between the comma and the "]". If either IndexOf
          // returns -1, Substring throws and the catch falls back to a factor of 1.
          int ib = prjTS3.IndexOf("]") - 1;
          string cts = prjTS3.Substring(1, ib);
          // The invariant culture makes "0.3048" parse with a dot whatever the machine's locale
          // is.
          UnitConversionFactor = Convert.ToDouble(cts, CultureInfo.InvariantCulture);

        }
      }
      catch { UnitConversionFactor = 1; }


      // Only the corner and the cell sizes are divided, and rotation is not. With a factor of
      // 0.3048, an easting of 3048 becomes 10000 and a dx of 30.48 becomes 100.
      Point LLC = new Point(easting / UnitConversionFactor, northing / UnitConversionFactor);
      ElevationRaster raster = new ElevationRaster(LLC, nx, ny, deltax / UnitConversionFactor, deltay / UnitConversionFactor, rotation, delVal, elev);
      return raster;
    }

    /// <summary>
    /// Convenience overload that reads time step 1.
    /// </summary>
    private static bool _ReadDfs2Item(string Dfs2FilePath, int ItemNumber, out int nx, out int ny,
      out double dx, out double dy, out double long0, out double lat0, out string sUTM, out double Rotation,
      out float fDelVal, out string sItemName, out float[] Arr)
    {
      return _ReadDfs2Item(Dfs2FilePath, ItemNumber, 1, out nx, out ny, out dx, out dy, out long0, out lat0, out sUTM,
        out Rotation, out fDelVal, out sItemName, out Arr);
    }

    //--------------------------------------------------------------------------------
    private static bool _ReadDfs2Item(string dfs2FilePath, int ItemNumber, int TimeStepNr,out int nx, out int ny,
      out double dx, out double dy, out double long0, out double lat0, out string sUTM, out double Rotation,
      out float fDelVal, out string sItemName, out float[] Arr)
    {
      // Check input
      IDfsParameters Parameters = DfsFileFactory.CreateDefaultParameters();
      
      // Registers a base-unit converter on the open parameters before the file is opened with
      // them.
      Parameters.Converters.Add(new DfsConvertToBaseUnit()); 

      // Input is checked before any file handle exists, so these throws need no cleanup.
      if (string.IsNullOrWhiteSpace(dfs2FilePath))
        { throw new Exception(string.Format("DEM file not specificed")); }

      if (!File.Exists(dfs2FilePath))
        { throw new Exception(string.Format("DEM file not found:\n {0}", dfs2FilePath)); }

      Dfs2File theDfs2File = DfsFileFactory.Dfs2FileOpen(dfs2FilePath, Parameters);
      // The null check comes before the try, so the finally never runs Close on a null file.
      if (theDfs2File == null) { throw new Exception(string.Format("Could not open DEM file in dfs2 format:\n {0}", dfs2FilePath)); }

      // From here on, every exit path, including the validation throws, closes the file in the
      // finally block.
      try
      {
        // Item numbers are 1-based, so the valid range is 1..Count; the name lookup below uses
        // ItemNumber - 1.
        if ( ItemNumber <= 0 || ItemNumber > theDfs2File.ItemInfo.Count )
          { throw new Exception("Invalid item number specified for DEM"); }

        // The cast to IDfsAxisEqD2 below relies on this check.
        if ( theDfs2File.SpatialAxis.AxisType != SpaceAxisType.EqD2 )
          { throw new Exception("Invalid axis type found in DEM file. Equidistant 2D axis is expected"); }

        // Read Dfs2 data
        IDfsAxisEqD2 Axis = (IDfsAxisEqD2)theDfs2File.SpatialAxis;
        nx = Axis.XCount;
        ny = Axis.YCount;
        dx = Axis.Dx;
        dy = Axis.Dy;

        // Convert to right scale     
        if (Projections.MapProjection.IsGeographical(theDfs2File.FileInfo.Projection.WKTString))
        {
          // For geographic projections the cell sizes are converted to degrees, and a failed
          // conversion throws an exception with no message.
          if (!EUMWrapper.eumConvertUnit((int) Axis.AxisUnit, dx, (int) eumUnit.eumUdegree, out dx)) { throw new Exception(); }
          if (!EUMWrapper.eumConvertUnit((int) Axis.AxisUnit, dy, (int) eumUnit.eumUdegree, out dy)) { throw new Exception(); }
        }
        else
        {
          // For other projections the cell sizes are converted to metres, and the return values of
          // these calls are not checked.
          EUMWrapper.eumConvertUnit((int) Axis.AxisUnit, dx, (int)eumUnit.eumUmeter, out dx);
          EUMWrapper.eumConvertUnit((int) Axis.AxisUnit, dy, (int)eumUnit.eumUmeter, out dy);
        }

        // The raw origin and orientation are passed out unchanged; callers turn them into a corner
        // with GetLowerLeftCorner.
        sUTM = theDfs2File.FileInfo.Projection.WKTString;
        long0 = theDfs2File.FileInfo.Projection.Longitude;
        lat0 = theDfs2File.FileInfo.Projection.Latitude;
        Rotation = theDfs2File.FileInfo.Projection.Orientation; 

        fDelVal = theDfs2File.FileInfo.DeleteValueFloat;
        sItemName = theDfs2File.ItemInfo[ItemNumber - 1].Name;

        // TimeStepNr is 1-based and converted to the 0-based index. The cast assumes the item's
        // data is a float array.
        Arr = (float[])theDfs2File.ReadItemTimeStep(ItemNumber, TimeStepNr-1).Data;

        // Return status
        return true;
      }
      finally
      {
        theDfs2File.Close();
      }
    }

    /// <summary>
    /// Dfs2-file coordinates defines 'corners of corner cells'. 
    /// The ACTUAL corner coordinates are used 
    /// </summary>
    /// <param name="dx"></param>
    /// <param name="dy"></param>
    /// <param name="sProjStr"></param>
    /// <param name="long0"></param>
    /// <param name="lat0"></param>
    /// <param name="orientation"></param>
    /// <param name="easting"></param>
    /// <param name="northing"></param>
    /// <param name="rotation"></param>
    public static void GetLowerLeftCorner (double dx, double dy, string sProjStr, double long0, double lat0, double orientation, out double easting, 
      out double northing, out double rotation)
    {
      // The comparison ignores case, so "non-utm" also takes the local branch. A null sProjStr
      // throws here.
      if (sProjStr.ToUpper() != "NON-UTM")
      {
        // The origin is treated as the centre of the first cell. The point half a cell left and
        // down in the grid's own frame, for example (-15, -15) when dx = dy = 30, is projected to
        // give the outer corner.
        Cartography C = new Cartography(sProjStr, long0, lat0, orientation, true);
        C.Xy2Proj(-dx / 2,-dy / 2, out easting, out northing);
        rotation = -C.ProjectionNorth;
      }
      else
      {
        // With "NON-UTM" the stored origin is already the corner, so it is returned as is and only
        // the orientation is negated.
        rotation = -orientation;
        easting = long0;
        northing = lat0;
      }
    }

    /// <summary>
    /// Writes six float items into one time step, all on the elevation raster's grid. The direction
    /// and catchment rasters are indexed with their own nx but stored in arrays of the elevation
    /// size, so all three rasters must have the same dimensions.
    /// </summary>
    public static void WritePreprocessedDelineationDataInDfs2Format(CbsModel cbsModel, string dfs2File)
    {
      // With "NON-UTM" as the projection, reading the file back goes through the local branch of
      // GetLowerLeftCorner and keeps a unit factor of 1.
      string sProj = "NON-UTM";

      DfsFactory factory = new DfsFactory();
      // Create the builder template
      Dfs2Builder builder = Dfs2Builder.Create("Preprocessed catchment delineation data", "Catchment delineation", 1);

      // Define projection, spatial axis and temporal axis
      double UTM_easting;
      double UTM_northing;
      
            // The raster's lower-left corner is stored directly as the projection origin.
            UTM_easting = cbsModel.ElevationRaster.LowerLeftCorner.X;

            UTM_northing = cbsModel.ElevationRaster.LowerLeftCorner.Y;

      int nx = cbsModel.ElevationRaster.nx;
      int ny = cbsModel.ElevationRaster.ny;
      double dx = cbsModel.ElevationRaster.dx;
      double dy = cbsModel.ElevationRaster.dy;
      double Orientation = cbsModel.ElevationRaster.Rotation;

      builder.SetGeographicalProjection(factory.CreateProjectionProjOrigin(sProj, UTM_easting, UTM_northing, Orientation));
      // One time step starting at the current time, with a 1-second step.
      builder.SetTemporalAxis(factory.CreateTemporalEqCalendarAxis(eumUnit.eumUsec, DateTime.Now, 0, 1));
      // The axis unit is always metres, and both axis offsets are 0.
      builder.SetSpatialAxis(factory.CreateAxisEqD2(eumUnit.eumUmeter, nx, 0, dx, ny, 0, dy));
      builder.DeleteValueFloat = cbsModel.ElevationRaster.DelVal;
      builder.DataType = 0;

      // Set up the header
      builder.AddDynamicItem("Elevation", eumQuantity.Create(eumItem.eumIElevation, eumUnit.eumUmeter), DfsSimpleType.Float, DataValueType.Instantaneous);
      // LocalMin and Outlet are marker layers that hold 1 at marked pixels and the delete value
      // everywhere else.
      builder.AddDynamicItem("LocalMin", eumQuantity.Create(eumItem.eumIIntegerCode, eumUnit.eumUintCode), DfsSimpleType.Float, DataValueType.Instantaneous);
      builder.AddDynamicItem("Outlet", eumQuantity.Create(eumItem.eumIIntegerCode, eumUnit.eumUintCode), DfsSimpleType.Float, DataValueType.Instantaneous);
      builder.AddDynamicItem("X-direction", eumQuantity.Create(eumItem.eumIItemUndefined, eumUnit.eumUUnitUndefined), DfsSimpleType.Float, DataValueType.Instantaneous);
      builder.AddDynamicItem("Y-direction", eumQuantity.Create(eumItem.eumIItemUndefined, eumUnit.eumUUnitUndefined), DfsSimpleType.Float, DataValueType.Instantaneous);
      builder.AddDynamicItem("Catchments", eumQuantity.Create(eumItem.eumIIntegerCode, eumUnit.eumUintCode), DfsSimpleType.Float, DataValueType.Instantaneous);

      // CreateFile must come before GetFile, which returns the file opened for writing.
      builder.CreateFile(dfs2File);

      // Open created file
      Dfs2File dfsfile = builder.GetFile();

      // Set up the data
      ElevationRaster raster = cbsModel.ElevationRaster;
      // Arrays are flat with x varying fastest, so pixel (i, j) is at i + j * nx. For example,
      // with nx = 100, pixel (3, 2) is at index 203.
      int n = nx * ny;
      float[] Outlet = new float[n];
      float[] LocalMin = new float[n];
      // Every pixel starts as the delete value, so only catchment pixels end up marked.
      for (int i = 0; i < n; i++)
      {
        LocalMin[i] = raster.DelVal;
        Outlet[i] = raster.DelVal;
      }
      foreach (Catchment catchment in cbsModel.Catchments)
      {
        // PixelToKey turns a pixel into its flat index in the arrays.
        int locMin = raster.PixelToKey(catchment.LocMin);
        LocalMin[locMin] = 1;
        int outlet = raster.PixelToKey(catchment.OutletPixel);
        Outlet[outlet] = 1;
      }

      // Create directions
      DirectionRaster D = cbsModel.DirectionRaster;
      // Pixels the loops below do not reach keep the delete value.
      float[] dirX = new float[n];
      float[] dirY = new float[n];
      for (int i = 0; i < n; i++) { dirX[i] = raster.DelVal; dirY[i] = raster.DelVal; }

      // Odd numbers in direction raster areorthogonal neighbours, even numbers are diagonal neighbours
      for (int i = 0; i < D.nx; i++)
        for (int j = 0; j < D.ny; j++)
        {
          // Each direction becomes a vector: orthogonal moves have length 1, and diagonal moves
          // use 0.7 for each component. Notspecified gives (0, 0), which differs from the delete
          // value that any other enum value gets.
          DirectionRaster.directionEnum dir = D.GetDirection(i, j);
          switch (dir)
          {
            case DirectionRaster.directionEnum.Right:
              dirX[i + j * D.nx] = 1;
              dirY[i + j * D.nx] = 0;
              break;
            case DirectionRaster.directionEnum.Above_Right:
              dirX[i + j * D.nx] = 0.7f;
              dirY[i + j * D.nx] = 0.7f;
              break;
            case DirectionRaster.directionEnum.Above:
              dirX[i + j * D.nx] = 0;
              dirY[i + j * D.nx] = 1;
              break;
            case DirectionRaster.directionEnum.Above_Left:
              dirX[i + j * D.nx] = -0.7f;
              dirY[i + j * D.nx] = 0.7f;
              break;
            case DirectionRaster.directionEnum.Left:
              dirX[i + j * D.nx] = -1;
              dirY[i + j * D.nx] = 0;
              break;
            case DirectionRaster.directionEnum.Below_Left:
              dirX[i + j * D.nx] = -0.7f;
              dirY[i + j * D.nx] = -0.7f;
              break;
            case DirectionRaster.directionEnum.Below:
              dirX[i + j * D.nx] = 0;
              dirY[i + j * D.nx] = -1;
              break;
            case DirectionRaster.directionEnum.Below_Right:
              dirX[i + j * D.nx] = 0.7f;
              dirY[i + j * D.nx] = -0.7f;
              break;
            case DirectionRaster.directionEnum.Notspecified:
              dirX[i + j * D.nx] = 0;
              dirY[i + j * D.nx] = 0;
              break;
            default:
              dirX[i + j * D.nx] = raster.DelVal;
              dirY[i + j * D.nx] = raster.DelVal;
              break;
          }
        }


      // Create catchment numbers
      CatchmentRaster C = cbsModel.CatchmentRaster;
      // Catchment number 0 is written as the delete value, and any other number is written as it
      // is.
      float[] CatchmentNumbers = new float[n];
      for (int i = 0; i < C.nx; i++)
        for (int j = 0; j < C.ny; j++)
        {
          if (C.GetCatchmentNumber(i, j) == 0)
          {
            CatchmentNumbers[i + j * C.nx] = cbsModel.ElevationRaster.DelVal;
          }
          else
          {
            CatchmentNumbers[i + j * C.nx] = C.GetCatchmentNumber(i, j);
          }
        }

      // THE SEQUENCE MUST MATCH THE DEFINITION
      dfsfile.WriteItemTimeStepNext(0, raster.fArrar);
      // Each WriteItemTimeStepNext call fills the next item of the single time step. The arrays
      // therefore follow the order of AddDynamicItem: Elevation, LocalMin, Outlet, X-direction,
      // Y-direction, Catchments.
      dfsfile.WriteItemTimeStepNext(0, LocalMin);
      dfsfile.WriteItemTimeStepNext(0, Outlet);
      dfsfile.WriteItemTimeStepNext(0, dirX);
      dfsfile.WriteItemTimeStepNext(0, dirY);
      dfsfile.WriteItemTimeStepNext(0, CatchmentNumbers);


      // Closing finishes the file after all six items are written.
      dfsfile.Close();

    }

    /// <summary>
    /// Writes one elevation item, in metres, for one time step. The projection string and the
    /// corner are stored exactly as given, and the axis unit is metres whatever the projection is.
    /// </summary>
    public static void WriteDfs2File(string dfs2FilePath, int nx, int ny,
      double dx, double dy, double easting, double northing, string prjString, 
      double orientation, float fDelVal, string sItemName, float[] Arr)
    {
      DfsFactory factory = new DfsFactory();

      // Create the builder template
      Dfs2Builder builder = Dfs2Builder.Create("", "", 1);

      // Define projection, spatial axis and temporal axis
      builder.SetGeographicalProjection(factory.CreateProjectionProjOrigin(prjString, easting, northing, orientation));
      builder.SetTemporalAxis(factory.CreateTemporalEqCalendarAxis(eumUnit.eumUsec, DateTime.Now, 0, 1));
      builder.SetSpatialAxis(factory.CreateAxisEqD2(eumUnit.eumUmeter, nx, 0, dx, ny, 0, dy));

      builder.DeleteValueFloat = fDelVal;
      builder.DataType = 0;

      // Set up the header
      builder.AddDynamicItem(sItemName, eumQuantity.Create(eumItem.eumIElevation, eumUnit.eumUmeter),
        DfsSimpleType.Float, DataValueType.Instantaneous);

      // Creates the file on disk from the header defined above; GetFile then opens it for writing
      // data.
      builder.CreateFile(dfs2FilePath); 

      // Open created file
      Dfs2File dfsfile = builder.GetFile();

      // Write current time step data
      dfsfile.WriteItemTimeStepNext(0, Arr);

      // The file is closed after its single item is written.
      dfsfile.Close();
    }

    //--------------------------------------------------------------------------------
    public static void GetRasterInfo(string dfs2FilePath, int itemNo, out int nx, out int ny,
      out double dx, out double dy, out double easting, out double northing, out double rotation, out string sProjStr, out bool status)
    {
      // Set to null first, so the finally's ?. skips Close when opening fails.
      Dfs2File theDfs2File = null;
      try
      {
        double long0, lat0;
        // Check input
        IDfsParameters Parameters = DfsFileFactory.CreateDefaultParameters();
        
        Parameters.Converters.Add(new DfsConvertToBaseUnit()); 

        theDfs2File = DfsFileFactory.Dfs2FileOpen(dfs2FilePath, Parameters);

        // The item number is only checked for range (1..Count). No item data is read.
        if ( itemNo <= 0 || itemNo > theDfs2File.ItemInfo.Count )
          { throw new Exception(); }

        if ( theDfs2File.SpatialAxis.AxisType != SpaceAxisType.EqD2 )
          { throw new Exception();   }

        // Read Dfs2 data
        IDfsAxisEqD2 Axis = (IDfsAxisEqD2)theDfs2File.SpatialAxis;
        // dx and dy are returned as the axis reports them, without the degree/metre conversion or
        // the unit-factor division that OpenDfs2File applies.
        nx = Axis.XCount;
        ny = Axis.YCount;
        dx = Axis.Dx;
        dy = Axis.Dy;

        sProjStr = theDfs2File.FileInfo.Projection.WKTString;
        long0 = theDfs2File.FileInfo.Projection.Longitude;
        lat0 = theDfs2File.FileInfo.Projection.Latitude;
        double orientation = theDfs2File.FileInfo.Projection.Orientation;

        // Find lower left corner
        GetLowerLeftCorner (dx, dy, sProjStr, long0, lat0, orientation, out easting, out northing, out rotation);

        // Return sstatus
        status = true;
        // Closing still happens in the finally before the method returns.
        return;
      }
      catch {}
      finally
      {
        theDfs2File?.Close();
      }
      //error
      nx = 0;
      ny = 0;
      dx = 1;
      dy = 1;
      easting = 0;
      northing = 0;
      rotation = 0;
      sProjStr = "";
      status = false;
    }
  }

}
