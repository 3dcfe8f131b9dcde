// Stand-in for the dfs2 files of the dfs SDK, which no registry serves: only the members that src/
// calls, written from those calls. Its files are of its own binary layout, not the real format:
// the header, then for each time step each item's nx*ny floats in the order the items were added.
using System;
using System.Collections.Generic;
using System.IO;
using DHI.Generic.MikeZero.DFS.Converters;

namespace DHI.Generic.MikeZero.DFS.dfs123
{
  public class Dfs2Builder
  {
    private readonly Dfs2File file = new Dfs2File();

    public static Dfs2Builder Create(string fileTitle, string applicationTitle, int applicationVersion)
    {
      Dfs2Builder builder = new Dfs2Builder();
      builder.file.FileInfo.FileTitle = fileTitle;
      builder.file.FileInfo.ApplicationTitle = applicationTitle;
      builder.file.FileInfo.ApplicationVersion = applicationVersion;
      return builder;
    }

    public float DeleteValueFloat
    {
      get { return file.FileInfo.DeleteValueFloat; }
      set { file.FileInfo.DeleteValueFloat = value; }
    }

    public int DataType
    {
      get { return file.FileInfo.DataType; }
      set { file.FileInfo.DataType = value; }
    }

    public void SetGeographicalProjection(DfsProjection projection)
    {
      file.FileInfo.Projection = projection;
    }

    public void SetTemporalAxis(DfsTemporalAxis axis)
    {
      file.FileInfo.TimeAxis = axis;
    }

    public void SetSpatialAxis(IDfsAxisEqD2 axis)
    {
      file.SpatialAxis = axis;
    }

    public void AddDynamicItem(string name, eumQuantity quantity, DfsSimpleType dataType, DataValueType valueType)
    {
      file.ItemInfo.Add(new DfsDynamicItemInfo { Name = name, Quantity = quantity, DataType = dataType, ValueType = valueType });
    }

    public void CreateFile(string path)
    {
      file.Create(path);
    }

    public Dfs2File GetFile()
    {
      return file;
    }
  }

  public class Dfs2File
  {
    private const string Tag = "dfs2 stand-in 1";
    private BinaryWriter writer;
    private IDfsParameters parameters;
    // Read files only: each item's values of each time step, in file order.
    private readonly List<float[]> values = new List<float[]>();

    public DfsFileInfo FileInfo { get; } = new DfsFileInfo();
    public IList<DfsDynamicItemInfo> ItemInfo { get; } = new List<DfsDynamicItemInfo>();
    public IDfsAxisEqD2 SpatialAxis { get; internal set; }

    internal void Create(string path)
    {
      writer = new BinaryWriter(File.Create(path));
      DfsFileInfo info = FileInfo;
      writer.Write(Tag);
      writer.Write(info.FileTitle);
      writer.Write(info.ApplicationTitle);
      writer.Write(info.ApplicationVersion);
      writer.Write(info.Projection.WKTString);
      writer.Write(info.Projection.Longitude);
      writer.Write(info.Projection.Latitude);
      writer.Write(info.Projection.Orientation);
      writer.Write((int)info.TimeAxis.TimeUnit);
      writer.Write(info.TimeAxis.StartDateTime.Ticks);
      writer.Write(info.TimeAxis.StartTimeOffset);
      writer.Write(info.TimeAxis.TimeStep);
      writer.Write(info.DeleteValueFloat);
      writer.Write(info.DataType);
      IDfsAxisEqD2 axis = SpatialAxis;
      writer.Write((int)axis.AxisUnit);
      writer.Write(axis.XCount);
      writer.Write(axis.X0);
      writer.Write(axis.Dx);
      writer.Write(axis.YCount);
      writer.Write(axis.Y0);
      writer.Write(axis.Dy);
      writer.Write(ItemInfo.Count);
      foreach (DfsDynamicItemInfo item in ItemInfo)
      {
        writer.Write(item.Name);
        writer.Write((int)item.Quantity.Item);
        writer.Write((int)item.Quantity.Unit);
        writer.Write((int)item.DataType);
        writer.Write((int)item.ValueType);
      }
    }

    internal static Dfs2File Open(string path, IDfsParameters parameters)
    {
      Dfs2File file = new Dfs2File { parameters = parameters };
      using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
      {
        if (reader.ReadString() != Tag)
        {
          throw new IOException("Not a dfs2 file of this stand-in: " + path);
        }
        DfsFileInfo info = file.FileInfo;
        info.FileTitle = reader.ReadString();
        info.ApplicationTitle = reader.ReadString();
        info.ApplicationVersion = reader.ReadInt32();
        info.Projection = new DfsProjection { WKTString = reader.ReadString(), Longitude = reader.ReadDouble(), Latitude = reader.ReadDouble(), Orientation = reader.ReadDouble() };
        info.TimeAxis = new DfsTemporalAxis { TimeUnit = (eumUnit)reader.ReadInt32(), StartDateTime = new DateTime(reader.ReadInt64()), StartTimeOffset = reader.ReadDouble(), TimeStep = reader.ReadDouble() };
        info.DeleteValueFloat = reader.ReadSingle();
        info.DataType = reader.ReadInt32();
        DfsAxisEqD2 axis = new DfsAxisEqD2 { AxisUnit = (eumUnit)reader.ReadInt32(), XCount = reader.ReadInt32(), X0 = reader.ReadDouble(), Dx = reader.ReadDouble(), YCount = reader.ReadInt32(), Y0 = reader.ReadDouble(), Dy = reader.ReadDouble() };
        file.SpatialAxis = axis;
        for (int count = reader.ReadInt32(); count > 0; count--)
        {
          file.ItemInfo.Add(new DfsDynamicItemInfo { Name = reader.ReadString(), Quantity = eumQuantity.Create((eumItem)reader.ReadInt32(), (eumUnit)reader.ReadInt32()), DataType = (DfsSimpleType)reader.ReadInt32(), ValueType = (DataValueType)reader.ReadInt32() });
        }
        int n = axis.XCount * axis.YCount;
        while (reader.BaseStream.Position < reader.BaseStream.Length)
        {
          float[] data = new float[n];
          for (int k = 0; k < n; k++)
          {
            data[k] = reader.ReadSingle();
          }
          file.values.Add(data);
        }
      }
      return file;
    }

    /// <summary>
    /// itemNumber counts from 1, timestepIndex from 0.
    /// </summary>
    public DfsItemData ReadItemTimeStep(int itemNumber, int timestepIndex)
    {
      float[] data = (float[])values[timestepIndex * ItemInfo.Count + itemNumber - 1].Clone();
      foreach (DfsConvertToBaseUnit converter in parameters.Converters)
      {
        converter.Convert(ItemInfo[itemNumber - 1].Quantity.Unit, data, FileInfo.DeleteValueFloat);
      }
      return new DfsItemData { Data = data };
    }

    /// <summary>
    /// Writes the next item of the current time step, its nx*ny first values. The equidistant time
    /// axis gives the times, so time is not kept.
    /// </summary>
    public void WriteItemTimeStepNext(double time, float[] data)
    {
      for (int k = 0; k < SpatialAxis.XCount * SpatialAxis.YCount; k++)
      {
        writer.Write(data[k]);
      }
    }

    public void Close()
    {
      // A file from Open has no writer, since Open reads all its values at once and closes its
      // stream, so Close does nothing for it here.
      writer?.Dispose();
    }
  }
}
