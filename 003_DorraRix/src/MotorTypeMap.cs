/*
 * A fixed set of motor types, each pairing the one-letter code from a type/version reply with a
 * display label. Its lookups fall back to UNKNOWN when nothing matches.
 */
using System.Collections.Generic;
using Crestron.SimplSharp;

namespace DorraRix
{
  public sealed class MotorTypeMap
  {
    public int index { get; set; }
    public string protocolCmd { get; set; }
    public string outputCmd { get; set; }

    private MotorTypeMap(int index, string protocolCmd, string outputCmd)
    {
      this.index = index;
      this.protocolCmd = protocolCmd;
      this.outputCmd = outputCmd;
      myList.Add(this);
    }

    /// <summary>
    /// This list must be declared before the instances below, because static initializers run in
    /// text order and each constructor adds itself to this list.
    /// </summary>
    private static List<MotorTypeMap> myList = new List<MotorTypeMap>();
    public static readonly MotorTypeMap UNKNOWN = new MotorTypeMap(0, "", "Unknown");
    public static readonly MotorTypeMap BATTERY = new MotorTypeMap(1, "B", "Battery");
    public static readonly MotorTypeMap AC = new MotorTypeMap(2, "A", "AC");
    public static readonly MotorTypeMap DC = new MotorTypeMap(3, "D", "DC");
    public static readonly MotorTypeMap CURTAIN = new MotorTypeMap(4, "C", "Curtain");
    public static readonly MotorTypeMap SOCKET = new MotorTypeMap(5, "S", "Socket");
    public static readonly MotorTypeMap LIGHTING = new MotorTypeMap(6, "L", "Lighting");

    public static MotorTypeMap Find(int index)
    {
      MotorTypeMap pType = myList.Find(x => x.index == index);

      return pType != null ? pType : UNKNOWN;
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so the parser uppercases the letter first. "B" yields
    /// BATTERY, and an empty code matches UNKNOWN's empty code.
    /// </summary>
    public static MotorTypeMap Find(string cmd)
    {
      MotorTypeMap pType = myList.Find(x => x.protocolCmd == cmd);

      return pType != null ? pType : UNKNOWN;
    }

  }
}
