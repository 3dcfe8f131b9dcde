using System;
using System.IO;

namespace DHI.CBS.Utility.Tests
{
  /// <summary>
  /// A temporary folder for the files that a test class writes, removed after it.
  /// </summary>
  public class TempFolder : IDisposable
  {
    private readonly string folder = Directory.CreateTempSubdirectory("cbs-tests-").FullName;

    public string File(string name, string text = null)
    {
      string path = Path.Combine(folder, name);
      if (text != null)
      {
        System.IO.File.WriteAllText(path, text);
      }
      return path;
    }

    public void Dispose()
    {
      Directory.Delete(folder, true);
    }
  }
}
