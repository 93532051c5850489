/*
 * Event arguments whose payload is a ushort value, zero by default.
 */
using Crestron.SimplSharp;

namespace DorraRix
{
  /// <summary>
  /// IntegerEventArgs class.
  /// </summary>
  public class IntegerEventArgs : CustomEventArgs<ushort>
  {
    public IntegerEventArgs() : base() { }
    public IntegerEventArgs(ushort payload) : base(payload) { }
  }
}
