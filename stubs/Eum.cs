// Stand-in for the EUM units of the dfs SDK, which no registry serves: only the units, items and
// conversions that src/ calls, written from those calls.
namespace DHI.Generic.MikeZero
{
  public enum eumUnit
  {
    eumUUnitUndefined,
    eumUmeter,
    eumUfeet,
    eumUdegree,
    eumUsec,
    eumUintCode
  }

  public enum eumItem
  {
    eumIItemUndefined,
    eumIElevation,
    eumIIntegerCode
  }

  public class eumQuantity
  {
    public eumItem Item { get; private set; }
    public eumUnit Unit { get; private set; }

    public static eumQuantity Create(eumItem item, eumUnit unit)
    {
      return new eumQuantity { Item = item, Unit = unit };
    }
  }

  public static class EUMWrapper
  {
    /// <summary>
    /// True and the converted value between units of one kind; false and the value unchanged
    /// between kinds.
    /// </summary>
    public static bool eumConvertUnit(int fromUnit, double value, int toUnit, out double result)
    {
      result = value;
      if (BaseUnit(fromUnit) != BaseUnit(toUnit))
      {
        return false;
      }
      result = value * ToBaseFactor(fromUnit) / ToBaseFactor(toUnit);
      return true;
    }

    /// <summary>
    /// Converts the first n values in place, leaving those equal to delVal.
    /// </summary>
    public static bool eumConvertItemArrayF(int fromUnit, int toUnit, float[] values, int n, float delVal)
    {
      double factor;
      if (!eumConvertUnit(fromUnit, 1, toUnit, out factor))
      {
        return false;
      }
      for (int i = 0; i < n; i++)
      {
        if (values[i] != delVal)
        {
          values[i] = (float)(values[i] * factor);
        }
      }
      return true;
    }

    /// <summary>
    /// Length, in meters, is the one kind with two units; every other unit is a kind of its own.
    /// </summary>
    internal static int BaseUnit(int unit)
    {
      return unit == (int)eumUnit.eumUfeet ? (int)eumUnit.eumUmeter : unit;
    }

    private static double ToBaseFactor(int unit)
    {
      return unit == (int)eumUnit.eumUfeet ? 0.3048 : 1;
    }
  }
}
