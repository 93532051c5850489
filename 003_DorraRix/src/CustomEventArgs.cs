/*
 * Event arguments that carry one typed payload, which is default(T) when built without one.
 */
using System;
using Crestron.SimplSharp;

namespace DorraRix
{
  public class CustomEventArgs<T> : EventArgs
  {
    public T payload { get; set; }

    public CustomEventArgs() { payload = default(T); }
    public CustomEventArgs(T payload) { this.payload = payload; }

  }
}
