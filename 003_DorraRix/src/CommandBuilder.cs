/*
 * Builds the ASCII frames sent to the shade hub and pairs each one with the reply token that a
 * Request will later look for. Every frame starts with "!", then a three-character address ("000"
 * for the hub itself), then a command code, then "?" for queries, and ends with ";". Each factory
 * returns a new Request whose expected token is the bare command code, so a reply is matched to
 * its query by that substring.
 */
using Crestron.SimplSharp;

namespace DorraRix
{
  public class CommandBuilder
  {

    public static Request GetHubPassthrough(IMainProcess sender, string msg)
    {
      // The raw text is sent unchanged. The empty expected token makes isMyResponse accept any
      // non-empty reply, and the flag marks the request as passthrough.
      return new Request(sender, msg, "", true);
    }

    public static Request GetHubHeartbeatQuery(IMainProcess sender)
    {
      // Yields "!000NAME?;", the hub name query that the heartbeat builder sends.
      return new Request(sender, string.Format("{0}{1}{2}{3}{4}", "!", "000", "NAME", "?", ";"), "NAME");
    }

    public static Request GetHubMacQuery(IMainProcess sender)
    {
      return new Request(sender, string.Format("{0}{1}{2}{3}{4}", "!", "000", "MAC", "?", ";"), "MAC");
    }

    public static Request GetMotorsQuery(IMainProcess sender)
    {
      return new Request(sender, string.Format("{0}{1}{2}{3}{4}", "!", "000", "v", "?", ";"), "v");
    }

    public static Request GetMotorNameQuery(IMainProcess sender, string address)
    {
      return new Request(sender, string.Format("{0}{1}{2}{3}{4}", "!", address, "NAME", "?", ";"), "NAME");
    }

    public static Request GetMotorRoomQuery(IMainProcess sender, string address)
    {
      return new Request(sender, string.Format("{0}{1}{2}{3}{4}", "!", address, "ROOM", "?", ";"), "ROOM");
    }

    public static Request GetMotorTypeVersionQuery(IMainProcess sender, string address)
    {
      return new Request(sender, string.Format("{0}{1}{2}{3}{4}", "!", address, "v", "?", ";"), "v");
    }

    public static Request GetMotorVoltageQuery(IMainProcess sender, string address)
    {
      return new Request(sender, string.Format("{0}{1}{2}{3}{4}", "!", address, "pVc", "?", ";"), "pVc");
    }

    public static Request GetMotorPositionQuery(IMainProcess sender, string address)
    {
      return new Request(sender, string.Format("{0}{1}{2}{3}{4}", "!", address, "r", "?", ";"), "r");
    }


    public static Request GetMotorMoveUpCommand(IMainProcess sender, string address)
    {
      // Action commands carry no "?", so address "ABC" gives "!ABCo;".
      return new Request(sender, string.Format("{0}{1}{2}{3}", "!", address, "o", ";"), "o");
    }

    public static Request GetMotorMoveDownCommand(IMainProcess sender, string address)
    {
      return new Request(sender, string.Format("{0}{1}{2}{3}", "!", address, "c", ";"), "c");
    }

    public static Request GetMotorJogUpCommand(IMainProcess sender, string address)
    {
      return new Request(sender, string.Format("{0}{1}{2}{3}", "!", address, "oA", ";"), "oA");
    }

    public static Request GetMotorJogDownCommand(IMainProcess sender, string address)
    {
      return new Request(sender, string.Format("{0}{1}{2}{3}", "!", address, "cA", ";"), "cA");
    }

    public static Request GetMotorStopCommand(IMainProcess sender, string address)
    {
      return new Request(sender, string.Format("{0}{1}{2}{3}", "!", address, "s", ";"), "s");
    }

    // "![ADDRESS]mXXX;"
    public static Request GetMotorSetPositionCommand(IMainProcess sender, string address, ushort position)
    {
      // The value is zero-padded to three digits, so position 5 gives "!ABCm005;". PadLeft only
      // pads and never truncates, so values above 999 keep all their digits: 1000 gives "m1000".
      return new Request(sender, string.Format("{0}{1}{2}{3}{4}", "!", address, "m", position.ToString().PadLeft(3, '0'), ";"), "m");
    }

    // "![ADDRESS]bXXX;"
    public static Request GetMotorSetRotationCommand(IMainProcess sender, string address, ushort rotation)
    {
      return new Request(sender, string.Format("{0}{1}{2}{3}{4}", "!", address, "b", rotation.ToString().PadLeft(3, '0'), ";"), "b");
    }

  }
}
