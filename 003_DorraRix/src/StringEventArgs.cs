/*
 * Event arguments whose payload is a string, null by default.
 */
using Crestron.SimplSharp;

namespace DorraRix
{
  public class StringEventArgs : CustomEventArgs<string>
  {
    public StringEventArgs() : base() { }
    public StringEventArgs(string payload) : base(payload) { }
  }
}
