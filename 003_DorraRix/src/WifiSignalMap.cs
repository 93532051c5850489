/*
 * Maps a dBm reading to a named Wi-Fi strength band. It scans the bands in declaration order and
 * falls back to UNKNOWN.
 */
using System.Collections.Generic;

namespace DorraRix
{
  public sealed class WifiSignalMap
  {
    public int index { get; set; }
    public string name { get; set; }
    public double min { get; set; }
    public double max { get; set; }

    private WifiSignalMap(int index, string name, float min, float max)
    {
      this.index = index;
      this.name = name;
      this.min = min;
      this.max = max;
      myList.Add(this);
    }

    /// <summary>
    /// This list is declared before the bands because each constructor adds itself here and static
    /// initializers run in text order.
    /// </summary>
    private static List<WifiSignalMap> myList = new List<WifiSignalMap>();
    public static readonly WifiSignalMap NO_SIGNAL = new WifiSignalMap(1, "No Signal", 0, -102);
    public static readonly WifiSignalMap LOW = new WifiSignalMap(2, "Low", -102, -96);
    public static readonly WifiSignalMap GOOD = new WifiSignalMap(3, "Good", -97, -89);
    public static readonly WifiSignalMap VERY_GOOD = new WifiSignalMap(4, "Very Good", -89, 0);
    public static readonly WifiSignalMap UNKNOWN = new WifiSignalMap(5, "Unknown", 0, 0);

    public static WifiSignalMap Parse(double value)
    {
      foreach (WifiSignalMap range in myList)
      {
        // Bands overlap at their edges, so the first declared band wins: -96.5 lands in LOW, not
        // GOOD.
        if (range.min < range.max)
        {
          if (value >= range.min && value <= range.max)
          {
            return range;
          }
        }
        else if (range.max < range.min)
        {
          // A band whose max is below its min means "at or below max", so NO_SIGNAL catches -102
          // and lower.
          if (value <= range.max)
          {
            return range;
          }
        }
      }

      // UNKNOWN has equal bounds, so it never matches in the loop. Readings above 0 also end here.
      return UNKNOWN;
    }

  }
}
